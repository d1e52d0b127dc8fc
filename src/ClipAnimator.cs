using UnityEngine;

[RequireComponent(typeof(Animator))]
public class ClipAnimator : MonoBehaviour
{
    public string clipToPlayOnStart;
    private Animator myAnimation;

    private void Awake()
    {
        myAnimation = GetComponent<Animator>();
    }

    /// <summary>
    /// Plays the clip each time the object is enabled; Awake has found the animator by then.
    /// </summary>
    void OnEnable()
    {
        myAnimation.Play(clipToPlayOnStart);
    }
}

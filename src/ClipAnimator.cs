using UnityEngine;

[RequireComponent(typeof(Animator))]
public class ClipAnimator : MonoBehaviour
{
    public string clipToPlayOnStart;
    private Animator myAnimation;

    private void Start()
    {
        myAnimation = GetComponent<Animator>();
    }

    /// <summary>
    /// Unity only calls a method named OnEnable, so as spelled this method never runs on its own.
    /// </summary>
    void OnEnabled()
    {
        // Needs Start to have run first, or myAnimation is still null.
        myAnimation.Play(clipToPlayOnStart);
    }
}

using UnityEngine;

[RequireComponent(typeof(Animation))]
public class CollectionChipAnimator : MonoBehaviour
{
    private Animation myAnimation;

    private void Awake()
    {
        myAnimation = GetComponent<Animation>();
    }

    /// <summary>
    /// Plays the pop each time the object is enabled; Awake has found the animation by then.
    /// </summary>
    void OnEnable()
    {
        myAnimation.Play("PopCollectionChipToView");
    }
}

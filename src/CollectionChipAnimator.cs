using UnityEngine;

[RequireComponent(typeof(Animation))]
public class CollectionChipAnimator : MonoBehaviour
{
    private Animation myAnimation;

    private void Start()
    {
        myAnimation = GetComponent<Animation>();
    }

    /// <summary>
    /// Unity only calls a method named OnEnable, so this is not called on its own.
    /// </summary>
    void OnEnabled()
    {
        myAnimation.Play("PopCollectionChipToView");
    }
}

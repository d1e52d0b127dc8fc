/*
 * Keeps a static reference to the first AndroidHelper that wakes, then removes every instance's
 * component.
 */
using UnityEngine;

public class AndroidHelper : MonoBehaviour
{
    private static AndroidHelper instance = null;

    void Awake()
    {
        if (instance != null)
        {
            Destroy(this);
        }
        else 
        {
            instance = this;
            Destroy(this);
        }
    }
}

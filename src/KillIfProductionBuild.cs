/*
 * Destroys its own GameObject as soon as the component wakes.
 */
using UnityEngine;

public class KillIfProductionBuild : MonoBehaviour
{

    void Awake()
    {
        Destroy(gameObject);
    }
}

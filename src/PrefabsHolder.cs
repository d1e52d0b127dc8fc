/*
 * Holds prefab instances for reuse and sharing. PrefabCollection keeps a fixed number of slots,
 * keyed 0 to max minus 1, that are filled lazily through a CircularIndex. It can return a snapshot
 * of all slots or destroy every instance in them. PrefabsHolder is a singleton kept across scene
 * loads that exposes four chip-animator GameObjects, assigned in the inspector, through static
 * properties.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabCollection<T> where T : MonoBehaviour
{
    private readonly int maxPrefabs;

    private T prefab;
    private Dictionary<int, T> availablePrefabs;
    private CircularIndex index;

    object syncLock = new object();

    public PrefabCollection(T prefab, int maxPrefabsToInstantiate)
    {
        this.prefab = prefab;
        this.maxPrefabs = maxPrefabsToInstantiate;
        // Every slot is pre-added with an empty value so the indexer never meets a missing key; a
        // maximum of 3 gives keys 0, 1 and 2, and the index bounds below match them.
        this.availablePrefabs = new Dictionary<int, T>(maxPrefabs);
        for (int i = 0; i < maxPrefabs; i++)
        {
            availablePrefabs.Add(i, default(T));
        }
        index = new CircularIndex(0, maxPrefabs - 1);
    }

    /// <summary>
    /// Reads the slot at index.Next, then instantiates into and returns the slot at index.Current
    /// when the first was empty.
    /// </summary>
    public T GetInstantiatedPrefab()
    {
        // overwrite any prefab (who is OK to be destroyed)
        if (availablePrefabs[index.Next] == null)
        {
            availablePrefabs[index.Current] = GameObject.Instantiate<T>(prefab);
        }
        return availablePrefabs[index.Current];
    }

    /// <summary>
    /// Return an array containing a snapshot of the collection values.
    /// </summary>
    /// <returns></returns>
    public T[] GetAllExistingPrefabs()
    {
        T[] allExistingPrefabs = null;
        if (availablePrefabs != null && availablePrefabs.Count > 0)
        {
            allExistingPrefabs = new T[availablePrefabs.Count];
            availablePrefabs.Values.CopyTo(allExistingPrefabs, 0);
        }
        return allExistingPrefabs;
    }

    /// <summary>
    /// Destroys every live instance and drops the dictionary, so GetInstantiatedPrefab must not be
    /// called afterwards.
    /// </summary>
    public void Dispose()
    {
        foreach (var prefab in availablePrefabs.Values)
        {
            if (prefab != null)
            {
                GameObject.Destroy(prefab.gameObject);
            }
        }
        availablePrefabs = null;
    }
}




public class PrefabsHolder : MonoBehaviour
{
    /// <summary>
    /// Set by the first PrefabsHolder to awake; the static getters below need it, since they
    /// dereference it directly.
    /// </summary>
    private static PrefabsHolder instance;

    public static GameObject OpponentPotChipsAnimator
    {
        get { return instance.opponentPotChipsAnimator; }
    }

    public static GameObject PlayerPotChipsAnimator
    {
        get { return instance.playerPotChipsAnimator; }
    }

    public static GameObject PotToPlayerChipsAnimator
    {
        get { return instance.potToPlayerChipsAnimator; }
    }

    public static GameObject PotToOpponentChipsAnimator
    {
        get { return instance.potToOpponentChipsAnimator; }
    }

    [SerializeField]
    protected GameObject opponentPotChipsAnimator;
    [SerializeField]
    protected GameObject playerPotChipsAnimator;
    [SerializeField]
    protected GameObject potToPlayerChipsAnimator;
    [SerializeField]
    protected GameObject potToOpponentChipsAnimator;

    private void Awake()
    {
        // Later copies destroy themselves so the first stays the only instance, and
        // DontDestroyOnLoad keeps that one alive across scene changes.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }
}

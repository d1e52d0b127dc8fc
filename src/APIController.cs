/*
 * Base MonoBehaviour that forwards Unity's Awake, Start and OnDestroy to overridable hooks and
 * throttles Update, so OnUpdate runs about once per iterationTime seconds. Subclasses reach the
 * shared APIData through a property that fetches it on first read and caches it.
 */
using UnityEngine;

public class APIController : MonoBehaviour 
{
    protected APIData apiData
    {
        get
        {
            if (this._apiData == null)
                this._apiData = APIData.GetInstance();
            return this._apiData;
        }
    }

    private APIData _apiData;

    float timeToNextIteration;
    [SerializeField] protected float iterationTime = 1;

    void Awake()
    {
        this.OnAwake();
    }

    void Start()
    {
        this.OnStart();
    }


    void OnDestroy()
    {
        this.OnDestroyed();
    }

    void Update()
    {
        // The timer starts at zero, so the first frame calls OnUpdate. On reset, any overshoot
        // below zero is discarded rather than carried over; with iterationTime 1, calls come
        // roughly once a second.
        if (this.timeToNextIteration <= 0)
        {
            this.timeToNextIteration = this.iterationTime;
            this.OnUpdate();
        }

		this.timeToNextIteration -= Time.deltaTime;
    }

    protected virtual void OnAwake()
    {
    }

    protected virtual void OnStart()
    {
    }

    protected virtual void OnUpdate()
    {
    }

    protected virtual void OnDestroyed()
    {
    }
}

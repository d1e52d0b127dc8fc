/*
 * Wraps the non-generic Queue so every typed operation runs under one lock and only values of type
 * T go in, optionally dropping the oldest entry when a size limit is reached.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class SynchedQueue<T> : Queue where T : class
{

    private object _lockObj; 

    private int? sizeLimit = 0;
    
    public SynchedQueue(int limitSize = 0)
    {
        _lockObj = new object();
        sizeLimit = limitSize;
    }


    /// <summary>
    /// Created on demand so a queue whose lock field is null still has one to lock on.
    /// </summary>
    private object lockObj
    {
        get
        {
            if (_lockObj == null)
            {
                _lockObj = new object();
            }

            return _lockObj;
        }
    }
    
    public override void Enqueue(object obj)
    {
         throw new System.NotSupportedException();
    }

    public void Enqueue(T obj)
    {
        lock (lockObj)
        {
            // With a limit of 3 holding A, B, C, enqueuing D removes A first, leaving B, C, D; a
            // limit of 0 means unbounded.
            if( sizeLimit.HasValue && sizeLimit.Value > 0 && Count >= sizeLimit.Value )
            {
               Dequeue();
            }
            base.Enqueue(obj);
        }
    }
    
    public T Peek()
    {
        // Returns null on an empty queue instead of throwing as the base Queue does.
        T ret = null;
        lock (lockObj)
        {
            if (Count > 0)
            {
                ret = base.Peek() as T;
            }
        }
        return ret;
    }

    public T Dequeue()
    {
        T ret = null;
        lock (lockObj)
        {
            if (Count > 0)
            {
                ret = base.Dequeue() as T;
            }
        }
        return ret;
    }

    public T[] ToArray()
    {   // return all events since last Extract() before a Dequeue
        lock (lockObj)
        {
            // An empty queue yields null, not an empty array, and ExtractAllToList behaves the
            // same way.
            if (Count == 0)
                return null;

            T[] ret = new T[Count];
            base.CopyTo(ret, 0);
            return ret;
        }
    }


    public List<T> ExtractAllToList()
    {   // return all events since last Extract() before a Dequeue
        List<T> ret = null;

        lock (lockObj)
        {
            if (Count > 0)
            {
                ret = new List<T>();
            }

            while (Count > 0)
            {
                ret.Add(base.Dequeue() as T);
            }
        }
        return ret;
    }

}

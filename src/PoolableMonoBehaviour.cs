/*
 * Base class for pooled components, with hooks for creation, borrowing with a parameter table, and
 * a release that reports back through a callback.
 */
using UnityEngine;
using System.Collections;

public abstract class PoolableMonoBehaviour : MonoBehaviour {
    public delegate void OnReleaseCallback(string pool, GameObject borrowedObject);

    public abstract void OnInstantiate();
    public abstract void OnBorrow(Hashtable parameters);
    public abstract void OnRelease(OnReleaseCallback callback);
}

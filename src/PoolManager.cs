/*
 * Keeps inactive prefab instances in queues keyed by prefab name, so objects are reused rather
 * than created each time. Setup must run before Borrow or Release; it gives each configured pool a
 * holder object under this one, filled with InitialQuantity instances. Borrow takes one out,
 * growing the queue first when it is empty. Release requeues the object, optionally after the
 * object's own OnRelease, and may then trim the surplus.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PoolManager : SingletonMonoBehaviour<PoolManager>
{
    /// <summary>
    /// Holds only idle, inactive instances; a borrowed object is out of its queue until released.
    /// </summary>
    private Dictionary<string, Queue<GameObject>> _pools;
    /// <summary>
    /// Parent object per prefab name, so idle instances sit grouped under it in the hierarchy.
    /// </summary>
    private Dictionary<string, GameObject> _poolHolders;
    
    public void Setup()
    {
        _pools = new Dictionary<string, Queue<GameObject>>();
        _poolHolders = new Dictionary<string, GameObject>();
        CreateInitialInstances();
    }

    private void CreateInitialInstances()
    {
        var pools = PoolConfiguration.Instance.Pools;
        foreach (var pool in pools)
        {
            var poolHolder = new GameObject(pool.Prefab.name);
            poolHolder.transform.SetParent(transform);
            var queue = new Queue<GameObject>();
            CreateInstances(pool, queue, poolHolder, pool.InitialQuantity);
            
            // Dictionary.Add throws on an existing key, so two configured pools whose prefabs
            // share a name fail here.
            _pools.Add(pool.Prefab.name, queue);
            _poolHolders.Add(pool.Prefab.name, poolHolder);
        }
    }

    private void CreateInstances(Pool pool, Queue<GameObject> queue, GameObject holder, int quantity)
    {
        for (var i = 0; i < quantity; i++)
        {
            // Each copy is renamed to the prefab name, without Unity's "(Clone)" suffix.
            var instance = Instantiate(pool.Prefab);
            instance.name = pool.Prefab.name;
            instance.gameObject.SetActive(false);
            instance.transform.SetParent(holder.transform);
            instance.transform.localPosition = Vector3.zero;
            queue.Enqueue(instance);
            // OnInstantiate runs only after the instance is already inactive, parented and queued.
            instance.GetComponent<PoolableMonoBehaviour>().OnInstantiate();
        }
    }

    public GameObject Borrow(string pool, Hashtable parameters)
    {
        // An unknown pool name throws KeyNotFoundException from the dictionary indexer.
        var queue = _pools[pool];
        // An empty queue grows by the IncreaseQuantity of the first configured pool whose prefab
        // name matches; with an IncreaseQuantity of 0, or no match, it stays empty and Dequeue
        // throws InvalidOperationException.
        if (queue.Count == 0)
        {
            var pools = PoolConfiguration.Instance.Pools;
            foreach (var p in pools)
            {
                if (p.Prefab.name == pool)
                {
                    CreateInstances(p, queue, _poolHolders[pool], p.IncreaseQuantity);
                    break;
                }
            }
        }
        var borrowedObject = _pools[pool].Dequeue();
        // Parenting to null moves the object to the scene root, out of its holder.
        borrowedObject.transform.SetParent(null);
        borrowedObject.gameObject.SetActive(true);
        borrowedObject.GetComponent<PoolableMonoBehaviour>().OnBorrow(parameters);
        return borrowedObject;
    }

    public void Release(string pool, GameObject borrowedObject, bool callback)
    {
        if (callback)
        {
            // OnRelease is handed OnReleaseCallBack, so the object goes back to its queue only
            // when that delegate is invoked with the pool name and the object.
            borrowedObject.GetComponent<PoolableMonoBehaviour>().OnRelease(OnReleaseCallBack);    
        }
        else
        {
            Release(pool, borrowedObject);    
        }
    }

    public void OnReleaseCallBack(string pool, GameObject borrowedObject)
    {
        Release(pool, borrowedObject);
    }

    private void Release(string pool, GameObject borrowedObject)
    {
        borrowedObject.gameObject.SetActive(false);
        borrowedObject.transform.SetParent(_poolHolders[pool].transform);
        _pools[pool].Enqueue(borrowedObject);

        // These defaults stay in place when no configured pool matches, which turns shrinking off.
        var initialQuantity = 0;
        var shrink = false;
        var increase = 0;

        var pools = PoolConfiguration.Instance.Pools;
        foreach (var p in pools)
        {
            if (p.Prefab.name.Equals(pool))
            {
                initialQuantity = p.InitialQuantity;
                shrink = p.Shrink;
                increase = p.IncreaseQuantity;
                break;
            }
        }
        
        // Gives back up to IncreaseQuantity objects, never going below the initial count. Example:
        // InitialQuantity 5, IncreaseQuantity 3, and 6 queued after a release leaves 5 queued.
        if (shrink && _pools[pool].Count > initialQuantity)
        {
            for (var i = 0; i < increase && _pools[pool].Count > initialQuantity; i++)
            {
                var releaseObject = _pools[pool].Dequeue();
                Destroy(releaseObject);
            }
        }
    }
}

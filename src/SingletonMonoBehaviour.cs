/*
 * Gives each subclass T one static instance, resolved lazily: the cached one, else an existing T
 * found in the scene, else a new GameObject carrying T. MockupInstance can inject a replacement,
 * and destroying the instance clears the cache.
 */
using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            // Unity's overloaded == also counts a destroyed object as null, so a destroyed
            // instance is looked up again.
            if (_instance == null)
            {
                _instance = (T) FindObjectOfType(typeof (T));

                if (_instance != null)
                {
                    return _instance;
                }

                if (_instance == null)
                {
                    var obj = new GameObject();
                    _instance = obj.AddComponent<T>();
                    obj.name = string.Format("(singleton) {0}", typeof (T));
                }
            }
            return _instance;
        }
    }
    
    public static bool HasInstance()
    {
        return _instance != null;
    }

    public static void MockupInstance(T mock)
    {
        _instance = mock;
    }

    public static void ResetInstance()
    {
        _instance = null;
    }

    protected virtual void OnDestroy()
    {
        ResetInstance();
    }
}

using UnityEngine;

/// <summary>
/// For create new scripts inherited from this class use:
/// public class NAMEScriptableObject : SingletonScriptableObject<NAMEScriptableObject>
/// </summary>
public class SingletonScriptableObject<T> : ScriptableObject where T : SingletonScriptableObject<T> {
    private static T _instance;

    public static T Instance {
        get {
            if (_instance == null) {
                // Takes the first T found in any Resources folder and caches it. It throws if none
                // exists.
                _instance = Resources.LoadAll<T>(string.Empty)[0];
            }

            return _instance;
        }
    }
}

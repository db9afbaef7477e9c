using System.Collections;
using UnityEngine;

/// <summary>
/// This class controls the explosion used for teleportation
/// </summary>
public class ExplosionController : PoolableMonoBehaviour
{
    /// <summary>
    /// The teleport step
    /// </summary>
    private int _teleportStep;
    /// <summary>
    /// The ninja controller
    /// </summary>
    private NinjaController _ninjaController;

    /// <summary>
    /// Called when this instance is taken from pool
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    public override void OnBorrow(System.Collections.Hashtable parameters)
    {
        // The parameters must hold a Vector3 "position" and an int "teleportStep"; a missing key
        // or the wrong type throws on the cast.
        transform.position = (Vector3)parameters["position"];
        _teleportStep = (int)parameters["teleportStep"];
        StartCoroutine(ExplosionFinished());
    }

    /// <summary>
    /// This method is called, every time the explosion is initialized.
    /// </summary>
    public override void OnInstantiate()
    {
    }

    /// <summary>
    /// Called when released.
    /// </summary>
    /// <param name="callback">The callback.</param>
    public override void OnRelease(OnReleaseCallback callback)
    {
    }

    /// <summary>
    /// Called when the object is first instatiated
    /// </summary>
    private void Awake()
    {
        // Awake runs once per pooled instance, not on every borrow.
        _ninjaController = FindObjectOfType<NinjaController>();
        _teleportStep = 0;
    }

    /// <summary>
    /// Update this instance. Every frame
    /// </summary>
    void Update()
    {

    }

    /// <summary>
    /// Explosions the finished.
    /// </summary>
    /// <returns></returns>
    private IEnumerator ExplosionFinished()
    {
        // After 0.7 s, step 1 or step 2 notifies the ninja; any other value only returns the
        // object to the pool.
        yield return new WaitForSeconds(0.7f);

        if (_teleportStep == 1)
        {
            _ninjaController.TeleportStep1Finished();
        }
        else if(_teleportStep == 2)
        {
            _ninjaController.TeleportStep2Finished();
        }

        // Released by the object's name, which must match the pool key it was borrowed under.
        PoolManager.Instance.Release(gameObject.name, gameObject, false);
    }
}

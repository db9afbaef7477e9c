/*
 * Measures elapsed Time.time since construction against a fixed duration, reading the clock afresh
 * on each query.
 */
using UnityEngine;

public class ClockManager {
    private float _startTime;
    private float _duration;

    public ClockManager(float duration) {
        _startTime = Time.time;
        _duration = duration;
    }

    public bool Expired() {
        return Time.time - _startTime > _duration;
    }

    public float CurrentTimer() {
        return Time.time - _startTime;
    }

    public float CurrentPecentTimer() {
        return (Time.time - _startTime) / _duration;
    }

    /// <summary>
    /// Sets the duration to the time elapsed so far; Expired uses a strict greater-than, so it
    /// turns true only once time advances further.
    /// </summary>
    public void ForceExpire() {
        _duration = Time.time - _startTime;
    }
}

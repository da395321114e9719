using JALSALOR.Foundation;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Counts pause requests: the first request stops time (timeScale 0) and the last release
/// restores the scale it had before. OnPauseStateChanged carries true on pause and false on
/// resume; OnPauseStateChangedReverse carries the opposite. Each fires only when the state
/// really changes.
/// </summary>
public class TimeScaleManager : MonoSingleton<TimeScaleManager>
{
    public UnityEvent<bool> OnPauseStateChanged = new UnityEvent<bool>();
    public UnityEvent<bool> OnPauseStateChangedReverse = new UnityEvent<bool>();

    private int _pauseCount;
    private float _resumeTimeScale = 1f;

    public bool IsPaused => _pauseCount > 0;

    public void RequestPause(string reason = "")
    {
        _pauseCount++;
        if (_pauseCount == 1)
        {
            SetPauseState(true);
        }
    }

    /// <summary>
    /// A release without a matching request does nothing.
    /// </summary>
    public void ReleasePause()
    {
        if (_pauseCount == 0)
        {
            return;
        }

        _pauseCount--;
        if (_pauseCount == 0)
        {
            SetPauseState(false);
        }
    }

    public void ForceResumeAll()
    {
        if (_pauseCount == 0)
        {
            return;
        }

        _pauseCount = 0;
        SetPauseState(false);
    }

    private void SetPauseState(bool isPaused)
    {
        if (isPaused)
        {
            _resumeTimeScale = Time.timeScale > 0 ? Time.timeScale : 1f;
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = _resumeTimeScale;
        }

        OnPauseStateChanged.Invoke(isPaused);
        OnPauseStateChangedReverse.Invoke(!isPaused);
    }
}

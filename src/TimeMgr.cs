using UnityEngine;
using DG.Tweening;
using PELTARO;

public class TimeMgr : SingletonMonoBehaviourClass<TimeMgr>
{

    public enum TimeCountMode
    {
        RealTime,
        Fix,
    };
    public TimeCountMode mode;
    private float realDeltaTime;
    public float fixDeltaTime;
    private float lastRealTime;

    private float _deltaTime;
    /// <summary>
    /// In Fix mode returns the fixed step set at Start; otherwise Unity's Time.deltaTime, so the
    /// clamped value in _deltaTime has no effect here.
    /// </summary>
    public float deltaTime
    {
        get
        {
            if (mode == TimeCountMode.Fix)
            {
                return _deltaTime;
            }
            return Time.deltaTime;
        }
    }
    void Start()
    {
        lastRealTime = Time.realtimeSinceStartup;
        if (mode == TimeCountMode.Fix)
        {
            _deltaTime = fixDeltaTime;
        }
    }

    void Update()
    {
        if (mode == TimeCountMode.RealTime)
        {
            realDeltaTime = Time.realtimeSinceStartup - lastRealTime;
            lastRealTime = Time.realtimeSinceStartup;
            // Limits a single step to 0.05 s so a stall or resume does not cause a large jump.
            realDeltaTime = Mathf.Clamp(realDeltaTime, 0f, 0.05f);
            _deltaTime = (realDeltaTime) * Time.timeScale;
        }

    }

}

/*
 * Scene-wide singleton that drives the drone's wind. Every frame it pushes the current angle, and
 * optionally a random speed for the current wind level, into the first DroneController it finds. A
 * coroutine can pick a new random direction in 45° steps every randomAngleDegreesGap seconds and
 * announces the step through OnWindAngleChanged.
 */
using System.Collections;
using System.Collections.Generic;
using Drone;
using UnityEngine;
using UnityEngine.Events;
using JALSALOR.Foundation;

public class EVRENOWindController : MonoSingleton<EVRENOWindController>
{
    /// <summary>
    /// Index into EVRENOWindLevelDataList; it must be within that list while isSpeed is set.
    /// </summary>
    [SerializeField] private int _windLevel;
    public int WindLevel { get => _windLevel; set => _windLevel = value; }
    [SerializeField]
    private int _angleDegrees;
    public int AngleDegrees { get => _angleDegrees; set => _angleDegrees = value; }
    /// <summary>
    /// The (min, max) wind speed range for each level, used for the random speed.
    /// </summary>
    public List<Vector2> EVRENOWindLevelDataList = new();

    public float randomAngleDegreesGap = 10;
    private DroneController _droneController;

    public UnityEvent<int> OnWindAngleChanged;
    void Start()
    {
        StartCoroutine(RandomAngleDegreesIE());
    }
    void Update()
    {
        
        if (_droneController == null)
        {
            // The search repeats each frame until a controller exists, and the frame it is found
            // is skipped.
            _droneController = FindFirstObjectByType<DroneController>();
            return;
        }
        
        if (isSpeed)
        {
            // A fresh random speed each frame: with level entry (2, 5) the speed varies anywhere
            // from 2 to 5 every frame.
            SetWindDirectionAndSpeed(AngleDegrees, Random.Range(EVRENOWindLevelDataList[WindLevel].x, EVRENOWindLevelDataList[WindLevel].y));
        }
        else
        {
            SetWindDirectionAndSpeed(AngleDegrees);
        }
    }

    private IEnumerator RandomAngleDegreesIE()
    {
        while (true)
        {
            if (isRandomAngleDegrees)
            { 
                OnRandomAngleDegrees();
                // After a change the loop waits the full gap; while random mode is off it checks
                // again next frame.
                yield return new WaitForSeconds(randomAngleDegreesGap);
            }
            yield return 0;
        }
    }

    /// <summary>
    /// 设置是否随机风向
    /// </summary>
    /// <param name="isOn"></param>
    public void SetRandomAngleDegrees(bool isOn)
    {
        this.isRandomAngleDegrees = isOn;
        if (isOn)
        {
            // Picks a direction at once instead of waiting for the coroutine.
            OnRandomAngleDegrees();
        }
    }

    public void OnRandomAngleDegrees()
    {
        // Integer Random.Range excludes the max, so steps are 0–7 and angles run from 0 to 315 in
        // 45° steps; listeners get the step, not degrees, e.g. 3 for 135°.
        var angleStep = Random.Range(0,8);
        AngleDegrees = angleStep * 45;
        OnWindAngleChanged?.Invoke(angleStep);
    }
    /// <summary>
    /// 设置风向 同时改变风速
    /// </summary>
    /// <param name="angleDegrees"></param>
    /// <param name="speed"></param>
    public void SetWindDirectionAndSpeed(int angleDegrees,float speed)
    {
        if (_droneController == null)
        {
            Debug.LogError("DroneController is not initialized! Cannot set wind direction.");
            return;
        }

        // C# % keeps the sign, so -90 stays -90 here and then becomes 270; 450 becomes 90.
        angleDegrees %= 360;
        if (angleDegrees < 0)
        {
            angleDegrees += 360;
        }
        
        float angleInRadians = angleDegrees * Mathf.Deg2Rad;
    
        // 0° points along +X and 90° along +Z in the horizontal plane.
        Vector3 newWindAddDir = new Vector3(
            Mathf.Cos(angleInRadians),
            0,        // 垂直风力保持0
            Mathf.Sin(angleInRadians)
        ).normalized;
    
        _droneController.windAddDir = newWindAddDir.normalized;
        _droneController.windSpeed = speed;
    }
    /// <summary>
    /// 设置风向
    /// </summary>
    /// <param name="angleDegrees"></param>
    public void SetWindDirectionAndSpeed(int angleDegrees)
    {
        if (_droneController == null)
        {
            Debug.LogError("DroneController is not initialized! Cannot set wind direction.");
            return;
        }
        
        angleDegrees %= 360;
        if (angleDegrees < 0)
        {
            angleDegrees += 360;
        }
        
        float angleInRadians = angleDegrees * Mathf.Deg2Rad;
    
        Vector3 newWindAddDir = new Vector3(
            Mathf.Cos(angleInRadians),
            0,        // 垂直风力保持0
            Mathf.Sin(angleInRadians)
        ).normalized;
    
        // Only the direction changes; windSpeed keeps its last value.
        _droneController.windAddDir = newWindAddDir.normalized;
    }

    /// <summary>
    /// When false, Update only steers the wind and never changes its speed.
    /// </summary>
    public bool isSpeed = true;
    public bool isRandomAngleDegrees;
}

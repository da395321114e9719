/*
 * Adds a speed-dependent drag force to the drone's rigidbody every physics step while the drone
 * moves faster than velocityThreshold and its YeDronePhysics reports an applied force above
 * dragThreshold. It also logs the velocity change per step as an acceleration.
 */
using LeafDronePhysics;
using UnityEngine;

public class DroneCustomDrag : MonoBehaviour
{
    public float baseDragCoefficient = 0.01f; // 基础阻力系数
    public float dragPower = 2f; // 指数型阻力的幂次
    public float velocityThreshold = 0.1f; // 速度阈值
    public float dragThreshold = 1f; // 阻力阈值
    private Rigidbody rb;
    public YeDronePhysics DronePhysics;
    private Vector3 lastSpeed;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        DronePhysics = GetComponent<YeDronePhysics>();
    }

    void FixedUpdate()
    {
        if (rb == null) return;

        Vector3 velocity = rb.velocity; // 获取当前速度
        // Finite-difference acceleration; on the first step lastSpeed is zero, so it equals the
        // whole velocity over one step.
        Vector3 a = (velocity - lastSpeed) / Time.fixedDeltaTime;
        Debug.LogWarning("AAAAA："+a);
        lastSpeed = velocity;
        float speed = velocity.magnitude; // 获取速度的大小
        
        // 只有当速度大于阈值时才施加阻力
        if (speed > velocityThreshold)
        {
            // 计算指数型阻力的大小
            float dragMagnitude = Mathf.Sign(speed) * Mathf.Pow(Mathf.Abs(speed), dragPower) * baseDragCoefficient;
            
            // 计算施加在无人机后端的力，方向与速度相反
            Vector3 dragForce = -velocity.normalized * dragMagnitude;
            
            if (DronePhysics.appliedForce.magnitude > dragThreshold)
            {
                // 施加自定义阻力
                rb.AddForce(dragForce, ForceMode.Force);
            }
        }
    }
}

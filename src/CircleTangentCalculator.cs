/*
 * Vector extension helpers used by the figure-eight checks: a horizontal tangent direction around
 * a circle center, the signed distance of a value outside a min–max range, and unsigned angles
 * between directions.
 */
using UnityEngine;

public static class CircleTangentCalculator
{
    /// <summary>
    /// 计算圆外一点到圆的切线方向向量
    /// </summary>
    /// <param name="externalPoint">圆外坐标点</param>
    /// <param name="circleCenter">圆心坐标</param>
    /// <param name="radius">圆半径</param>
    /// <returns>切线方向的归一化向量</returns>
    public static Vector3 GetNormalizedTangent(this Vector3 externalPoint, Vector3 circleCenter, float radius)
    {
        Vector3 center = circleCenter;
        Vector3 point = externalPoint;

        // Both points are flattened to the XZ plane so height differences do not tilt the result.
        center.y = 0;
        point.y = 0;
        
        // 计算圆心指向圆外点的向量
        Vector3 directionToPoint = point - center;
        
        // 归一化方向向量
        Vector3 normalizedDirection = directionToPoint.normalized;
        
        // 计算圆心到切点的向量
        Vector3 centerToTangentPoint = center + normalizedDirection * radius;
        
        // 计算切线方向
        Vector3 tangentDirection = Vector3.Cross(normalizedDirection,Vector3.up).normalized;
        
        // 绘制调试线
        Debug.DrawLine(center, centerToTangentPoint, Color.red);
        Debug.DrawLine(centerToTangentPoint, centerToTangentPoint + tangentDirection * 3f, Color.green);
        Debug.DrawLine(point,centerToTangentPoint,Color.blue);
        return tangentDirection;
    }
    
    /// <summary>
    /// 计算一个值到一个区间的误差
    /// 如果值在区间内，则返回0
    /// 如果小于区间，则返回负差值
    /// 如果大于区间，则返回正差值
    /// </summary>
    /// <param name="minMaxRange">值的区间</param>
    /// <param name="value">当前值</param>
    /// <returns>误差</returns>
    public static float CalculateRangeError(this Vector2 minMaxRange,float value)
    {
        // Expects x ≤ y. With range (2,5): value 1 returns -1, value 7 returns 2, value 3 returns
        // 0.
        float min = minMaxRange.x;
        float max = minMaxRange.y;
        
        if (value < min)
            return value - min;
        
        if (value > max)
            return value - max;
        
        return 0;
    }
    
    public static float GetAngle(this Vector3 v1, Vector3 v2)
    {
        v1 = v1.normalized; 
        v2 = v2.normalized;  

        // Vector3.Angle is unsigned, from 0 to 180 degrees.
        return Vector3.Angle(v1,v2);
    }
    
    public static float GetMinAngle(this Vector3 v1, Vector3 v2,Vector3 v3)
    {
        v1 = v1.normalized; 
        v2 = v2.normalized;  
        v3 = v3.normalized;   
        
        // Passing a vector and its negation as v2 and v3 ignores sense: 120° to v2 is 60° to -v2,
        // so the result is 60, and such a call stays within 0–90.
        return Mathf.Min(Vector3.Angle(v1,v2),Vector3.Angle(v1,v3));
    }
}

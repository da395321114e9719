/*
 * Measures how well a player flies a figure-eight around two circle centers, dotTranList[0] and
 * [1]. Each frame it takes the nearer center as the current loop and updates the height, heading
 * and horizontal-distance errors against that loop. OnStart must set player before Update runs,
 * and the list needs at least two entries.
 */
using System.Collections.Generic;
using UnityEngine;

public class FigureEightTrainingController : MonoBehaviour
{
    public Transform player;
    public List<Transform> dotTranList = new();
    public float normalSpeed = 15;
    public float radius = 6;
    
    [Header("Normal")]
    public Vector2 normalHeight;

    [Header("Error")] 
    public float errorAngle;
    public float errorHeight;
    public float errorSpeed;
    public float errorHorizontal;
    

    public bool isLeft;
    public bool forwardInverse;
    public bool isPM; //指南针反方向

    public void OnStart(Transform tran)
    {
        this.player = tran;
    }

    public void Update()
    {
        // Signed: negative below normalHeight.x, positive above normalHeight.y, zero inside.
        errorHeight = CircleTangentCalculator.CalculateRangeError(normalHeight, this.player.transform.position.y);
        
        var playerPos = player.position;
        playerPos.y = 0;
        var distanceA = Vector3.Distance(dotTranList[0].position,playerPos);
        var distanceB = Vector3.Distance(dotTranList[1].position,playerPos);
        
        var inversePlayerForward = forwardInverse ? (-player.forward).normalized : player.forward.normalized;
        inversePlayerForward = player.forward.normalized;
        inversePlayerForward.y = 0;


        // isLeft tracks whether the nearer center is dotTranList[0]; when the nearer center
        // changes, the flag flips and this frame's error update is skipped.
        if (distanceA < distanceB)
        {
            if (!isLeft)
            {
                isLeft = true;
                return;
            }
            
            
            Vector3 tangent = CircleTangentCalculator.GetNormalizedTangent(player.position, dotTranList[0].position, radius);
            errorAngle = CircleTangentCalculator.GetMinAngle(tangent, inversePlayerForward, -inversePlayerForward);
            // The heading error ignores the direction of travel along the tangent, so it stays
            // within 0–90°.
            errorAngle = CircleTangentCalculator.GetMinAngle(inversePlayerForward, tangent, -tangent);
            // Horizontal error is how far the flat position lies from 6 units of the center, e.g.
            // 8 units gives 2 and 4.5 gives 1.5.
            errorHorizontal = distanceA - 6;
            errorHorizontal = Mathf.Abs(errorHorizontal);
        }
        else
        {
            if (isLeft)
            {
                isLeft = false;
                return;
            }
            Vector3 tangent = CircleTangentCalculator.GetNormalizedTangent(player.position, dotTranList[1].position, radius);
            
            errorAngle = CircleTangentCalculator.GetMinAngle(tangent, inversePlayerForward, -inversePlayerForward);
            errorAngle = CircleTangentCalculator.GetMinAngle(inversePlayerForward, tangent, -tangent);
            errorHorizontal = distanceB - 6;
            errorHorizontal = Mathf.Abs(errorHorizontal);
        }
    }
}

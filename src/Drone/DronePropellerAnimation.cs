/*
 * Spins propeller transforms every frame: each PropellerAnimation group turns all of its
 * transforms by speed degrees around one local axis.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Drone
{
    [System.Serializable]
    public class PropellerAnimation
    {
        public List<Transform> propellers;
        public enum Axis { X, Y, Z }
        public Axis axis = Axis.Z;
        public float speed = 50f;
    }
    
    public class DronePropellerAnimation : MonoBehaviour
    {
        public List<PropellerAnimation> animations;

        void Update()
        {
            foreach (var anim in animations)
            {
                // 根据轴设定不同旋转
                int x = anim.axis == PropellerAnimation.Axis.X ? 1 : 0;
                int y = anim.axis == PropellerAnimation.Axis.Y ? 1 : 0;
                int z = anim.axis == PropellerAnimation.Axis.Z ? 1 : 0;
                // 对每个螺旋桨应用旋转动画
                foreach (var propeller in anim.propellers)
                {
                    // The rotation is applied per frame and not scaled by time, so the rate
                    // follows the frame rate. For example, speed 50 at 60 frames per second gives
                    // 3000 degrees per second.
                    propeller.Rotate(x * anim.speed, y * anim.speed, z * anim.speed);
                }
            }
        }
        
    }
}

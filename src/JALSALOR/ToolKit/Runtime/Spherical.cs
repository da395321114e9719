/*
 * Plain value type holding three floats named theta, phi and r.
 */
using UnityEngine;

namespace JALSALOR.ToolKit.Runtime
{
    public struct Spherical
    {
        public float theta;
        public float phi;
        public float r;
    }
}

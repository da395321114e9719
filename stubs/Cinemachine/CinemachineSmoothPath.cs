// Stand-in for Cinemachine's smooth path: waypoints in the path's local space, evaluated piecewise straight between them (path unit i is waypoint i).
using System;
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachinePathBase : MonoBehaviour
    {
        public enum PositionUnits { PathUnits, Distance, Normalized }
    }

    public class CinemachineSmoothPath : CinemachinePathBase
    {
        [Serializable]
        public struct Waypoint
        {
            public Vector3 position;
            public float roll;
        }

        public Waypoint[] m_Waypoints = new Waypoint[0];

        private float MaxUnit => Mathf.Max(0, m_Waypoints.Length - 1);

        private Vector3 World(int i) => transform.TransformPoint(m_Waypoints[i].position);

        /// <summary>
        /// Sums the straight world-space segments of this stub's polyline, rather than the curved
        /// length the real smooth path measures.
        /// </summary>
        public float PathLength
        {
            get
            {
                float length = 0;
                for (int i = 1; i < m_Waypoints.Length; i++) length += Vector3.Distance(World(i - 1), World(i));
                return length;
            }
        }

        /// <summary>Clamps a position to the path's range in the given units.</summary>
        public float StandardizeUnit(float pos, PositionUnits units) =>
            Mathf.Clamp(pos, 0, units == PositionUnits.PathUnits ? MaxUnit : units == PositionUnits.Normalized ? 1 : PathLength);

        public Vector3 EvaluatePositionAtUnit(float pos, PositionUnits units)
        {
            if (m_Waypoints.Length == 0) return transform.position;
            float u = ToPathUnits(pos, units);
            int i = Mathf.Min(Mathf.FloorToInt(u), m_Waypoints.Length - 1);
            return i + 1 < m_Waypoints.Length ? Vector3.Lerp(World(i), World(i + 1), u - i) : World(i);
        }

        /// <summary>Faces along the path at that point, rolled by the waypoints' roll.</summary>
        public Quaternion EvaluateOrientationAtUnit(float pos, PositionUnits units)
        {
            if (m_Waypoints.Length < 2) return transform.rotation;
            float u = ToPathUnits(pos, units);
            int i = Mathf.Min(Mathf.FloorToInt(u), m_Waypoints.Length - 2);
            float roll = Mathf.Lerp(m_Waypoints[i].roll, m_Waypoints[i + 1].roll, Mathf.Clamp01(u - i));
            // The heading is the segment's direction, constant along it and jumping at each
            // waypoint, whereas the real path turns with its curve's tangent.
            return Quaternion.LookRotation(World(i + 1) - World(i), transform.up) * Quaternion.Euler(0, 0, roll);
        }

        private float ToPathUnits(float pos, PositionUnits units)
        {
            pos = StandardizeUnit(pos, units);
            if (units == PositionUnits.PathUnits) return pos;
            float distance = units == PositionUnits.Normalized ? pos * PathLength : pos;
            for (int i = 1; i < m_Waypoints.Length; i++)
            {
                float segment = Vector3.Distance(World(i - 1), World(i));
                if (distance <= segment) return i - 1 + (segment > 0 ? distance / segment : 0);
                distance -= segment;
            }
            return MaxUnit;
        }
    }
}

/*
 * Keeps an ordered list of gates and the index of the next one. Each PassPoint reports entries
 * here. A forward entry into the expected gate advances the index, plays a sound, notifies
 * onPlayerPass listeners and moves the green highlight to the next gate. OnReset returns to gate
 * 0. SetupPathPoints places child gates on a Cinemachine smooth path and draws the path with the
 * LineRenderer.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using UnityEngine;
using UnityEngine.Events;

namespace Drone
{
    public class PassManager : MonoBehaviour
    {
        public int CurrIndex { get; private set; }

        public UnityAction<int, float> onPlayerPass;


        /// <summary>
        /// With 5 gates, IsOver turns true when CurrIndex reaches 5; an empty list is over from the
        /// start.
        /// </summary>
        public bool IsOver => CurrIndex > passPoints.Count - 1;

        public LineRenderer lineRenderer;
        public float linePointTimes = 1;
        public CinemachineSmoothPath smoothPath;
        public AudioClip passClip;
        public AudioClip overClip;
        public AudioSource audioSource;

        public List<PassPoint> passPoints;

        private void Start()
        {
            // Assigning rather than adding makes this manager the only listener of each point.
            foreach (var point in passPoints)
            {
                point.onPlayerPass = OnPlayerPass;
            }
        }

        public bool TryGetPoint(int index, out PassPoint passPoint)
        {
            if (index < 0 || index >= passPoints.Count)
            {
                passPoint = null;
                return false;
            }

            passPoint = passPoints[index];
            return true;
        }

        void OnPlayerPass(PassPoint passPoint, float angle)
        {
            if (!this.enabled)
                return;
            var passIndex = passPoints.IndexOf(passPoint);
            // Gates entered out of order, and entries against the gate's forward direction (a
            // negative value), are ignored, so a gate cannot be skipped or flown backwards.
            if (passIndex != CurrIndex || angle < 0)
                return;
            CurrIndex += 1;
            // The last gate plays the finish clip; the others play the pass clip.
            if (IsOver)
            {
                audioSource.clip = overClip;
                audioSource.Play();
            }
            else
            {
                audioSource.clip = passClip;
                audioSource.Play();
            }

            // Listeners get the index of the gate just passed, while CurrIndex already points at
            // the next one.
            onPlayerPass?.Invoke(passIndex, angle);
            AlertPoint(CurrIndex);
        }

        void AlertPoint(int index)
        {
            // Only the gate at index turns green. After the last gate, index equals the count and
            // every gate turns red.
            for (int i = 0; i < passPoints.Count; i++)
            {
                passPoints[i].IsHighLight = i == index;
            }
        }

        public void OnReset()
        {
            CurrIndex = 0;
            AlertPoint(CurrIndex);
        }


        public void SetupPathPoints()
        {
            passPoints = GetComponentsInChildren<PassPoint>(false).ToList();
            // Child i is moved onto waypoint i, so the transform needs at least as many children
            // as the path has waypoints, in the same order.
            for (int i = 0; i < smoothPath.m_Waypoints.Length; i++)
            {
                Transform _point = transform.GetChild(i);
                float distanceTime = smoothPath.StandardizeUnit(i, CinemachinePathBase.PositionUnits.PathUnits);
                // 通过折线路对象 获取传入参数值【时间】返回当前 Hermite Splint Interpolation】 点的坐标
                Vector3 pos = smoothPath.EvaluatePositionAtUnit(distanceTime,
                    CinemachinePathBase.PositionUnits.PathUnits);
                Quaternion rot = smoothPath.EvaluateOrientationAtUnit(distanceTime,
                    CinemachinePathBase.PositionUnits.PathUnits);

                _point.position = pos;
                _point.rotation = rot;
            }

            // 得到 LineRenderer 数量
            int lrCount = Mathf.CeilToInt(smoothPath.PathLength * linePointTimes);
            // 定义数组
            Vector3[] lrPos = new Vector3[lrCount];
            // Samples are spread evenly over the normalized path. With PathLength 200 and
            // linePointTimes 1 there are 200 points, point i sits at i / 199, and the first and
            // last points land on the path ends.
            for (int i = 0; i < lrCount; i++)
            {
                // 计算时间
                float lineTime = (float)i / (lrCount - 1);
                // 计算：传入时间的 CM值
                float distanceTime = smoothPath.StandardizeUnit(lineTime, CinemachinePathBase.PositionUnits.Normalized);
                // 通过折线路对象 获取传入参数值【时间】返回当前 Hermite Splint Interpolation】 点的坐标
                lrPos[i] = smoothPath.EvaluatePositionAtUnit(distanceTime,
                    CinemachinePathBase.PositionUnits.Normalized);
            }

            // 给 LineRenderer 设置相关属性
            lineRenderer.positionCount = lrCount;
            lineRenderer.SetPositions(lrPos);
        }
    }
}

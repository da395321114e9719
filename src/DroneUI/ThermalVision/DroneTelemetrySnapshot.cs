namespace DroneUI.ThermalVision
{
    /// <summary>
    /// 无人机遥测的单帧快照：航向、水平与垂直速度、中心测距和离地高度。
    /// The default value is "no sample": zero speeds and no target or ground hit.
    /// </summary>
    public readonly struct DroneTelemetrySnapshot
    {
        public DroneTelemetrySnapshot(
            float headingDegrees,
            float horizontalSpeedMetersPerSecond,
            float verticalSpeedMetersPerSecond,
            bool hasTargetDistance,
            float targetDistanceMeters,
            bool hasAgl,
            float aglMeters)
        {
            HeadingDegrees = headingDegrees;
            HorizontalSpeedMetersPerSecond = horizontalSpeedMetersPerSecond;
            VerticalSpeedMetersPerSecond = verticalSpeedMetersPerSecond;
            HasTargetDistance = hasTargetDistance;
            TargetDistanceMeters = targetDistanceMeters;
            HasAgl = hasAgl;
            AglMeters = aglMeters;
        }

        /// <summary>
        /// Clockwise from world +Z (north), in [0, 360).
        /// </summary>
        public float HeadingDegrees { get; }

        public float HorizontalSpeedMetersPerSecond { get; }

        /// <summary>
        /// Positive while climbing.
        /// </summary>
        public float VerticalSpeedMetersPerSecond { get; }

        public bool HasTargetDistance { get; }

        /// <summary>
        /// 0 when HasTargetDistance is false.
        /// </summary>
        public float TargetDistanceMeters { get; }

        public bool HasAgl { get; }

        /// <summary>
        /// 0 when HasAgl is false.
        /// </summary>
        public float AglMeters { get; }
    }
}

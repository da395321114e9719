/*
 * Holds a fixed table of three theory licence exam profiles: question count, duration, pass mark
 * and whether an oral exam is required. Get looks a type up and falls back to the first entry, and
 * GetAll hands out a copy of the table.
 */
using System;

namespace DroneUI.QuestionBank
{
    public struct TheoryLicenseProfile
    {
        public TheoryLicenseProfile(
            TheoryLicenseType type,
            string displayName,
            int questionCount,
            int durationMinutes,
            int passingScorePercent,
            bool oralExamRequired)
        {
            Type = type;
            // A null display name becomes empty, so callers never have to null-check it.
            DisplayName = displayName ?? string.Empty;
            QuestionCount = questionCount;
            DurationMinutes = durationMinutes;
            PassingScorePercent = passingScorePercent;
            OralExamRequired = oralExamRequired;
        }

        public TheoryLicenseType Type { get; }
        public string DisplayName { get; }
        public int QuestionCount { get; }
        public int DurationMinutes { get; }
        public int PassingScorePercent { get; }
        public bool OralExamRequired { get; }
    }

    public static class TheoryLicenseProfiles
    {
        private static readonly TheoryLicenseProfile[] Profiles =
        {
            new TheoryLicenseProfile(TheoryLicenseType.Instructor, "教员", 40, 60, 80, true),
            new TheoryLicenseProfile(TheoryLicenseType.BeyondVisualLinePilot, "超视距驾驶员（机长）", 100, 120, 80, false),
            new TheoryLicenseProfile(TheoryLicenseType.VisualLinePilot, "视距内驾驶员", 100, 120, 70, false)
        };

        /// <summary>
        /// The instructor profile, because it is the first entry in the table.
        /// </summary>
        public static TheoryLicenseProfile Default => Profiles[0];

        public static TheoryLicenseProfile Get(TheoryLicenseType type)
        {
            for (var index = 0; index < Profiles.Length; index++)
            {
                if (Profiles[index].Type == type)
                {
                    return Profiles[index];
                }
            }

            // An unknown type returns the instructor profile rather than failing.
            return Default;
        }

        public static TheoryLicenseProfile[] GetAll()
        {
            // Clone gives the caller its own array. Because the elements are structs with get-only
            // properties, changing the returned array leaves the table unchanged.
            return (TheoryLicenseProfile[])Profiles.Clone();
        }
    }
}

using System;
using System.Text.RegularExpressions;

namespace BrinoRix.Services
{
    /// <summary>
    /// Version checks for files written by older versions of the program.
    /// </summary>
    public static class MigrationService
    {
        /// <summary>
        /// True when the "Version: a.b.c" in the line is older than major.minor.patch. A line that
        /// holds no such version counts as older.
        /// </summary>
        public static bool IsLessThanVersion(string line, int major, int minor, int patch)
        {
            Match match = Regex.Match(line, @"Version:\s*(\d+)\.(\d+)\.(\d+)");
            if (!match.Success)
            {
                return true;
            }
            Version version = new Version(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value));
            return version < new Version(major, minor, patch);
        }
    }
}

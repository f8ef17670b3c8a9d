/*
 * Turns a dotted version such as 1.0.2.15 into one number for comparing with the integer version
 * the update server returns. Each of up to four parts takes two decimal digits, so 1.0.2.15 gives
 * 1000215 and a later version always gives a larger number.
 */
using System;

namespace Common.Utils
{
    public static class VersionUtils
    {
        public static int VersionFromDotted(string version)
        {
            string[] parts = version.Split('.');
            int result = 0;
            for (int i = 0; i < 4; i++)
            {
                result = result * 100 + (i < parts.Length ? Convert.ToInt32(parts[i]) : 0);
            }
            return result;
        }
    }
}

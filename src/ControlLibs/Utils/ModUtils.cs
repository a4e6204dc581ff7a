/*
 * Extension methods that turn a column value into an int, long, decimal or string, treating null
 * and DBNull as 0 or "". For the numbers, a blank or all-space string also gives 0. Parsing uses
 * the invariant culture, so "1.5" reads as 1.5 on any machine.
 */
using System;
using System.Globalization;

namespace ControlLibs.Utils
{
    /// <summary>Reads a database value as a number or a string: null or DBNull gives 0 or "".</summary>
    public static class ModUtils
    {
        public static int GetFieldForInt(this object o)
        {
            return IsEmpty(o) ? 0 : Convert.ToInt32(o, CultureInfo.InvariantCulture);
        }

        public static long GetFieldForLong(this object o)
        {
            return IsEmpty(o) ? 0 : Convert.ToInt64(o, CultureInfo.InvariantCulture);
        }

        public static decimal GetFieldForNum(this object o)
        {
            return IsEmpty(o) ? 0 : Convert.ToDecimal(o, CultureInfo.InvariantCulture);
        }

        public static string GetFieldForString(this object o)
        {
            return o == null || o is DBNull ? "" : o.ToString();
        }

        private static bool IsEmpty(object o)
        {
            return o == null || o is DBNull || (o is string s && s.Trim() == "");
        }
    }
}

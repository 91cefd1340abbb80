/*
 * Parses strings into values with a fallback. Each method returns the parsed value on success and
 * the caller's default when the input is null, empty or cannot be parsed, so bad text gives the
 * default instead of an exception.
 */
using System;

namespace FastOSAPIModule.Base
{
    public class ToObj
    {
        public static DateTime GetDateTime(string inputStr, DateTime defaultValue)
        {
            var ret = defaultValue;
            // TryParse overwrites ret even when it fails, which is why defaultValue is returned
            // explicitly below rather than ret.
            if (DateTime.TryParse(inputStr, out ret))
            {
                return ret;
            }
          
            return defaultValue;
        }
        public static decimal GetDecimal(string inputStr, decimal defaultValue = 0M)
        {
            var ret = defaultValue;
            // Separators and number style follow the current culture, so the same text can parse
            // differently on machines set to different cultures.
            if (decimal.TryParse(inputStr, out ret))
            {
                return ret;
            }

            return defaultValue;
        }

        public static double GetDouble(string inputStr, double defaultValue)
        {
            var ret = defaultValue;
            if (double.TryParse(inputStr, out ret))
            {
                return ret;
            }
            return defaultValue;
        }
        
        public static float GetFloat(string inputStr, float defaultValue = 0)
        {
            var ret = defaultValue;
            if (float.TryParse(inputStr, out ret))
            {
                return ret;
            }
            return defaultValue;
        }

        public static long GetInt64(string inputStr, long defaultValue = 0)
        {
            var ret = defaultValue;
            // E.g. "1800" gives 1800, while "1.8e3", "" or null give defaultValue, which is 0
            // unless one is passed.
            if (long.TryParse(inputStr, out ret))
            {
                return ret;
            }
            return defaultValue;
        }

        public static UInt64 GetUInt64(string inputStr, UInt64 defaultValue)
        {
            var ret = defaultValue;
            if (UInt64.TryParse(inputStr, out ret))
            {
                return ret;
            }
            return defaultValue;
        }

        public static string GetString (string inputStr, string defaultValue)
        {
                // Only null and empty fall back; text of only spaces is returned as is.
                if (string.IsNullOrEmpty(inputStr))
                {
                    return defaultValue;
                }
                return inputStr;
        }

        public static  int GetInt32(string inputStr, int defaultValue = 0)
        {
            var ret = defaultValue;
            if (int.TryParse(inputStr, out ret))
            {
                return ret;
            }
            return defaultValue;
        }
        public static short GetInt16(string inputStr, short defaultValue)
        {
            var ret = defaultValue;
            if (Int16.TryParse(inputStr, out ret))
            {
                return ret;
            }
            return defaultValue;
        }

        public static bool Getbool(string inputStr, bool defaultValue)
        {
            var ret = defaultValue;
            // bool.TryParse ignores case, so "TRUE" parses, while "1" or "yes" return
            // defaultValue.
            if (bool.TryParse(inputStr, out ret))
            {
                return ret;
            }
            return defaultValue;
        }
    
    }
}

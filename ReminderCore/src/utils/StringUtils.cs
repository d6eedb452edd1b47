/*
 * Removes a suffix repeatedly from the end of a string, e.g. TrimLastSymbols("a//", "/") gives
 * "a"; null or empty input is returned as is.
 */
using System;

namespace ReminderCore.utils
{
    public class StringUtils
    {
        public static String TrimLastSymbols(String value, String symbols)
        {
            String result = value;
            if (!String.IsNullOrEmpty(value))
            {
                while (result.Length > 0 && result.LastIndexOf(symbols) >= 0 && result.LastIndexOf(symbols) + symbols.Length == result.Length)
                {
                    result = result.Substring(0, result.LastIndexOf(symbols));
                }
            }
            return result;
        }
    }
}

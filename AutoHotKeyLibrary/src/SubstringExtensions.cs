/*
 * Extension methods that cut a string around marker substrings, returning an empty string instead
 * of throwing when a marker is absent or nothing lies between the markers.
 */
using System;

namespace AutoHotKeyLibrary
{
    public static class SubstringExtensions
    {
        /// <summary>
        /// Uses the first a and the last b: for x[ab]y] with markers [ and ], the result is ab]y.
        /// </summary>
        public static string Between(this string value, string a, string b)
        {
            int posA = value.IndexOf(a);
            int posB = value.LastIndexOf(b);
            if (posA == -1)
            {
                return "";
            }
            if (posB == -1)
            {
                return "";
            }
            int adjustedPosA = posA + a.Length;
            if (adjustedPosA >= posB)
            {
                return "";
            }
            return value.Substring(adjustedPosA, posB - adjustedPosA);
        }

        public static string Before(this string value, string a)
        {
            int posA = value.IndexOf(a);
            if (posA == -1)
            {
                return "";
            }
            return value.Substring(0, posA);
        }

        /// <summary>
        /// Uses the last occurrence of a, so "k=1&amp;k=2".After("k=") gives 2.
        /// </summary>
        public static string After(this string value, string a)
        {
            int posA = value.LastIndexOf(a);
            if (posA == -1)
            {
                return "";
            }
            int adjustedPosA = posA + a.Length;
            if (adjustedPosA >= value.Length)
            {
                return "";
            }
            return value.Substring(adjustedPosA);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections;

namespace DalneTec.Common
{
    public class AlphaNumericComparer : IComparer<string>
    {
        /// <summary>
        /// Compare two strings numerically.
        /// </summary>
        public static int CompareStrings(string s1, string s2)
        {
            // Splits both strings into runs of digits and non-digits and compares them run by run.
            // Numbers compare by value, so "item2" sorts before "item10".
            int len1 = s1.Length;
            int len2 = s2.Length;
            int marker1 = 0;
            int marker2 = 0;
 
            // Walk through two the strings with two markers.
            while (marker1 < len1 && marker2 < len2)
            {
                char ch1 = s1[marker1];
                char ch2 = s2[marker2];
     
                // Some buffers we can build up characters in for each chunk.
                char[] space1 = new char[len1];
                int loc1 = 0;
                char[] space2 = new char[len2];
                int loc2 = 0;
     
                // Walk through all following characters that are digits or
                // characters in BOTH strings starting at the appropriate marker.
                // Collect char arrays.
                do
                {
                    space1[loc1++] = ch1;
                    marker1++;
                    if (marker1 >= len1)
                        break;
                    ch1 = s1[marker1];
                } while (char.IsDigit(ch1) == char.IsDigit(space1[0]));
        
                do
                {
                    space2[loc2++] = ch2;
                    marker2++;
                    if (marker2 >= len2)
                        break;
                    ch2 = s2[marker2];
                } while (char.IsDigit(ch2) == char.IsDigit(space2[0]));
         
                // If we have collected numbers, compare them numerically.
                // Otherwise, if we have strings, compare them alphabetically.
                string str1 = new string(space1);
                string str2 = new string(space2);
         
                int result;
        
                if (char.IsDigit(space1[0]) && char.IsDigit(space2[0]))
                {
                    // Digit runs are compared by length without leading zeros, then digit by digit, so any length works.
                    string thisNumericChunk = new string(space1, 0, loc1).TrimStart('0');
                    string thatNumericChunk = new string(space2, 0, loc2).TrimStart('0');
                    result = thisNumericChunk.Length != thatNumericChunk.Length
                        ? thisNumericChunk.Length.CompareTo(thatNumericChunk.Length)
                        : string.CompareOrdinal(thisNumericChunk, thatNumericChunk);
                }
                else
                {
                    // Uses culture-sensitive ordinal-free string comparison.
                    result = str1.CompareTo(str2);
                }
        
                if (result != 0)
                    return result;
            }
            // When all compared chunks are equal, the shorter string sorts first. For example,
            // "a1" sorts before "a1b".
            return len1 - len2;
        }
        /// <summary>
        /// Compare two strings numerically.
        /// </summary>
        public int Compare(string s1, string s2)
        {
            return CompareStrings(s1, s2);
        }
    }
}

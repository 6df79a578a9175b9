using System;


namespace Welnomex.SpeechScoring.TextAudio
{
    /// <summary>
    /// Provides extension methodes for class <see cref="String"/>.
    /// </summary>
    public static class StringExtension
    {
        /// <summary>
        /// Replace the first occurrence of a char or a string within a given char or string by a given replacement. 
        /// </summary>
        /// <param name="source">The char or string to search first occurence of <paramref name="find"/></param>
        /// <param name="find">The first char or string to search of within <paramref name="source"/></param>
        /// <param name="replace">The char or string to replace occurences with within <paramref name="source"/> if found</param>
        public static String replaceFirst(this String source, String find, String replace)
        {
            // IndexOf(String) compares using the current culture. An empty find is found at 0, so
            // replace is prepended.
            int location = source.IndexOf(find);
            // Only the first match is replaced, and a miss returns source itself. Example:
            // "abcabc" with find "bc" and replace "X" gives location 1 and the result "aXabc".
            return location < 0 ? source : source.Substring(0, location) + replace + source.Substring(location + find.Length);
        }
    }
}

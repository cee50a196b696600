/*
 * Picks a font size for card text from its total length and, in some variants, its longest word.
 * There are separate size tables for a generic layout, for iOS, and for the smallest iOS device.
 * Every size method returns DefaultTextSize (17) for null or empty text. The word helpers split on
 * spaces only and drop empty entries, so tabs and newlines stay inside words.
 */
using System;
using System.Linq;

namespace NorlaTia
{
    public class CardsUIHelper
    {
        /// <summary>
        /// Each size method returns this for null or empty text. Because it is a mutable static,
        /// changing it affects all of them.
        /// </summary>
        private static int DefaultTextSize = 17;

        /// <summary>
        /// Uses three bands by character count: up to 48 gives 26, 49 to 90 gives 17, and longer
        /// gives 13. For example, a 60-character text returns 17.
        /// </summary>
        public static int GetCardTextSize(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return DefaultTextSize;
            }

            int labelfontsize = 0;

            int charlen = text.Length;
            if (charlen <= 48)
            {
                labelfontsize = 26;
            }
            else if (charlen >= 49 && charlen <= 90)
            {
                labelfontsize = 17;
            }
            else
            {
                labelfontsize = 13;
            }
          
            return labelfontsize;
        }

        /// <summary>
        /// Only the length decides the result here, because both branches of each word test give
        /// the same size. Up to 60 characters gives 40, below 80 gives 36, and anything longer
        /// gives 30.
        /// </summary>
        public static int GetTextSize(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return DefaultTextSize;
            }
            int length = 17;

            int longestLength = GetLargestWordLength(text);

            int charlen = text.Length;
            if (charlen <= 60)
            {
                if (longestLength < 12)
                {
                    length = 40;
                }
                else
                {
                    length = 40;
                }
            }
            else if (charlen < 80)
            {
                if (longestLength < 14)
                {
                    length = 36;
                }
                else
                {
                    length = 36;
                }

            }
            else if (charlen < 100)
            {
                length = 30;
            }
            else
            {
                length = 30;
            }

            return length;
        }

        /// <summary>
        /// Like GetTextSize, but a text of 60 characters or fewer with a word of 12 or more
        /// characters drops to 36, and long texts step down to 32 then 28.
        /// </summary>
        public static int GetTextSize_iOS(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return DefaultTextSize;
            }
            int length = 17;

            int longestLength = GetLargestWordLength(text);

            int charlen = text.Length;
            // For example, 50 characters with a 13-letter word gives 36, while 50 characters of
            // short words gives 40. At 90 characters the result is 32, and at 120 it is 28.
            if (charlen <= 60)
            {
                if (longestLength < 12)
                {
                    length = 40;
                }
                else
                {
                    length = 36;
                }
            }
            else if (charlen < 80)
            {
                if (longestLength < 14)
                {
                    length = 36;
                }
                else
                {
                    length = 36;
                }

            }
            else if (charlen < 100)
            {
                length = 32;
            }
            else
            {
                length = 28;
            }
            return length;
        }

        /// <summary>
        /// Follows the same bands as GetTextSize_iOS, scaled down. Up to 60 characters gives 30, or
        /// 27 with a word of 12 or more characters. Below 80 gives 27, below 100 gives 24, and
        /// anything longer gives 22.
        /// </summary>
        public static int GetTextSize_iOS_SmallestDevice(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return DefaultTextSize;
            }
            int length = 17;

            int longestLength = GetLargestWordLength(text);

            int charlen = text.Length;
            if (charlen <= 60)
            {
                if (longestLength < 12)
                {
                    length = 30;
                }
                else
                {
                    length = 27;
                }
            }
            else if (charlen < 80)
            {
                if (longestLength < 14)
                {
                    length = 27;
                }
                else
                {
                    length = 27;
                }

            }
            else if (charlen < 100)
            {
                length = 24;
            }
            else
            {
                length = 22;
            }
            return length;
        }

        /// <summary>
        /// Returns 0 when GetWordsList gives null (null or empty input). Whitespace-only input
        /// splits to an empty array and also gives 0.
        /// </summary>
        public static int GetLargestWordLength(string s)
        {
            string[] words = GetWordsList(s);
            int length = 0;
            if (words != null && words.Length > 0)
            {
                length = words.OrderByDescending(n => n.Length).First().Length;
            }
            return length;
        }

        /// <summary>
        /// When several words share the longest length, the first in text order wins, because
        /// OrderByDescending is a stable sort.
        /// </summary>
        public static string GetLongestWord(string s)
        {
            string[] words = GetWordsList(s);
            string result = string.Empty;
            if (words != null && words.Length > 0)
            {
                result = words.OrderByDescending(n => n.Length).First();
            }
            return result;
        }

        /// <summary>
        /// Returns null, not an empty array, for null or empty input, so callers must check before
        /// using the result.
        /// </summary>
        public static string[] GetWordsList(string s)
        {
            string[] words = null;
            if (string.IsNullOrEmpty(s))
            {
                return words;
            }

            words = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return words;
        }

        /// <summary>
        /// Counts the same space-separated words as GetWordsList, but returns 0 instead of null for
        /// null or empty input. For example, "a  b" counts 2.
        /// </summary>
        public static int GetNoOfWords(string s)
        {
            int length = 0;
            if (string.IsNullOrEmpty(s))
            {
                return length;
            }

            string[] words = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return words.Length;
        }
    }
}

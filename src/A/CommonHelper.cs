/*
 * Static helpers for the device code: splitting slash-separated paths, cutting text between two
 * markers, a time-expiry check, reading a file into bytes, a byte-pattern search, and random
 * values seeded from a new GUID. SearchKeyword, IsExpired and ReadFile catch exceptions, log them
 * through JKN.I at MKN.Error, and return a fallback instead of throwing. The last four methods
 * only forward to other helpers. The only shared state is the letters field, which RandomLetters
 * reads.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using CleanWipe;
namespace A
{
    internal static class CommonHelper
    {
        /// <summary>
        /// Only '/' separates parts; a path that ends in '/' or has no '/' gives an empty string.
        /// Example: "a/b/c.txt" gives "a/b", and "/c" gives an empty string.
        /// </summary>
        public static string GetParentPath(string path)
        {
            string parent = string.Empty;
            if(!string.IsNullOrEmpty(path))
            {
                if(path[path.Length - 1] != '/')
                {
                    int index = path.LastIndexOf('/');
                    if(index >= 0)
                    {
                        parent = path.Substring(0, index);
                    }
                }
            }
            return parent;
        }

        /// <summary>
        /// Same rules as GetParentPath: "a/b/c.txt" gives "c.txt", but "c.txt" with no slash gives
        /// an empty string rather than the whole name.
        /// </summary>
        public static string GetFileName(string path)
        {
            string name = string.Empty;
            if(!string.IsNullOrEmpty(path))
            {
                if(path[path.Length - 1] != '/')
                {
                    int index = path.LastIndexOf('/');
                    if(index >= 0)
                    {
                        name = path.Substring(index + 1);
                    }
                }
            }
            return name;
        }

        /// <summary>
        /// Returns the text between the first startKey and the next endKey after it, or an empty
        /// string when startKey is absent. Exceptions, including those from a null argument, are
        /// logged and also give an empty string.
        /// </summary>
        public static string SearchKeyword(string text, string startKey, string endKey)
        {
            string keyword = string.Empty;
            try
            {
                // A fixed prefix string is removed from the whole text first, so all positions
                // below refer to the stripped text.
                text = text.Replace("phone_number = '", string.Empty);
                int start = text.IndexOf(startKey);
                if(start < 0)
                {
                    keyword = string.Empty;
                }
                else
                {
                    string rest = text.Substring(start);
                    // endKey is searched from start onward. Example: text "x[ab]y" with keys "["
                    // and "]" gives start 1, end 4, length 4-1-1 = 2, keyword "ab". A missing
                    // endKey makes length negative, Substring throws, and the catch returns an
                    // empty string.
                    int end = start + rest.IndexOf(endKey);
                    int length = end - start - startKey.Length;
                    // Handles a startKey that ends the text, where there is nothing left to cut.
                    if(start + startKey.Length >= text.Length)
                    {
                        keyword = string.Empty;
                    }
                    else
                    {
                        keyword = text.Substring(start + startKey.Length, length);
                    }
                }
            }
            catch(Exception ex)
            {
                keyword = string.Empty;
                JKN.I(text + "action SearchKeywordFromFile catch an error:" + ex.Message, MKN.Error);
            }
            return keyword;
        }

        /// <summary>
        /// Compares local DateTime.Now with start plus the span. Example: start 10:00 with 0 days,
        /// 1 hour, 30 minutes and 0 seconds is expired from just after 11:30. If building or adding
        /// the span throws, the result is false.
        /// </summary>
        public static bool IsExpired(DateTime start, int days, int hours, int minutes, int seconds)
        {
            bool expired = true;
            try
            {
                TimeSpan span = new TimeSpan(days, hours, minutes, seconds);
                bool passed;
                if(DateTime.Now > start + span)
                {
                    passed = true;
                }
                else
                {
                    passed = false;
                }
                expired = passed;
            }
            catch(Exception ex)
            {
                JKN.I(StringConcat2.Concat("date time compare error:", ex.Message), MKN.Error);
                expired = false;
            }
            return expired;
        }

        /// <summary>
        /// Reads the whole file with a single Read sized from FileInfo.Length. A missing file or
        /// any exception returns false, and data stays null when the file is missing.
        /// </summary>
        public static bool ReadFile(string path, out byte[] data)
        {
            bool result = true;
            data = null;
            try
            {
                if(!File.Exists(path))
                {
                    JKN.I(StringConcat2.Concat(path, "file not exist"), MKN.Error);
                    return false;
                }
                FileInfo info = new FileInfo(path);
                data = YEX.I((int)info.Length);
                FileStream stream = new FileStream(path, FileMode.Open);
                stream.Read(data, 0, (int)info.Length);
                stream.Close();
            }
            catch(Exception ex)
            {
                JKN.I(StringConcat2.Concat("read File error:", ex.Message), MKN.Error);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Simple search that returns the first index at or after start where pattern matches, or
        /// -1. The loop stops once fewer than pattern.Length bytes remain; with a source of 10
        /// bytes and a pattern of 3, the last position tried is 7.
        /// </summary>
        public static int IndexOf(byte[] source, byte[] pattern, int start)
        {
            for(int position = start; position < source.Length; position++)
            {
                if(position + pattern.Length <= source.Length)
                {
                    int i = 0;
                    while(i < pattern.Length)
                    {
                        if(source[position + i] != pattern[i])
                        {
                            break;
                        }
                        i++;
                    }
                    if(i == pattern.Length)
                    {
                        return position;
                    }
                }
                else
                {
                    break;
                }
            }
            return -1;
        }

        /// <summary>
        /// Case-sensitive substring test; null or empty text gives false.
        /// </summary>
        public static bool IsNotHomeScreen(string text)
        {
            if(!string.IsNullOrEmpty(text))
            {
                if(text.Contains("Not HomeScreen"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Picks four characters from letters at indices 0 to 24, because Random.Next excludes its
        /// upper bound of 25.
        /// </summary>
        public static string RandomLetters()
        {
            StringBuilder builder = new StringBuilder(4);
            // Seeding from a new GUID's hash keeps calls made in quick succession from repeating
            // one sequence, as a time-based seed can.
            Random random = new Random(Guid.NewGuid().GetHashCode());
            for(int i = 0; i < 4; i++)
            {
                int index = random.Next(0, 25);
                builder.Insert(i, (char)CommonHelper.letters.GetValue(index));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Each of eight rounds adds a byte from 0 to 255 and then shifts left 8 bits. The first
        /// byte is shifted out of the 64 bits, and the low 8 bits always end up zero.
        /// </summary>
        public static long RandomLong()
        {
            Guid guid = Guid.NewGuid();
            Random random = new Random(guid.GetHashCode());
            long value = 0L;
            for(int i = 0; i < 8; i++)
            {
                value += (long)(random.Next(2147483647) % 256);
                value <<= 8;
            }
            return value;
        }

        /// <summary>
        /// Same scheme over four rounds in 32 bits: the low byte is always zero, and the top bit
        /// can make the result negative.
        /// </summary>
        public static int RandomInt()
        {
            Guid guid = Guid.NewGuid();
            Random random = new Random(guid.GetHashCode());
            int value = 0;
            for(int i = 0; i < 4; i++)
            {
                value += random.Next(2147483647) % 256;
                value <<= 8;
            }
            return value;
        }

        /// <summary>
        /// Gives "+" followed by two digits from 00 to 98, since Next(0, 99) excludes 99. Example:
        /// 7 gives "+07" and 42 gives "+42".
        /// </summary>
        public static string RandomOffset()
        {
            string offset;
            int number = new Random(Guid.NewGuid().GetHashCode()).Next(0, 99);
            if(number >= 10)
            {
                offset = StringConcat2.Concat("+", number.ToString());
            }
            else
            {
                offset = StringConcat2.Concat("+0", number.ToString());
            }
            return offset;
        }

        /// <summary>
        /// Same format, but the draw from 0 to 98 is reduced modulo modulus first. Example: modulus
        /// 24 and a draw of 50 give "+02". A modulus of 0 throws DivideByZeroException.
        /// </summary>
        public static string RandomOffset(int modulus)
        {
            string offset;
            int number = new Random(Guid.NewGuid().GetHashCode()).Next(0, 99);
            number %= modulus;
            if(number < 10)
            {
                offset = StringConcat2.Concat("+0", number.ToString());
            }
            else
            {
                offset = StringConcat2.Concat("+", number.ToString());
            }
            return offset;
        }

        /// <summary>
        /// ConvertUnicode, ConvertText, Combine and Apply forward to NEN, KEN and FYN and return
        /// those calls' results unchanged.
        /// </summary>
        public static string ConvertUnicode(string text)
        {
            return NEN.Z(text, Encoding.Unicode, true);
        }

        public static string ConvertText(string text)
        {
            return NEN.Z(text);
        }

        public static string Combine(string first, string second)
        {
            return KEN.DL(first, second);
        }

        public static void Apply(string path)
        {
            FYN.I(path, 1);
        }

        /// <summary>
        /// Read by RandomLetters through GetValue, so it must hold at least 25 entries for indices
        /// up to 24.
        /// </summary>
        private static char[] letters;

    }
}

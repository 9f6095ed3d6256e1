/*
 * Static helpers used by device code: splitting text on '/' and on marker strings, a time-window
 * test, whole-file reading, byte-pattern search, and random names and numbers seeded from a new
 * Guid. Most catch their own errors, pass a message to VPK.I and return an empty, false or null
 * result. The last few only forward to other classes.
 */
using System;
using System.Text;
using System.IO;


namespace A
{
    /// <summary>
    /// 提供常用的Device共用方法
    /// </summary>
    internal static class KTJ
    {
        ///随机字母表
        private static char[] constant = "abcdefghijklmnopqrstuvwxyz".ToCharArray();

        /// <summary>
        /// 得到指定路径的目录名
        /// </summary>
        /// <param name="path">指定的路径</param>
        /// <returns>目录名</returns>
        public static String AddressTraceDir(String path)
        {
            // "/a/b/c.txt" gives "/a/b". Null, empty, a path ending in '/', a path without '/',
            // and "/c" (slash at index 0) all give an empty string.
            string result = string.Empty;
            if (!string.IsNullOrEmpty(path))
            {
                if (path[path.Length - 1] != '/')
                {
                    int lastIndex = path.LastIndexOf('/');
                    if (lastIndex >= 0)
                    {
                        result = path.Substring(0, lastIndex);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 得到指定路径的文件名
        /// </summary>
        /// <param name="path">指定的路径</param>
        /// <returns>文件名</returns>
        public static String AddressTraceFile(String path)
        {
            // "/a/b/c.txt" gives "c.txt". The inputs that make AddressTraceDir empty also give an
            // empty string here, except "/c", which yields "c".
            string result = string.Empty;
            if (!string.IsNullOrEmpty(path))
            {
                if (path[path.Length - 1] != '/')
                {
                    int lastIndex = path.LastIndexOf('/');
                    if (lastIndex >= 0)
                    {
                        result = path.Substring(lastIndex + 1);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 在指定的字符串中间查找指定值
        /// </summary>
        /// <param name="search">指定的字符串</param>
        /// <param name="start">开始字符串</param>
        /// <param name="end">介绍字符串</param>
        /// <returns></returns>
        public static String TraceString(String search, String start, String end)
        {
            string traceString = string.Empty;
            try
            {
                // Every occurrence of QUJ.JCJ is removed before searching, so marker positions
                // refer to the stripped text.
                search = search.Replace(QUJ.JCJ, string.Empty);
                int index = search.IndexOf(start);

                ///未提取到
                if (index < 0)
                {
                    traceString = string.Empty;
                    return traceString;
                }
                ///截掉后半部分
                int index2 = search.IndexOf(end, index + start.Length);

                // Example: search "a[x]b", start "[", end "]" gives index 1, index2 3 and length 3
                // - 1 - 1 = 1, so the result is "x". When end is missing, index2 is -1 and the
                // length is negative; Substring throws and the catch returns an empty string.
                int traceLength = index2 - index - start.Length;
                // A start marker that ends exactly at the end of the text leaves nothing to
                // extract, so the result is empty without calling Substring.
                if (index + start.Length >= search.Length)
                {
                    traceString = string.Empty;
                }
                else
                {
                    traceString = search.Substring(index + start.Length, traceLength);
                }
            }
            catch (System.Exception ex)
            {
                traceString = string.Empty;
                VPK.I(search + QUJ.NCJ + ex.Message, UPK.Error);
            }
            return traceString;
        }

        /// <summary>
        /// 截取文件开始时间是否超过
        /// </summary>
        /// <param name="createTime">文件开始时间</param>
        /// <param name="recentDay">最近时间</param>
        /// <param name="recentHour">最近时间</param>
        /// <param name="recentMinute">最近时间</param>
        /// <param name="recentSecond">最近时间</param>
        /// <returns>是否超过，超过则为true</returns>
        public static Boolean IsExceedTime(DateTime createTime, int recentDay, int recentHour, int recentMinute, int recentSecond)
        {
            bool isExceed = true;
            try
            {
                TimeSpan space = new TimeSpan(recentDay, recentHour, recentMinute, recentSecond);
                // True while the present time is still before createTime plus the span. With
                // createTime 10:00 and a one-hour span, 10:30 gives true and 11:30 gives false. An
                // out-of-range span or sum throws, and the catch returns false.
                isExceed = DateTime.Now < createTime + space;
            }
            catch (System.Exception ex)
            {
                VPK.I(QUJ.DCJ + ex.Message, UPK.Error);
                isExceed = false;
            }
            return isExceed;
        }

        /// <summary>
        /// 读取所有文件数据
        /// </summary>
        /// <param name="filePathName">文件路径</param>
        /// <param name="fileData">读取到的文件数据</param>
        /// <returns>读取成功返回true,否则返回false</returns>
        public static Boolean ReadFile(string filePathName, out byte[] fileData)
        {
            bool flag = true;
            fileData = null;
            try
            {
                if (!File.Exists(filePathName))
                {
                    VPK.I(filePathName + QUJ.FCJ, UPK.Error);
                    return false;
                }
                FileInfo fileInfo = new FileInfo(filePathName);
                // The buffer is sized from FileInfo.Length and filled by a single Read. A missing
                // file returns false with fileData null; after a later failure, fileData may
                // already hold a buffer even though false is returned.
                fileData = new byte[fileInfo.Length];
                using (FileStream fileStream = new FileStream(filePathName, FileMode.Open))
                {
                    fileStream.Read(fileData, 0, (int)fileInfo.Length);
                    fileStream.Close();
                }
            }
            catch (System.Exception ex)
            {
                VPK.I(QUJ.GCJ + ex.Message, UPK.Error);
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// 计算目数组在大数组中的位置
        /// </summary>
        /// <param name="big">大数组</param>
        /// <param name="small">小数组</param>
        /// <param name="startPos">开始查找的下标</param>
        /// <returns>大数组中小数组的下标</returns>
        public static int Indexof(Byte[] big, Byte[] small, int startPos)
        {
            // Naive search starting at startPos. With big {1,2,3,2,3}, small {2,3} and startPos 2,
            // index 2 fails on its first byte and index 3 matches, so the result is 3. The loop
            // returns -1 once small no longer fits. An empty small returns startPos whenever
            // startPos < big.Length.
            int indexMax = startPos;

            while (indexMax < big.Length)
            {
                if (indexMax + small.Length <= big.Length)
                {
                    int tempIndex = 0;
                    while (tempIndex < small.Length)
                    {
                        if (big[indexMax + tempIndex] != small[tempIndex])
                        {
                            break;
                        }
                        tempIndex++;
                    }
                    if (tempIndex == small.Length)
                    {
                        return indexMax;
                    }
                }
                else
                {
                    break;
                }
                indexMax++;
            }
            return -1;
        }
        /// <summary>
        /// 判断是否为备注类型的文件
        /// </summary>
        /// <param name="name">文件名</param>
        /// <returns>是备注文件返回true</returns>
        public static Boolean IsNote(string name)
        {
            // True when name contains QUJ.MCJ; null or empty returns false.
            if (!string.IsNullOrEmpty(name))
            {
                if (name.Contains(QUJ.MCJ))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 生成4位唯一随机数
        /// </summary>
        /// <returns>返回生成的随机数</returns>
        public static String RandomName()
        {
            /// <summary>
            /// 定义唯一随机的字母组合
            /// </summary>
            StringBuilder builder = new StringBuilder(4);
            // Seeded from a new Guid's hash, so generators created in quick succession do not
            // share a seed. Next(0, 26) covers every letter, and Insert at i is the same as
            // appending, giving 26^4 = 456,976 possible names with no check for repeats.
            Random ran = new Random(System.Guid.NewGuid().GetHashCode());

            for (int i = 0; i < 4; i++)
            {
                int number = ran.Next(0, constant.Length);
                builder.Insert(i, (char)constant.GetValue(number));
            }
            return builder.ToString();
        }

        /// <summary>
        /// 生成唯一的64位随机数
        /// </summary>
        /// <returns>唯一的64位随机数</returns>
        public static long Random64()
        {
            /// <summary>
            /// 定义随机数
            /// </summary>
            Guid gid = Guid.NewGuid();
            Random ran = new Random(gid.GetHashCode());
            // Starts at 0 and takes eight bytes, so the first byte ends up in bits 56 to 63; a
            // first byte of 128 or more makes the result negative.
            long uuid = 0;
            for (int i = 0; i < 8; i++)
            {
                // Each step shifts left by 8, then adds one byte, 0 to 255, so all eight bytes vary.
                uuid <<= 8;
                uuid = uuid + ran.Next(Int32.MaxValue) % 256;
            }
            return uuid;
        }

        /// <summary>
        /// 生成唯一的32位唯一随机数
        /// </summary>
        /// <returns>唯一的32位随机数</returns>
        public static int Random32()
        {
            /// <summary>
            /// 定义随机数
            /// </summary>
            Guid gid = Guid.NewGuid();
            Random ran = new Random(gid.GetHashCode());
            int uuid = 0;

            for (int i = 0; i < 4; i++)
            {
                // Same scheme in 32 bits; the result can be negative.
                uuid <<= 8;
                uuid = uuid + ran.Next(Int32.MaxValue) % 256;
            }

            return uuid;
        }

        /// <summary>
        /// 生成唯一的四位随机数
        /// </summary>
        /// <returns>唯一的四位随机数文件名</returns>
        public static String RandomCover()
        {
            string result;
            /// <summary>
            /// 定义随机数
            /// </summary>
            Guid gid = Guid.NewGuid();
            Random ran = new Random(gid.GetHashCode());
            // Next(0, 99) yields 0 to 98: a draw of 7 gives QUJ.EF followed by "7", and 42 gives
            // QUJ.DF followed by "42".
            int uuid = ran.Next(0, 99);
            if (uuid >= 10)
            {
                result = QUJ.DF + uuid;
            }
            else
            {
                result = QUJ.EF + uuid;
            }

            return result;
        }

        /// <summary>
        /// 得到随机数
        /// </summary>
        /// <param name="number">取余的基数</param>
        /// <returns>返回随机数的文件名</returns>
        public static String RandomCover(int number)
        {
            string result;
            Guid gid = Guid.NewGuid();
            Random ran = new Random(gid.GetHashCode());
            int uuid = ran.Next(0, 99);
            // number must be nonzero, since 0 throws DivideByZeroException, which nothing here
            // catches. With number 20, a draw of 57 becomes 17 and takes the QUJ.DF prefix, while
            // 45 becomes 5 and takes QUJ.EF.
            uuid = uuid % number;

            if (uuid < 10)
            {
                result = QUJ.EF + uuid;
            }
            else
            {
                result = QUJ.DF + uuid;
            }
            return result;
        }

        public static String Unicode(string contrast)
        {
            return OOK.Z(contrast, Encoding.Unicode, true);
        }

        public static String CoverPassWord(string source)
        {
            return OOK.Z(source);
        }

        /// <summary>
        /// 返回文件全路径
        /// </summary>
        /// <param name="dirName">目录</param>
        /// <param name="fileName">文件名</param>
        /// <returns>文件全路径</returns>
        public static String AddressPath(string dirName, string fileName)
        {
            return RPK.AB(dirName, fileName);
        }

        /// <summary>
        /// 添加设备备注
        /// </summary>
        /// <param name="path">备注路径</param>
        public static void AddressNote(string path)
        {
            ///设置备注属性为隐藏
            BOK.I(path, 1);
        }
    }
}

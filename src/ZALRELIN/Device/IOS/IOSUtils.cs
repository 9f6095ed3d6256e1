/*
 * Static helpers for the iOS device code. They split '/'-separated device paths into directory and
 * file name, cut text between two markers, test whether a time span has passed, read a whole file
 * into memory and find a byte sequence in a byte array. They also build short random names and
 * ids. Each random helper creates its own Random seeded from the hash of a new Guid rather than
 * the default seed. Hashing, path joining and deletion are passed straight to HashHelper, UnixPath
 * and FileUtils. Errors caught inside the try blocks are logged through Loger and turned into an
 * empty string or false.
 */
using System;
using System.IO;
using System.Security;
using System.Text;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    static class IOSUtils
    {
        /// <summary>
        /// Returns everything before the last '/', so "/var/mobile/a.db" gives "/var/mobile". A
        /// path ending in '/' counts as having no file part and gives an empty string. So do a name
        /// with no '/' such as "a.db", and null or empty input.
        /// </summary>
        public static string GetiOSPathDirectory(string  filepath)
        {
            string direString = string.Empty;
            if (!string.IsNullOrEmpty(filepath)  )
            {
                if(filepath[filepath .Length -1] != '/' )
                {                
                    int index = filepath.LastIndexOf('/');
                    if (index >= 0)
                    {
                        direString = filepath.Substring(0, index);
                    }

                }
            }
            return direString;
        }

         /// <summary>
         /// Counterpart of GetiOSPathDirectory: returns the text after the last '/', so
         /// "/var/mobile/a.db" gives "a.db". Null, empty, a trailing '/' or no '/' at all give an
         /// empty string.
         /// </summary>
         public static string  GetiOSFileName(string  filepath)
        {
            string strName = string.Empty;
            if (!string.IsNullOrEmpty(filepath))
            {
                if(filepath[filepath.Length -1] != '/')
                {
                    int index = filepath.LastIndexOf('/');
                    if(index >= 0)
                    {
                        strName = filepath.Substring(index + 1);
                    }
                }   
            }
            return strName;
        }

        /// <summary>
        /// Returns the text between the first startkey and the first endkey found from there on,
        /// after removing CRLF pairs (a lone \r or \n stays). Example: content
        /// "&lt;k&gt;abc&lt;/k&gt;", startkey "&lt;k&gt;", endkey "&lt;/k&gt;": indexStart 0,
        /// indexEnd 6, length 6 - 0 - 3 = 3, result "abc". An exception, for example from null
        /// content or an endkey missing after startkey, is logged and gives an empty string.
        /// </summary>
        public static string GetChildKey(string strcontent, string startkey, string endkey)
        {
            string strRes = string.Empty;
            try
            {
                //去掉换行符
                strcontent = strcontent.Replace("\r\n", string.Empty);

                int indexStart = strcontent.IndexOf(startkey);
                if (indexStart < 0)
                {
                    strRes = string.Empty;
                }
                else
                {
                    //查找截取文本的长度
                    string newstr = strcontent.Substring(indexStart);
                    int indexEnd = indexStart + newstr.IndexOf(endkey);
                    int length = indexEnd - indexStart - startkey.Length;

                    // When startkey ends the content nothing follows it, so the result is empty
                    // and Substring is never reached.
                    if (indexStart + startkey.Length >= strcontent.Length)
                    {
                        strRes = string.Empty;
                    }
                    else
                    {
                        strRes = strcontent.Substring(indexStart + startkey.Length, length);
                    }
                }
            }
            catch (Exception e)
            {
                strRes = string.Empty;
                Loger.WriteLine(strcontent + ",  GetChildKey failed" + e.Message, LogLevel.LOGLVL_ERROR);
            }
            return strRes;
        }
        /// <summary>
        /// True once the current local time is later than dt plus the given span: for dt 10:00 and
        /// (0, 1, 30, 0) it turns true after 11:30. An out-of-range span or a DateTime overflow
        /// from the addition is logged and gives false.
        /// </summary>
        public static bool CompareTimespan(DateTime dt, int days, int hours, int mins, int seconds)
        {
            bool bRet = true;
            try
            {

                TimeSpan tpSpan = new TimeSpan(days, hours, mins, seconds);
                bRet = DateTime.Now > dt + tpSpan;

            }
            catch (Exception e)
            {
                Loger.WriteLine("CompareTimespan failed: " + e.Message, LogLevel.LOGLVL_ERROR);
                bRet = false;
            }
            return bRet;
        }
        /// <summary>
        /// 获取文件的二进制流
        /// </summary>
        public static bool GetFileBuffer(string Filepath, out byte[] Filebuff)
        {
            // Filebuff is set to null first so the out parameter is assigned on every return path.
            // That includes the early false for a missing file. The buffer is sized from
            // FileInfo.Length and filled by one Read call.
            bool bRet = true;
            Filebuff = null;
            try
            {
                if (!File.Exists(Filepath))
                {
                    Loger.WriteLine(Filepath + "  GetFileBuffer is not Exsit", LogLevel.LOGLVL_ERROR);
                    return false;
                }
                FileInfo tempFileInfo = new FileInfo(Filepath);
                Filebuff = new byte[tempFileInfo.Length];
                FileStream pFileStream = new FileStream(Filepath, FileMode.Open);
                pFileStream.Read(Filebuff, 0, (int)tempFileInfo.Length);
                pFileStream.Close();
            }
            catch (Exception e)
            {
                Loger.WriteLine("GetFileBuffer failed: " + e.Message, LogLevel.LOGLVL_ERROR);
                bRet = false;
            }
            return bRet;
        }
        /// <summary>
        /// Returns the first position at or after startindex where array2 occurs in array, or -1.
        /// The scan stops once fewer than array2.Length bytes remain. Example: array {1,2,3,4},
        /// array2 {3,4}, startindex 0 gives 2.
        /// </summary>
        public static int FindIndex(byte[] array, byte[] array2, int startindex)
        {
            //From start index in the byte[] array, find an sequence of byte[] array2
            for (int i = startindex; i < array.Length; i++)
            {
                if (i + array2.Length <= array.Length)
                {
                    int j = 0;
                    for (; j < array2.Length; j++)
                    {
                        if (array[i + j] != array2[j])
                            break;
                    }
                    if (j == array2.Length)
                        return i;
                }
                else
                    break;
            }
            return -1;
        }
        /// <summary>
        /// Any non-empty string containing '@' counts as an email address; no other format check is
        /// made.
        /// </summary>
        public static bool IsEmail(string number)
        {
            if (string.IsNullOrEmpty(number) == false)
            {
                if (number.Contains("@"))
                {
                    return true;
                }
            }
            return false;
        }
        static char[] NUM = new char[] { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z' };
        /// <summary>
        /// Builds a 4-letter name from NUM; Insert at index i on a builder that already holds i
        /// characters acts as an append.
        /// </summary>
        public static string GetRandomFileName()
        {
            StringBuilder builder = new StringBuilder(4);
            Random rd = new Random(Guid.NewGuid().GetHashCode());            
            for (int i = 0; i < 4; i++)
            {
                int intValue = rd.Next(0, 25);
                builder.Insert(i, NUM[intValue]);
            }

            return builder.ToString();
        }
        /// <summary>
        /// Each of the 8 passes adds a value from 0 to 255 (Next modulo 0x100) to id and then
        /// shifts id left by 8 bits.
        /// </summary>
        public static long GenerateRandomLongId()
        {
            Guid guid = Guid.NewGuid();
            Random rd = new Random(guid.GetHashCode());
            long id = 0;
            for (int i = 0; i < 8; i++)
            {
                id += rd.Next(Int32.MaxValue) % 0x100;
                id <<= 8;
            }
            return id;
        }

        /// <summary>
        /// Same scheme as GenerateRandomLongId with 4 passes on a 32-bit int; the shifts can set
        /// the sign bit, so the result may be negative.
        /// </summary>
        public static int GenerateRandomIntId()
        {
            Guid guid = Guid.NewGuid();
            Random rd = new Random(guid.GetHashCode());
            int id = 0;
            for (int i = 0; i < 4; i++)
            {
                id += rd.Next(Int32.MaxValue) % 0x100;
                id <<= 8;
            }
            return id;
        }

        /// <summary>
        /// Gives "F" plus a two-digit number, with a leading zero below 10: a draw of 7 gives
        /// "F07", 42 gives "F42".
        /// </summary>
        public static string GetRandomFolderName()
        {
            string folderstr ;
            Random rd = new Random(Guid.NewGuid().GetHashCode());
            int intValue = rd.Next(0, 99);
            if(intValue >= 10)
            {
                folderstr = "F" + intValue.ToString();
            }
            else
            {
                folderstr = "F0" + intValue.ToString();
            }
            return folderstr;
        }
        /// <summary>
        /// randemusic name, figure out name
        /// </summary>
        public static string GetRandomMusicName(int rand)
        {
            string folderstr;
            Random rd = new Random(Guid.NewGuid().GetHashCode());
            int intValue = rd.Next(0, 99);  
            // Reducing modulo rand keeps the number below rand: rand 20 and a draw of 47 give 7,
            // hence "F07". A rand of 0 throws DivideByZeroException, which this method does not
            // catch.
            intValue = intValue % rand;
            if (intValue < 10)
            {
                folderstr = "F0" + intValue.ToString();
            }
            else
            {
                folderstr = "F" + intValue.ToString();
            }
            return folderstr;
        }
       

        /// <summary>
        /// Encoding.Unicode hashes the UTF-16 little-endian bytes of value, so the result differs
        /// from a hash of the same text's UTF-8 bytes.
        /// </summary>
        public static string GetSHA1String(string value)
        {
             return HashHelper.ComputeSHA1(value, System.Text.Encoding.Unicode, true);
        }

        public static string GetStrMD5(string value)
        {
            return HashHelper.ComputeUTF8StrMD5(value);
        }
        public static string PathCombine(string path, string path2)
        {
            return System.IO.UnixPath.Combine(path, path2);
        }
        
        public static void DeleteFile(string fileName)
        {
            FileUtils.SafeDeleteFile(fileName, 1);
        }
        
    }
}

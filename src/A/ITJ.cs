/*
 * Collects a de-duplicated list of directory strings from the first column of a query run on a
 * private copy of a SQLite database. ThreadAnalyseDir copies the file and opens the copy through
 * JTJ. It picks one of two queries by version and passes each non-null value through CutDir and
 * then CutDb before adding it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data.SQLite;

namespace A
{
    class ITJ
    {
        /// <summary>
        /// 短信和邮件控制类构造函数
        /// </summary>
        public ITJ()
        {

        }

        /// <summary>
        /// 解析数据库中的目录和附件
        /// 负责得到Address、Media、MediaStream的目录
        /// </summary>
        /// <param name="version">版本</param>
        /// <param name="deviceSqlitePath">短信或者邮件的数据库路径</param>
        public List<string> ThreadAnalyseDir(int version, string deviceSqlitePath)
        {
            List<string> infected = new List<string>();

            ///解析前清空
            infected.Clear();

            ///文件不存在
            if (!File.Exists(deviceSqlitePath))
            {
                return infected;
            }
            // The query runs on a copy at this suffixed path, so the source database is never
            // opened. A stale copy from an earlier run is removed first, and failures to remove it
            // are ignored.
            string deleteTemp = deviceSqlitePath + QUJ.USF();

            if (File.Exists(deleteTemp))
            {
                try
                {
                    File.Delete(deleteTemp);
                }
                catch { }
            }
            // File.Copy sits outside the try, so an error here reaches the caller instead of
            // producing the empty list.
            File.Copy(deviceSqlitePath, deleteTemp);

            if (!File.Exists(deleteTemp))
            {
                return infected;
            }
            SQLiteConnection con = null;
            try
            {
                bool flag = JTJ.OpenSqlite(deleteTemp, out con);
                if (flag)
                {
                    string sql = string.Empty;
                    // Versions above 5 use VSJ; version 5 and below use WSJ.
                    if (version > 5)
                    {
                        sql = QUJ.VSJ;
                    }
                    else
                    {
                        sql = QUJ.WSJ;
                    }

                    string tmpDir = string.Empty;
                    using (SQLiteCommand command = new SQLiteCommand(sql, con))
                    {
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                ///获得目录
                                if (!reader.IsDBNull(0))
                                {
                                    // A null column leaves tmpDir at the previous row's value.
                                    // That value is already in the list, so the IndexOf check
                                    // below skips it.
                                    string dir = CutDir(reader.GetString(0));
                                    tmpDir = CutDb(dir);
                                }

                                if (!string.IsNullOrEmpty(tmpDir))
                                {
                                    // IndexOf is a linear scan, so de-duplication costs time
                                    // proportional to the list length for each row.
                                    if (infected.IndexOf(tmpDir) < 0)
                                    {
                                        infected.Add(tmpDir);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                VPK.I(QUJ.USF() + ex.Message, UPK.Error);
            }
            // Runs whether or not the query succeeded. con is still null if opening failed, and
            // CloseSqliteConnection accepts null.
            bool isClosed = JTJ.CloseSqliteConnection(con);
            return infected;
        }

        /// <summary>
        /// 切割
        /// </summary>
        /// <param name="sour">切割字符串</param>
        /// <returns>切割后的字符串</returns>
        private string CutDir(string sour)
        {
            string dir = string.Empty;
            // Keeps everything from the first '/' on: "abc/Media/x" gives "/Media/x". A value
            // without '/' gives an empty string, which is still handed to CutDb.
            int index = sour.IndexOf("/");

            if (index >= 0)
            {
                dir = sour.Substring(index);
            }
            return dir;
        }

        /// <summary>
        /// 切割
        /// </summary>
        /// <param name="sour">切割字符串</param>
        /// <returns>切割后的字符串</returns>
        private string CutDb(string sour)
        {
            string dbDir = string.Empty;
            dbDir = ESJ.AB("/Downloads/", sour);
            return dbDir;
        }
    }
}

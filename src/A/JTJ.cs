/*
 * Static helpers that wrap System.Data.SQLite calls so failures become a boolean or null result,
 * with a QUJ message plus the exception text passed to VPK.I. The count checks read the first
 * column of the first row as an int. Overloads taking a connection leave it open for the caller.
 * Overloads taking a path open one with OpenSqlite and close it with CloseSqliteConnection before
 * returning. The delete, update and file-read helpers follow the same catch-and-report pattern.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SQLite;

namespace A
{
    /// <summary>
    ///  安全操作SQLite的类
    /// </summary>
    public static class JTJ
    {
        /// <summary>
        /// 执行sql语句
        /// </summary>
        /// <param name="con">SQLite连接</param>
        /// <param name="sql">sql</param>
        /// <param name="parameters">sql参数</param>
        /// <returns>包含1条及1条以上记录，返回true;否则返回false</returns>
        public static Boolean IsExistSQL(SQLiteConnection con, string sql, SQLiteParameter[] parameters)
        {
            // True only when the first row's first column is a positive integer: a count of 3
            // gives true, while 0, NULL or no rows at all give false. Only the first row is
            // examined.
            bool flag = false;
            try
            {
                using (SQLiteCommand command = new SQLiteCommand(sql, con))
                {
                    if (parameters != null)
                    {
                        // Parameters are added only when given; a null array runs the SQL as
                        // written.
                        command.Parameters.AddRange(parameters);
                    }

                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (reader.IsDBNull(0))
                            {
                                flag = false;
                                break;
                            }

                            int recordCount = reader.GetInt32(0);
                            if (recordCount > 0)
                            {
                                flag = true;
                                break;
                            }
                            else
                            {
                                flag = false;
                                break;
                            }

                        }

                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, such as a closed connection or a SQL error, is reported as false
                // and cannot be told apart from a zero count.
                VPK.I(QUJ.XSJ + ex.Message, UPK.Error);
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// 执行sql语句
        /// </summary>
        /// <param name="con">SQLite连接</param>
        /// <param name="sql">sql语句</param>
        /// <returns>包含1条及1条以上记录，返回true;否则返回false</returns>
        public static Boolean IsExistSQL(SQLiteConnection con, string sql)
        {
            // Same rule as the overload above, without parameters; a count of 0 or below gives
            // false.
            bool flag = false;
            try
            {
                using (SQLiteCommand command = new SQLiteCommand(sql, con))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (reader.IsDBNull(0))
                            {
                                flag = false;
                                break;
                            }
                            int count = reader.GetInt32(0);
                            if (count <= 0)
                            {
                                flag = false;
                            }
                            else
                            {
                                flag = true;
                            }
                            // Breaks after the first row whatever its value, so later rows never
                            // affect the result.
                            break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                VPK.I(QUJ.XSJ + ex.Message, UPK.Error);
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// 执行sql语句
        /// </summary>
        /// <param name="dbPath">SQLite指定路径</param>
        /// <param name="sql">sql语句</param>
        /// <param name="parameters">sql参数</param>
        /// <returns>包含1条及1条以上记录，返回true;否则返回false</returns>
        public static Boolean IsExistSQL(string dbPath, string sql, SQLiteParameter[] parameters)
        {
            bool flag = false;
            SQLiteConnection con = null;
            try
            {
                // flag first holds whether the open worked. It is then reset to false, so an
                // opened database whose query returns no rows still reports false.
                flag = JTJ.OpenSqlite(dbPath, out con);
                if (flag)
                {
                    flag = false;
                    using (SQLiteCommand command = new SQLiteCommand(sql, con))
                    {
                        if (parameters != null)
                        {
                            command.Parameters.AddRange(parameters);
                        }
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                if (reader.IsDBNull(0))
                                {
                                    flag = false;
                                    break;
                                }
                                int count = reader.GetInt32(0);
                                if (count <= 0)
                                {
                                    flag = false;
                                }
                                else
                                {
                                    flag = true;
                                }
                                break;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                VPK.I(QUJ.XSJ + ex.Message, UPK.Error);
                flag = false;
            }

            // Closed after the try, so the connection opened here does not outlive the call
            // whether the query succeeded or threw.
            if (con != null)
            {
                JTJ.CloseSqliteConnection(con);
            }
            return flag;
        }

        /// <summary>
        /// 执行sql语句
        /// </summary>
        /// <param name="dbPath">SQLite指定路径</param>
        /// <param name="sql">sql语句</param>
        /// <returns>包含1条及1条以上记录，返回true;否则返回false</returns>
        public static Boolean IsExistSQL(string dbPath, string sql)
        {
            // Path-based twin of the overload above, without parameters; the connection it opens
            // is closed before returning.
            bool flag = false;
            SQLiteConnection con = null;
            try
            {
                flag = JTJ.OpenSqlite(dbPath, out con);
                if (flag)
                {
                    flag = false;
                    using (SQLiteCommand command = new SQLiteCommand(sql, con))
                    {
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                if (reader.IsDBNull(0))
                                {
                                    flag = false;
                                    break;
                                }
                                int count = reader.GetInt32(0);
                                if (count <= 0)
                                {
                                    flag = false;
                                }
                                else
                                {
                                    flag = true;
                                }
                                break;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                VPK.I(QUJ.XSJ + ex.Message, UPK.Error);
                flag = false;
            }
            if (con != null)
            {
                JTJ.CloseSqliteConnection(con);
            }
            return flag;
        }

        /// <summary>
        /// 安全地删除表数据
        /// </summary>
        /// <param name="dbPath">数据库路径</param>
        /// <returns>数据库执行成功返回true,否则返回false</returns>
        public static Boolean SafeDataTableDelete(string dbPath)
        {
            // Returns false for a missing file or a failed open, and true after QUJ.YSJ runs
            // without error.
            bool flag = true;
            try
            {
                if (!File.Exists(dbPath))
                {
                    return false;
                }
                SQLiteConnection con;
                flag = JTJ.OpenSqlite(dbPath, out con);
                if (flag)
                {
                    // Dispose and the close of the connection run even when ExecuteNonQuery throws.
                    using (SQLiteCommand command = new SQLiteCommand(con))
                    {
                        command.CommandText = QUJ.YSJ;
                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        finally
                        {
                            JTJ.CloseSqliteConnection(con);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // A throw from ExecuteNonQuery first passes through the finally, which closes the
                // connection, and then lands here as false.
                VPK.I(QUJ.HTJF + ex.Message, UPK.Error);
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// 检查表中是否有记录
        /// </summary>
        /// <param name="con">数据库连接</param>
        /// <param name="tableName">表名</param>
        /// <returns>有记录或者出错时返回true,否则返回false</returns>
        public static Boolean HasRecords(SQLiteConnection con, string tableName)
        {
            // Unlike IsExistSQL, this reads every row until one has a positive count. It reports
            // true when anything throws, so a table whose count cannot be read is never reported
            // as empty.
            bool flag = false;
            try
            {
                // tableName is inserted into the SQL text by string.Format rather than bound as a
                // parameter.
                string sql = string.Format(QUJ.XTJ, tableName);

                using (SQLiteCommand command = new SQLiteCommand(sql, con))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (!reader.IsDBNull(0))
                            {
                                int recordCount = reader.GetInt32(0);
                                if (recordCount > 0)
                                {
                                    flag = true;
                                    break;
                                }
                            }
                        }
                        reader.Close();
                    }
                    command.Dispose();
                }

            }
            catch (System.Exception ex)
            {
                VPK.I(QUJ.KDJX + ex.Message, UPK.Error);
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// 安全地执行Sql删除操作
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="con">数据库连接</param>
        /// <returns>成功则返回true</returns>
        public static Boolean SafeDelete(string sql, SQLiteConnection con)
        {
            // The connection belongs to the caller and stays open. True means only that
            // ExecuteNonQuery did not throw, even if no row was deleted.
            bool flag = true;
            try
            {
                using (SQLiteCommand command = new SQLiteCommand(con))
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                VPK.I(QUJ.MCA + ex.Message, UPK.Error);
                flag = false;
            }

            return flag;
        }

        /// <summary>
        /// 打开SQLite数据路径，并返回副本
        /// </summary>
        /// <param name="dbPath">指定路径</param>
        /// <param name="type">TableName类型字符串</param>
        /// <param name="con">Sqlite连接</param>
        /// <returns>打开成功返回true，否则返回false</returns>
        public static Boolean OpenSqlite(string dbPath, string type, out SQLiteConnection con)
        {
            // The connection string comes from formatting QUJ.QB with the path and the type
            // string.
            bool flag = true;
            con = null;
            try
            {
                // A missing file returns false without passing anything to VPK.I, and con stays
                // null.
                if (!File.Exists(dbPath))
                {
                    return false;
                }
                con = new SQLiteConnection(string.Format(QUJ.QB, dbPath, type));
                con.Open();
            }
            catch (System.Exception ex)
            {
                VPK.I(QUJ.MCE + ex.Message, UPK.Error);
                flag = false;
                // On failure con is closed and set to null, so callers can rely on con being null
                // whenever false is returned.
                if (con != null)
                {
                    con.Close();
                }
                con = null;
            }
            return flag;
        }

        /// <summary>
        /// 打开SQLite数据路径，并返回副本
        /// </summary>
        /// <param name="dbPath">指定路径</param>
        /// <param name="con">Sqlite连接</param>
        /// <returns>打开成功返回true，否则返回false</returns>
        public static Boolean OpenSqlite(string dbPath, out SQLiteConnection con)
        {
            // Same contract as the overload above; the connection string is QUJ.RB, the path and
            // QUJ.SB joined in that order.
            bool flag = true;
            con = null;
            try
            {
                if (!File.Exists(dbPath))
                {
                    return false;
                }
                con = new SQLiteConnection(QUJ.RB + dbPath + QUJ.SB);
                con.Open();
            }
            catch (System.Exception ex)
            {
                VPK.I(QUJ.MCE + ex.Message, UPK.Error);
                flag = false;
                if (con != null)
                {
                    con.Close();
                }
                con = null;
            }
            return flag;
        }

        /// <summary>
        /// 安全地执行Update语句
        /// </summary>
        /// <param name="con">数据库连接</param>
        /// <param name="sql">要执行的sql</param>
        /// <param name="parameters">sql参数</param>
        /// <returns>成功则返回true</returns>
        public static Boolean SafeUpdate(SQLiteConnection con, string sql, SQLiteParameter[] parameters)
        {
            // The connection stays open for the caller. On failure the SQL text itself starts the
            // message given to VPK.I.
            bool flag = true;
            try
            {
                using (SQLiteCommand command = new SQLiteCommand(con))
                {
                    if (parameters != null)
                    {
                        command.Parameters.AddRange(parameters);
                    }
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                VPK.I(sql + QUJ.BIF + ex.Message, UPK.Error);
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// 安全地执行Update语句
        /// </summary>
        /// <param name="con">数据库连接</param>
        /// <param name="sql">要执行的sql</param>
        /// <returns>成功则返回true</returns>
        public static Boolean SafeUpdate(SQLiteConnection con, string sql)
        {
            // Parameterless form of SafeUpdate, with the same connection ownership and result.
            bool flag = true;
            try
            {
                using (SQLiteCommand command = new SQLiteCommand(con))
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                VPK.I(sql + QUJ.BIF + ex.Message, UPK.Error);
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        /// <param name="con">传入的数据库连接</param>
        /// <returns>安全关闭数据库时返回true,否则返回false</returns>
        public static Boolean CloseSqliteConnection(SQLiteConnection con)
        {
            // True for a null connection and after a normal close; false only when Close throws.
            bool flag = true;
            try
            {
                if (con != null)
                {
                    con.Close();
                    // This clears only the local parameter; the caller's variable still refers to
                    // the closed connection.
                    con = null;
                }
            }
            catch (System.Exception ex)
            {
                VPK.I(QUJ.CB + ex.Message, UPK.Error);
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// 安全地读取文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>是否成功读取</returns>
        public static Byte[] SafeReadFile(string filePath)
        {
            // A missing file returns null without passing anything to VPK.I; a read error below
            // also returns null.
            if (!File.Exists(filePath))
            {
                return null;
            }
            ///读取文件
            try
            {
                FileStream fileStream = new FileStream(filePath, FileMode.Open);
                Byte[] fileBytes = new byte[fileStream.Length];
                long fileLength = fileStream.Length;
                // For a 100-byte file, fileLength is 100 and one Read fills the buffer. Seek to
                // the current position changes nothing, fileLength becomes 100 - 100 = 0, and the
                // loop ends once Position reaches 100.
                while (fileStream.Position < fileStream.Length)
                {
                    if (fileLength > int.MaxValue)
                    {
                        fileStream.Read(fileBytes, 0, int.MaxValue);
                        fileLength = int.MaxValue;
                    }
                    else
                    {
                        fileStream.Read(fileBytes, 0, (int)fileLength);
                    }
                    fileStream.Seek(fileStream.Position, SeekOrigin.Begin);
                    fileLength = fileStream.Length - fileLength;
                }
                fileStream.Close();
                return fileBytes;
            }
            catch (System.Exception ex)
            {
                VPK.I(QUJ.AD + ex.Message, UPK.Error);
                return null;
            }
        }
    }
}

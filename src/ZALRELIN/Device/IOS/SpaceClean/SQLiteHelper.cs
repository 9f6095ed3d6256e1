/*
 * Thin wrappers over System.Data.SQLite for the cleaning code. They open and close connections by
 * file path, run statements, test whether a query's first value is a positive count, check for a
 * table, vacuum a database, recognise a SQLite file and read a database file into memory.
 * Connections come from OpenSQLite, which builds a "Data Source=...;Version=3;" string, and go
 * back through CloseSQLite. Overloads that take a path open and close their own connection; those
 * that take a connection leave it open for the caller. Errors are logged through Loger and
 * reported as a bool or null rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SQLite;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.SpaceClean
{
    public static class SQLiteHelper
    {
        /// <summary>
        /// Two checks must both pass: the first 15 bytes must hold the fixed signature in
        /// comparebytes, and the file must then open and close through OpenSQLite and CloseSQLite.
        /// A read or open error makes the answer false.
        /// </summary>
        public static bool IsSqliteFile(string dbpath)
        {
            bool IsSqlite = true;
            try
            {
                using (FileStream fsRead = new FileStream(dbpath, FileMode.Open, FileAccess.Read))
                {
                    try
                    {
                        //文件头的15个字符
                        byte[] tempbyte = new byte[15];
                        fsRead.Read(tempbyte, 0, 15);
                        fsRead.Close();

                        byte[] comparebytes = new byte[] { 83, 81, 76, 105, 116, 101, 32, 102, 111, 114, 109, 97, 116, 32, 51 };
                        // Both arrays are 15 bytes long, so FindIndex can match only at position 0
                        // (at 1, 1 + 15 exceeds 15 and the loop stops); this is a plain prefix
                        // comparison.
                        int tempindex = IOSUtils.FindIndex(tempbyte, comparebytes, 0);

                        if (tempindex < 0)
                        {
                            IsSqlite = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine("IsSqliteFile compare head failed: " + ex.Message, LogLevel.LOGLVL_ERROR);
                        IsSqlite = false;
                        fsRead.Close();
                    }
                }
                //读sqlite库，判断是否加密

                if (IsSqlite)
                {
                    SQLiteConnection databaseHandle = null;
                    try
                    {
                        IsSqlite = OpenSQLite(dbpath, out databaseHandle);
                        if (IsSqlite)
                        {
                            // The close result becomes the answer, so a file that opens but fails
                            // to close counts as not SQLite.
                            IsSqlite = CloseSQLite(databaseHandle );

                        }
                    }
                    catch (Exception)
                    {
                        CloseSQLite(databaseHandle);
                        IsSqlite = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("IsSqliteFile failed:" + ex.Message, LogLevel.LOGLVL_ERROR);
                IsSqlite = false;
            }

            return IsSqlite;
        }
        /// <summary>
        /// to exsit the target table name
        /// </summary>
        public static bool ExsitRecodeinTable(SQLiteConnection conn, string sqltext,SQLiteParameter[] sqlparmers)
        {
            // Runs sqltext on the caller's open connection. It is true only when the first row's
            // first column is a non-NULL integer above 0, as from a "select count(*) ..." query.
            // Only that row is read because of the break. No row, NULL, 0 or any error give false.
            // A null sqlparmers means the statement runs without parameters, and conn is left
            // open.
            bool bExsit = false;
            try
            {
                using (SQLiteCommand SQLCMD = new SQLiteCommand(sqltext, conn))
                {
                    if (sqlparmers != null)
                    {
                        SQLCMD.Parameters.AddRange(sqlparmers);
                    }
                    using (SQLiteDataReader Reader = SQLCMD.ExecuteReader())
                    {
                        while (Reader.Read())
                        {
                            if (Reader.IsDBNull(0))
                            {
                                bExsit = false;
                            }
                            else
                            {
                                int count = Reader.GetInt32(0);
                                if (count <= 0)
                                {
                                    bExsit = false ;
                                }
                                else
                                {
                                    bExsit = true;
                                }
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("ExsitRecodeinTable failed: " + e.Message, LogLevel.LOGLVL_ERROR);
                bExsit = false;
            }
            return bExsit;
        }
        /// <summary>
        /// Same count test as the overload above without parameters, so sqltext must already hold
        /// every value it needs.
        /// </summary>
        public static bool ExsitRecodeinTable(SQLiteConnection conn, string sqltext)
        {
            bool bExsit = false;
            try
            {
                using (SQLiteCommand SQLCMD = new SQLiteCommand(sqltext, conn))
                {
                    using (SQLiteDataReader Reader = SQLCMD.ExecuteReader())
                    {
                        while (Reader.Read())
                        {
                            if (Reader.IsDBNull(0))
                            {
                                bExsit = false;
                            }
                            else
                            {
                                int count = Reader.GetInt32(0);
                                if (count <= 0)
                                {
                                    bExsit = false;
                                }
                                else
                                {
                                    bExsit = true;
                                }
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("ExsitRecodeinTable failed: " + e.Message, LogLevel.LOGLVL_ERROR);
                bExsit = false;
            }
            return bExsit;
        }
        /// <summary>
        /// Path form of the parameterised count test; it opens its own connection and closes it
        /// before returning. bExsit first carries the open result and is then reset, so only a
        /// positive count makes it true. A missing file or failed open gives false.
        /// </summary>
        public static bool ExsitRecodeinTable(string dbpath, string sqltext, SQLiteParameter[] sqlparmers)
        {
            bool bExsit = false;
            SQLiteConnection conn = null;
            try
            {
                bExsit = OpenSQLite(dbpath, out conn);
                if (bExsit)
                {
                    bExsit = false;
                    using (SQLiteCommand SQLCMD = new SQLiteCommand(sqltext, conn))
                    {
                        if (sqlparmers != null)
                        {
                            SQLCMD.Parameters.AddRange(sqlparmers);
                        }
                        using (SQLiteDataReader Reader = SQLCMD.ExecuteReader())
                        {
                            while (Reader.Read())
                            {
                                if (Reader.IsDBNull(0))
                                {
                                    bExsit = false;
                                }
                                else
                                {
                                    int count = Reader.GetInt32(0);
                                    if (count <= 0)
                                    {
                                        bExsit = false;
                                    }
                                    else
                                    {
                                        bExsit = true;
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("ExsitRecodeinTable failed: " + e.Message, LogLevel.LOGLVL_ERROR);
                bExsit = false;
            }

            // Closing after the catch releases the connection whether the query succeeded or
            // threw.
            if (conn != null)
            {
                CloseSQLite(conn);
            }
            return bExsit;

        }
        /// <summary>
        /// Path form without parameters, with the same open, test and close order as the overload
        /// above.
        /// </summary>
        public static bool ExsitRecodeinTable(string dbpath, string sqltext)
        {
            bool bExsit = false;
            SQLiteConnection conn = null;
            try
            {
                bExsit = OpenSQLite(dbpath, out conn);
                if (bExsit)
                {
                    bExsit = false;
                    using (SQLiteCommand SQLCMD = new SQLiteCommand(sqltext, conn))
                    {                       
                        using (SQLiteDataReader Reader = SQLCMD.ExecuteReader())
                        {
                            while (Reader.Read())
                            {
                                if (Reader.IsDBNull(0))
                                {
                                    bExsit = false;
                                }
                                else
                                {
                                    int count = Reader.GetInt32(0);
                                    if (count <= 0)
                                    {
                                        bExsit = false;
                                    }
                                    else
                                    {
                                        bExsit = true;
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("ExsitRecodeinTable failed: " + e.Message, LogLevel.LOGLVL_ERROR);
                bExsit = false;
            }

            if (conn != null)
            {
                CloseSQLite(conn);
            }
            return bExsit;

        }
        /// <summary>
        /// 针对sqlite的修改，主要是整理db空间，减小数据库大小
        /// </summary>
        public static bool SetSQLiteVacuum(string dbpath)
        {
            // Runs VACUUM on its own connection. True means the file existed, opened and the
            // statement did not throw. A missing file returns false before any connection is made.
            bool bRet = true;
            try
            {
                if (!File.Exists(dbpath))
                {
                    return false;
                }

                SQLiteConnection sqlconn;
                bRet = OpenSQLite(dbpath, out sqlconn);
                if (bRet)
                {
                    SQLiteCommand sqlcomd = new SQLiteCommand(sqlconn);
                    sqlcomd.CommandText = @"vacuum";
                    sqlcomd.ExecuteNonQuery();
                    sqlcomd.Dispose();

                    CloseSQLite(sqlconn);

                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("SetSQLiteVacuum  failed: " + e.Message, LogLevel.LOGLVL_ERROR);
                bRet = false;
            }
            return bRet;
        }
        /// <summary>
        /// Counts the sqlite_master rows of type 'table' whose tbl_name equals tablename, which is
        /// bound as a parameter. A null name is bound as an empty string. The result is true when
        /// that count is above 0.
        /// </summary>
        public static bool ExsitTable(SQLiteConnection conn,string tablename)
        {
            bool bRet = false;
            try
            {
                string strsql = "select count(rootpage) from sqlite_master where type='table'  and tbl_name=@tablename";
                using (SQLiteCommand SQLCMD = new SQLiteCommand(strsql, conn))
                {
                    SQLCMD.Parameters.AddWithValue("@tablename", tablename ?? string.Empty);
                    using (SQLiteDataReader Reader = SQLCMD.ExecuteReader())
                    {
                        while (Reader.Read())
                        {
                            if (!Reader.IsDBNull(0))
                            {
                                int tablecount = Reader.GetInt32(0);
                                if (tablecount > 0)
                                {
                                    bRet = true;
                                    break;
                                }
                            }
                        }
                        Reader.Close();
                    }
                    SQLCMD.Dispose();
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("ExsitTable failed: " + e.Message, LogLevel.LOGLVL_ERROR);
                bRet = true;
            }
            return bRet;
        }
        /// <summary>
        /// Runs strsql through ExecuteNonQuery on the caller's open connection. Whatever the
        /// statement is, it runs, and the result only says whether it threw.
        /// </summary>
        public static bool DeleteSQLite(string strsql,SQLiteConnection sqlconn)
        {
            bool bRet = true;
            try
            {                
                    using (SQLiteCommand sqlcomd = new SQLiteCommand(sqlconn))
                    {
                        sqlcomd.CommandText = strsql;
                        sqlcomd.ExecuteNonQuery();
                        sqlcomd.Dispose();
                    }
            }
            catch (Exception e)
            {
                Loger.WriteLine("DeleteSQLite failed: " + e.Message, LogLevel.LOGLVL_ERROR);
                bRet = false;
            }
            return bRet;
        }
        /// <summary>
        /// Returns an open connection in sqlconn with true, or null with false. A missing file
        /// returns false before any connection is built, since SQLite would otherwise create a new
        /// empty database at that path.
        /// </summary>
        public static bool OpenSQLite(string dbpath, out SQLiteConnection sqlconn)
        {
            bool IsOpen = true;
            sqlconn = null;
            try
            {               
                if (!File.Exists(dbpath))
                {
                    return false;
                }
                string constr = "Data Source=" + dbpath + ";Version=3;";

                sqlconn = new SQLiteConnection(constr);
                sqlconn.Open();
            }
            catch (Exception e)
            {
                Loger.WriteLine("OpenSQLite failed : " + e.Message, LogLevel.LOGLVL_ERROR);
                IsOpen = false;
                // A connection built but not opened is closed and sqlconn reset, so on failure
                // callers always get null.
                sqlconn?.Close();
                sqlconn = null;
            }
            return IsOpen;
        }
        /// <summary>
        /// Same as the plain overload with a Password key added to the connection string.
        /// </summary>
        public static bool OpenSQLite(string dbpath,string password,out SQLiteConnection sqlconn)
        {
            bool IsOpen = true;
            sqlconn = null;
            try
            {
                if (!File.Exists(dbpath))
                {

                    return false;
                }
                // The password is put into the connection string as it is, so a ';' inside it
                // breaks the string and the open fails.
                string constr = string.Format("Data Source={0};Password={1};Version=3;", dbpath, password);
                sqlconn = new SQLiteConnection(constr);
                sqlconn.Open();
            }
            catch (Exception e)
            {
                Loger.WriteLine("OpenSQLite failed : " + e.Message, LogLevel.LOGLVL_ERROR);
                IsOpen = false;
                sqlconn?.Close();
                sqlconn = null;
            }
            return IsOpen;
            
        }
        /// <summary>
        /// sql语句是带参数的
        /// </summary>
        public static bool ExceSQLite(SQLiteConnection sqlconn,string strsql,SQLiteParameter[] sqlparmers)
        {
            // Runs a statement that returns no rows on the caller's open connection and reports
            // only whether it threw. The failing SQL text goes into the log line. A null
            // sqlparmers runs the statement as it is.
            bool IsSucceed = true;
            try
            {                
                    using (SQLiteCommand sqlcomd = new SQLiteCommand(sqlconn))
                    {
                        if (sqlparmers != null)
                        {
                            sqlcomd.Parameters.AddRange(sqlparmers);
                        }
                        sqlcomd.CommandText = strsql;
                        sqlcomd.ExecuteNonQuery();
                        sqlcomd.Dispose();
                    }
            }
            catch (Exception e)
            {
                Loger.WriteLine(strsql +" ExceSQLite failed: " + e.Message, LogLevel.LOGLVL_ERROR);
                IsSucceed = false;
            }
            return IsSucceed;
        }
        /// <summary>
        /// Parameterless form of ExceSQLite, with the same result and logging.
        /// </summary>
        public static bool ExceSQLite(SQLiteConnection sqlconn, string strsql)
        {
            bool IsSucceed = true;
            try
            {
                using (SQLiteCommand sqlcomd = new SQLiteCommand(sqlconn))
                {
                    sqlcomd.CommandText = strsql;
                    sqlcomd.ExecuteNonQuery();
                    sqlcomd.Dispose();
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine(strsql + " ExceSQLite failed: " + e.Message, LogLevel.LOGLVL_ERROR);
                IsSucceed = false;
            }
            return IsSucceed;
        }
        /// <summary>
        /// Closes the given connection; null is accepted and counts as success. Setting sqlconn to
        /// null changes only this method's copy of the reference, so the caller's variable still
        /// refers to the closed connection.
        /// </summary>
        public static bool CloseSQLite(SQLiteConnection sqlconn)
        {
            bool bRet = true;
            try
            {
                if (sqlconn != null)
                {
                    sqlconn.Close();
                    sqlconn = null;
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("CloseSQLite  failed: " + e.Message, LogLevel.LOGLVL_ERROR);
                bRet = false;
            }
            return bRet;
        }
        /// <summary>
        ///从db数据库中取出数据，写到数组中
        /// </summary>
        public static byte[] GetSQLiteDB(string dbpath)
        {
            // Returns the raw bytes of the database file, not its rows. A missing file or any read
            // error gives null.
            if (!File.Exists(dbpath))
            {
                return  null;
            }
             
            try
            {
                // The array is sized from the stream length before reading, so the whole file is
                // held in memory at once.
                FileStream pFileStream = new FileStream(dbpath, FileMode.Open, FileAccess.Read);

                byte[] bypRead = new byte[pFileStream.Length];

                long tempLong = pFileStream.Length;
                while (pFileStream.Position < pFileStream.Length)
                {
                    if (tempLong > int.MaxValue)
                    {
                        pFileStream.Read(bypRead, 0, int.MaxValue);
                        tempLong = int.MaxValue;
                    }
                    else
                    {
                        pFileStream.Read(bypRead, 0, (Int32)tempLong);
                    }

                    pFileStream.Seek(pFileStream.Position, SeekOrigin.Begin);
                    tempLong = (pFileStream.Length - tempLong);
                }
                pFileStream.Close();
                return bypRead;
            }
            catch(Exception ex)
            {
                Loger.WriteLine("GetSQLiteDB failed: " + ex.Message, LogLevel.LOGLVL_ERROR);
                return null;
            }
        }
    }

}

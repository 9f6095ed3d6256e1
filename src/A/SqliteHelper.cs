/*
 * Wraps System.Data.SQLite for the device code: opening and closing database files, running
 * statements, testing whether a query's first value is positive, checking that a named object
 * exists, and reading a whole file into bytes. Every method catches exceptions, logs a message
 * built with HEX.I text through JKN.I at MKN.Error, and returns a status value instead of
 * throwing. Overloads that take a path open their own connection through Open and close it before
 * returning; overloads that take a connection leave it open for the caller.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace A
{
    public static class SqliteHelper
    {
        /// <summary>
        /// Returns true only when the first column of the first row is a non-null integer above
        /// zero; no rows, NULL, zero or an exception all give false. Example: a count query that
        /// returns 3 gives true, and one that returns 0 gives false.
        /// </summary>
        public static bool QueryPositive(SQLiteConnection connection, string sql, SQLiteParameter[] parameters)
        {
            bool result = false;
            try
            {
                using(SQLiteCommand command = new SQLiteCommand(sql, connection))
                {
                    // A null parameter array is allowed and adds nothing to the command.
                    if(parameters != null)
                    {
                        command.Parameters.AddRange(parameters);
                    }
                    using(SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if(reader.Read())
                        {
                            if(reader.IsDBNull(0))
                            {
                                result = false;
                            }
                            else
                            {
                                result = reader.GetInt32(0) > 0;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                JKN.I(StringConcat2.Concat(HEX.I(25370), ex.Message), MKN.Error);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Same check as the overload above, without parameters; the connection stays open.
        /// </summary>
        public static bool QueryPositive(SQLiteConnection connection, string sql)
        {
            bool result = false;
            try
            {
                using(SQLiteCommand command = new SQLiteCommand(sql, connection))
                {
                    using(SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if(reader.Read())
                        {
                            if(reader.IsDBNull(0))
                            {
                                result = false;
                            }
                            else
                            {
                                result = reader.GetInt32(0) > 0;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                JKN.I(StringConcat2.Concat(HEX.I(25370), ex.Message), MKN.Error);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Opens databasePath, runs the same first-value check, and closes the connection before
        /// returning, even after an exception. A missing file gives false.
        /// </summary>
        public static bool QueryPositive(string databasePath, string sql, SQLiteParameter[] parameters)
        {
            bool result = false;
            // Open always assigns connection through its out parameter before anything else uses
            // it.
            SQLiteConnection connection = LFX.I;
            try
            {
                result = Open(databasePath, out connection);
                if(result)
                {
                    // result held Open's success; it is reset so that only a positive first value
                    // can make it true.
                    result = false;
                    using(SQLiteCommand command = new SQLiteCommand(sql, connection))
                    {
                        if(parameters != null)
                        {
                            command.Parameters.AddRange(parameters);
                        }
                        using(SQLiteDataReader reader = command.ExecuteReader())
                        {
                            if(reader.Read())
                            {
                                if(reader.IsDBNull(0))
                                {
                                    result = false;
                                }
                                else
                                {
                                    result = reader.GetInt32(0) > 0;
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                JKN.I(StringConcat2.Concat(HEX.I(25370), ex.Message), MKN.Error);
                result = false;
            }
            // Closing outside the try makes it run even when the query throws. Open leaves
            // connection null on failure, so nothing is closed in that case.
            if(connection != null)
            {
                Close(connection);
            }
            return result;
        }

        /// <summary>
        /// Path overload without parameters; it follows the same steps as the one above.
        /// </summary>
        public static bool QueryPositive(string databasePath, string sql)
        {
            bool result = false;
            SQLiteConnection connection = LFX.I;
            try
            {
                result = Open(databasePath, out connection);
                if(result)
                {
                    result = false;
                    using(SQLiteCommand command = new SQLiteCommand(sql, connection))
                    {
                        using(SQLiteDataReader reader = command.ExecuteReader())
                        {
                            if(reader.Read())
                            {
                                if(reader.IsDBNull(0))
                                {
                                    result = false;
                                }
                                else
                                {
                                    result = reader.GetInt32(0) > 0;
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                JKN.I(StringConcat2.Concat(HEX.I(25370), ex.Message), MKN.Error);
                result = false;
            }
            if(connection != null)
            {
                Close(connection);
            }
            return result;
        }

        /// <summary>
        /// Opens an existing database, runs the fixed HEX.I command once and closes it. A missing
        /// file returns false without logging, and if Open fails nothing runs.
        /// </summary>
        public static bool RunCommand(string databasePath)
        {
            bool result = true;
            try
            {
                if(!File.Exists(databasePath))
                {
                    return false;
                }
                SQLiteConnection connection;
                result = Open(databasePath, out connection);
                if(result)
                {
                    using(SQLiteCommand command = new SQLiteCommand(connection))
                    {
                        command.CommandText = HEX.I(25425);
                        // Close runs even when ExecuteNonQuery throws.
                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        finally
                        {
                            Close(connection);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                JKN.I(StringConcat2.Concat(HEX.I(25438), ex.Message), MKN.Error);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Puts name between two HEX.I fragments to build the query, and returns true as soon as
        /// any row's first column is a positive integer. An exception returns true, unlike the
        /// other query helpers, so a failed check reads as the object existing.
        /// </summary>
        public static bool ObjectExists(SQLiteConnection connection, string name)
        {
            bool result = false;
            try
            {
                string sql = StringConcat3.Concat(HEX.I(25489), name, HEX.I(25643));
                using(SQLiteCommand command = new SQLiteCommand(sql, connection))
                {
                    using(SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while(reader.Read())
                        {
                            if(!reader.IsDBNull(0))
                            {
                                if(reader.GetInt32(0) > 0)
                                {
                                    result = true;
                                    break;
                                }
                            }
                        }
                        reader.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                JKN.I(StringConcat2.Concat(HEX.I(25646), ex.Message), MKN.Error);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Runs a statement that returns no rows on an open connection. The sql comes first here,
        /// unlike the two later Execute overloads.
        /// </summary>
        public static bool Execute(string sql, SQLiteConnection connection)
        {
            bool result = true;
            try
            {
                using(SQLiteCommand command = new SQLiteCommand(connection))
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
            catch(Exception ex)
            {
                JKN.I(StringConcat2.Concat(HEX.I(25685), ex.Message), MKN.Error);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Opens an existing file with a connection string formatted from an HEX.I template, with
        /// the path and password as its two arguments. A missing file returns false with connection
        /// null and logs nothing.
        /// </summary>
        public static bool Open(string databasePath, string password, out SQLiteConnection connection)
        {
            bool result = true;
            connection = null;
            try
            {
                if(!File.Exists(databasePath))
                {
                    return false;
                }
                connection = new SQLiteConnection(string.Format(HEX.I(25728), databasePath, password));
                connection.Open();
            }
            catch(Exception ex)
            {
                JKN.I(StringConcat2.Concat(HEX.I(25807), ex.Message), MKN.Error);
                result = false;
                // On failure any half-built connection is closed and the out value reset to null,
                // so callers can test connection for null.
                connection?.Close();
                connection = null;
            }
            return result;
        }

        /// <summary>
        /// Same as above, but the connection string is the path placed between two HEX.I fragments
        /// and carries no password.
        /// </summary>
        public static bool Open(string databasePath, out SQLiteConnection connection)
        {
            bool result = true;
            connection = null;
            try
            {
                if(!File.Exists(databasePath))
                {
                    return false;
                }
                connection = new SQLiteConnection(StringConcat3.Concat(HEX.I(25848), databasePath, HEX.I(25873)));
                connection.Open();
            }
            catch(Exception ex)
            {
                JKN.I(StringConcat2.Concat(HEX.I(25807), ex.Message), MKN.Error);
                result = false;
                connection?.Close();
                connection = null;
            }
            return result;
        }

        /// <summary>
        /// Parameterised form with the connection first; a null parameter array is allowed, and the
        /// log message starts with the failing sql text.
        /// </summary>
        public static bool Execute(SQLiteConnection connection, string sql, SQLiteParameter[] parameters)
        {
            bool result = true;
            try
            {
                using(SQLiteCommand command = new SQLiteCommand(connection))
                {
                    if(parameters != null)
                    {
                        command.Parameters.AddRange(parameters);
                    }
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
            catch(Exception ex)
            {
                JKN.I(StringConcat3.Concat(sql, HEX.I(25896), ex.Message), MKN.Error);
                result = false;
            }
            return result;
        }

        public static bool Execute(SQLiteConnection connection, string sql)
        {
            bool result = true;
            try
            {
                using(SQLiteCommand command = new SQLiteCommand(connection))
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
            catch(Exception ex)
            {
                JKN.I(StringConcat3.Concat(sql, HEX.I(25896), ex.Message), MKN.Error);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// A null connection is accepted and counts as success; only an exception from Close gives
        /// false.
        /// </summary>
        public static bool Close(SQLiteConnection connection)
        {
            bool result = true;
            try
            {
                if(connection != null)
                {
                    connection.Close();
                }
            }
            catch(Exception ex)
            {
                JKN.I(StringConcat2.Concat(HEX.I(25937), ex.Message), MKN.Error);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Returns the whole file as bytes, null when the file is missing, or GEX.I when any
        /// exception occurs.
        /// </summary>
        public static byte[] ReadAllBytes(string path)
        {
            if(!File.Exists(path))
            {
                return null;
            }
            try
            {
                FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read);
                // The buffer is sized from stream.Length cast to int. Example: for a 100-byte
                // file, one Read of 100 bytes moves Position to 100, the Seek to the current
                // Position changes nothing, and the loop ends.
                byte[] buffer = YEX.I((int)stream.Length);
                long remaining = stream.Length;
                while(stream.Position < stream.Length)
                {
                    if(remaining > 2147483647L)
                    {
                        stream.Read(buffer, 0, int.MaxValue);
                        remaining = 2147483647L;
                    }
                    else
                    {
                        stream.Read(buffer, 0, (int)remaining);
                    }
                    stream.Seek(stream.Position, SeekOrigin.Begin);
                    remaining = stream.Length - remaining;
                }
                stream.Close();
                return buffer;
            }
            catch(Exception ex)
            {
                JKN.I(StringConcat2.Concat(HEX.I(25980), ex.Message), MKN.Error);
                return GEX.I;
            }
        }
    }
}

/*
 * Lists the backup file names of the message attachments recorded in an iOS SMS database.
 * GetAllAttchment copies the database to a "_tmp" file beside it and opens the copy through
 * SQLiteHelper. It reads each filename from the attachment table and cuts each device path down to
 * its part from "Library" on. It then maps that part to a MediaDomain backup name with
 * BackupAndRestore.GetBackupFileName. A missing source, a failed copy or a failed open gives an
 * empty list, and the list holds each name once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using ZALRELIN.Device.IOS.SpaceClean;
using System.Data;
using ZALRELIN.Common;


namespace ZALRELIN.Device.IOS.SMS
{
    class SmsAttachment
    {
        public SmsAttachment()
        {

        }
        /// <summary>
        /// verMajor picks the table: above 5 reads attachment, otherwise madrid_attachment. The
        /// query runs on the copy, so the given file is only read by File.Copy; the copy stays on
        /// disk afterwards.
        /// </summary>
        public List<string> GetAllAttchment(int verMajor,string DbTmpPath)
        { 
             List<String> Vlist = new List<String>();
             string targetPath = DbTmpPath + "_tmp";
             if (!System.IO.File.Exists(DbTmpPath))
             {
                 return Vlist;
             }
           
             if(System.IO.File.Exists(targetPath))
             {
                try
                {
                    // A failed delete is ignored, and the Copy below then fails because the
                    // target still exists, which gives the empty list.
                    System.IO.File.Delete(targetPath);
                }
                catch
                {
                }
             }
             try
             {
                 System.IO.File.Copy(DbTmpPath,targetPath);
             }
             catch
             {
                 return Vlist;
             }

             if (!System.IO.File.Exists(targetPath))
             {
                 return Vlist;
             }
             
             SQLiteConnection conn = null;
             try
             {
                 bool isOpen = SQLiteHelper .OpenSQLite(targetPath, out conn);
                 if (isOpen)
                 {
                     string sqlText = string.Empty;
                     if(verMajor > 5)
                     {
                         sqlText = "select filename from attachment";
                     }
                     else
                     {
                         sqlText = "select filename from madrid_attachment";
                     }
                     string filename = string.Empty;
                    
                     using (SQLiteCommand SQLCMD = new SQLiteCommand(sqlText, conn))
                     {                       

                         using (SQLiteDataReader Reader = SQLCMD.ExecuteReader())
                         {                             
                             while (Reader.Read())
                             {
                                 if (!Reader.IsDBNull(0))
                                 {
                                     string strfilename = Reader.GetString(0);
                                    
                                     string strpath = GetAttchmentNeedPath(strfilename);
                                     filename = GetBackupAttchmentName(strpath);
                                 }
                                 // A NULL filename leaves filename at the previous row's value.
                                 // That value is already in the list, so the duplicate check drops
                                 // it.
                                 if(!string.IsNullOrEmpty(filename))
                                 {
                                     // The duplicate check keeps the first occurrence of each
                                     // name, in the order the query returns the rows.
                                     if(Vlist.IndexOf(filename) < 0)
                                     {
                                         Vlist .Add (filename);

                                     }
                                 }
                             }
                         }
                     }
                 }
             }

             catch (Exception e)
             {
                 Loger.WriteLine("GetAllAttchment" + e.Message, LogLevel.LOGLVL_ERROR);
             }
             // Closing after the catch releases the connection whether the query succeeded or
             // threw. CloseSQLite accepts the null left by a failed open.
             SQLiteHelper.CloseSQLite(conn);
             return Vlist;
        }
        /// <summary>
        /// Keeps strpath from the first "Library" on, so "~/Library/SMS/Attachments/x.jpg" becomes
        /// "Library/SMS/Attachments/x.jpg". A path without it gives an empty string.
        /// </summary>
        private string GetAttchmentNeedPath(string strpath)
        {
            string tempres =string.Empty;
            int index = strpath.IndexOf("Library");
            if (index >= 0)
            {
                 tempres = strpath.Substring(index);
                 
            }
            return tempres;
        }
        private string GetBackupAttchmentName(string devpath)
        {
            return BackupAndRestore.GetBackupFileName("MediaDomain", devpath);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SQLite;
using System.IO;
using System.Data.Common;
using A;
namespace A
{
    internal class VcardLinkReader
    {
        public VcardLinkReader()
        {
        }

        public List<string> GetVcardLinks(int version, string databasePath)
        {
            List<string> links = new List<string>();
            // The copy path is the original path plus a fixed suffix; an earlier copy there is
            // deleted first, and a failed delete is ignored.
            string copyPath = StringConcat2.Concat(databasePath, "_IdeviceHelper");
            if(!File.Exists(databasePath))
            {
                return links;
            }
            if(File.Exists(copyPath))
            {
                try
                {
                    File.Delete(copyPath);
                }
                catch
                {
                }
            }
            // File.Copy throws if the old copy could not be deleted, because overwrite is not
            // allowed here; that gives the empty list too.
            try
            {
                File.Copy(databasePath, copyPath);
            }
            catch
            {
                return links;
            }
            if(!File.Exists(copyPath))
            {
                return links;
            }
            // Open assigns connection before any use; if Open fails it stays null, and the Close
            // below accepts null.
            SQLiteConnection connection = LFX.I;
            try
            {
                bool opened = SqliteHelper.Open(copyPath, out connection);
                if(opened)
                {
                    string query = string.Empty;
                    // Versions above 5 filter messages on the height column, and 5 and below on
                    // MST; both queries read only MessageText.
                    if(version > 5)
                    {
                        query = "select MessageText from message where height >= 96000";
                    }
                    else
                    {
                        query = "select MessageText from message where MST >= 0";
                    }
                    string link = string.Empty;
                    using(SQLiteCommand command = new SQLiteCommand(query, connection))
                    {
                        using(SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while(reader.Read())
                            {
                                if(!reader.IsDBNull(0))
                                {
                                    string url = this.ExtractUrl(reader.GetString(0));
                                    // link keeps its value between rows, so a NULL row re-checks
                                    // the previous link, which the duplicate test then skips.
                                    link = this.ExtractVcardName(url);
                                }
                                // The duplicate check scans the list once per row, and the list
                                // keeps links in first-seen order.
                                if(!string.IsNullOrEmpty(link) && links.IndexOf(link) < 0)
                                {
                                    links.Add(link);
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                JKN.I(StringConcat2.Concat("get ios contacts error:", ex.Message), MKN.Error);
            }
            // Runs after both success and a caught error, and also when Open failed and connection
            // is null.
            SqliteHelper.Close(connection);
            return links;
        }

        private string ExtractUrl(string text)
        {
            string url = string.Empty;
            int index = text.IndexOf("http://");
            if(index >= 0)
            {
                url = text.Substring(index);
            }
            return url;
        }

        private string ExtractVcardName(string url)
        {
            // The pattern matches a slash, a number of at least two digits whose first digit is 1
            // to 9, and ".vcf", such as "/123.vcf". The returned string is used as the link name
            // unchanged.
            return DYX.DL("/[1-9][0-9]+\\.vcf", url);
        }
    }
}

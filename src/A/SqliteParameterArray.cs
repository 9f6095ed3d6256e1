/*
 * Allocates a SQLiteParameter array of the given length with null entries.
 */
using System.Data.SQLite;

namespace A
{
    internal sealed class SqliteParameterArray
    {
        internal static SQLiteParameter[] Create(int length)
        {
            return new SQLiteParameter[length];
        }
    }
}

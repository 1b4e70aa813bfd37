// Part of the SQL Server stand-in for StudentCenter (see Program.cs): it is not SQL Server.
// Rewrites only the T-SQL that StudentCenter's SQL class and db/schema.sql use and SQLite lacks.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class TSql
    {
        const RegexOptions Options = RegexOptions.IgnoreCase;
        readonly SqliteConnection db;

        public TSql(SqliteConnection db)
        {
            this.db = db;
        }

        public string Rewrite(string sql)
        {
            // select top N ... -> select ... limit N
            Match top = Regex.Match(sql, @"^\s*select\s+top\s+(\d+)\s", Options);
            if (top.Success) sql = "select " + sql.Substring(top.Length) + " limit " + top.Groups[1].Value;
            // the even parts lie outside string literals
            string[] parts = Regex.Split(sql, "('(?:[^']|'')*')");
            for (int i = 0; i < parts.Length; i += 2) parts[i] = Code(parts[i]);
            return string.Concat(parts);
        }

        string Code(string sql)
        {
            sql = sql.Replace("+", "||"); // the T-SQL here uses + only to join strings
            sql = Regex.Replace(sql, @"\bDATALENGTH\s*\(", "length(", Options);
            sql = Regex.Replace(sql, @"\bint\s+identity\s*\(\s*1\s*,\s*1\s*\)\s+primary\s+key", "integer primary key autoincrement", Options);
            sql = Regex.Replace(sql, @"\bCONVERT\s*\(\s*n?varchar\s*,\s*([\w.]+)\s*,\s*120\s*\)", "strftime('%Y-%m-%d %H:%M:%S', $1)", Options);
            // insert into T values(...) leaves out T's identity column, as SQL Server does
            return Regex.Replace(sql, @"\binsert\s+into\s+(\w+)\s+values\b",
                m => "insert into " + m.Groups[1].Value + " (" + string.Join(",", Columns(m.Groups[1].Value)) + ") values", Options);
        }

        IEnumerable<string> Columns(string table)
        {
            var columns = new List<string>();
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = "select name from pragma_table_info($table) where pk = 0";
                cmd.Parameters.AddWithValue("$table", table);
                using (var rdr = cmd.ExecuteReader())
                    while (rdr.Read()) columns.Add(rdr.GetString(0));
            }
            return columns;
        }

        public void Run(string sql)
        {
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }
    }
}

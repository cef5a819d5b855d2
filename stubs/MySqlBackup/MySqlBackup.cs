// Stand-in for MySqlBackup.NET's MySqlBackup (the MySql.Data flavour is not served by a registry), with the members
// DataAccessLibrary calls: ImportFromFile runs the statements of a .sql file; ExportToFile writes a dump in the
// layout of mysqldump (optional CREATE TABLE, then per table one INSERT between ALTER TABLE ... KEYS comments, as
// SQLite_DataAccess.SyncFromMySQL reads it) of every table or of the listed ones.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;

namespace MySql.Data.MySqlClient
{
    public class MySqlBackupExportInfo
    {
        public bool ExportTableStructure = true;
        public bool RecordDumpTime = true;
        public List<string> TablesToBeExportedList = new List<string>();
    }

    public class MySqlBackup : IDisposable
    {
        private readonly MySqlCommand cmd;
        public MySqlBackupExportInfo ExportInfo = new MySqlBackupExportInfo();

        public MySqlBackup(MySqlCommand cmd)
        {
            this.cmd = cmd;
        }

        /// <summary>Runs each statement of the file; a statement ends with ';' at the end of a line outside quotes.</summary>
        public void ImportFromFile(string filePath)
        {
            // Unlike MySqlBackup.NET's import, DELIMITER lines are not honoured, so a routine body
            // is cut at each line ending in ';' outside quotes.
            StringBuilder sb = new StringBuilder();
            char quote = '\0';
            foreach (string line in File.ReadAllLines(filePath, Encoding.UTF8))
            {
                if (sb.Length == 0 && (line.Trim().Length == 0 || line.StartsWith("--"))) continue;
                for (int i = 0; i < line.Length; i++)
                {
                    char c = line[i];
                    if (quote != '\0' && c == '\\') i++;
                    else if (quote != '\0' && c == quote) quote = '\0';
                    else if (quote == '\0' && (c == '\'' || c == '"' || c == '`')) quote = c;
                }
                sb.AppendLine(line);
                if (quote == '\0' && line.TrimEnd().EndsWith(";"))
                {
                    cmd.CommandText = sb.ToString();
                    cmd.ExecuteNonQuery();
                    sb.Clear();
                }
            }
        }

        public void ExportToFile(string filePath)
        {
            // Results in utf8mb4: MySql.Data 6.9 cannot read the utf8mb3 that MariaDB's SHOW statements answer in.
            cmd.CommandText = "SET character_set_results = utf8mb4";
            cmd.ExecuteNonQuery();
            List<string> tables = new List<string>(ExportInfo.TablesToBeExportedList);
            if (tables.Count == 0)
            {
                cmd.CommandText = "SHOW TABLES";
                using (MySqlDataReader r = cmd.ExecuteReader())
                    while (r.Read()) tables.Add(r.GetString(0));
            }
            using (StreamWriter sw = new StreamWriter(filePath, false, new UTF8Encoding(false)))
            {
                if (ExportInfo.RecordDumpTime) sw.WriteLine("-- Dump time: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                foreach (string table in tables)
                {
                    if (ExportInfo.ExportTableStructure)
                    {
                        cmd.CommandText = "SHOW CREATE TABLE `" + table + "`";
                        using (MySqlDataReader r = cmd.ExecuteReader())
                        {
                            r.Read();
                            sw.WriteLine("DROP TABLE IF EXISTS `" + table + "`;");
                            sw.WriteLine(r.GetString(1) + ";");
                        }
                    }
                    cmd.CommandText = "SELECT * FROM `" + table + "`";
                    List<string> rows = new List<string>();
                    List<string> columns = new List<string>();
                    using (MySqlDataReader r = cmd.ExecuteReader())
                    {
                        for (int i = 0; i < r.FieldCount; i++) columns.Add("`" + r.GetName(i) + "`");
                        while (r.Read())
                        {
                            string[] values = new string[r.FieldCount];
                            for (int i = 0; i < r.FieldCount; i++) values[i] = ToSql(r.GetValue(i));
                            rows.Add("(" + string.Join(",", values) + ")");
                        }
                    }
                    if (rows.Count == 0) continue;
                    sw.WriteLine("/*!40000 ALTER TABLE `" + table + "` DISABLE KEYS */;");
                    sw.WriteLine("INSERT INTO `" + table + "` (" + string.Join(",", columns) + ") VALUES");
                    sw.WriteLine(string.Join(",\n", rows) + ";");
                    sw.WriteLine("/*!40000 ALTER TABLE `" + table + "` ENABLE KEYS */;");
                }
            }
        }

        private static string ToSql(object value)
        {
            if (value == null || value is DBNull) return "NULL";
            if (value is byte[] bytes) return "X'" + BitConverter.ToString(bytes).Replace("-", "") + "'";
            if (value is DateTime time) return "'" + time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            if (value is bool flag) return flag ? "1" : "0";
            if (value is IFormattable number && !(value is string)) return number.ToString(null, CultureInfo.InvariantCulture);
            return "'" + value.ToString().Replace("\\", "\\\\").Replace("'", "''") + "'";
        }

        public void Dispose()
        {
        }
    }
}

/*
 * Static helpers that read the server clock through DbMain, build a quoted SQL IN list,
 * Base64-decode the stored mail password, and name or delete temporary files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GARRERIA.Base.Systems;

namespace GARRERIA.Base.Utilities
{
    public static class Functions
    {
        public const string TYPE_FILE_PDF = ".pdf";
        public const string TYPE_FILE_HTML = ".html";

        public static DateTime GetDateTimeServer(GARRERIAMain mainSystem)
        {
            // Uses the database server's clock (LOCALTIMESTAMP, without time zone), so times agree
            // with rows written there rather than with this machine.
            return Convert.ToDateTime(mainSystem.DbMain.ExecuteScalar(mainSystem.DbMain.GetSqlStringCommand("SELECT LOCALTIMESTAMP")));
        }

        public static DateTime GetShortDateTimeServer(GARRERIAMain mainSystem)
        {
            // Date only, so the time part is midnight.
            return Convert.ToDateTime(mainSystem.DbMain.ExecuteScalar(mainSystem.DbMain.GetSqlStringCommand("SELECT CURRENT_DATE")));
        }

        // "A,B" -> "'A','B'", the contents of an SQL IN ( ... ) list.
        public static string PopulateString(string list)
        {
            List<string> items = new List<string>();
            // Example: " A, ,B'x" gives 'A','B''x'. Items are trimmed, blanks are dropped and
            // single quotes are doubled. An empty or all-blank list gives an empty string.
            foreach (string item in list.Split(','))
            {
                if (item.Trim().Length > 0)
                {
                    items.Add("'" + item.Trim().Replace("'", "''") + "'");
                }
            }
            return string.Join(",", items);
        }

        // The mail password is stored Base64-encoded (UTF-8) in the system variables.
        public static string Decrypt(string cipher)
        {
            // Input that is not valid Base64 throws FormatException.
            return Encoding.UTF8.GetString(Convert.FromBase64String(cipher));
        }

        public static string GetTempFilePathWithExtension(string extension)
        {
            // A new GUID makes the name unique. The file itself is not created here.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + extension);
        }

        public static void FileDelete(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}

/*
 * Copies a file kept in the database out to a temporary file so that it can be opened by path.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using GARRERIA.Base.Systems;
using GARRERIA.Base.Utilities;

namespace GARRERIA.Base.Forms
{
    public static class FrmTranPrint
    {
        // Writes the stored file TBL_COMMON_FILE.ID = fileId to a temp file (same extension) and returns its path; "" when there is none.
        public static string GetFile(GARRERIAMain mainSystem, decimal fileId)
        {
            DbCommand command = mainSystem.DbMain.GetSqlStringCommand("SELECT FILE_NAME, FILE_DATA FROM TBL_COMMON_FILE WHERE ID = :ID");
            mainSystem.DbMain.AddInParameter(command, "ID", DbType.Decimal, fileId);
            DataTable table = mainSystem.DbMain.LoadDataTable(command, "TBL_COMMON_FILE");
            // No row, or a null FILE_DATA, gives an empty path, which callers have to test before
            // opening anything.
            if (table.Rows.Count == 0 || table.Rows[0]["FILE_DATA"] == DBNull.Value)
            {
                return string.Empty;
            }
            // The extension comes from the stored FILE_NAME, so the temporary file keeps the
            // file's type.
            string path = Functions.GetTempFilePathWithExtension(Path.GetExtension(table.Rows[0]["FILE_NAME"].ToString()));
            File.WriteAllBytes(path, (byte[])table.Rows[0]["FILE_DATA"]);
            return path;
        }
    }
}

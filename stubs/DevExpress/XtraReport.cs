// Stand-in for DevExpress XtraReports (DevExpress.XtraReports.UI.XtraReport), a commercial report renderer
// that no package registry serves. It renders plainly what a report holds: its layout text, its title and its
// data source (a DataTable) as an HTML table, a minimal one-page PDF, or a blank bitmap image.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraReports.UI
{
    public class XtraReport
    {
        private readonly ExportOptions exportOptions = new ExportOptions();

        public object DataSource { get; set; }

        public string DisplayName { get; set; }

        public string LayoutText { get; private set; }

        public ExportOptions ExportOptions
        {
            get { return exportOptions; }
        }

        /// <summary>
        /// Only reads and stores the file's text. DevExpress instead rebuilds the report's bands
        /// and controls from the layout.
        /// </summary>
        public void LoadLayout(string fileName)
        {
            LayoutText = File.ReadAllText(fileName);
        }

        private DataTable Table
        {
            // Any DataSource other than a DataTable counts as empty here. DevExpress also binds
            // DataSets, lists and other sources.
            get { return DataSource as DataTable ?? new DataTable(); }
        }

        /// <summary>
        /// Ignores options and writes the layout text raw, followed by a plain table of every
        /// column. DevExpress renders the designed report.
        /// </summary>
        public void ExportToHtml(Stream stream, HtmlExportOptions options)
        {
            StringBuilder html = new StringBuilder("<html><body>");
            if (!string.IsNullOrEmpty(DisplayName))
            {
                html.Append("<h3>").Append(WebUtility.HtmlEncode(DisplayName)).Append("</h3>");
            }
            if (!string.IsNullOrEmpty(LayoutText))
            {
                html.Append("<div>").Append(LayoutText).Append("</div>");
            }
            html.Append("<table border=\"1\"><tr>");
            foreach (DataColumn column in Table.Columns)
            {
                html.Append("<th>").Append(WebUtility.HtmlEncode(column.Caption)).Append("</th>");
            }
            html.Append("</tr>");
            foreach (DataRow row in Table.Rows)
            {
                html.Append("<tr>");
                foreach (DataColumn column in Table.Columns)
                {
                    html.Append("<td>").Append(WebUtility.HtmlEncode(FormatValue(row[column]))).Append("</td>");
                }
                html.Append("</tr>");
            }
            html.Append("</table></body></html>");
            byte[] bytes = new UTF8Encoding(false).GetBytes(html.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        public void ExportToHtml(string path, HtmlExportOptions options)
        {
            using (FileStream stream = File.Create(path))
            {
                ExportToHtml(stream, options);
            }
        }

        /// <summary>
        /// Writes one page of text lines in Helvetica, whatever the layout or row count. DevExpress
        /// paginates the designed report.
        /// </summary>
        public void ExportToPdf(Stream stream)
        {
            List<string> lines = new List<string>();
            lines.Add(DisplayName ?? string.Empty);
            foreach (DataRow row in Table.Rows)
            {
                List<string> cells = new List<string>();
                foreach (object value in row.ItemArray)
                {
                    cells.Add(FormatValue(value));
                }
                lines.Add(string.Join(" | ", cells));
            }
            StringBuilder content = new StringBuilder("BT /F1 10 Tf 40 800 Td 14 TL");
            foreach (string line in lines)
            {
                content.Append(" (").Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '");
            }
            content.Append(" ET");
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
            {
                pdf.Append(offset.ToString("0000000000")).Append(" 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            byte[] bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(pdf.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Writes a blank white 24-bit BMP, sized by row count, and ignores options. DevExpress
        /// draws the report's content.
        /// </summary>
        public void ExportToImage(Stream stream, ImageExportOptions options)
        {
            int width = 200;
            int height = 20 * (Table.Rows.Count + 1);
            int rowSize = width * 3;
            int dataSize = rowSize * height;
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)'B');
            writer.Write((byte)'M');
            writer.Write(54 + dataSize);
            writer.Write(0);
            writer.Write(54);
            writer.Write(40);
            writer.Write(width);
            writer.Write(height);
            writer.Write((short)1);
            writer.Write((short)24);
            writer.Write(0);
            writer.Write(dataSize);
            writer.Write(2835);
            writer.Write(2835);
            writer.Write(0);
            writer.Write(0);
            byte[] white = new byte[dataSize];
            for (int i = 0; i < white.Length; i++)
            {
                white[i] = 255;
            }
            writer.Write(white);
            writer.Flush();
        }

        private static string FormatValue(object value)
        {
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("dd/MM/yyyy HH:mm");
            }
            return Convert.ToString(value);
        }
    }
}

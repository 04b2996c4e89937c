// Stand-in for the report renderer of *.rpt reports, which can't be had here: it reads the
// record that the selection names from the database and writes a one-page PDF that lists its
// columns. The report's own layout can't be had.
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using TrackIt.Core.DataAccess;

namespace TrackIt.Utility.Reporting
{
    public static class ReportRenderer
    {
        /// <summary>
        /// The PDF of the record whose column (TABLE.COLUMN) holds the id; ObjectNotFoundException
        /// when there is none.
        /// </summary>
        public static byte[] RenderPdf(string reportName, string selectionColumn, int id)
        {
            string[] tableAndColumn = selectionColumn.Split('.');
            DataRow record;
            using (DBSession session = DBSession.OpenNew(null).Connect())
            {
                record = session.QueryRow(string.Format("SELECT * FROM {0} WHERE {1} = @p0", tableAndColumn[0], tableAndColumn[1]), id, tableAndColumn[0]);
            }
            var lines = new List<string> { reportName };
            lines.AddRange(record.Table.Columns.Cast<DataColumn>().Select(column => column.ColumnName + ": " + record[column]));
            return WritePdf(lines);
        }

        private static byte[] WritePdf(IList<string> lines)
        {
            var text = new StringBuilder("BT /F1 10 Tf 50 790 Td 14 TL");
            foreach (string line in lines)
            {
                text.Append(" (").Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)").Replace("\r", " ").Replace("\n", " ")).Append(") '");
            }
            text.Append(" ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream"
            };
            Encoding latin1 = Encoding.GetEncoding("iso-8859-1");
            var pdf = new MemoryStream();
            var offsets = new List<long>();
            Write(pdf, latin1, "%PDF-1.4\n");
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                Write(pdf, latin1, (i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            long xref = pdf.Length;
            Write(pdf, latin1, "xref\n0 " + (objects.Length + 1) + "\n0000000000 65535 f \n" + string.Concat(offsets.Select(offset => offset.ToString("D10") + " 00000 n \n")));
            Write(pdf, latin1, "trailer\n<< /Size " + (objects.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return pdf.ToArray();
        }

        private static void Write(Stream stream, Encoding encoding, string text)
        {
            byte[] bytes = encoding.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}

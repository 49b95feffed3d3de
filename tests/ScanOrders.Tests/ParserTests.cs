/*
 * Feeds hand-built replies to PacketParser and checks the two readers over it:
 * CP_RESULT.ParseQuery for a binary query reply and ReportResult.ParseReport for caret-separated
 * report text. Neither reader throws at the caller; each hands back an error string, with an empty
 * string meaning success, so the tests compare those strings first and then the typed cells in
 * FieldValues.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using NorviRio;
using Xunit;

namespace ScanOrders.Tests
{
    /// <summary>The readers of the server's replies, over PacketParser.</summary>
    public class ParserTests
    {
        /// <summary>
        /// Builds one binary query reply in memory; cutAt keeps only that many leading bytes, which
        /// lets a test end the reply early.
        /// </summary>
        static byte[] QueryBuffer(int? cutAt = null)
        {
            var b = new MemoryStream();
            // Short writes the low 16 bits high byte first, and Str writes the UTF-8 bytes plus a
            // zero terminator, so each string ends at its first zero byte.
            void Short(int v) { b.WriteByte((byte)(v >> 8)); b.WriteByte((byte)v); }
            void Str(string v) { var x = Encoding.UTF8.GetBytes(v); b.Write(x, 0, x.Length); b.WriteByte(0); }
            b.WriteByte(1); b.WriteByte(1);
            Short(3);
            b.Write(new byte[] { 0, 0, 0, 2 }, 0, 4);
            Short(255); Short(0); Short(0);
            b.Write(new byte[] { 1, 3, 5 }, 0, 3);
            // Three field names, then two rows of three values, all as text; ParseQuery turns the
            // values into the typed cells asserted below.
            Str("name"); Str("count"); Str("price");
            Str("Müller"); Str("12"); Str("4.5");
            Str("Plant Mart"); Str("-3"); Str("");
            var all = b.ToArray();
            return cutAt == null ? all : all.Take(cutAt.Value).ToArray();
        }

        [Fact]
        public void QueryBufferGivesTypedColumns()
        {
            var r = new CP_RESULT();
            Assert.Equal("", r.ParseQuery(new PacketParser(QueryBuffer())));
            Assert.Equal(2, r.RowCount);
            Assert.Equal(new[] { FieldType.ftString, FieldType.ftInteger, FieldType.ftFloat }, r.FieldTypes);
            Assert.Equal("Müller", r.FieldValues.Rows[0]["name"]);
            // ColumnByFieldname returns a column that indexes a row directly, and the text "-3"
            // comes back as the integer -3; unknown names give null.
            Assert.Equal(-3, r.FieldValues.Rows[1][r.ColumnByFieldname("count")]);
            Assert.Equal(4.5, r.FieldValues.Rows[0]["price"]);
            Assert.Null(r.ColumnByFieldname("missing"));
        }

        [Fact]
        public void ShortQueryBufferIsAnError()
        {
            var r = new CP_RESULT();
            // The fixed bytes before the names take 17 bytes and the three names 17 more, so a cut
            // at 40 lands inside "Müller", whose ü takes two UTF-8 bytes; running out inside a
            // string is reported as an end of file.
            Assert.Equal("ParseQuery: Unexpected end of file found", r.ParseQuery(new PacketParser(QueryBuffer(40))));
            // The same object then parses the full reply and ends with exactly two rows, so a
            // failed parse does not block a later one.
            Assert.Equal("", r.ParseQuery(new PacketParser(QueryBuffer())));
            Assert.Equal(2, r.FieldValues.Rows.Count);
            // A cut at 6 stops before any string, and there the failure surfaces as a caught
            // exception instead.
            Assert.StartsWith("ParseQuery: Exception thrown", new CP_RESULT().ParseQuery(new PacketParser(QueryBuffer(6))));
        }

        static ReportResult Report(string text)
        {
            var r = new ReportResult();
            r.ParseReport(new PacketParser(Encoding.UTF8.GetBytes(text)));
            return r;
        }

        [Fact]
        public void ReportTextGivesSeveralTypedTables()
        {
            // The first line for a table name is its header, where a <TYPE> suffix sets a column's
            // type; later lines with that name are rows, ending in CRLF or LF.
            var r = Report("results^Result^\r\n" +
                           "orderhdr^Orderno^Dtewtd<DATE>^Total<MONEY>^Lines<INT>^\n" +
                           "results^Success!^\n" +
                           "orderhdr^5001^2026-12-20^12.5^3^\n" +
                           "orderhdr^5002^^^^\n");
            Assert.Equal("", r.ErrorMessage);
            Assert.Equal(new[] { "results", "orderhdr" }, r.TableList.Select(t => t.TableName));
            Assert.Equal("Success!", r.GetTable("results").FieldValues.Rows[0][0]);
            var hdr = r.GetTable("orderhdr");
            Assert.Equal(2, hdr.RowCount);
            Assert.Equal(new DateTime(2026, 12, 20), hdr.FieldValues.Rows[0]["Dtewtd"]);
            Assert.Equal(12.5, hdr.FieldValues.Rows[0]["Total"]);
            Assert.Equal(3, hdr.FieldValues.Rows[0]["Lines"]);
            // An empty value in a typed column becomes zero, here 0.0 for the MONEY column.
            Assert.Equal(0.0, hdr.FieldValues.Rows[1]["Total"]);
            Assert.Null(r.GetTable("missing"));
        }

        [Fact]
        public void ReportErrorsAreReported()
        {
            Assert.Equal("ERROR: unknown report x", Report("ERROR: unknown report x\n").ErrorMessage);
            Assert.Equal("ParseReport: Error! No header returned.", Report("").ErrorMessage);
            // A row may only use a table name that already had a header line, and may not carry
            // more values than that header has fields.
            Assert.StartsWith("ParseReport: Invalid table name found: other",
                Report("t^A^\nt^1^\nother^2^\n").ErrorMessage);
            Assert.StartsWith("ParseReport: Additional data found", Report("t^A^\nt^1^2^\n").ErrorMessage);
            Assert.StartsWith("Invalid field type specified 'FOO'", Report("t^A<FOO>^\n").ErrorMessage);
        }
    }
}

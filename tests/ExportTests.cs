/*
 * End-to-end tests for the export program, using a SQLite Northwind catalog. Each test builds a
 * fresh folder whose database holds a chosen number of orders, runs the built program there as a
 * separate process, then reads back the workbook it wrote. The tests check the sheet names, the
 * row counts per sheet, the header row and the order IDs across all sheets, and that an earlier
 * file is left untouched when there are no orders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Data.Sqlite;
using Xunit;

namespace ExportToExcel.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// Makes a new folder holding Northwind.db cut to the given number of orders, so that each
        /// run of the program starts from its own catalog.
        /// </summary>
        private static string NewFolder(int orders)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string database = Path.Combine(folder, "Northwind.db");
            // Pooling is off so that disposing the connection really closes the database file
            // before the program opens it.
            using (SqliteConnection connection =
                new SqliteConnection("Data Source=" + database + ";Pooling=False"))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = File.ReadAllText(
                    Path.Combine(AppContext.BaseDirectory, "Northwind.sql"));
                command.ExecuteNonQuery();
                // This keeps the first n order IDs from 10248. For example, 250 deletes every
                // order from 10498 up, which leaves 10248 to 10497.
                command.CommandText = "DELETE FROM Orders WHERE OrderID >= 10248 + $orders;";
                command.Parameters.AddWithValue("$orders", orders);
                command.ExecuteNonQuery();
            }
            return folder;
        }

        /// <summary>
        /// Runs the built program in the folder, as a process of its own since its table is
        /// static, and returns the path of the workbook it writes there.
        /// </summary>
        private static string Run(string folder)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet",
                Path.Combine(AppContext.BaseDirectory, "ExportToExcel.dll"));
            start.WorkingDirectory = folder;
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
                // A nonzero exit fails the test here, before any workbook is read.
                Assert.Equal(0, process.ExitCode);
            }
            // Path.Combine returns a rooted second path unchanged. Where "C:\\MyExcel.xlsx" is not
            // rooted, it becomes a file of that literal name inside the folder.
            return Path.Combine(folder, "C:\\MyExcel.xlsx");
        }

        /// <summary>
        /// Reads each sheet's name and the texts of its rows, in the workbook's order.
        /// </summary>
        private static List<(string Name, List<string[]> Rows)> ReadSheets(string path)
        {
            List<(string Name, List<string[]> Rows)> sheets =
                new List<(string Name, List<string[]> Rows)>();
            using (SpreadsheetDocument workbook = SpreadsheetDocument.Open(path, false))
            {
                foreach (Sheet sheet in workbook.WorkbookPart.Workbook.Sheets.Elements<Sheet>())
                {
                    WorksheetPart part = (WorksheetPart)workbook.WorkbookPart.GetPartById(sheet.Id);
                    // Each row becomes the texts of its cells, with the header row first. This
                    // assumes every cell carries a CellValue.
                    List<string[]> rows = part.Worksheet.Descendants<Row>()
                        .Select(r => r.Elements<Cell>().Select(c => c.CellValue.Text).ToArray())
                        .ToList();
                    sheets.Add((sheet.Name, rows));
                }
            }
            return sheets;
        }

        [Fact]
        public void ExportsOrdersInSheetsOfAHundredUnderAHeader()
        {
            List<(string Name, List<string[]> Rows)> sheets = ReadSheets(Run(NewFolder(250)));

            Assert.Equal(new[] { "Sheet1", "Sheet2", "Sheet3" }, sheets.Select(s => s.Name));
            // 250 orders fill sheets of 100, 100 and 50 data rows, and each sheet has one header
            // row on top.
            Assert.Equal(new[] { 101, 101, 51 }, sheets.Select(s => s.Rows.Count));
            Assert.All(sheets, s => Assert.Equal(new[] { "OrderID", "CustomerID" }, s.Rows[0]));
            // The first data row of Sheet2 is order 10248 + 100 = 10348.
            Assert.Equal(new[] { "10348", "VINET" }, sheets[1].Rows[1]);
            IEnumerable<string> orderIds = sheets.SelectMany(s => s.Rows.Skip(1)).Select(r => r[0]);
            Assert.Equal(Enumerable.Range(10248, 250).Select(i => i.ToString()), orderIds);
        }

        [Fact]
        public void FullLastBatchAddsNoEmptySheet()
        {
            List<(string Name, List<string[]> Rows)> sheets = ReadSheets(Run(NewFolder(200)));

            Assert.Equal(new[] { "Sheet1", "Sheet2" }, sheets.Select(s => s.Name));
            // 200 orders fill exactly two sheets, so no third sheet with only a header is added.
            Assert.Equal(new[] { 101, 101 }, sheets.Select(s => s.Rows.Count));
        }

        [Fact]
        public void NoOrdersLeaveAnEarlierWorkbookAsItWas()
        {
            string folder = NewFolder(0);
            string path = Path.Combine(folder, "C:\\MyExcel.xlsx");
            File.WriteAllText(path, "earlier workbook");

            // Run still requires exit code 0 when there are no orders to export.
            Run(folder);

            Assert.Equal("earlier workbook", File.ReadAllText(path));
        }
    }
}

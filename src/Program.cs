/*
 * Streams the OrderID and CustomerID rows of the Northwind Orders table into a workbook at a fixed
 * path, with one worksheet for each batch of up to rowsPerSheet rows. Main fills the shared static
 * ResultsData table row by row. Each time a batch fills, it calls ExportToOxml and then clears the
 * table. The first call deletes any existing file and writes Sheet1. Later calls reopen the file
 * and append a sheet numbered one past the highest existing SheetId, so the first call must pass
 * true.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq; 
using System.IO;
using System.Collections.Generic;
using DocumentFormat.OpenXml; 
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet; 

namespace ExportToExcel
{
    class Program
    {
        /// <summary>
        /// Batch size and also the data row count of every sheet except possibly the last; for
        /// example, 250 rows become sheets of 100, 100 and 50 rows.
        /// </summary>
        private static int rowsPerSheet = 100;
        /// <summary>
        /// Shared between Main and ExportToOxml and holds only the current batch; its columns are
        /// built once from the reader schema, and Clear removes rows but keeps them.
        /// </summary>
        private static DataTable ResultsData = new DataTable();
        static void Main(string[] args)
        {
            using (SqlConnection connection = new SqlConnection(
                @"Data Source=localhost\SQL2008;Initial " +
                @"Catalog=Northwind;Integrated Security=SSPI"))
            {
                // Retrieve a reader from the database
                SqlCommand command = new SqlCommand(
                    "SELECT OrderID, CustomerID FROM dbo.Orders;",
                    connection);
                connection.Open();
                SqlDataReader reader = command.ExecuteReader();
                int rowCount = 0;
                // Stays true until the first batch is written, telling ExportToOxml to create the
                // file instead of opening it.
                bool isFirstTime = true;

                // Build DataTable to store sections of rows
                DataTable dataTableSchema = reader.GetSchemaTable();
                // Kept in the reader's ordinal order so that listColumns[i] at the copy loop
                // matches reader[i].
                List<DataColumn> listColumns = new List<DataColumn>();
                if (dataTableSchema != null)
                {
                    foreach (DataRow dataRow in dataTableSchema.Rows)
                    {
                        // Take the column name from the reader's schema
                        string columnName = Convert.ToString(dataRow["ColumnName"]);
                        // Add the column definition to the data table
                        DataColumn column = 
                            new DataColumn(columnName, (Type)(dataRow["DataType"]));
                        // These constraints are checked only within ResultsData, which is emptied
                        // after every batch, so Unique is never enforced across sheets.
                        column.Unique = (bool)dataRow["IsUnique"];
                        column.AllowDBNull = (bool)dataRow["AllowDBNull"];
                        column.AutoIncrement = (bool)dataRow["IsAutoIncrement"];
                        listColumns.Add(column);
                        ResultsData.Columns.Add(column);
                    }
                }

                while (reader.Read())
                {
                    DataRow dataRow = ResultsData.NewRow();
                    for (int i = 0; i < listColumns.Count; i++)
                    {
                        dataRow[listColumns[i]] = reader[i];
                    }
                    ResultsData.Rows.Add(dataRow);
                    rowCount++;
                    // When a batch is full, the counter resets to zero before export so the next
                    // batch counts from the start again.
                    if (rowCount == rowsPerSheet)
                    {
                        rowCount = 0;
                        ExportToOxml(isFirstTime);
                        // Clearing after the export keeps each sheet limited to its own rows.
                        ResultsData.Clear();
                        isFirstTime = false;
                    }
                }

                // Writes the leftover partial batch; with exactly 200 rows this is skipped, and
                // with no rows at all no file is created or deleted.
                if (ResultsData.Rows.Count > 0)
                {
                    ExportToOxml(isFirstTime);
                    ResultsData.Clear();
                }

                reader.Close();
            }
        }
        private static void ExportToOxml(bool firstTime)
        {
            // Removes a workbook left from an earlier run so the first sheet starts a fresh file.
            if (firstTime && File.Exists("C:\\MyExcel.xlsx"))
            {
                File.Delete("C:\\MyExcel.xlsx");
            }

            // Used as-is only on the create path; the append path recomputes it from the sheets
            // already saved.
            uint sheetId = 1;

            if (firstTime)
            {
                // Create a new spreadsheet.
                using (SpreadsheetDocument workbook =
                    SpreadsheetDocument.Create("C:\\MyExcel.xlsx",
                    SpreadsheetDocumentType.Workbook))
                {
                    WorkbookPart wbPart = workbook.AddWorkbookPart();
                    wbPart.Workbook = new Workbook();

                    // Add a new worksheet.
                    WorksheetPart wsPart = wbPart.AddNewPart<WorksheetPart>();
                    SheetData sheetData = new SheetData();
                    // Data for the spreadsheet refers to the worksheet.
                    wsPart.Worksheet = new Worksheet(sheetData);

                    // Add the worksheet to the workbook's sheets.
                    Sheets sheets = workbook.WorkbookPart.Workbook.AppendChild(new Sheets());
                    // Id ties the sheet entry to the worksheet part through its relationship id,
                    // and the name follows the number, giving Sheet1 here.
                    Sheet sheet = new Sheet()
                    {
                        Id = workbook.WorkbookPart.GetIdOfPart(wsPart),
                        SheetId = sheetId,
                        Name = "Sheet" + sheetId
                    };
                    sheets.Append(sheet);

                    // Add the data to the worksheet.
                    Row headerRow = new Row();
                    // The header row repeats the column names on every sheet, because each batch
                    // gets its own worksheet.
                    foreach (DataColumn col in ResultsData.Columns)
                    {
                        Cell cell = new Cell()
                        {
                            DataType = CellValues.String,
                            CellValue = new CellValue(col.ColumnName)
                        };
                        headerRow.AppendChild(cell);
                    }
                    sheetData.AppendChild(headerRow);

                    // Every value is written as a string cell via ToString, so numbers become text
                    // and DBNull becomes an empty string.
                    foreach (DataRow dsrow in ResultsData.Rows)
                    {
                        Row newRow = new Row();
                        foreach (DataColumn col in ResultsData.Columns)
                        {
                            Cell cell = new Cell()
                            {
                                DataType = CellValues.String,
                                CellValue = new CellValue(dsrow[col].ToString())
                            };
                            newRow.AppendChild(cell);
                        }
                        sheetData.AppendChild(newRow);
                    }
                    wbPart.Workbook.Save();
                    workbook.Close();
                }
            }
            else
            {
                using (SpreadsheetDocument xl =
                    SpreadsheetDocument.Open("C:\\MyExcel.xlsx", true))
                {
                    WorkbookPart workbookPart = xl.WorkbookPart;
                    // Only creates a Workbook element when the opened part has none.
                    if (workbookPart.Workbook == null)
                        workbookPart.Workbook = new Workbook();
                    // Add a new worksheet.
                    WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                    SheetData sheetData = new SheetData();
                    // Data for the spreadsheet refers to the worksheet.
                    worksheetPart.Worksheet = new Worksheet(sheetData);

                    // Add the worksheet to the workbook's sheets.
                    Sheets sheets = xl.WorkbookPart.Workbook.Sheets;
                    // Next id is the highest existing SheetId plus one; with Sheet1 and Sheet2
                    // present, this yields 3 and the name Sheet3.
                    if (sheets.Elements<Sheet>().Any())
                    {
                        sheetId = sheets.Elements<Sheet>().
                            Max(s => s.SheetId.Value) + 1;
                    }
                    else
                    {
                        sheetId = 1;
                    }
                    Sheet sheet = new Sheet()
                    {
                        Id = xl.WorkbookPart.GetIdOfPart(worksheetPart),
                        SheetId = sheetId,
                        Name = "Sheet" + sheetId
                    };
                    sheets.Append(sheet);

                    // Same header and row layout as the create path, so every sheet has identical
                    // columns.
                    Row headerRow = new Row();
                    foreach (DataColumn col in ResultsData.Columns)
                    {
                        Cell cell = new Cell()
                        {
                            DataType = CellValues.String,
                            CellValue = new CellValue(col.ColumnName)
                        };
                        headerRow.AppendChild(cell);
                    }
                    sheetData.AppendChild(headerRow);

                    foreach (DataRow dsrow in ResultsData.Rows)
                    {
                        Row newRow = new Row();
                        foreach (DataColumn col in ResultsData.Columns)
                        {
                            Cell cell = new Cell()
                            {
                                DataType = CellValues.String,
                                CellValue = new CellValue(dsrow[col].ToString())
                            };
                            newRow.AppendChild(cell);
                        }
                        sheetData.AppendChild(newRow);
                    }

                    // Saves the workbook part so the new sheet entry is persisted before the
                    // document is closed.
                    workbookPart.Workbook.Save();
                    xl.Close();
                }
            }
        }
    }
}

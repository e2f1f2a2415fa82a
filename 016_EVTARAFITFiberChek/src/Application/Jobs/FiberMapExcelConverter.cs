using System;
using System.Linq;
using System.Windows;
using System.IO;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Zalronex;
using Syncfusion.XlsIO;
using System.Collections.Generic;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.Jobs
{
	public static class FiberMapExcelConverter
	{
		/// <summary>
		/// Reads name/value pairs from the second worksheet; returns true with an empty dictionary
		/// when that sheet or its header row is absent.
		/// </summary>
		public static bool TryLoadJobInfoFromExcelFile(
			string excelFile, out IDictionary<string, string> jobInfo)
		{
			try
			{
				jobInfo = new Dictionary<string, string>();

				// Read the file into a memory stream because Dispose gets called on the input stream
				byte[] data = MiscUtils.FileReadAllBytes(excelFile);
				MemoryStream input = new MemoryStream(data);

                ExcelEngine ee = new ExcelEngine();
				IWorkbook workbook = ee.Excel.Workbooks.Open(input);
				// Worksheets is zero-based while cells are one-based, so index 1 is the second
				// sheet.
				if (workbook.Worksheets.Count > 1)
				{
					IWorksheet sheet = workbook.Worksheets[1];
					if (sheet.Columns.Length >= 2 && sheet.Rows.Length >= 2)
					{
						string header1 = (sheet[1, 1].DisplayText ?? "").ToLower();
						string header2 = (sheet[1, 2].DisplayText ?? "").ToLower();
						// Header match is case-insensitive and by substring, so "Field Name" and
						// "Value (text)" also qualify.
						if (header1.Contains("name") && header2.Contains("value"))
						{
							for (int row = 2; row <= sheet.Rows.Length; row++)
							{
								string name = sheet[row, 1].DisplayText;
								if (!MiscUtils.IsNullOrWhiteSpace(name))
								{
									string value = sheet[row, 2].DisplayText;
									// Names are trimmed keys; a duplicate name later in the sheet
									// overwrites the earlier value.
									jobInfo[name.Trim()] = (value != null ? value.Trim() : value);
								}

								// Rows 2 through 20 are read, so at most 19 entries.
								if (row == 20) // We only care about the first 20 rows
								{
									break;
								}
							}
						}
					}
				}

				return true;
			}
			catch
			{
				// Not interested
			}

			jobInfo = null;
			return false;
		}

		/// <summary>
		/// Builds a map from the first worksheet; any read or parse failure yields false and a null
		/// definition.
		/// </summary>
		public static bool TryLoadFromExcelFile(string excelFile, out FiberMapDefinition definition)
		{
			try
			{
				// Read the file into a memory stream because Dispose gets called on the input stream
				byte[] data = MiscUtils.FileReadAllBytes(excelFile);
				MemoryStream input = new MemoryStream(data);

				// Load the input stream into an XlsIO object
				ExcelEngine ee = new ExcelEngine();
				IWorksheet sheet = ee.Excel.Workbooks.Open(input).Worksheets[0];

				// Test to see if the upper left corner is empty, which would mean that the 
				// labels are all actually in Row 2 and Column A.
				bool firstRowColumnEmpty = MiscUtils.IsNullOrWhiteSpace(sheet[1, 1].Value);

				// Get starting point for labels (in XlsIO this is a 1based system).
				int startRow = 1, startCol = 1;

				int endCol = sheet.Columns.Last().Column;
				int endRow = sheet.Rows.Last().Row;

				// Work backwards from the end looking for non-empty columns
				while (endCol > 0 && IsColumnEmpty(sheet, endCol, startRow, endRow))
				{
					endCol--;
				}

				while (endRow > 0 && IsRowEmpty(sheet, endRow, startCol, endCol))
				{
					endRow--;
				}

				// With labels present, endCol and endRow become data counts rather than sheet
				// indexes; for a used range ending at E10 that gives 4 columns by 9 rows.
				if (firstRowColumnEmpty)
				{
					// Skip the first row/col
					if (endCol > 0) endCol--;
					if (endRow > 0) endRow--;
				}

				// Now read the labels
				string[] colLabels;
				string[] rowLabels;
				if (firstRowColumnEmpty)
				{
					colLabels = GetRow(sheet, startRow, startCol + 1, endCol);
					rowLabels = GetColumn(sheet, startCol, startRow + 1, endRow);
				}
				else
				{
					// Without a label row or column, the labels are arrays of nulls sized to the
					// data.
					colLabels = new string[endCol];
					rowLabels = new string[endRow];
				}

				// And finally read the data values, which should start at (1,1)
				int startRow2 = (firstRowColumnEmpty ? startRow + 1 : startRow);
				int startCol2 = (firstRowColumnEmpty ? startCol + 1 : startCol);
				// Indexed [column, row], the layout FiberMapDefinition expects.
				string[,] testNames = new string[endCol, endRow];
				for (int row = 0; row < endRow; row++)
				{
					string[] rowData = GetRow(sheet, row + startRow2, startCol2, endCol);
					for (int col = 0; col < endCol; col++)
					{
						testNames[col, row] = rowData[col];
					}
				}

				// Done!
				definition = new FiberMapDefinition(
					colLabels, rowLabels, testNames);
				return true;
			}
			catch
			{
				// Not interested
			}

			definition = null;
			return false;
		}

		/// <summary>
		/// The last argument is a count, not an end column; null display text becomes an empty
		/// string.
		/// </summary>
		private static string[] GetRow(IWorksheet sheet, int row, int colStart, int numCols)
		{
			string[] rowData = new string[numCols];
			for (int col = 0; col < numCols; col++)
			{
				string displayStr = sheet[row, colStart + col].DisplayText;
				rowData[col] = displayStr != null ? displayStr : "";
			}

			return rowData;
		}

		private static bool IsRowEmpty(IWorksheet sheet, int row, int colStart, int numCols)
		{
			for (int col = 0; col < numCols; col++)
			{
				if (!string.IsNullOrWhiteSpace(sheet[row, colStart + col].DisplayText))
				{
					return false;
				}
			}

			return true;
		}

		private static string[] GetColumn(IWorksheet sheet, int col, int rowStart, int numRows)
		{
			string[] colData = new string[numRows];
			for (int row = 0; row < numRows; row++)
			{
				string displayStr = sheet[rowStart + row, col].DisplayText;
				colData[row] = displayStr != null ? displayStr : "";
			}

			return colData;
		}

		private static bool IsColumnEmpty(IWorksheet sheet, int col, int rowStart, int numRows)
		{
			for (int row = 0; row < numRows; row++)
			{
				if (!string.IsNullOrWhiteSpace(sheet[rowStart + row, col].DisplayText))
				{
					return false;
				}
			}

			return true;
		}
	}
}

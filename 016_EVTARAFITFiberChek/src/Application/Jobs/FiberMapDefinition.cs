/*
 * Holds a grid of test names with column labels, row labels and a test order, and converts that
 * grid to and from a "FiberMap" XML element. Cells live in a two-dimensional array indexed
 * [column, row], so dimension 0 gives ColumnCount and dimension 1 gives RowCount. Both
 * constructors build a fresh cell object for every slot. LoadFromXElement reads the counts, labels
 * and cells leniently, clamping or skipping bad values, and then passes plain arrays to the
 * four-argument constructor. ToXElement writes the same attributes and child elements that the
 * loader reads, leaving out empty cells.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using EVTARA.FIT.DotNetCommons;
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Application.Jobs
{
	/// <summary>
	/// One grid slot holding a test name, where a null or blank name marks the slot as empty.
	/// </summary>
	public class FiberMapDefinitionCell : IFiberMapDefinitionCell
	{
		#region Construction

		public FiberMapDefinitionCell(string testName)
		{
			TestName = testName;
		}


		#endregion


		#region IFiberMapDefinitionCell Implementation

		#region Properties

		#region TestName

		public string TestName
		{
			get; private set;
		}

		#endregion


		#region IsEmpty

		public bool IsEmpty
		{
			// True for a null name, for "" and for whitespace-only names such as "  ".
			get { return MiscUtils.IsNullOrWhiteSpace(TestName); }
		}

		#endregion

		#endregion


		#region XML Conversion

		/// <summary>
		/// A missing or empty Name attribute sets TestName to null and replaces any earlier value.
		/// A whitespace-only name is kept as it is, but IsEmpty then reports true.
		/// </summary>
		public void FromXElement(XElement e)
		{
			string name = null;
			XAttribute nameAtt = e.Attribute("Name");
			if (nameAtt != null && !String.IsNullOrEmpty(nameAtt.Value))
			{
				name = nameAtt.Value;
			}

			TestName = name;
		}

		#endregion

		#endregion
	}

	public class FiberMapDefinition : IFiberMapDefinition
	{
		/// <summary>
		/// Written as the Format attribute through ToString(2), which gives "1.0".
		/// </summary>
		static readonly Version CurXmlFormat = new Version("1.0");

		/// <summary>
		/// Indexed [column, row], so the column is always the first subscript.
		/// </summary>
		FiberMapDefinitionCell[,] _cells;


		#region Construction

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="source">The object to copy.</param>
		public FiberMapDefinition(IFiberMapDefinition source)
		{
			string[] colLabels = new string[source.ColumnLabels.Length];
			Array.Copy(source.ColumnLabels, colLabels, colLabels.Length);
			ColumnLabels = colLabels;

			string[] rowLabels = new string[source.RowLabels.Length];
			Array.Copy(source.RowLabels, rowLabels, rowLabels.Length);
			RowLabels = rowLabels;

			TestOrder = source.TestOrder;

			// The dimensions come from the source's Cells array, not from its label arrays. The
			// row and column loops below read RowCount and ColumnCount from _cells, so this
			// allocation has to come first. A null source cell becomes a new cell with a null
			// name.
			_cells = new FiberMapDefinitionCell[source.Cells.GetLength(0), source.Cells.GetLength(1)];
			for (int row = 0; row < RowCount; row++)
			{
				for (int col = 0; col < ColumnCount; col++)
				{
					string testName = null;
					if (source.Cells[col, row] != null)
					{
						testName = source.Cells[col, row].TestName;
					}

					_cells[col, row] = new FiberMapDefinitionCell(testName);
				}
			}
		}

		/// <summary>
		/// Uses ColumnsFirst as the test order.
		/// </summary>
		public FiberMapDefinition(
			string[] columnLabels, string[] rowLabels,
			string[,] testNames)
			: this(columnLabels, rowLabels, testNames, FiberMapTestOrder.ColumnsFirst)
		{
		}

		public FiberMapDefinition(
			string[] columnLabels, string[] rowLabels,
			string[,] testNames, FiberMapTestOrder testOrder)
		{
			// Unlike the copy constructor, this keeps the label arrays by reference and does not
			// check their lengths against the grid size.
			ColumnLabels = columnLabels;
			RowLabels = rowLabels;
			TestOrder = testOrder;
			// testNames must be shaped [columns, rows]. For example, a string[3, 2] gives 3
			// columns and 2 rows.
			_cells = new FiberMapDefinitionCell[testNames.GetLength(0), testNames.GetLength(1)];

			for (int row = 0; row < RowCount; row++)
			{
				for (int col = 0; col < ColumnCount; col++)
				{
					_cells[col, row] = new FiberMapDefinitionCell(testNames[col, row]);
				}
			}
		}

		#endregion


		#region IFiberMapDefinition Implementation

		#region Properties

		#region ColumnCount

		public int ColumnCount
		{
			get { return _cells.GetLength(0); }
		}

		#endregion


		#region RowCount

		public int RowCount
		{
			get { return _cells.GetLength(1); }
		}

		#endregion


		#region ColumnLabels

		public string[] ColumnLabels
		{
			get; private set;
		}

		#endregion


		#region RowLabels

		public string[] RowLabels
		{
			get; private set;
		}

		#endregion


		#region Cells

		public IFiberMapDefinitionCell[,] Cells
		{
			// Returns the backing array itself rather than a copy.
			get { return _cells; }
		}

		#endregion


		#region TestOrder

		public FiberMapTestOrder TestOrder
		{
			get;
			set;
		}

		#endregion

		#endregion


		#region XML Conversion

		public static FiberMapDefinition LoadFromXElement(XElement e)
		{
			FiberMapDefinition fiberMapDefinition = null;

			Version xmlFormat = e.GetAttributeValue("Format", true)
				.TryParseVersion(new Version("1.0"));

			// The element name is compared case-insensitively. For any other element name, the
			// method returns null.
			if (e.Name.ToString().ToLowerInvariant() == "fibermap")
			{
				// Test Order
				FiberMapTestOrder testOrder = FiberMapTestOrder.ColumnsFirst;
				// A missing or non-numeric TestOrder parses to -1, which is not a defined enum
				// value, so ColumnsFirst is kept. The same happens for any out-of-range number.
				int testOrderInt = e.GetAttributeValue("TestOrder", true).TryParseInt(-1);
				if (Enum.IsDefined(typeof(FiberMapTestOrder), testOrderInt))
				{
					testOrder = (FiberMapTestOrder)testOrderInt;
				}

				// Column Count
				int colCount = e.GetAttributeValue("ColumnCount", true).TryParseInt(0);
				// Missing, non-numeric and negative counts all become 0.
				colCount = Math.Max(0, colCount);

				// Row Count
				int rowCount = e.GetAttributeValue("RowCount", true).TryParseInt(0);
				rowCount = Math.Max(0, rowCount);

				// When only one count is zero, it is raised to 1. For example, ColumnCount="4"
				// with no RowCount gives a 4x1 grid. When both counts are zero, the grid is 0x0.
				if (colCount == 0)
				{
					if (rowCount > 0)
					{
						colCount = 1;
					}
				}

				if (rowCount == 0)
				{
					if (colCount > 0)
					{
						rowCount = 1;
					}
				}

				// Now read the column and row labels
				string[] colLabels = new string[colCount];
				string[] rowLabels = new string[rowCount];

				XElement colLabelsElement = e.Element("ColumnLabels", true);
				if (colLabelsElement != null)
				{
					// Labels are taken in document order. If there are fewer Label elements than
					// the count, the remaining entries stay null; extra Label elements are
					// ignored. For example, colCount 3 with two labels leaves colLabels[2] null.
					XElement colLabel = colLabelsElement.Elements("Label", true).FirstOrDefault();
					for (int i = 0; i < colCount; i++)
					{
						if (colLabel != null)
						{
							colLabels[i] = colLabel.Value;
							// Moves to the next sibling whose name is "label" in any case,
							// skipping other elements in between.
							colLabel = colLabel.ElementsAfterSelf().FirstOrDefault(
								e0 => e0.Name.ToString().ToLowerInvariant() == "label");
						}
					}
				}

				XElement rowLabelsElement = e.Element("RowLabels", true);
				if (rowLabelsElement != null)
				{
					XElement rowLabel = rowLabelsElement.Elements("Label", true).FirstOrDefault();
					for (int i = 0; i < rowCount; i++)
					{
						if (rowLabel != null)
						{
							rowLabels[i] = rowLabel.Value;
							rowLabel = rowLabel.ElementsAfterSelf().FirstOrDefault(
								e0 => e0.Name.ToString().ToLowerInvariant() == "label");
						}
					}
				}

				// And finally put together the column and row labels, plus the cell labels
				string[,] testNames = new string[colCount, rowCount];
				XElement cellsElement = e.Element("Cells", true);
				if (cellsElement != null)
				{
					foreach (XElement cell in cellsElement.Elements("Cell", true))
					{
						int col = cell.GetAttributeValue("Column", true).TryParseInt(-1);
						int row = cell.GetAttributeValue("Row", true).TryParseInt(-1);
						string name = cell.GetAttributeValue("Name", true);
						// A cell whose coordinates are missing, non-numeric (parsed as -1) or
						// outside the grid is dropped. When two cells share the same coordinates,
						// the later one wins.
						if ((0 <= col && col < colCount) && (0 <= row && row < rowCount))
						{
							testNames[col, row] = name;
						}
					}
				}

				// Done!
				fiberMapDefinition = new FiberMapDefinition(colLabels, rowLabels, testNames, testOrder);
			}

			return fiberMapDefinition;
		}

		/// <summary>
		/// Returns null when the definition is null.
		/// </summary>
		public static XElement ToXElement(IFiberMapDefinition definition)
		{
			XElement e = null;
			if (definition != null)
			{
				e = new XElement("FiberMap",
					new XAttribute("ColumnCount", definition.ColumnCount.ToInvariantString()),
					new XAttribute("RowCount", definition.RowCount.ToInvariantString()),
					new XAttribute("Format", CurXmlFormat.ToString(2)),
					new XAttribute("TestOrder", ((int)definition.TestOrder).ToInvariantString()));

				// Column labels
				List<XElement> cells = new List<XElement>();
				for (int col = 0; col < definition.ColumnCount; col++)
				{
					// A null label is written as an empty Label element. ColumnLabels is indexed
					// up to ColumnCount, so it must have at least that many entries.
					cells.Add(new XElement("Label", definition.ColumnLabels[col] ?? string.Empty));
				}
				if (cells.Count > 0)
				{
					e.Add(new XElement("ColumnLabels", cells.ToArray()));
				}
				// The list can be reused for the row labels because ToArray has already copied the
				// column Label elements.
				cells.Clear();

				// Row labels
				for (int row = 0; row < definition.RowCount; row++)
				{
					cells.Add(new XElement("Label", definition.RowLabels[row] ?? string.Empty));
				}
				if (cells.Count > 0)
				{
					e.Add(new XElement("RowLabels", cells.ToArray()));
				}

				// Cells
				List<XElement> cellElements = new List<XElement>();
				for (int row = 0; row < definition.RowCount; row++)
				{
					for (int col = 0; col < definition.ColumnCount; col++)
					{
						IFiberMapDefinitionCell cell = definition.Cells[col, row];
						// Only non-null cells with a non-empty name are written, in row-major
						// order. When reloaded, the missing slots come back with null names.
						if (cell != null && !cell.TestName.IsNullOrEmpty())
						{
							cellElements.Add(new XElement("Cell",
								new XAttribute("Column", col.ToInvariantString()),
								new XAttribute("Row", row.ToInvariantString()),
								new XAttribute("Name", cell.TestName)));
						}
					}
				}
				if (cellElements.Count > 0)
				{
					e.Add(new XElement("Cells", cellElements.ToArray()));
				}
			}

			return e;
		}

		#endregion

		#endregion
	}
}

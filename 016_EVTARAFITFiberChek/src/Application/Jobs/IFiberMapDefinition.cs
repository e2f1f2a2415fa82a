/*
 * Describes a job's fiber map as a grid of test cells. Read-only definition and cell interfaces
 * sit beside editable counterparts; the edit models copy from a definition through CopyFrom and
 * build one back through ToDefinition. The edit model can be resized property by property or with
 * SetSize, and FiberMapTestOrder records whether columns or rows are tested first.
 */
#pragma warning disable 1591

namespace EVTARA.FIT.FiberChek.Application.Jobs
{
	public enum FiberMapTestOrder
	{
		ColumnsFirst,
		RowsFirst,
	}

	public interface IFiberMapDefinition
	{
		int ColumnCount { get; }
		int RowCount { get; }
		string[] ColumnLabels { get; }
		string[] RowLabels { get; }
		IFiberMapDefinitionCell[,] Cells { get; }
		FiberMapTestOrder TestOrder { get; }

	}

	public interface IFiberMapDefinitionCell
	{
		string TestName { get; }

		bool IsEmpty { get; }
	}

	public interface ILabelEditModel
	{
		string Text { get; set; }
	}

	public interface IFiberMapDefinitionCellEditModel
	{
		string TestName { get; set; }
		void CopyFrom(IFiberMapDefinitionCell source);
	}

	public interface IFiberMapDefinitionEditModel
	{
		int ColumnCount { get; set; }
		int RowCount { get; set; }
		void SetSize(int columnCount, int rowCount);

		ILabelEditModel[] ColumnLabels { get; }
		ILabelEditModel[] RowLabels { get; }
		FiberMapTestOrder TestOrder { get; set; }
		IFiberMapDefinitionCellEditModel[,] Cells { get; }


		void CopyFrom(IFiberMapDefinition source);

		IFiberMapDefinition ToDefinition();
	}
}

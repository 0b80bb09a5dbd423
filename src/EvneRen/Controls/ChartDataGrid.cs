/*
 * Shows a chart Series' data in a DataGrid and feeds grid edits and mouse hovering back into that
 * series. Setting Series, or changing XIndependentSeriesMode for an XIndependentSeries or
 * PFSeries, calls BindDataSource, which builds a fresh DataTable in one of several layouts and
 * binds the grid to its default view. Afterwards each cell edit raises ColumnChanging, which
 * snapshots the row into mCopyBuffer, and then ColumnChanged, which sends the old and new values
 * to the series and reapplies its sort order. Moving the mouse over a row selects the matching
 * data point, and leaving the grid clears the selection.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace EvneRen.Controls
{
	/// <summary>
	/// Represents a Windows DataGrid control with a few additional functions that access the data bound in this control. Use the ChartDataGrid with ChartControl to display chart control and its data grid.
	/// </summary>
	[ToolboxBitmapAttribute(typeof(ChartDataGrid), "chartdatagrid16.png")]
	public class ChartDataGrid : DataGrid
	{
		private Series mSeries;
		/// <summary>
		/// Snapshot of the row being edited, taken on ColumnChanging; null means there are no old
		/// values to report.
		/// </summary>
		private object[] mCopyBuffer;
		private DataTable mDataTable;
		private XIndependentSeriesMode mXIndependentSeriesMode;
		private bool disposed = false;
		/// <summary>
		/// True until the first mouse move after the grid is created or after the pointer leaves,
		/// which forces the hovered row to be reselected even if it is already current.
		/// </summary>
		private bool _movingFromPointToPoint = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="ChartDataGrid"/> class.
		/// </summary>
		public ChartDataGrid() : base()
		{
			this.MouseMove +=new MouseEventHandler(this.MouseMoveHandler);
			this.MouseEnter +=new EventHandler(this.MouseEnterHandler);
			this.MouseLeave +=new EventHandler(this.MouseLeaveHandler);
		}

		/// <summary>
		/// Gets or sets the series which data points need to be displayed.
		/// </summary>
		[
		Category("Series"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
		Description("The series which data points need to be displayed."),
		TypeConverter(typeof(ReferenceConverter))
		]
		public Series Series
		{
			get
			{
				return mSeries;
			}
			set
			{
				mSeries = value;
				if (mSeries != null)
				{
					this.BindDataSource();
				}
				else
				{
					// Clearing the series unbinds the grid.
					this.DataSource = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets the XIndependentSeriesMode for an XIndependent series.This property sets a flag indicating what kind of data will be displayed in ChartDataGrid - source data (xValue, xDate, price) or the data calculated basing on the source data to build a series chart.
		/// </summary>
		/// <value>The XIndependentSeriesMode value.</value>
		/// <seealso cref="EvneRen.Controls.XIndependentSeriesMode"/>
		[
		Category("Series"),
		Description("A flag indicating what kind of data will be displayed in ChartDataGrid - source data (xValue, xDate, price) or the data calculated basing on the source data to build a series chart.")
		]
		public XIndependentSeriesMode XIndependentSeriesMode
		{
			get
			{
				return mXIndependentSeriesMode;
			}
			set
			{
				if(mXIndependentSeriesMode == value)
					return;
				mXIndependentSeriesMode = value;
				// Other series types do not depend on the mode, so they are not rebound.
				if( (mSeries != null) && (mSeries is XIndependentSeries || mSeries is PFSeries) )
				{
					this.BindDataSource();
				}
			}
		}

		/// <summary>
		/// Refreshes ChartDataGrid with the associated series.
		/// </summary>
		public void BindDataSource()
		{
			if(mSeries == null)
				return;
			DataTable table = null;
			bool isXIndependentSeries = mSeries is XIndependentSeries;
			
			// Calculated data has one column per data-point property name.
			if(isXIndependentSeries && mXIndependentSeriesMode == XIndependentSeriesMode.DisplayCalculatedData)
			{
				table = CreateEmptyXIndependentSeriesDataTable((XIndependentSeries)mSeries);

				XIndependentSeries xis = (XIndependentSeries)mSeries;

				string[] prop = xis.GetDataPointPropNames();
				System.Collections.ArrayList data = new System.Collections.ArrayList();
				Array a;
				int length = 0;
				// The values of all properties are appended one after another into a single list,
				// so the list is made of blocks of length values each; the indexing below assumes
				// every property contributed a block of the same length.
				for(int i = 0; i < prop.Length; i++)
				{
					a = xis.GetData(prop[i]);
					if(a != null && a.Length > 0)
					{
						data.AddRange(a);
						length = a.Length;
					}
				}

				DataRow dr = null;
				for(uint n = 0; n < length; n++)
				{
					dr = table.NewRow();
					for(int i = 0; i < prop.Length; i++)
					{
						// Block layout: row n, column i lives at n + i*length; with 3 properties
						// of 4 values, row 2 column 1 is element 6.
						dr[i] = data[(int)(n+i*length)];
					}
					table.Rows.Add(dr);
				}
			}
			else if(mSeries is PFSeries)
			{
				if(mXIndependentSeriesMode == XIndependentSeriesMode.DisplaySourceData)
				{
					string[] sourcedata = mSeries.GetValidDataNames();
					int count = 0;
					System.Collections.CaseInsensitiveComparer comparer = new System.Collections.CaseInsensitiveComparer();
					
					table = new System.Data.DataTable();
					// The column whose name matches the decoded name ignoring case is typed
					// DateTime; all other columns are double.
					for(int i = 0; i < sourcedata.Length; i++)
					{
						if(comparer.Compare(sourcedata[i], StringDecoder.Decode("ᓡᒭᓊᓝᓎ")) == 0)
							table.Columns.Add(new DataColumn(sourcedata[i], typeof(DateTime)));
						else
							table.Columns.Add(new DataColumn(sourcedata[i], typeof(double)));
					}

					ArrayList[] tempA = new ArrayList[sourcedata.Length];
					Array a;
					int length = 0;
					// Each column gets its own list; columns without data stay null and are left
					// unset in every row.
					for(int i = 0; i < sourcedata.Length; i++)
					{
						a = mSeries.GetData(sourcedata[i]);
						if(a != null && a.Length > 0)
						{
							tempA[i] = new ArrayList();
							tempA[i].AddRange(a);
							// The row count comes from the last column that had data.
							count = a.Length;
							length++;
						}
					}

					DataRow dr=null;
					for(int i = 0; i < count; i++)
					{
						dr=table.NewRow();
						for(int j = 0; j < tempA.Length; j++)
						{
							if(tempA[j] != null)
								dr[j] = tempA[j][i];
						}
						table.Rows.Add(dr);
					}
				}
				else
				{
					// Box mode shows one row per box, filled in the column order of
					// CreateEmptyPFSeriesDataTable.
					table = this.CreateEmptyPFSeriesDataTable();

					PFSeries pfs = mSeries as PFSeries;
					string[] columnName = this.GetColumnNames();

					DataRow dr;
					for(int i = 0; i < pfs.BoxCollection.Count; i++)
					{
						dr = table.NewRow();

						dr[0] = pfs.BoxCollection[i].BoxValue;
						dr[1] = pfs.BoxCollection[i].YBox;
						// The trend is stored as its enum member name, matching the string column.
						dr[2] = Enum.GetName(typeof(PfTrend), pfs.BoxCollection[i].Trend);
						dr[3] = pfs.BoxCollection[i].XDateTime;

						table.Rows.Add(dr);
					}
				}
			}
			else
			{
				string[] sourcedata = mSeries.GetValidDataNames();
				int count = 0;
				int[] seriesIndex;

				table = CreateEmptyDataTable(out seriesIndex);

				ArrayList tempA=new ArrayList();
				Array a;
				int count2=0;
				// seriesIndex maps each table column to a source name index. tempA uses the same
				// block layout as above, count values per column.
				for(int i=0;i<table.Columns.Count;i++)
				{
					if(seriesIndex[i] != -1)
					{
						a = mSeries.GetData(sourcedata[seriesIndex[i]]);
						if(a!=null && a.Length>0)
						{
							tempA.AddRange(a);

							count=a.Length;
							count2++;
						}
					}
				}

				DataRow dr=null;
				// count is the length of the last column that had data, and count2 is the number
				// of columns filled.
				for(uint n=0;n<count;n++)
				{
					dr=table.NewRow();
					for(int i=0;i<count2;i++)
					{
						dr[i]=tempA[(int)(n+i*count)];
					}
					table.Rows.Add(dr);
				}
			}
		
			// Rows are not added through the grid's new-row line; AppendRow adds them instead.
			table.DefaultView.AllowNew = false;
			this.SetDataBinding(table.DefaultView, String.Empty);
			mDataTable = table;
			this.AllowSorting = false;

			// Each bind subscribes to the new table, which links edits in the grid to the series.
			mDataTable.ColumnChanged += new System.Data.DataColumnChangeEventHandler(this.OnColumnChanged);
			mDataTable.ColumnChanging += new System.Data.DataColumnChangeEventHandler(this.ColumnChangingHandler);

			// Calculated and point-and-figure views cannot be edited.
			if(mSeries is XIndependentSeries || mSeries is EvneRen.Controls.PFSeries)
				this.ReadOnly = true;
			else
				this.ReadOnly = false;
		}

		/// <summary>
		/// Adds a default row at the end, makes it current and reports it to the series.
		/// </summary>
		internal void AppendRow()
		{
			DataRow dr=mDataTable.NewRow();
			int count=mDataTable.Columns.Count;
			for(int i=0;i<count;i++)
			{
				if(mDataTable.Columns[i].ColumnName==StringDecoder.Decode("ᓁᒿᓊᓕᓞᓎ"))
				{
					// One named column continues from the last row's value plus one, so at least
					// one row must already exist when this column is present.
					dr[i]=Convert.ToDouble(mDataTable.Rows[mDataTable.Rows.Count-1][i]) + 1;
				}
				else if(mDataTable.Columns[i].ColumnName==StringDecoder.Decode("ᓁᒭᓊᓝᓎ"))
				{
					dr[i]=new DateTime(2001,1,1);
				}
				else
				{
					dr[i]=0d;
				}
			}
			mDataTable.Rows.Add(dr);

			// With no snapshot, OnColumnChanged passes null as the old values, so the series sees
			// the row as new rather than changed.
			mCopyBuffer=null;
			CurrentRowIndex = mDataTable.Rows.Count - 1;
			this.OnColumnChanged(null, null);
		}

		/// <summary>
		/// Releases the unmanaged resources used by the System.Windows.Forms.DataGrid and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// Repeated disposal returns early, before the base call.
			if(disposed)
				return;
			if(disposing)
			{
				if(mDataTable != null)
				{
					mDataTable.ColumnChanged -= new System.Data.DataColumnChangeEventHandler(this.OnColumnChanged);
					mDataTable.ColumnChanging -= new System.Data.DataColumnChangeEventHandler(this.ColumnChangingHandler);
				}
				this.MouseMove -= new MouseEventHandler(this.MouseMoveHandler);
				this.MouseEnter -= new EventHandler(this.MouseEnterHandler);
				this.MouseLeave -= new EventHandler(this.MouseLeaveHandler);
			}
			disposed = true;
			base.Dispose (disposing);
		}

		/// <summary>
		/// The first match from the first name pair comes first, then the first match from the
		/// second, then the other names with data. dstIndex2src maps each column back to its index
		/// in GetValidDataNames.
		/// </summary>
		private DataTable CreateEmptyDataTable(out int[] dstIndex2src)
		{
			DataTable dataTable = new DataTable();
			
			string[] sourcedata = mSeries.GetValidDataNames();
			bool[] isAdded = new bool[sourcedata.Length];
			// Sized to the number of source names, one more than any column index can need;
			// entries past the final column count are never read, and -1 tells BindDataSource to
			// leave that column's data unloaded.
			dstIndex2src = new int[sourcedata.Length];

			bool isFound = false;
			System.Collections.CaseInsensitiveComparer comparer = new System.Collections.CaseInsensitiveComparer();

			for(int i = 0; i < sourcedata.Length; i++)
			{
				// Only the first name of this pair that has data is used, and it is always placed
				// first.
				if(comparer.Compare(sourcedata[i], StringDecoder.Decode("ᓡᒿᓊᓕᓞᓎ")) == 0 || comparer.Compare(sourcedata[i], StringDecoder.Decode("ᓡᒿᓊᓕᓞᓎᓜ")) == 0)
				{
					if(mSeries.GetData(sourcedata[i]) != null)
					{
						dataTable.Columns.Add(new DataColumn(sourcedata[i], typeof(double)));
						isAdded[i] = true;
						dstIndex2src[0] = i;
						isFound = true;
						break;
					}
				}
			}
			// When nothing matched, slot 0 is marked -1; a date column added next can still
			// overwrite it, since it then lands at index 0.
			if(!isFound)
				dstIndex2src[0] = -1;
			else
				isFound = false;
			
			for(int i = 0; i < sourcedata.Length; i++)
			{
				if(comparer.Compare(sourcedata[i], StringDecoder.Decode("ᓡᒭᓊᓝᓎ")) == 0 || comparer.Compare(sourcedata[i], StringDecoder.Decode("ᓡᒭᓊᓝᓎᓜ")) == 0)
				{
					if(mSeries.GetData(sourcedata[i]) != null)
					{
						dataTable.Columns.Add(new DataColumn(sourcedata[i], typeof(DateTime)));
						isAdded[i] = true;
						dstIndex2src[dataTable.Columns.Count - 1] = i;
						isFound = true;
						break;
					}
				}
			}

			if(!isFound)
				dstIndex2src[1] = -1;
			else
				isFound = false;

			for(int i = 0; i < sourcedata.Length; i++)
			{
				// Names already placed by the two passes above are skipped, so no source appears
				// twice.
				Array data = isAdded[i] ? null : mSeries.GetData(sourcedata[i]);
				if(data != null)
				{
					// A column holding dates is typed DateTime, so its values can be stored.
					dataTable.Columns.Add(new DataColumn(sourcedata[i], data is DateTime[] ? typeof(DateTime) : typeof(double)));
					dstIndex2src[dataTable.Columns.Count - 1] = i;
				}
			}

			return dataTable;
		}
	
		private DataTable CreateEmptyXIndependentSeriesDataTable(XIndependentSeries source)
		{
			if(source == null)
				return null;
				
			string[] sourcedata = source.GetDataPointPropNames();
			DataTable dataTable = new DataTable();
			
			for(int i = 0; i < sourcedata.Length; i++)
			{
				// The column type is picked by a substring of the property name: DateTime, then
				// string, else double.
				if(sourcedata[i].IndexOf(StringDecoder.Decode("ᒭᓊᓝᓎ")) != -1)
					dataTable.Columns.Add(sourcedata[i], typeof(DateTime));
				else if (sourcedata[i].IndexOf(StringDecoder.Decode("ᒯᓒᓐᓞᓛᓎ")) != -1)
					dataTable.Columns.Add(sourcedata[i], typeof(string));
				else
					dataTable.Columns.Add(sourcedata[i], typeof(double));
			}

			return dataTable;
		}

		private DataTable CreateEmptyPFSeriesDataTable()
		{
			DataTable dataTable = new DataTable();

			// The order of these four columns must match GetColumnNames and the dr[0] to dr[3]
			// assignments in BindDataSource.
			dataTable.Columns.Add(StringDecoder.Decode("ᒫᓘᓡᒿᓊᓕᓞᓎ"), typeof(char));
			dataTable.Columns.Add(StringDecoder.Decode("ᓂᒫᓘᓡ"), typeof(double));
			dataTable.Columns.Add(StringDecoder.Decode("ᒽᓛᓎᓗᓍ"), typeof(string));
			dataTable.Columns.Add(StringDecoder.Decode("ᓁᒭᓊᓝᓎᒽᓒᓖᓎ"), typeof(DateTime));

			return dataTable;
		}

		private string[] GetColumnNames()
		{
			string[] columnName = new string[4];
			columnName[0] = StringDecoder.Decode("ᒫᓘᓡᒿᓊᓕᓞᓎ");
			columnName[1] = StringDecoder.Decode("ᓂᒫᓘᓡ");
			columnName[2] = StringDecoder.Decode("ᒽᓛᓎᓗᓍ");
			columnName[3] = StringDecoder.Decode("ᓁᒭᓊᓝᓎᒽᓒᓖᓎ");

			return columnName;
		}

		private void OnColumnChanging(object sender, EventArgs e)
		{
			if(mDataTable == null || mSeries == null)
				return;
			int index=CurrentCell.RowNumber;
			int count=mDataTable.Columns.Count;
			mCopyBuffer=new object[count];
			for(int i=0;i<count;i++)
			{
				// Rows are read through DefaultView because the grid's row number indexes the
				// possibly sorted view, not the table.
				mCopyBuffer[i]=mDataTable.DefaultView[index].Row[i];
			}
		}

		private void OnColumnChanged(object sender, DataColumnChangeEventArgs e)
		{
			if(mDataTable == null || mSeries == null)
				return;
			int count=mDataTable.Columns.Count;
			object[] b=new object[count];
			for(int i=0;i<count;i++)
			{
				b[i]=mDataTable.DefaultView[CurrentCell.RowNumber].Row[i];
			}
			// Old and new values are paired with column names so the series can match them by key.
			EvneRen.Controls.Series.DataPointPair[] drsOld=null;
			if(mCopyBuffer!=null)
			{
				drsOld = new Series.DataPointPair[count];
				for(int i=0;i<count;i++)
				{
					drsOld[i].Key=mDataTable.Columns[i].ColumnName;
					drsOld[i].Value=mCopyBuffer[i];
				}
			}
			EvneRen.Controls.Series.DataPointPair[] drsNew=GetCurrentDataPoint();
			
			mSeries.NotifyDataPointChanged(drsOld, drsNew, CurrentCell.ColumnNumber);
			SortingMode sortMode;
			// When the series reports a sorting mode, the view is sorted ascending by column 0 for
			// SortByXValue and by column 1 otherwise, which may move the edited row.
			bool succeed=mSeries.GetSortingMode(out sortMode);
			if(succeed)
			{
				mDataTable.DefaultView.Sort = mDataTable.Columns[sortMode == SortingMode.SortByXValue ? 0 : 1].ColumnName + " asc";
			}

			// Clearing the snapshot makes sure a later notification without a fresh ColumnChanging
			// sends no old values.
			mCopyBuffer = null;
		}

		private void ColumnChangingHandler(object sender, DataColumnChangeEventArgs e)
		{
			this.OnColumnChanging(this, EventArgs.Empty);
		}

		private Series.DataPointPair[] GetCurrentDataPoint()
		{
			int count=mDataTable.Columns.Count;
			Series.DataPointPair[] drs=new Series.DataPointPair[count];
			for(int i=0;i<count;i++)
			{
				drs[i].Key=mDataTable.Columns[i].ColumnName;
				drs[i].Value=mDataTable.DefaultView[CurrentCell.RowNumber].Row[i];
			}
			return drs;
		}

		/// <summary>
		/// Handles onmousemove event.
		/// </summary>
		private void MouseMoveHandler(object sender, MouseEventArgs e)
		{
			if (mSeries == null)
				return;
			HitTestInfo ht = this.HitTest(e.X, e.Y);
			if (ht.Type == HitTestType.Cell ||
			ht.Type == HitTestType.RowHeader)
			{
				// Selection happens only when the hovered row changes, or on the first move after
				// entering, so moving inside one row does not reselect it.
				if (ht.Row != this.CurrentRowIndex || _movingFromPointToPoint)
				{
					this.CurrentRowIndex = ht.Row;
					Series.DataPointPair[] drs = this.GetCurrentDataPoint();
					if (mXIndependentSeriesMode == XIndependentSeriesMode.DisplayCalculatedData)
						mSeries.SelectDataPoint(drs);
					else
					{
						// In source mode an XIndependentSeries matches the row by its source
						// values, and any other series selects it directly.
						XIndependentSeries srcSeries = mSeries as XIndependentSeries;
						if (srcSeries != null)
							srcSeries.SelectDataPointBySourceData(drs);
						else
							mSeries.SelectDataPoint(drs);
					}

					PFSeries pf = this.mSeries as PFSeries;
					// A point-and-figure series also selects the source data points or, in box
					// mode, the box at the current row index.
					if (pf != null)
					{
						if(mXIndependentSeriesMode == XIndependentSeriesMode.DisplaySourceData)
							pf.SelectDataPoints(drs);
						else
							pf.SelectBox(this.CurrentRowIndex);
					}
				}
			} 
			
            // Cleared after any move, even one outside cells, so that only the first move after
            // entering forces a selection.
            if (_movingFromPointToPoint)
				_movingFromPointToPoint = false;
		}

		/// <summary>
		/// Handles mouseenter event.
		/// </summary>
		private void MouseEnterHandler(object sender, EventArgs e)
		{
			if (mSeries == null)
				return;
		}

		/// <summary>
		/// Handles mouseleave event.
		/// </summary>
		private void MouseLeaveHandler(object sender, EventArgs e)
		{
			if (mSeries == null)
				return;
			// Setting the flag again makes sure that re-entering the grid reselects the hovered
			// row even if it is still current.
			this._movingFromPointToPoint = true;
			mSeries.ClearSelection(false);
		}
	}
}

/*
 * Tests how a series receives data from its binder for CSV files, DataTables and plain
 * enumerations, then tests CsvReader directly and ChartDataGrid on top of a series.
 * RecordingSeries stores every array and locale string that SetData receives, keyed by series
 * name, so a test can check exactly what the binder delivered and parse texts with the series' own
 * conversions. xUnit creates a new instance for each fact, so the constructor gives each test its
 * own temporary folder for the files that WriteFile creates, and Dispose deletes that folder with
 * everything in it. Bind is the common CSV path: file, delimiter, a name-to-column format, then
 * DataBind.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using EvneRen.Controls;
using EvneRen.Csv;
using Xunit;

namespace EvneRen.ChartControl.Tests
{
	public class DataBindingTests : IDisposable
	{
		#region Helpers

		/// <summary>
		/// A series that keeps what its binder hands it, and parses it with the series' own
		/// culture-aware conversions.
		/// </summary>
		private class RecordingSeries : Series
		{
			/// <summary>
			/// Keyed by series name; GetData reads from here, and the grid tests fill it directly
			/// without a binder.
			/// </summary>
			public Hashtable Data = new Hashtable();
			/// <summary>
			/// The locale string passed with each series' data, keyed the same way as Data.
			/// </summary>
			public Hashtable Locales = new Hashtable();
			/// <summary>
			/// Sorted and SortedBy record whether the binder asked the series to sort, and in which
			/// mode.
			/// </summary>
			public bool Sorted;
			public SortingMode SortedBy;
			/// <summary>
			/// GetSortingMode returns this; the grid test sets it before editing, so the view
			/// re-sorts.
			/// </summary>
			public bool KeepsSorted;
			/// <summary>
			/// The new values from the last NotifyDataPointChanged call.
			/// </summary>
			public Series.DataPointPair[] Changed;

			public RecordingSeries()
			{
				// The default valid names; the other constructor takes the stock and point &
				// figure key sets.
				validDataNames = new string[] { "XValue", "XDate", "YValue" };
			}

			public RecordingSeries(string[] names)
			{
				validDataNames = names;
			}

			public override void SetData(Array data, string seriesName, BitArray validElements, string localeString)
			{
				base.SetData(data, seriesName, validElements, localeString);
				Data[seriesName] = data;
				Locales[seriesName] = localeString;
			}

			public override Array GetData(string seriesName)
			{
				// The base result is thrown away, so callers get exactly the array the test stored
				// or the binder sent.
				base.GetData(seriesName);
				return (Array)Data[seriesName];
			}

			public double Number(string seriesName, int index)
			{
				// The text at the index is parsed with the locale recorded for the same series;
				// for example, "1,5" stored with "de-DE" gives 1.5.
				return DoubleFromString((string)((Array)Data[seriesName]).GetValue(index), (string)Locales[seriesName]);
			}

			public DateTime Date(string seriesName, int index)
			{
				return DateTimeFromString((string)((Array)Data[seriesName]).GetValue(index), (string)Locales[seriesName]);
			}

			public override void Clear()
			{
				// Only Data is emptied; Locales keeps its entries.
				Data.Clear();
			}

			public override bool Sort(SortingMode sortingMode)
			{
				// The call is only recorded: the data is not reordered, and the result is always
				// true.
				Sorted = true;
				SortedBy = sortingMode;
				return true;
			}

			internal override AxisStep[] GetMinimumStep()
			{
				return null;
			}

			internal override void ClearSelection(bool supressRedraw)
			{
			}

			internal override void SelectDataPoint(Series.DataPointPair[] pointData)
			{
			}

			internal override void NotifyDataPointChanged(Series.DataPointPair[] oldData, Series.DataPointPair[] newData, int changedPropertyIndex)
			{
				Changed = newData;
			}

			internal override string GetDefaultName(int index)
			{
				return "Recording " + index;
			}

			internal override bool GetSortingMode(out SortingMode sortingMode)
			{
				// The mode is always SortByValue; whether sorting is kept depends only on
				// KeepsSorted.
				sortingMode = SortingMode.SortByValue;
				return KeepsSorted;
			}
		}

		private readonly string folder;

		public DataBindingTests()
		{
			// The "N" format gives 32 hex digits with no hyphens, which makes a folder name unique
			// to this test instance.
			folder = Path.Combine(Path.GetTempPath(), "evneren-csv-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			// Deletes recursively, so the files each test wrote go with the folder.
			Directory.Delete(folder, true);
		}

		private string WriteFile(string name, string content)
		{
			string path = Path.Combine(folder, name);
			// Encoding.UTF8 writes a byte order mark, so the binder has to read files that start
			// with one.
			File.WriteAllText(path, content, Encoding.UTF8);
			return path;
		}

		private static RecordingSeries Bind(string path, char delimiter)
		{
			RecordingSeries series = new RecordingSeries();
			series.Binder.FilePath = path;
			series.Binder.CsvDelimeter = delimiter;
			// Maps XDate to the Date column, YValue to Close and XValue to Volume; a Note column
			// in a file is left unused.
			series.Binder.DataBindingFormat = "XDate=Date;YValue=Close;XValue=Volume";
			series.Binder.DataBind();
			return series;
		}

		#endregion

		#region CSV through the binder

		[Fact]
		public void CsvFilesInTwoLocalesGiveTheSameValues()
		{
			// The German file uses a comma delimiter, so decimal commas are quoted, and its note
			// contains doubled quotes, a comma and a CRLF inside quotes.
			string german = WriteFile("prices.de-DE.csv",
				"Date,Close,Note,Volume\r\n" +
				"02.01.2024,\"1,5\",\"a \"\"quoted\"\" note, with a comma\",100\r\n" +
				"03.01.2024,\"2,25\",\"two\r\nlines\",200\r\n");
			// The American file uses semicolons and LF line ends, and one quoted note holds a
			// semicolon.
			string american = WriteFile("prices.en-US.csv",
				"Date;Close;Note;Volume\n" +
				"1/2/2024;1.5;plain;100\n" +
				"1/3/2024;2.25;\"x;y\";200\n");

			RecordingSeries fromGerman = Bind(german, ',');
			RecordingSeries fromAmerican = Bind(american, ';');
			// Three columns of a file with a header, mapped by their 1-based positions.
			RecordingSeries byPosition = new RecordingSeries();
			byPosition.Binder.FilePath = german;
			// Positions 1, 2 and 4 select Date, Close and Volume, skipping Note, so the result
			// must match binding by name.
			byPosition.Binder.DataBindingFormat = "XDate=1;YValue=2;XValue=4";
			byPosition.Binder.DataBind();

			// The locale comes from the file name and goes to the series with the texts.
			Assert.Equal("de-DE", fromGerman.Locales["YValue"]);
			Assert.Equal("en-US", fromAmerican.Locales["YValue"]);
			// The texts reach the series unparsed, with the decimal comma still in them.
			Assert.Equal(new object[] { "1,5", "2,25" }, (object[])fromGerman.Data["YValue"]);
			foreach (RecordingSeries series in new RecordingSeries[] { fromGerman, fromAmerican, byPosition })
			{
				Assert.Equal(2, ((Array)series.Data["YValue"]).Length);
				Assert.Equal(1.5, series.Number("YValue", 0));
				Assert.Equal(2.25, series.Number("YValue", 1));
				Assert.Equal(200.0, series.Number("XValue", 1));
				// "03.01.2024" read as de-DE and "1/3/2024" read as en-US must both give 3 January
				// 2024.
				Assert.Equal(new DateTime(2024, 1, 3), series.Date("XDate", 1));
				Assert.True(series.Sorted);
			}

			// Two columns of a headerless file by position, the second past the sixth field.
			RecordingSeries wide = new RecordingSeries();
			// This file has no header, so its only line is data, and 1.5 is the seventh field.
			wide.Binder.FilePath = WriteFile("wide.csv", "1/2/2024,1,2,3,4,5,1.5\n");
			wide.Binder.DataBindingFormat = "XDate=1;YValue=7";
			wide.Binder.DataBind();
			Assert.Equal(new object[] { "1.5" }, (object[])wide.Data["YValue"]);

			// Only the lowercase extensions load: an upper-case one leaves the series as it was.
			RecordingSeries fromUpperCase = Bind(WriteFile("PRICES.CSV", "Date,Close,Volume\n1/2/2024,1.5,100\n"), ',');
			Assert.Equal(0, fromUpperCase.Data.Count);
			Assert.False(fromUpperCase.Sorted);
		}

		[Fact]
		public void CsvRecordWithAMissingFieldIsReportedAsADataFormatError()
		{
			string path = WriteFile("short.csv",
				"Date,Close,Note,Volume\n" +
				"1/2/2024,1.5,plain,100\n" +
				"1/3/2024,2.25\n");

			// The third record has two of the four fields, and the binder must surface this as
			// DataFormatException.
			Assert.Throws<DataFormatException>(delegate { Bind(path, ','); });
		}

		#endregion

		#region CsvReader

		[Fact]
		public void CsvReaderKeepsDelimitersQuotesAndLineBreaksInQuotedFields()
		{
			// The quoted field holds a comma, a doubled quote and a CRLF, the blank line is not a
			// record, and the spaces around "plain" must be trimmed.
			using (CsvReader reader = new CsvReader(new StringReader("Name,Text\r\nA,\"x, \"\"y\"\"\r\nz\"\r\n\r\nB,  plain  \r\n"), true, ','))
			{
				Assert.Equal(2, reader.FieldCount);
				// With headers on, ReadLine returns the header names even before the first
				// MoveNext.
				Assert.Equal(new string[] { "Name", "Text" }, reader.ReadLine());
				Assert.True(reader.MoveNext());
				Assert.Equal("A", reader[0]);
				Assert.Equal("x, \"y\"\r\nz", reader[1]);
				Assert.True(reader.MoveNext());
				Assert.Equal("plain", reader[1]);
				Assert.False(reader.MoveNext());
			}
		}

		[Fact]
		public void CsvReaderWithoutHeadersCountsTheFirstRecord()
		{
			using (CsvReader reader = new CsvReader(new StringReader("1;2;3\n4;5;6"), false, ';'))
			{
				// FieldCount is known from the first record without consuming it, because the
				// first MoveNext still returns "1".
				Assert.Equal(3, reader.FieldCount);
				// With headers off, ReadLine returns an empty array instead of the first record.
				Assert.Equal(0, reader.ReadLine().Length);
				Assert.True(reader.MoveNext());
				Assert.Equal("1", reader[0]);
				Assert.True(reader.MoveNext());
				// The last record has no line break after it and must still be read.
				Assert.Equal("6", reader[2]);
				Assert.False(reader.MoveNext());
			}
		}

		[Fact]
		public void CsvRecordWithAMissingFieldRaisesMissingFieldCsvException()
		{
			using (CsvReader reader = new CsvReader(new StringReader("a,b,c\n1,2\n"), true, ','))
			{
				MissingFieldCsvException e = Assert.Throws<MissingFieldCsvException>(delegate { reader.MoveNext(); });
				// Record index 0 is the first record after the header, and field index 2 is the
				// missing third field.
				Assert.Equal(0, e.CurrentRecordIndex);
				Assert.Equal(2, e.CurrentFieldIndex);
			}
		}

		[Fact]
		public void CsvMalformedQuotesRaiseMalformedCsvException()
		{
			// The first reader has text between a closing quote and the delimiter, and the second
			// has a quote that is never closed before the input ends.
			using (CsvReader reader = new CsvReader(new StringReader("a,b\n\"1\"x,2\n"), true, ','))
			{
				Assert.Throws<MalformedCsvException>(delegate { reader.MoveNext(); });
			}
			using (CsvReader reader = new CsvReader(new StringReader("a,b\n1,\"never closed\n"), true, ','))
			{
				Assert.Throws<MalformedCsvException>(delegate { reader.MoveNext(); });
			}
		}

		#endregion

		#region DataTable and grid

		[Fact]
		public void DataTableColumnsAreBoundThroughTheBindingFormat()
		{
			DataTable table = new DataTable();
			table.Columns.Add("Day", typeof(DateTime));
			table.Columns.Add("Close", typeof(double));
			table.Rows.Add(new object[] { new DateTime(2024, 1, 2), 1.5 });
			table.Rows.Add(new object[] { new DateTime(2024, 1, 3), 2.5 });

			RecordingSeries series = new RecordingSeries();
			series.Binder.DataSource = table;
			// Spaces around the names and a trailing semicolon must be accepted.
			series.Binder.DataBindingFormat = "XDate = Day; YValue = Close; ";
			series.Binder.DataBind();

			// Values from a DataTable arrive as typed objects rather than text.
			Assert.Equal(new object[] { new DateTime(2024, 1, 2), new DateTime(2024, 1, 3) }, (object[])series.Data["XDate"]);
			Assert.Equal(new object[] { 1.5, 2.5 }, (object[])series.Data["YValue"]);
			// SortByValue orders by XValue, which is not mapped, so the binder sorts by date.
			Assert.Equal(SortingMode.SortByDate, series.SortedBy);

			// Any IEnumerable source, an iterator too, goes to the series named by the format.
			RecordingSeries fromIterator = new RecordingSeries();
			fromIterator.Binder.DataSource = Closes(table);
			// A format with only a series name binds each item of the enumeration to YValue.
			fromIterator.Binder.DataBindingFormat = "YValue";
			fromIterator.Binder.DataBind();
			Assert.Equal(new object[] { 1.5, 2.5 }, (object[])fromIterator.Data["YValue"]);
		}

		/// <summary>
		/// An iterator is only IEnumerable, with no count or indexer for the binder to use.
		/// </summary>
		private static IEnumerable Closes(DataTable table)
		{
			foreach (DataRow row in table.Rows)
				yield return row["Close"];
		}

		[Fact]
		public void EachSeriesDateAndValueKeysReachTheSort()
		{
			DataTable table = new DataTable();
			table.Columns.Add("Day", typeof(DateTime));
			table.Columns.Add("Close", typeof(double));
			table.Rows.Add(new object[] { new DateTime(2024, 1, 2), 1.5 });

			// The Point & Figure dates, and the stock value.
			RecordingSeries pf = new RecordingSeries(new string[] { "OlhcSeries_Dates", "High", "Low", "Close" });
			pf.Binder.DataSource = table;
			pf.Binder.DataBindingFormat = "OlhcSeries_Dates = Day; Close = Close";
			pf.Binder.DataBind();
			RecordingSeries stock = new RecordingSeries(new string[] { "Date", "HighValue", "LowValue", "OpenValue", "CloseValue", "Value" });
			stock.Binder.DataSource = table;
			stock.Binder.DataBindingFormat = "Value = Close";
			stock.Binder.DataBind();

			// Binding only the point & figure date key, or only the stock Value key, must still
			// make the binder sort.
			Assert.True(pf.Sorted);
			Assert.True(stock.Sorted);
		}

		[Fact]
		public void GridShowsTheSeriesValues()
		{
			RecordingSeries series = new RecordingSeries();
			// Filled without a binder; the grid reads these arrays through GetData.
			series.Data["XValue"] = new double[] { 1, 2 };
			series.Data["YValue"] = new double[] { 1.5, 2.5 };

			using (ChartDataGrid grid = new ChartDataGrid())
			{
				grid.Series = series;
				DataView view = (DataView)grid.DataSource;

				Assert.Equal(2, view.Count);
				// View row 1 holds the second point, X 2 and Y 2.5.
				Assert.Equal(2.0, (double)view[1]["XValue"]);
				Assert.Equal(1.5, (double)view[0]["YValue"]);
				Assert.Equal(2.5, (double)view[1]["YValue"]);
				Assert.False(grid.ReadOnly);
			}

			// An edit re-sorts the view; the next edit at the grid's row reaches the point shown there.
			series.KeepsSorted = true;
			using (Form form = new Form())
			using (ChartDataGrid grid = new ChartDataGrid())
			{
				form.Controls.Add(grid);
				grid.Series = series;
				DataView view = (DataView)grid.DataSource;
				// Moving the first point's X from 1 to 3 sorts it after the point at 2, so row 0
				// now shows X 2.0 while the current cell stays on row 0.
				view[0].Row["XValue"] = 3.0;
				Assert.Equal(2.0, (double)view[0]["XValue"]);
				Assert.Equal(0, grid.CurrentCell.RowNumber);
				// This edit at row 0 reaches the point now shown there: Changed holds its X of 2.0
				// followed by the new Y of 9.0.
				view[0].Row["YValue"] = 9.0;
				Assert.Equal(2.0, (double)series.Changed[0].Value);
				Assert.Equal(9.0, (double)series.Changed[1].Value);
			}
		}

		[Fact]
		public void GridShowsTheDatesOfAStockKeyedSeries()
		{
			RecordingSeries series = new RecordingSeries(new string[] { "Date", "HighValue", "LowValue", "OpenValue", "CloseValue", "Value" });
			series.Data["Date"] = new DateTime[] { new DateTime(2024, 1, 2), new DateTime(2024, 1, 3) };
			foreach (string name in new string[] { "HighValue", "LowValue", "OpenValue", "CloseValue", "Value" })
				series.Data[name] = new double[] { 10, 12 };

			using (ChartDataGrid grid = new ChartDataGrid())
			{
				grid.Series = series;
				DataView view = (DataView)grid.DataSource;

				// The Date key is shown as a DateTime column, in the same row order as the arrays.
				Assert.Equal(new DateTime(2024, 1, 3), (DateTime)view[1]["Date"]);
				Assert.Equal(12.0, (double)view[1]["CloseValue"]);
			}
		}

		#endregion
	}
}

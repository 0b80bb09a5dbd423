/*
 * Loads values for one chart series from an in-memory data source or from an .xml or .csv file,
 * and hands them to the series one mapped property at a time. DataBind drives the work.
 * ParseBindingFormat splits the "property=column" mapping, then one Get*Data reader fills the
 * shared points field with one object array per mapped property. Each array then goes to
 * Series.SetData, and the series is sorted. DataBind needs a series, from the internal constructor
 * or SetSeries, and a non-empty DataBindingFormat. Serialize and Deserialize carry
 * DataBindingFormat, FilePath and CsvDelimeter as XML attributes.
 */
namespace EvneRen.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Xml;
    using System.Data;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;
    using System.Text.RegularExpressions;
    using EvneRen.Serialization;
    using EvneRen.Csv;

    [TypeConverter(typeof(BinderConverter))]
    public class Binder : IXmlSerializable
    {
        private object dataSource;
        private string dataBindingFormat;
        private string filePath;
        private Series parent;
        /// <summary>
        /// Jagged as points[property][row], indexed like the parsed property list; DataBind nulls
        /// it before each load, so it stays null when no reader runs or a file load fails.
        /// </summary>
        private object[][] points;
        private char csvDelimeter;
		private SortingMode sortingModeProp;
        
        /// <summary>
        /// Binds the binder to its series; the public constructor leaves parent null until
        /// SetSeries, and DataBind calls methods on parent, so one of the two must supply it first.
        /// </summary>
        internal Binder(Series series)
        {
            this.dataBindingFormat = "";
            this.filePath = "";
            this.csvDelimeter = ',';
            this.parent = series;
        }

        public Binder() 
        {
            this.dataBindingFormat = "";
            this.filePath = "";
            this.csvDelimeter = ',';
        }

        [Description("Indicated the data source."), DefaultValue((string) null), TypeConverter("System.Windows.Forms.Design.DataSourceConverter, System.Design")]
        public object DataSource
        {
            get
            {
                return this.dataSource;
            }
            set
            {
                this.dataSource = value;
            }
        }

        [DefaultValue(""), Description("Indicated the format of binding. The format represents a string 'property_name1 = column_name1;...'")]
        public string DataBindingFormat
        {
            get
            {
                return this.dataBindingFormat;
            }
            set
            {
                this.dataBindingFormat = value;
            }
        }

        [DefaultValue(""), Description("Indicated the path to the *.csv or *.xml file.")]
        public string FilePath
        {
            get
            {
                return this.filePath;
            }
            set
            {
                this.filePath = value;
            }
        }

        internal Series GetSeries()
        {
            return this.parent;
        }

        internal void SetSeries(Series series)
        {
            this.parent = series;
        }

        [DefaultValue(','), Description("Indicated the character used as a delimiter between fields in the .csv file.")]
        public char CsvDelimeter
        {
            get
            {
                return this.csvDelimeter;
            }
            set
            {
                this.csvDelimeter = value;
            }
        }

        [Description("Specifies whether the loaded data is sorted by date or by value."), DefaultValue(SortingMode.SortByValue)]
        public SortingMode SortBy
        {
            get
            {
                return this.sortingModeProp;
            }
            set
            {
                this.sortingModeProp = value;
            }
        }

        /// <summary>
        /// Parses the format first, so an empty DataBindingFormat throws before the series is
        /// touched. In-memory sources are read outside any try block, so their errors, such as an
        /// unknown column name in a DataRow lookup, propagate to the caller as thrown; file errors
        /// are caught and routed through ReportInvalidDataFormatError.
        /// </summary>
        public virtual void DataBind()
        {
            // Filled by GetXmlData or GetCsvData with the file's culture string and passed as the
            // last SetData argument; it stays "" for DataSource input.
            string tableName = "";
            string[] strArray;
            string[] strArray2;
            // The 'Table=' value, used only to pick a table from a DataSet.
            string formatTableName;
            bool testIfIEnumerable = false;
            this.ParseBindingFormat(out strArray, out strArray2, out formatTableName);
            this.points = null;

            String extension;

            if (this.filePath == "")
            {
                if (this.dataSource == null)
                    throw new ArgumentException("The DataSource and FilePath can't be null simultaneously. Either initialize DataSource or initialize FilePath.");

                if (this.dataSource is DataTable)
                {
                    this.parent.Clear();
                    this.GetTableData(strArray2);
                }
                else if (this.dataSource is DataView)
                {
                    this.parent.Clear();
                    this.GetDataViewData(strArray2);
                }
                else if (this.dataSource is DataSet)
                {
                    this.parent.Clear();
                    this.GetDataSetData(strArray2, formatTableName);
                }
                else if (this.dataSource is IEnumerable)
                {
                    // Any other enumerable lands here; DataView is tested earlier because it also
                    // implements IEnumerable. This path neither clears the series nor fills
                    // points, and its SetData call has already run when the flag is set.
                    this.GetIEnumerableData();
                    testIfIEnumerable = true;
                }
            }
            else
            {
                // Only the exact lowercase extensions ".xml" and ".csv" load anything; "DATA.CSV"
                // or any other extension leaves the series unchanged.
                extension = Path.GetExtension(this.filePath);

                try
                {
                    if (extension == ".xml")
                    {
                        this.parent.Clear();
                        this.GetXmlData(strArray2, out tableName);
                    }
                    if (extension == ".csv")
                    {
                        this.parent.Clear();
                        // False means the reader reported at most five fields while two columns
                        // are mapped; the series was cleared just above, so it is left empty and
                        // DataBind returns without sorting.
                        if (!this.GetCsvData(strArray2, out tableName))
                        {
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    String error = "";
                    if (ex is ArgumentException)
                    {
                        error = ex.Message;
                    }
                    // A load that failed part way binds nothing, also when the error is only shown.
                    this.points = null;
                    this.ReportInvalidDataFormatError("The invalid data format in " + this.filePath + " : " + error);
                }
            }

            // Nothing was loaded: an unsupported DataSource type or file extension.
            if (!testIfIEnumerable && this.points == null)
                return;

			// Only a CartesianChartArea parent has the zoom and autoscale flags; for other parents
			// chartArea is null and binding runs without touching them.
			CartesianChartArea chartArea = this.parent.Parent as CartesianChartArea;
			bool recalculateMinimumZoomArea = true;
			bool autoScaleMode = true;
			if (chartArea != null)
			{
				recalculateMinimumZoomArea = chartArea.RecalculateMinimumZoomArea;
				autoScaleMode = chartArea.AutoScaleMode;
				// Saved above and held false while the values are set.
				chartArea.RecalculateMinimumZoomArea = false;
				chartArea.AutoScaleMode = false;
			}

            try
            {
                if (!testIfIEnumerable)
                {
                    // One SetData call per mapped property, in format order; points[i] lines up
                    // with strArray[i] because each reader builds points from the columns parsed
                    // alongside it, so 'XValue=Day;YValue=Close' makes two calls.
                    for (int i = 0; i < strArray.Length; i++)
                    {
                        parent.SetData(points[i], strArray[i], null, tableName);
                    }
                }
            }
            catch (DataFormatException ex)
            {
                // In throw mode this raises a new DataFormatException with the same message; in
                // message mode the box is shown and sorting still runs afterwards.
                this.ReportInvalidDataFormatError(ex.Message);
            }
            finally
            {
				// Restores both flags to their saved values even when SetData throws: each is set
				// true, then set back to false only if it was saved false.
				if (chartArea != null)
				{
					chartArea.RecalculateMinimumZoomArea = true;
					chartArea.AutoScaleMode = true;
					if (!recalculateMinimumZoomArea)
					{
						chartArea.RecalculateMinimumZoomArea = recalculateMinimumZoomArea;
					}
					if (!autoScaleMode)
					{
						chartArea.AutoScaleMode = autoScaleMode;
					}
				}
            }

            // Enumerable input is never sorted.
            if (testIfIEnumerable)
                return;

			// If the requested sort key is not mapped, fall back to XValue, then XDate. For
			// example, SortByValue with 'XDate=Date;YValue=Close' mapped sorts by date.
			SortingMode sortMode = this.sortingModeProp;
			bool setMode = false;
			bool setByDate = false;
			bool setByValue = false;
			foreach (string formats in strArray)
			{
				// Case-sensitive test on the property name: each series' date key holds "Date"
				// (XDate, the stock Date, the P&F dates) and its value key, the one SortByValue
				// orders by, is "XValue" or the stock "Value".
				if (formats.IndexOf("Date") != -1)
				{
					setByDate = true;
				}
				if (formats.IndexOf("XValue") != -1 || formats == "Value")
				{
					setByValue = true;
				}
				// Stops at the first property that satisfies the requested mode; otherwise the
				// loop scans every property so both flags reflect the whole format for the
				// fallback below.
				if ((sortMode == SortingMode.SortByDate && setByDate) || (sortMode == SortingMode.SortByValue && setByValue))
				{
					setMode = true;
					break;
				}
			}
			if (!setMode)
			{
				if (setByValue)
				{
					sortMode = SortingMode.SortByValue;
					setMode = true;
				}
				else if (setByDate)
				{
					sortMode = SortingMode.SortByDate;
					setMode = true;
				}
			}

			// An XIndependentSeries is sorted even without a mapped key; any other series must map
			// XValue or XDate.
			if (setMode || this.parent is XIndependentSeries)
				this.parent.Sort(sortMode);
			else
				throw new System.ApplicationException("To sort the data the XValue and/or XDate must be defined in Binder object (see 'DataBindingFormat' property).");
        }

        /// <summary>
        /// The mode comes from the series' grandparent; if the series, its parent or its
        /// grandparent is missing, it defaults to throwing. In message-box mode the method returns
        /// after the box closes and the caller continues; DataBind's file path then finds points
        /// null and returns.
        /// </summary>
        protected void ReportInvalidDataFormatError(String errorMessage)
        {
            ParsingErrorReportMode mode = ParsingErrorReportMode.ThrowException;
            if (this.parent != null && this.parent.Parent != null && this.parent.Parent.Parent != null)
            {
                mode = this.parent.Parent.Parent.ParsingErrorReportMode;
            }
            if (mode == ParsingErrorReportMode.ThrowException)
            {
                throw new DataFormatException(errorMessage);
            }
            else
            {
                MessageBox.Show(errorMessage, "Invalid data format", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Example: ' Table=Prices; XValue = Day ; ;YValue=Close' trims each side and skips the
        /// blank segment, giving tableName "Prices", seriesProperties {XValue, YValue} and columns
        /// {Day, Close}. Parts after a second '=' are ignored, so 'A=B=C' maps A to B. Without a
        /// Table entry tableName stays null.
        /// </summary>
        protected void ParseBindingFormat(out string[] seriesProperties, out string[] columns, out string tableName)
        {
            tableName = null;
            seriesProperties = null;
            columns = null;
            if ((this.dataBindingFormat == null) || (this.dataBindingFormat.Length == 0))
            {
                throw new ArgumentException("The DataBindingFormat can't be an empty. To correctly initialize the DataBindingFormat use the following format: 'property_name1 = column_name1;...'");
            }
            ArrayList list = new ArrayList();
            ArrayList list2 = new ArrayList();
            string[] strArray = this.dataBindingFormat.Split(new char[] { ';' });
            string[] strArray2 = null;
            foreach (string str in strArray)
            {
                if (str.Trim() != "")
                {
                    strArray2 = str.Split(new char[] { '=' });
                    // A non-empty segment without '=' ends parsing with seriesProperties and
                    // columns null; a Table value read before it stays set.
                    if (strArray2.Length < 2)
                    {
                        return;
                    }
                    string propertyName = strArray2[0].Trim();
                    string item = strArray2[1].Trim();
                    if (propertyName == "Table")
                    {
                        tableName = item;
                    }
                    else
                    {
                        list.Add(propertyName);
                        list2.Add(item);
                    }
                }
            }
            seriesProperties = (string[])list.ToArray(typeof(string));
            columns = (string[])list2.ToArray(typeof(string));
        }

        /// <summary>
        /// Copies column-wise: points[k][j] is row j's raw cell for columns[k], DBNull included. An
        /// empty table yields empty arrays, and the DataRow indexer throws ArgumentException for a
        /// column the table lacks.
        /// </summary>
        protected void GetTableData(string[] columns)
        {
            DataTable dataSource = this.dataSource as DataTable;
            this.points = new object[columns.Length][];
            for (int i = 0; i < columns.Length; i++)
            {
                this.points[i] = new object[dataSource.Rows.Count];
            }
            for (int j = 0; j < dataSource.Rows.Count; j++)
            {
                DataRow row = dataSource.Rows[j];
                for (int k = 0; k < columns.Length; k++)
                {
                    this.points[k][j] = row[columns[k]];
                }
            }
        }

        /// <summary>
        /// Reads rows in view order, so the view's sort and row filter decide which rows are bound
        /// and in what order.
        /// </summary>
        protected void GetDataViewData(string[] columns)
        {
            DataView dataSource = this.dataSource as DataView;
            this.points = new object[columns.Length][];
            for (int i = 0; i < columns.Length; i++)
            {
                this.points[i] = new object[dataSource.Count];
            }
            for (int j = 0; j < dataSource.Count; j++)
            {
                DataRowView view = dataSource[j];
                for (int k = 0; k < columns.Length; k++)
                {
                    this.points[k][j] = view[columns[k]];
                }
            }
        }

        /// <summary>
        /// Same layout as GetTableData, on the table named by the format's Table entry.
        /// </summary>
        protected void GetDataSetData(string[] columns, string tableName)
        {
            if (tableName == null)
            {
                throw new ArgumentException("If the data source is a DataSet a DataBindingFormat should contain the Table property: 'Table=NAME_OF_A_DESIRED_TABLE;...'");
            }
            DataSet dataSource = this.dataSource as DataSet;
            DataTable table = dataSource.Tables[tableName];
            if (table == null)
            {
                throw new ArgumentException("Table with specified name doesn't not exist.");
            }
            this.points = new object[columns.Length][];
            for (int i = 0; i < columns.Length; i++)
            {
                this.points[i] = new object[table.Rows.Count];
            }
            for (int j = 0; j < table.Rows.Count; j++)
            {
                DataRow row = table.Rows[j];
                for (int k = 0; k < columns.Length; k++)
                {
                    this.points[k][j] = row[columns[k]];
                }
            }
        }

        /// <summary>
        /// Every element named Record anywhere in the document is one row. For each mapped name,
        /// the first child whose Name equals it supplies its InnerText, so all values are strings.
        /// Example: &lt;Data
        /// Culture="en-US"&gt;&lt;Record&gt;&lt;Day&gt;1&lt;/Day&gt;&lt;Close&gt;5&lt;/Close&gt;&lt;/Record&gt;&lt;/Data&gt;
        /// with columns {Day, Close} gives points {{"1"}, {"5"}} and locale "en-US".
        /// </summary>
        protected void GetXmlData(string[] columns, out string localeString)
        {
            localeString = "";
            if (columns == null)
            {
                throw new ArgumentException("The DataBindingFormat must contains a pairs of propertyName and attrName: 'prop1 = attr1;...'");
            }

			XmlDocument document = new XmlDocument();
			// Keeps Load from resolving external DTDs or entities.
			document.XmlResolver = null;
			document.Load(this.filePath);

			if (document.DocumentElement != null)
			{
				localeString = document.DocumentElement.GetAttribute("Culture");
			}

			this.points = new object[columns.Length][];
			ArrayList[] listArray = new ArrayList[columns.Length];
			int num;
			for (num = 0; num < columns.Length; num++)
			{
				listArray[num] = new ArrayList();
			}
			foreach (XmlNode node in document.GetElementsByTagName("Record"))
			{
				for (num = 0; num < columns.Length; num++)
				{
					string item = null;
					foreach (XmlNode node2 in node.ChildNodes)
					{
						if (node2.Name == columns[num])
						{
							item = node2.InnerText;
							break;
						}
					}
					// A record without one of the mapped children aborts the whole load; DataBind
					// catches the ArgumentException and reports it with the file path.
					if (item == null)
					{
						throw new ArgumentException("Can't find attribute " + columns[num]);
					}
					listArray[num].Add(item);
				}
			}
			for (num = 0; num < columns.Length; num++)
			{
				this.points[num] = listArray[num].ToArray();
			}
        }

        protected bool GetCsvData(string[] columns, out string localeString)
        {
            localeString = "";
            if (columns == null)
            {
                throw new ArgumentException("The DataBindingFormat must contains a pairs of propertyName and attrName: 'prop1 = attr1;...'");
            }
            // The locale is the segment between the last two dots of the file name:
            // "prices.de-DE.csv" gives "de-DE", while "prices.csv" has one dot and keeps "".
            string fileName = Path.GetFileName(this.filePath);
            int index = fileName.LastIndexOf('.');
            if (index != -1)
            {
                int startIndex = fileName.LastIndexOf('.', index - 1);
                if (startIndex != -1)
                {
                    localeString = fileName.Substring(startIndex + 1, (index - startIndex) - 1);
                }
            }
            this.points = new object[columns.Length][];
            ArrayList[] listArray = new ArrayList[columns.Length];
            int column;
            for (column = 0; column < columns.Length; column++)
            {
                listArray[column] = new ArrayList();
            }
			bool hasHeader = false;
			int num4;
			bool isNumeric = false;
			using (CsvReader reader = new CsvReader(new StreamReader(this.filePath), false, this.csvDelimeter))
            {
                int fieldCount = reader.FieldCount;
				if (fieldCount <= 5 && columns.Length == 2)
					return false;
                reader.ReadLine();
                reader.MoveNext();
				// This first pass only detects a header. The reader is opened without header
				// handling. If field 0 of the record it then points at holds any ASCII letter (the
				// class also matches '|'), the file is taken to have a header row.
				Regex regex = new Regex("[a-z|A-Z]+");
				Match match = regex.Match(reader[0]);
				if (match.Success)
				{
					hasHeader = true;
				}
			}
			// A numeric first column means the mapping names fields by 1-based position, such as
			// '1' for the first field, rather than by header name.
			if (!int.TryParse(columns[0], out num4))
				isNumeric = false;
			else
				isNumeric = true;
			using (CsvReader reader = new CsvReader(new StreamReader(this.filePath), hasHeader, this.csvDelimeter))
			{
				int fieldCount = reader.FieldCount;
				string[] recordFields = reader.ReadLine();
				// Field names are synthesized when the reader gives none, or when a header exists
				// but positions are used. Two mapped columns get Index at slot 0 and Value at slot
				// 5; more get Index, Date, Open, High, Low at slots 0 to 4. With positions,
				// columns {"1","5"} and six fields give six slots with "1" at index 0 and "5" at
				// index 4.
				if (recordFields.Length == 0 || (hasHeader && isNumeric))
				{
					if (columns.Length == 2)
					{
						recordFields = new string[Math.Max(6, fieldCount)];
						if (!isNumeric)
						{
							recordFields[0] = "Index";
							recordFields[5] = "Value";
						}
						else
						{
							recordFields[int.Parse(columns[0]) - 1] = columns[0];
							recordFields[int.Parse(columns[1]) - 1] = columns[1];
						}
					}
					else
					{
						recordFields = new string[Math.Max(5, fieldCount)];
						if (!isNumeric)
						{
							recordFields[0] = "Index";
							recordFields[1] = "Date";
							recordFields[2] = "Open";
							recordFields[3] = "High";
							recordFields[4] = "Low";
						}
						else
						{
							for (int k = 0; k < columns.Length; k++)
								recordFields[int.Parse(columns[k]) - 1] = columns[k];
						}
					}
				}
				// Each mapped column is found by a linear search of recordFields and read from the
				// same field index of the current record; unnamed slots are null and never match,
				// and a name with no match aborts the load with ArgumentException.
				while (reader.MoveNext())
				{
					for (int i = 0; i < columns.Length; i++)
					{
						string field = null;
						int j = 0;
						while (j < recordFields.Length)
						{
							if (columns[i] == recordFields[j])
							{
								field = reader[j];
								break;
							}
							else
							{
								j++;
							}
						}
						if (field == null)
						{
							throw new ArgumentException("Can't find attribute " + columns[i]);
						}
						listArray[i].Add(field);
					}
				}
			}
			for (num4 = 0; num4 < columns.Length; num4++)
			{
				this.points[num4] = listArray[num4].ToArray();
			}
            return true;
        }

        /// <summary>
        /// Reads a fresh enumerator from the start, so iterator-block enumerators, which do not
        /// support Reset, are read too.
        /// </summary>
        protected void GetIEnumerableData()
        {
            IEnumerable dataSource = this.dataSource as IEnumerable;
            IEnumerator enumerator = dataSource.GetEnumerator();
            ArrayList list = new ArrayList();
            while (enumerator.MoveNext())
            {
                list.Add(enumerator.Current);
            }
            // Hands SetData the whole DataBindingFormat string, not the parsed columns, together
            // with the collected items and an empty culture string.
            this.parent.SetData(list.ToArray(), this.DataBindingFormat, null, "");
        }

        /// <summary>
        /// propsDictionary["DefaultValueAttribute"] is a list of property names, and that key used
        /// as a name acts as a marker. Without a dictionary or list, all three attributes are
        /// written. In selected mode, a dictionary lacking the list writes nothing, the marker
        /// writes all, and otherwise only listed names are written. In the other mode, the marker
        /// writes nothing and otherwise only unlisted names are written. DataSource and SortBy are
        /// never written.
        /// </summary>
        public virtual void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)
        {
            StringCollection defaultValuePropertyList = null;
            bool isAllPropsSerializable = false;
            if (propsDictionary != null)
            {
                defaultValuePropertyList = (StringCollection) propsDictionary["DefaultValueAttribute"];
            }
            if (!serializeSelected && ((defaultValuePropertyList != null) && defaultValuePropertyList.Contains("DefaultValueAttribute")))
            {
                return;
            }
            if ((serializeSelected && (propsDictionary != null)) && (defaultValuePropertyList == null))
            {
                return;
            }
            if ((serializeSelected && (defaultValuePropertyList != null)) && defaultValuePropertyList.Contains("DefaultValueAttribute"))
            {
                isAllPropsSerializable = true;
            }
            string propertyName = "DataBindingFormat";
            if (((propsDictionary == null) || (defaultValuePropertyList == null)) || (isAllPropsSerializable || (serializeSelected && defaultValuePropertyList.Contains(propertyName)) || (!serializeSelected && !defaultValuePropertyList.Contains(propertyName))))
            {
                tw.WriteAttributeString(propertyName, this.DataBindingFormat);
            }
            propertyName = "FilePath";
            if (((propsDictionary == null) || (defaultValuePropertyList == null)) || (isAllPropsSerializable || (serializeSelected && defaultValuePropertyList.Contains(propertyName)) || (!serializeSelected && !defaultValuePropertyList.Contains(propertyName))))
            {
                tw.WriteAttributeString(propertyName, this.FilePath);
            }
            propertyName = "CsvDelimeter";
            if (((propsDictionary == null) || (defaultValuePropertyList == null)) || (isAllPropsSerializable || (serializeSelected && defaultValuePropertyList.Contains(propertyName)) || (!serializeSelected && !defaultValuePropertyList.Contains(propertyName))))
            {
                tw.WriteAttributeString(propertyName, this.CsvDelimeter.ToString());
            }
        }

        /// <summary>
        /// Attributes missing from the element leave current values; Convert.ToChar needs a
        /// one-character string, so a CsvDelimeter attribute of any other length throws
        /// FormatException.
        /// </summary>
        public virtual void Deserialize(XmlTextReader tr, CultureInfo culture)
        {
            string propertyName = "DataBindingFormat";
            string attribute = tr.GetAttribute(propertyName);
            if (attribute != null)
            {
                this.DataBindingFormat = attribute;
            }
            propertyName = "FilePath";
            attribute = tr.GetAttribute(propertyName);
            if (attribute != null)
            {
                this.FilePath = attribute;
            }
            propertyName = "CsvDelimeter";
            attribute = tr.GetAttribute(propertyName);
            if (attribute != null)
            {
                this.CsvDelimeter = Convert.ToChar(attribute);
            }
        }
    }
}

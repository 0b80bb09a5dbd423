using System;
using System.Collections;
using System.IO;
using System.Text;

namespace EvneRen.Csv
{
	/// <summary>
	/// Reads delimited text record by record. A field may be quoted; a quoted field can hold the
	/// delimiter, line breaks and doubled quotes (<c>""</c> stands for one quote). Empty lines are
	/// skipped and spaces around unquoted fields are trimmed.
	/// </summary>
	/// <remarks>
	/// The number of fields is taken from the header row, or from the first record when the text
	/// has no headers. A record with fewer fields raises <see cref="MissingFieldCsvException"/>;
	/// an unterminated quote, text after a closing quote or a record with more fields raises
	/// <see cref="MalformedCsvException"/>.
	/// </remarks>
	internal class CsvReader : IDisposable
	{
		#region Fields

		private TextReader reader;
		private bool hasHeaders;
		private char delimiter;

		// header names; empty when the text has no header row
		private string[] headers;
		// the first record, read ahead to count the fields when there are no headers
		private string[] firstRecord;
		// the fields of the current record; null before the first MoveNext and after the last
		private string[] fields;
		private int fieldCount;
		private bool initialized;
		// zero-based index of the current record, -1 before the first one
		private long currentRecordIndex;
		// the raw text of the record being read and the number of its characters read so far
		private StringBuilder rawData;
		private bool disposed;

		#endregion

		#region Constructor

		/// <summary>
		/// Creates a reader over the given text.
		/// </summary>
		/// <param name="reader">The text to read; it is disposed with this reader.</param>
		/// <param name="hasHeaders"><b>true</b> if the first row holds the field names.</param>
		/// <param name="delimiter">The character between the fields of a record.</param>
		public CsvReader(TextReader reader, bool hasHeaders, char delimiter)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			this.reader = reader;
			this.hasHeaders = hasHeaders;
			this.delimiter = delimiter;
			this.currentRecordIndex = -1;
			this.rawData = new StringBuilder();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the number of fields of each record: the number of headers, or the number of
		/// fields of the first record when there are no headers (0 for empty text).
		/// </summary>
		public int FieldCount
		{
			get
			{
				EnsureInitialized();
				return fieldCount;
			}
		}

		/// <summary>
		/// Gets the field at the given index of the current record.
		/// </summary>
		/// <exception cref="InvalidOperationException">There is no current record.</exception>
		/// <exception cref="ArgumentOutOfRangeException">The index is not below <see cref="FieldCount"/>.</exception>
		public string this[int field]
		{
			get
			{
				if (fields == null)
					throw new InvalidOperationException("There is no current record: call MoveNext first.");
				if (field < 0 || field >= fields.Length)
					throw new ArgumentOutOfRangeException("field", field, "The field index must be less than the field count.");
				return fields[field];
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns the field names of the header row, or an empty array when the text has no
		/// header row. It does not move to another record.
		/// </summary>
		public string[] ReadLine()
		{
			EnsureInitialized();
			return (string[]) headers.Clone();
		}

		/// <summary>
		/// Moves to the next record.
		/// </summary>
		/// <returns><b>false</b> when there are no more records.</returns>
		public bool MoveNext()
		{
			if (disposed)
				throw new ObjectDisposedException(GetType().Name);
			EnsureInitialized();

			string[] record;
			if (firstRecord != null)
			{
				record = firstRecord;
				firstRecord = null;
			}
			else
				record = ReadRecord();

			if (record == null)
			{
				fields = null;
				return false;
			}

			currentRecordIndex++;
			if (record.Length < fieldCount)
				throw new MissingFieldCsvException(rawData.ToString(), rawData.Length, currentRecordIndex, record.Length);
			if (record.Length > fieldCount)
				throw new MalformedCsvException(rawData.ToString(), rawData.Length, currentRecordIndex, fieldCount);

			fields = record;
			return true;
		}

		/// <summary>
		/// Closes the reader and the text it reads.
		/// </summary>
		public void Dispose()
		{
			if (disposed)
				return;
			disposed = true;
			fields = null;
			reader.Dispose();
		}

		// Reads the header row, or the first record when there are no headers, to learn the
		// number of fields.
		private void EnsureInitialized()
		{
			if (initialized)
				return;
			initialized = true;

			if (hasHeaders)
			{
				headers = ReadRecord();
				if (headers == null)
					headers = new string[0];
				fieldCount = headers.Length;
			}
			else
			{
				headers = new string[0];
				firstRecord = ReadRecord();
				fieldCount = firstRecord == null ? 0 : firstRecord.Length;
			}
		}

		// Reads one record, skipping empty lines; returns null at the end of the text.
		private string[] ReadRecord()
		{
			rawData.Length = 0;
			while (true)
			{
				int c = reader.Peek();
				if (c == -1)
					return null;
				if (c == '\r')
				{
					reader.Read();
					if (reader.Peek() == '\n')
						reader.Read();
				}
				else if (c == '\n')
					reader.Read();
				else
					break;
			}

			ArrayList record = new ArrayList();
			bool endOfRecord = false;
			while (!endOfRecord)
			{
				record.Add(ReadField(record.Count, out endOfRecord));
			}
			return (string[]) record.ToArray(typeof(string));
		}

		// Reads one field; endOfRecord tells whether it ended at a line break or the end of the
		// text rather than at a delimiter.
		private string ReadField(int fieldIndex, out bool endOfRecord)
		{
			StringBuilder field = new StringBuilder();
			int c;

			// spaces before an opening quote are not part of the field
			while (IsSpace(reader.Peek()))
				field.Append((char) Next());

			if (reader.Peek() != '"')
			{
				while (true)
				{
					c = Next();
					if (c == delimiter)
					{
						endOfRecord = false;
						break;
					}
					if (IsEndOfLine(c))
					{
						endOfRecord = true;
						break;
					}
					field.Append((char) c);
				}
				return TrimSpaces(field.ToString());
			}

			// a quoted field: the delimiter and line breaks are kept, "" stands for one quote
			field.Length = 0;
			Next();
			while (true)
			{
				c = Next();
				if (c == -1)
					throw new MalformedCsvException(rawData.ToString(), rawData.Length, currentRecordIndex + 1, fieldIndex);
				if (c == '"')
				{
					if (reader.Peek() != '"')
						break;
					Next();
				}
				field.Append((char) c);
			}

			// only spaces may stand between the closing quote and the end of the field
			while (IsSpace(reader.Peek()))
				Next();
			c = Next();
			if (c == delimiter)
				endOfRecord = false;
			else if (IsEndOfLine(c))
				endOfRecord = true;
			else
				throw new MalformedCsvException(rawData.ToString(), rawData.Length, currentRecordIndex + 1, fieldIndex);
			return field.ToString();
		}

		// Reads one character and keeps it in the raw text of the record.
		private int Next()
		{
			int c = reader.Read();
			if (c != -1)
				rawData.Append((char) c);
			return c;
		}

		// True at the end of the text or at a line break; "\r\n" counts as one break.
		private bool IsEndOfLine(int c)
		{
			if (c == -1 || c == '\n')
				return true;
			if (c == '\r')
			{
				if (reader.Peek() == '\n')
					Next();
				return true;
			}
			return false;
		}

		// Spaces and tabs surround fields unless they are the delimiter.
		private bool IsSpace(int c)
		{
			return (c == ' ' || c == '\t') && c != delimiter;
		}

		private string TrimSpaces(string value)
		{
			int start = 0;
			int end = value.Length;
			while (start < end && IsSpace(value[start]))
				start++;
			while (end > start && IsSpace(value[end - 1]))
				end--;
			return value.Substring(start, end - start);
		}

		#endregion
	}
}

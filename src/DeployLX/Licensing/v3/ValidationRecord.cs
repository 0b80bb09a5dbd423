using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// One note made while validating: a message key with its arguments, the object it is about
	/// (a license or a limit), an optional error, a severity and the notes made beneath it.
	/// </summary>
	internal sealed class ValidationRecord : IDisposable
	{
		private readonly string _messageKey;
		private readonly object _source;
		private Exception _exception;
		private readonly ErrorSeverity _severity;
		private object[] _args;
		private readonly ValidationRecordCollection _records = new ValidationRecordCollection();

		/// <summary>
		/// Creates a note with an error, a severity and message arguments.
		/// </summary>
		public ValidationRecord(string message, object source, Exception exception, ErrorSeverity severity, object[] args)
		{
			_messageKey = message;
			_source = source;
			_exception = exception;
			_severity = severity;
			_args = args;
		}

		/// <summary>
		/// Creates a note of low severity about an object.
		/// </summary>
		public ValidationRecord(string message, object source)
			: this(message, source, null, ErrorSeverity.Low, new object[0])
		{
		}

		/// <summary>
		/// The message key formatted with its arguments.
		/// </summary>
		public string Message
		{
			get { return LocalizedText.Format(_messageKey, _args); }
		}

		/// <summary>
		/// The object the note is about.
		/// </summary>
		public object Source
		{
			get { return _source; }
		}

		/// <summary>
		/// The error, if any.
		/// </summary>
		public Exception Exception
		{
			get { return _exception; }
		}

		/// <summary>
		/// How serious the note is.
		/// </summary>
		public ErrorSeverity Severity
		{
			get { return _severity; }
		}

		/// <summary>
		/// The notes made beneath this one.
		/// </summary>
		public ValidationRecordCollection Records
		{
			get { return _records; }
		}

		/// <summary>
		/// Lets go of the error and the arguments held by the note.
		/// </summary>
		public void Dispose()
		{
			_exception = null;
			_args = null;
		}

		/// <summary>
		/// The severity and the message.
		/// </summary>
		public override string ToString()
		{
			return string.Concat(_severity.ToString(), ": ", this.Message);
		}

		/// <summary>
		/// The text of an error and of every error inside it, one per line, with their types.
		/// </summary>
		public static string GetExceptionData(Exception exception, LicenseContext context)
		{
			StringBuilder sb = new StringBuilder();
			for(Exception current = exception; current != null; current = current.InnerException)
			{
				if(sb.Length > 0) sb.Append(Environment.NewLine);
				sb.Append(current.GetType().FullName);
				sb.Append(": ");
				sb.Append(current.Message);
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// A list of validation notes; ToString gives them as an indented text report.
	/// </summary>
	internal sealed class ValidationRecordCollection : IEnumerable
	{
		private readonly ArrayList _records = new ArrayList();

		/// <summary>
		/// Creates an empty list.
		/// </summary>
		public ValidationRecordCollection()
		{
		}

		/// <summary>
		/// Creates a list holding the given notes.
		/// </summary>
		public ValidationRecordCollection(ValidationRecord[] records)
		{
			if(records != null) _records.AddRange(records);
		}

		/// <summary>
		/// The number of notes.
		/// </summary>
		public int Count
		{
			get { return _records.Count; }
		}

		/// <summary>
		/// The note at index.
		/// </summary>
		public ValidationRecord this[int index]
		{
			get { return (ValidationRecord)_records[index]; }
		}

		/// <summary>
		/// Adds a note.
		/// </summary>
		public void Add(ValidationRecord record)
		{
			_records.Add(record);
		}

		/// <summary>
		/// Adds a new note and returns it.
		/// </summary>
		public ValidationRecord AddNote(string message, object source, Exception exception, ErrorSeverity severity, params object[] args)
		{
			ValidationRecord record = new ValidationRecord(message, source, exception, severity, args);
			_records.Add(record);
			return record;
		}

		/// <summary>
		/// Removes every note.
		/// </summary>
		public void Clear()
		{
			_records.Clear();
		}

		/// <summary>
		/// Enumerates the notes.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return _records.GetEnumerator();
		}

		/// <summary>
		/// The notes as text, one per line, nested notes indented by a tab, each error beneath
		/// its note.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			Append(sb, this, 0);
			return sb.ToString();
		}

		private static void Append(StringBuilder sb, ValidationRecordCollection records, int depth)
		{
			foreach(ValidationRecord record in records)
			{
				sb.Append('\t', depth);
				sb.Append(record.ToString());
				sb.Append(Environment.NewLine);
				if(record.Exception != null)
				{
					sb.Append('\t', depth + 1);
					sb.Append(ValidationRecord.GetExceptionData(record.Exception, null).Replace(Environment.NewLine, Environment.NewLine + new string('\t', depth + 1)));
					sb.Append(Environment.NewLine);
				}
				Append(sb, record.Records, depth + 1);
			}
		}
	}
}

using System;
using System.Runtime.Serialization;

namespace EvneRen.Csv
{
	/// <summary>
	/// Raised when a CSV record can't be read. Keeps the raw text being read and where in it
	/// the reader stopped.
	/// </summary>
	[Serializable]
	internal class MalformedCsvException : Exception
	{
		#region Fields

		private string rawData;
		private int currentPosition;
		private long currentRecordIndex;
		private int currentFieldIndex;

		#endregion

		#region Constructors

		public MalformedCsvException()
		{
		}

		public MalformedCsvException(string message) : base(message)
		{
		}

		public MalformedCsvException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public MalformedCsvException(string rawData, int currentPosition, long currentRecordIndex, int currentFieldIndex) : this(rawData, currentPosition, currentRecordIndex, currentFieldIndex, null)
		{
		}

		public MalformedCsvException(string rawData, int currentPosition, long currentRecordIndex, int currentFieldIndex, Exception innerException) : base(String.Empty, innerException)
		{
			this.rawData = (rawData == null ? String.Empty : rawData);
			this.currentPosition = currentPosition;
			this.currentRecordIndex = currentRecordIndex;
			this.currentFieldIndex = currentFieldIndex;
		}

		/// <summary>
		/// This constructor is needed so the exception can be deserialized across remoting or
		/// application domain boundaries.
		/// </summary>
		protected MalformedCsvException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			this.rawData = info.GetString("RawData");
			this.currentPosition = info.GetInt32("CurrentPosition");
			this.currentRecordIndex = info.GetInt64("CurrentRecordIndex");
			this.currentFieldIndex = info.GetInt32("CurrentFieldIndex");
		}

		#endregion

		#region Properties

		/// <summary>
		/// The raw text the reader held when it stopped.
		/// </summary>
		public string RawData
		{
			get { return rawData; }
		}

		/// <summary>
		/// The position in RawData where the reader stopped.
		/// </summary>
		public int CurrentPosition
		{
			get { return currentPosition; }
		}

		/// <summary>
		/// The index of the record being read.
		/// </summary>
		public long CurrentRecordIndex
		{
			get { return currentRecordIndex; }
		}

		/// <summary>
		/// The index of the field being read.
		/// </summary>
		public int CurrentFieldIndex
		{
			get { return currentFieldIndex; }
		}

		#endregion

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("RawData", rawData);
			info.AddValue("CurrentPosition", currentPosition);
			info.AddValue("CurrentRecordIndex", currentRecordIndex);
			info.AddValue("CurrentFieldIndex", currentFieldIndex);
		}
	}
}

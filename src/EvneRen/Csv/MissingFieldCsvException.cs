/*
 * Marks a missing field as a separate case of malformed CSV while carrying the same data as
 * MalformedCsvException. Each constructor only forwards its arguments to the matching base
 * constructor; the four-argument forms pass the raw data, the position, the record index and the
 * field index.
 */
using System;
using System.Runtime.Serialization;

namespace EvneRen.Csv
{
	[Serializable]
	internal class MissingFieldCsvException : MalformedCsvException
	{
		public MissingFieldCsvException()
		{
		}
		public MissingFieldCsvException(string message) : base(message)
		{
		}
		public MissingFieldCsvException(string message, System.Exception innerException) : base(message, innerException)
		{
		}
		public MissingFieldCsvException(string rawData, int currentPosition, long currentRecordIndex, int currentFieldIndex) : base(rawData, currentPosition, currentRecordIndex, currentFieldIndex)
		{
		}
		public MissingFieldCsvException(string rawData, int currentPosition, long currentRecordIndex, int currentFieldIndex, System.Exception innerException) : base(rawData, currentPosition, currentRecordIndex, currentFieldIndex, innerException)
		{
		}
		/// <summary>
		/// The serialization constructor lets this [Serializable] exception be rebuilt from a
		/// SerializationInfo.
		/// </summary>
		protected MissingFieldCsvException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
	}
}

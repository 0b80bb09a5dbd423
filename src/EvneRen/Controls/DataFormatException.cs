using System;

namespace EvneRen.Controls
{
	/// <summary>
	/// The exception thrown when data bound to a series through a <see cref="Binder"/> cannot be
	/// read in the expected format.
	/// </summary>
	public class DataFormatException : Exception
	{
		/// <summary>
		/// Creates the exception with a message telling what could not be read.
		/// </summary>
		public DataFormatException(string message) : base(message)
		{
		}
	}
}

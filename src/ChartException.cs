using System;

/// <summary>
/// An error raised by the chart control.
/// </summary>
internal class ChartException : ApplicationException
{
  /// <summary>
  /// Initializes a new instance of <see cref="ChartException"/> class.
  /// </summary>
  /// <param name="message">The error message.</param>
  public ChartException(string message) : base(message)
  {
  }
}

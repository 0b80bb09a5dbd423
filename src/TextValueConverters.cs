/*
 * Static helpers that turn text into fonts, corners, sizes, colors, margins, dates and time spans,
 * plus Base64 image writing and reading for XML. Each ConvertTo method wraps a type converter in a
 * catch-all, so bad text yields the type's default value instead of an exception. The Font, Size,
 * Color and DateTime helpers pass a fixed CultureInfo. The Corner, Margins and TimeSpan helpers
 * use the single-argument ConvertFrom, which uses the current culture.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using EvneRen.Serialization;

internal class TextValueConverters
{
	public static System.Drawing.Font ConvertToFont(string text)
	{
		System.Drawing.Font result = null;
		try
		{
			System.Drawing.FontConverter converter = new System.Drawing.FontConverter();
			// A failed parse leaves null, so callers must check the result.
			result = (System.Drawing.Font)(converter.ConvertFrom(null, new System.Globalization.CultureInfo(StringDecoder.a("ᓎᓗᒖᒾᒼ")), text));
		}
		catch
		{
		}
		return result;
	}
	public static EvneRen.Controls.Corner ConvertToCorner(string text)
	{
		EvneRen.Controls.Corner result = default(EvneRen.Controls.Corner);
		try
		{
			CornerConverter converter = new CornerConverter();
			// CornerConverter reports parse errors as ArgumentException; they are swallowed here
			// and default(Corner) is returned.
			result = (EvneRen.Controls.Corner)(converter.ConvertFrom(text));
		}
		catch
		{
		}
		return result;
	}
	public static System.Drawing.Size ConvertToSize(string text)
	{
		System.Drawing.Size result = default(System.Drawing.Size);
		try
		{
			System.Drawing.SizeConverter converter = new System.Drawing.SizeConverter();
			result = (System.Drawing.Size)(converter.ConvertFrom(null, new System.Globalization.CultureInfo(StringDecoder.a("ᓎᓗᒖᒾᒼ")), text));
		}
		catch
		{
		}
		return result;
	}
	public static System.Drawing.Color ConvertToColor(string text)
	{
		System.Drawing.Color result = default(System.Drawing.Color);
		try
		{
			System.Drawing.ColorConverter converter = new System.Drawing.ColorConverter();
			result = (System.Drawing.Color)(converter.ConvertFrom(null, new System.Globalization.CultureInfo(StringDecoder.a("ᓎᓗᒖᒾᒼ")), text));
		}
		catch
		{
		}
		return result;
	}
	public static EvneRen.Common.Margins ConvertToMargins(string text)
	{
		EvneRen.Common.Margins result = default(EvneRen.Common.Margins);
		try
		{
			MarginsConverter converter = new MarginsConverter();
			result = (EvneRen.Common.Margins)(converter.ConvertFrom(text));
		}
		catch
		{
		}
		return result;
	}
	public static System.DateTime ConvertToDateTime(string text)
	{
		System.DateTime result = default(System.DateTime);
		try
		{
			System.ComponentModel.DateTimeConverter converter = new System.ComponentModel.DateTimeConverter();
			// A failed parse returns DateTime.MinValue, which cannot be told apart from that value
			// given on purpose.
			result = (System.DateTime)(converter.ConvertFrom(null, new System.Globalization.CultureInfo(StringDecoder.a("ᓎᓗᒖᒾᒼ")), text));
		}
		catch
		{
		}
		return result;
	}
	public static System.TimeSpan ConvertToTimeSpan(string text)
	{
		System.TimeSpan result = default(System.TimeSpan);
		try
		{
			System.ComponentModel.TimeSpanConverter converter = new System.ComponentModel.TimeSpanConverter();
			// TimeSpanConverter parses text such as "01:30:00" into 90 minutes. Failure returns
			// TimeSpan.Zero.
			result = (System.TimeSpan)(converter.ConvertFrom(text));
		}
		catch
		{
		}
		return result;
	}
	public static void WriteImageBase64(System.Xml.XmlTextWriter writer, System.Drawing.Image image)
	{
		// A null image writes nothing at all to the writer.
		if (image == null)
		{
			return;
		}
		System.IO.MemoryStream stream = new System.IO.MemoryStream();
		image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
		// ToArray copies the whole buffer no matter where the stream's position is, so all of the
		// PNG bytes written by Save are emitted.
		writer.WriteBase64(stream.ToArray(), 0, (int)stream.Length);
	}
	public static System.Drawing.Image ReadImageBase64(string text)
	{
		byte[] bytes = System.Convert.FromBase64String(text);
		System.IO.MemoryStream stream = new System.IO.MemoryStream(bytes);
		// Invalid Base64 throws FormatException here; it is not caught. The stream stays
		// referenced because the Bitmap reads from it for its lifetime.
		return new System.Drawing.Bitmap(stream);
	}
}

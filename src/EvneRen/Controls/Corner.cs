using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using EvneRen.Serialization;

namespace EvneRen.Controls
{
	/// <summary>
	/// The look of one corner of a backplane: its style and its size in percent of the shorter
	/// side. A value type, so one default can be given to many corners.
	/// </summary>
	[TypeConverter(typeof(CornerConverter))]
	public struct Corner : IXmlSerializable
	{
		private int percent;
		private CornerStyle style;

		/// <summary>
		/// Initializes the corner with its size in percent and its style.
		/// </summary>
		public Corner(int percent, CornerStyle style)
		{
			this.percent = percent;
			this.style = style;
		}

		/// <summary>
		/// Gets the size of the corner in percent of the shorter side of the backplane.
		/// </summary>
		[Description("Indicated the size of the corner in percent of the shorter side.")]
		public int Percent
		{
			get { return this.percent; }
		}

		/// <summary>
		/// Gets the style of the corner.
		/// </summary>
		[Description("Indicated the style of the corner.")]
		public CornerStyle Style
		{
			get { return this.style; }
		}

		/// <summary>
		/// Two corners are equal when style and percent are.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is Corner))
			{
				return false;
			}
			Corner corner = (Corner)obj;
			return this.percent == corner.percent && this.style == corner.style;
		}

		/// <summary>
		/// Returns a hash code built from style and percent.
		/// </summary>
		public override int GetHashCode()
		{
			return this.percent ^ ((int)this.style << 16);
		}

		/// <summary>
		/// Compares style and percent of two corners.
		/// </summary>
		public static bool operator ==(Corner corner1, Corner corner2)
		{
			return corner1.Equals(corner2);
		}

		/// <summary>
		/// Compares style and percent of two corners.
		/// </summary>
		public static bool operator !=(Corner corner1, Corner corner2)
		{
			return !corner1.Equals(corner2);
		}

		#region IXmlSerializable

		/// <summary>
		/// Writes style and percent as attributes of the writer's current element; the "Corner"
		/// key of propsDictionary selects or excludes them.
		/// </summary>
		public void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)
		{
			PropertySelection selection = new PropertySelection(propsDictionary, serializeSelected, "Corner");
			if (selection.WritesNothing)
				return;

			if (selection.Writes("Style"))
				tw.WriteAttributeString("Style", this.style.ToString());
			if (selection.Writes("Percent"))
				tw.WriteAttributeString("Percent", this.percent.ToString(culture));
		}

		/// <summary>
		/// Reads style and percent from the attributes of the reader's current element; a missing
		/// attribute keeps its value.
		/// </summary>
		public void Deserialize(XmlTextReader tr, CultureInfo culture)
		{
			string value = tr.GetAttribute("Style");
			if (value != null)
				this.style = (CornerStyle)Enum.Parse(typeof(CornerStyle), value);
			value = tr.GetAttribute("Percent");
			if (value != null)
				this.percent = int.Parse(value, culture);
		}

		#endregion
	}
}

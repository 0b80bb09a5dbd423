using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Xml;
using EvneRen.Serialization;

namespace EvneRen.Common
{
	/// <summary>
	/// The space kept free on the four sides of a rectangle. A value type, so a copy can be
	/// widened without changing the stored margins.
	/// </summary>
	[TypeConverter(typeof(MarginsConverter))]
	public struct Margins : IXmlSerializable
	{
		private int leftMargin;
		private int topMargin;
		private int rightMargin;
		private int bottomMargin;

		/// <summary>
		/// Initializes the margins with the four given values, in pixels.
		/// </summary>
		public Margins(int left, int top, int right, int bottom)
		{
			this.leftMargin = left;
			this.topMargin = top;
			this.rightMargin = right;
			this.bottomMargin = bottom;
		}

		/// <summary>
		/// Gets or sets the left margin.
		/// </summary>
		[Description("Indicated the left margin.")]
		public int LeftMargin
		{
			get { return this.leftMargin; }
			set { this.leftMargin = value; }
		}

		/// <summary>
		/// Gets or sets the top margin.
		/// </summary>
		[Description("Indicated the top margin.")]
		public int TopMargin
		{
			get { return this.topMargin; }
			set { this.topMargin = value; }
		}

		/// <summary>
		/// Gets or sets the right margin.
		/// </summary>
		[Description("Indicated the right margin.")]
		public int RightMargin
		{
			get { return this.rightMargin; }
			set { this.rightMargin = value; }
		}

		/// <summary>
		/// Gets or sets the bottom margin.
		/// </summary>
		[Description("Indicated the bottom margin.")]
		public int BottomMargin
		{
			get { return this.bottomMargin; }
			set { this.bottomMargin = value; }
		}

		/// <summary>
		/// Returns the part of the rectangle left inside the margins.
		/// </summary>
		public Rectangle Inflate(Rectangle rectangle)
		{
			return new Rectangle(rectangle.X + this.leftMargin, rectangle.Y + this.topMargin,
				rectangle.Width - this.leftMargin - this.rightMargin,
				rectangle.Height - this.topMargin - this.bottomMargin);
		}

		/// <summary>
		/// Returns the size of a content of the given size with the margins around it.
		/// </summary>
		public SizeF Inflate(SizeF size)
		{
			return new SizeF(size.Width + this.leftMargin + this.rightMargin,
				size.Height + this.topMargin + this.bottomMargin);
		}

		/// <summary>
		/// Widens each margin by the given amount.
		/// </summary>
		public void Inflate(int left, int top, int right, int bottom)
		{
			this.leftMargin += left;
			this.topMargin += top;
			this.rightMargin += right;
			this.bottomMargin += bottom;
		}

		/// <summary>
		/// Two margins are equal when all four sides are.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is Margins))
			{
				return false;
			}
			Margins margins = (Margins)obj;
			return this.leftMargin == margins.leftMargin && this.topMargin == margins.topMargin &&
				this.rightMargin == margins.rightMargin && this.bottomMargin == margins.bottomMargin;
		}

		/// <summary>
		/// Returns a hash code built from the four sides.
		/// </summary>
		public override int GetHashCode()
		{
			return this.leftMargin ^ (this.topMargin << 8) ^ (this.rightMargin << 16) ^ (this.bottomMargin << 24);
		}

		/// <summary>
		/// Compares two margins side by side.
		/// </summary>
		public static bool operator ==(Margins margins1, Margins margins2)
		{
			return margins1.Equals(margins2);
		}

		/// <summary>
		/// Compares two margins side by side.
		/// </summary>
		public static bool operator !=(Margins margins1, Margins margins2)
		{
			return !margins1.Equals(margins2);
		}

		#region IXmlSerializable

		/// <summary>
		/// Writes the four sides as attributes of the writer's current element; the "Margins" key
		/// of propsDictionary selects or excludes them.
		/// </summary>
		public void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)
		{
			PropertySelection selection = new PropertySelection(propsDictionary, serializeSelected, "Margins");
			if (selection.WritesNothing)
				return;

			if (selection.Writes("LeftMargin"))
				tw.WriteAttributeString("LeftMargin", this.leftMargin.ToString(culture));
			if (selection.Writes("TopMargin"))
				tw.WriteAttributeString("TopMargin", this.topMargin.ToString(culture));
			if (selection.Writes("RightMargin"))
				tw.WriteAttributeString("RightMargin", this.rightMargin.ToString(culture));
			if (selection.Writes("BottomMargin"))
				tw.WriteAttributeString("BottomMargin", this.bottomMargin.ToString(culture));
		}

		/// <summary>
		/// Reads the sides from the attributes of the reader's current element; a missing
		/// attribute keeps its side.
		/// </summary>
		public void Deserialize(XmlTextReader tr, CultureInfo culture)
		{
			string value = tr.GetAttribute("LeftMargin");
			if (value != null)
				this.leftMargin = int.Parse(value, culture);
			value = tr.GetAttribute("TopMargin");
			if (value != null)
				this.topMargin = int.Parse(value, culture);
			value = tr.GetAttribute("RightMargin");
			if (value != null)
				this.rightMargin = int.Parse(value, culture);
			value = tr.GetAttribute("BottomMargin");
			if (value != null)
				this.bottomMargin = int.Parse(value, culture);
		}

		#endregion
	}
}

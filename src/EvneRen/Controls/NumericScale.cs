using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using EvneRen.Serialization;

namespace EvneRen.Controls
{
	/// <summary>
	/// Defines a structure to configure the scale of an axis that shows real numbers: the visible
	/// range, the step between major ticks and the range scrolling may reach.
	/// </summary>
	[TypeConverter(typeof(NumericScaleConverter))]
	public struct NumericScale : IXmlSerializable
	{
		private double m_MinValue;
		private double m_MaxValue;
		private double m_Step;
		private double m_MinScrollLimit;
		private double m_MaxScrollLimit;

		/// <summary>
		/// Initializes the scale from text "min;max;step;minScrollLimit;maxScrollLimit", the
		/// numbers written in the invariant culture.
		/// </summary>
		public NumericScale(string initString)
		{
			string[] parts = initString.Split(';');
			m_MinValue = double.Parse(parts[0], CultureInfo.InvariantCulture);
			m_MaxValue = double.Parse(parts[1], CultureInfo.InvariantCulture);
			m_Step = double.Parse(parts[2], CultureInfo.InvariantCulture);
			m_MinScrollLimit = double.Parse(parts[3], CultureInfo.InvariantCulture);
			m_MaxScrollLimit = double.Parse(parts[4], CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Initializes the scale with the visible range, the step between major ticks and the
		/// scrolling limits.
		/// </summary>
		public NumericScale(double minValue, double maxValue, double step, double minScrollLimit, double maxScrollLimit)
		{
			m_MinValue = minValue;
			m_MaxValue = maxValue;
			m_Step = step;
			m_MinScrollLimit = minScrollLimit;
			m_MaxScrollLimit = maxScrollLimit;
		}

		/// <summary>
		/// Gets or sets the minimal value on the axis.
		/// </summary>
		[Description("Indicated a minimal value on the axis.")]
		public double MinValue
		{
			get { return m_MinValue; }
			set { m_MinValue = value; }
		}

		/// <summary>
		/// Gets or sets the maximal value on the axis.
		/// </summary>
		[Description("Indicated a maximal value on the axis.")]
		public double MaxValue
		{
			get { return m_MaxValue; }
			set { m_MaxValue = value; }
		}

		/// <summary>
		/// Gets or sets the interval between major ticks on the axis.
		/// </summary>
		[Description("Indicated an interval between major ticks on the axis.")]
		public double Step
		{
			get { return m_Step; }
			set { m_Step = value; }
		}

		/// <summary>
		/// Gets or sets the minimal value scrolling can be performed to.
		/// </summary>
		[Description("A property that gets or sets the minimal value scrolling can be performed to.")]
		public double MinScrollLimit
		{
			get { return m_MinScrollLimit; }
			set { m_MinScrollLimit = value; }
		}

		/// <summary>
		/// Gets or sets the maximal value scrolling can be performed to.
		/// </summary>
		[Description("A property that gets or sets the maximal value scrolling can be performed to.")]
		public double MaxScrollLimit
		{
			get { return m_MaxScrollLimit; }
			set { m_MaxScrollLimit = value; }
		}

		/// <summary>
		/// False when the scroll limits coincide with the displayed range, so there is nothing to
		/// scroll.
		/// </summary>
		[Browsable(false)]
		public bool VisibilityCondition
		{
			get
			{
				if (m_MinValue == m_MinScrollLimit && m_MaxValue == m_MaxScrollLimit)
					return false;
				return true;
			}
		}

		#region IXmlSerializable

		/// <summary>
		/// Writes the five values as attributes of the writer's current element; the
		/// "NumericScale" key of propsDictionary selects or excludes them.
		/// </summary>
		public void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)
		{
			PropertySelection selection = new PropertySelection(propsDictionary, serializeSelected, "NumericScale");
			if (selection.WritesNothing)
				return;

			if (selection.Writes("MinValue"))
				tw.WriteAttributeString("MinValue", m_MinValue.ToString("R", culture));
			if (selection.Writes("MaxValue"))
				tw.WriteAttributeString("MaxValue", m_MaxValue.ToString("R", culture));
			if (selection.Writes("Step"))
				tw.WriteAttributeString("Step", m_Step.ToString("R", culture));
			if (selection.Writes("MinScrollLimit"))
				tw.WriteAttributeString("MinScrollLimit", m_MinScrollLimit.ToString("R", culture));
			if (selection.Writes("MaxScrollLimit"))
				tw.WriteAttributeString("MaxScrollLimit", m_MaxScrollLimit.ToString("R", culture));
		}

		/// <summary>
		/// Reads the values from the attributes of the reader's current element; a missing
		/// attribute keeps its value.
		/// </summary>
		public void Deserialize(XmlTextReader tr, CultureInfo culture)
		{
			string value = tr.GetAttribute("MinValue");
			if (value != null)
				m_MinValue = double.Parse(value, culture);
			value = tr.GetAttribute("MaxValue");
			if (value != null)
				m_MaxValue = double.Parse(value, culture);
			value = tr.GetAttribute("Step");
			if (value != null)
				m_Step = double.Parse(value, culture);
			value = tr.GetAttribute("MinScrollLimit");
			if (value != null)
				m_MinScrollLimit = double.Parse(value, culture);
			value = tr.GetAttribute("MaxScrollLimit");
			if (value != null)
				m_MaxScrollLimit = double.Parse(value, culture);
		}

		#endregion
	}
}

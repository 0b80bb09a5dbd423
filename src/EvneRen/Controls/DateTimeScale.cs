using System;
using EvneRen.Serialization;
using System.Collections;
using System.Xml;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Collections.Specialized;

namespace EvneRen.Controls
{
	/// <summary>
	/// Defines a structure to configure the scale of <see cref="ScaledChartAxis"/>.
	/// </summary>
	[TypeConverter(typeof(DateTimeScaleConverter))]
	public struct DateTimeScale : IXmlSerializable
	{
		private DateTime		m_MinDate;
		private DateTime		m_MaxDate;
		private TimeSpan		m_Step;
		private IntervalMode	m_IntervalMode;
		private DateTime		m_MinScrollLimit;
		private DateTime		m_MaxScrollLimit;
		/// <summary>
		/// A struct copy carries its own handler list. A handler added to a copy, such as one
		/// returned by a property getter, never fires for the stored scale.
		/// </summary>
		private EventHandler	m_Event;

		/// <summary>
		/// Initializes a new instance of the <see cref="DateTimeScale"/>
		/// using the specified minimal and maximal data, an interval between major ticks, mode for ticks display, and scrolling limits.
		/// </summary>		
		public DateTimeScale(DateTime minDate, DateTime maxDate, TimeSpan step, IntervalMode intervalMode, DateTime minScrollLimit, DateTime maxScrollLimit) : this()
		{
			m_MinDate = minDate;
			m_MaxDate = maxDate;
			m_Step = step;
			m_IntervalMode = intervalMode;
			m_MinScrollLimit = minScrollLimit;
			m_MaxScrollLimit = maxScrollLimit;

			m_Event = null;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DateTimeScale"/>
		/// using the specified TimeSpan structure only.
		/// </summary>		
		public DateTimeScale(TimeSpan step) : this()
		{
			m_MaxDate = DateTime.Now;
			// TimeSpan(7,0,0) is seven hours, so a Now of 12:00 gives a range of 05:00 to 12:00.
			// Now is read twice, so the two ends can differ by a few ticks.
			m_MinDate = DateTime.Now - new TimeSpan(7,0,0);
			// The scroll limits start equal to the visible range, so HasScrollRange returns false
			// until one limit is widened.
			m_MaxScrollLimit = m_MaxDate;
			m_MinScrollLimit = m_MinDate;
			m_IntervalMode = IntervalMode.None;

			m_Event = null;

			m_Step = step;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="DateTimeScale"/>
		/// using the specified minimal and maximal data and an interval between major ticks.
		/// </summary>		
		public DateTimeScale(DateTime minDate, DateTime maxDate, TimeSpan step) : this()
		{
			m_MinDate = minDate;
			m_MaxDate = maxDate;
			m_Step = step;
			m_IntervalMode = IntervalMode.None;
			m_MinScrollLimit = minDate;
			m_MaxScrollLimit = maxDate;

			m_Event = null;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DateTimeScale"/> structure
		/// to specified minimal and maximal data values, an interval between major ticks, and mode for ticks display.
		/// </summary>		
		public DateTimeScale(DateTime minDate, DateTime maxDate, TimeSpan step, IntervalMode intervalMode) : this()
		{
			m_MinDate = minDate;
			m_MaxDate = maxDate;
			m_Step = step;
			m_IntervalMode = intervalMode;
			m_MinScrollLimit = minDate;
			m_MaxScrollLimit = maxDate;

			m_Event = null;
		}


		/// <summary>
		/// Gets or set the minimal date on the axis.
		/// </summary>
		[Description("Indicated a minimal date on the axis.")]
		public DateTime MinDate
		{
			get{return m_MinDate;}
			set{m_MinDate = value; RaisePropertyChangedEvent();}
		}
		/// <summary>
		/// Gets or set the maximal date on the axis.
		/// </summary>
		[Description("Indicated a maximal date on the axis.")]
		public DateTime MaxDate
		{
			get{return m_MaxDate;}
			set{m_MaxDate = value; RaisePropertyChangedEvent();}
		}
		/// <summary>
		/// Gets or set the interval between major ticks on the axis.
		/// </summary>
		[Description("Indicated an interval between major ticks on the axis.")]
		public TimeSpan Step
		{
			get{return m_Step;}
			set{m_Step = value; RaisePropertyChangedEvent();}
		}


		/// <summary>
		/// Gets or set the mode of ticks display on the axis according to the <see cref="IntervalMode"/> enumeration.
		/// </summary>
		[Description("Indicated the mode of ticks display on the axis according to the IntervalMode enumeration.")]
		public IntervalMode IntervalMode
		{
			get{return m_IntervalMode;}
			set{m_IntervalMode = value; RaisePropertyChangedEvent();}
		}
		/// <summary>
		/// Gets or set the minimal date scrolling can be performed to.
		/// </summary>
		[Description("A property that gets or sets the minimal date scrolling can be performed to.")]
		public DateTime MinScrollLimit
		{
			get{return m_MinScrollLimit;}
			set
			{
				// This is checked only against the MinDate of the moment. The MinDate setter and
				// the constructors never recheck it, so when moving both values earlier, set
				// MinDate first. An equal value is accepted.
				if(value > m_MinDate)
					throw new ArgumentException("MinScrollLimit should be less or equal MinDate.", "MinScrollLimit");
				m_MinScrollLimit = value; 
				RaisePropertyChangedEvent();
			}
		}
		/// <summary>
		/// Gets or set the maximal date scrolling can be performed to.
		/// </summary>
		[Description("A property that gets or sets the maximal date scrolling can be performed to.")]
		public DateTime MaxScrollLimit
		{
			get{return m_MaxScrollLimit;}
			set{
				// The MaxDate mirror of the MinScrollLimit rule: set MaxDate first when moving
				// both later. An equal value is accepted.
				if(value < m_MaxDate)
					throw new ArgumentException("MaxScrollLimit should be greater or equal MaxDate.", "MaxScrollLimit");

				m_MaxScrollLimit = value;
				RaisePropertyChangedEvent();
			}
		}

		// Returns false if the scroll limits coincide with the displayed date range.
		internal bool HasScrollRange()
		{
			// Exact tick equality decides this, so a limit one tick wider still counts as a scroll
			// range.
			if(m_MinDate == m_MinScrollLimit && m_MaxDate == m_MaxScrollLimit)
				return false;

			return true;
		}

		private void RaisePropertyChangedEvent()
		{
			// The handler is null when nothing has subscribed.
			if(this.m_Event != null)
				this.m_Event(this, EventArgs.Empty);
		}

		/// <summary>
		/// Specifies an event handler calling whenever a structure property has changed.
		/// </summary>
		public event EventHandler PropertyChanged
		{
			add	{this.m_Event += value;}
			remove{this.m_Event -= value;}
		}
		
		/// <summary>
		/// Serializes the properties of the <see cref="DateTimeScale"/> structure into its member elements.
		/// </summary>
		public void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)
		{
			// Under the "DateTimeScale" key, propsDictionary holds a list of property names. With
			// serializeSelected false, the names are excluded, and the key's own name excludes the
			// whole struct. With true, the names are included, the key's own name means all, and a
			// missing entry skips the struct. A null dictionary writes everything. Only attributes
			// are written, so the caller must have an element start tag open.
			System.Collections.Specialized.StringCollection superSetOfProperties = new StringCollection();
			// The empty collection stays in place when propsDictionary is null, so the Contains
			// call below never meets null in that case.
			bool blnSerializeAll = false;


			if(propsDictionary != null)
				superSetOfProperties = (StringCollection) propsDictionary["DateTimeScale"];

			if(!serializeSelected && superSetOfProperties != null)
				if(superSetOfProperties.Contains("DateTimeScale"))
					// if not structure in dictionary to serialize all skip it
					return;
			if(serializeSelected && propsDictionary != null && superSetOfProperties == null)
				// skip the structure if selected property to serialize
				return;

			if(serializeSelected)
				if(superSetOfProperties.Contains("DateTimeScale"))
					blnSerializeAll = true;

            System.ComponentModel.TimeSpanConverter timeSpanConverter = new TimeSpanConverter();

			// minDate
			if(propsDictionary == null || superSetOfProperties == null || blnSerializeAll || 
				(serializeSelected && superSetOfProperties.Contains("MinDate")) ||
				(!serializeSelected && !superSetOfProperties.Contains("MinDate"))
				)
				tw.WriteAttributeString("MinDate", Convert.ToString(m_MinDate, culture));
			// maxDate
			if(propsDictionary == null || superSetOfProperties == null || blnSerializeAll || 
				(serializeSelected && superSetOfProperties.Contains("MaxDate")) ||
				(!serializeSelected && !superSetOfProperties.Contains("MaxDate"))
				)
				tw.WriteAttributeString("MaxDate", Convert.ToString(m_MaxDate, culture));
			// step
			if(propsDictionary == null || superSetOfProperties == null || blnSerializeAll || 
				(serializeSelected && superSetOfProperties.Contains("Step")) ||
				(!serializeSelected && !superSetOfProperties.Contains("Step"))
				)
				tw.WriteAttributeString("Step", (string)timeSpanConverter.ConvertTo(null, culture, m_Step, typeof(string)));
			// IntervalMode
			if(propsDictionary == null || superSetOfProperties == null || blnSerializeAll || 
				(serializeSelected && superSetOfProperties.Contains("IntervalMode")) ||
				(!serializeSelected && !superSetOfProperties.Contains("IntervalMode"))
				)
				tw.WriteAttributeString("IntervalMode", m_IntervalMode.ToString());
			// maxScrollLimit
			if(propsDictionary == null || superSetOfProperties == null || blnSerializeAll || 
				(serializeSelected && superSetOfProperties.Contains("MaxScrollLimit")) ||
				(!serializeSelected && !superSetOfProperties.Contains("MaxScrollLimit"))
				)
				tw.WriteAttributeString("MaxScrollLimit", Convert.ToString(this.MaxScrollLimit, culture));
			// minScrollLimit
			if(propsDictionary == null || superSetOfProperties == null || blnSerializeAll || 
				(serializeSelected && superSetOfProperties.Contains("MinScrollLimit")) ||
				(!serializeSelected && !superSetOfProperties.Contains("MinScrollLimit"))
				)
				tw.WriteAttributeString("MinScrollLimit", Convert.ToString(this.MinScrollLimit, culture));
		}

		/// <summary>
		/// Deserializes the properties of the <see cref="DateTimeScale"/> structure from the member elements.
		/// </summary>
		public void Deserialize(XmlTextReader tr, CultureInfo culture)
		{
            // Reads attributes of the element the reader is on. A missing attribute leaves its
            // field unchanged. Fields are written directly, so no limit check runs and
            // PropertyChanged is not raised. Bad text throws FormatException. Being a struct
            // method, it only changes the instance it is called on, not a copy.
            System.ComponentModel.TimeSpanConverter timeSpanConverter = new TimeSpanConverter();


			string minDate = tr.GetAttribute("MinDate");
			if(minDate != null)
				this.m_MinDate = Convert.ToDateTime(minDate, culture);
			string maxDate = tr.GetAttribute("MaxDate");
			if(maxDate != null)
				this.m_MaxDate = Convert.ToDateTime(maxDate, culture );
			string step = tr.GetAttribute("Step");
			if(step != null)
				this.m_Step = (TimeSpan)timeSpanConverter.ConvertFrom(null, culture, step);
			string mode = tr.GetAttribute("IntervalMode");
			if(mode != null)
				this.m_IntervalMode = (IntervalMode)Enum.Parse(typeof(IntervalMode), mode);
			string maxScrollLimit = tr.GetAttribute("MaxScrollLimit");
			if(maxScrollLimit != null)
				this.m_MaxScrollLimit = Convert.ToDateTime(maxScrollLimit, culture);
			string minScrollLimit = tr.GetAttribute("MinScrollLimit");
			if(minScrollLimit != null)
				this.m_MinScrollLimit = Convert.ToDateTime(minScrollLimit, culture);
		}
	}
}

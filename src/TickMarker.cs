using System;
using System.Xml;
using System.Drawing;
using System.Drawing.Design;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using EvneRen.Common;
using EvneRen.Controls;
using EvneRen.Serialization;


// ========================================================================
/// <summary>
/// Represents a tick mark drawn on an axis.
/// </summary>
// ========================================================================
internal class TickMarker : IChartDrawable, ICloneable, IXmlSerializable
{
	// --------------------------------------------------------------------
	#region Member variables
	double t=0;
	DateTime dt=mindate;
	Axis axis=null;
	TickSettings tickSettings=null;
	#endregion
	#region class Constructor

	// --------------------------------------------------------------------
	/// <summary>
	/// Initializes a new instance of <see cref="TickMarker"/> class.
	/// </summary>
	public TickMarker()
	{
	}
	#endregion
	/// <summary>
	/// Shared by every instance; it is the starting date of a tick until DateValue or Deserialize
	/// sets another one.
	/// </summary>
	private static DateTime mindate=TextValueConverters.ConvertToDateTime("1/1/1900");
	#region properties
	internal Axis ParentAxis
	{
		get
		{
			return this.axis;
		}
		set
		{
			this.axis=value;
		}
	}
	public DateTime DateValue
	{
		get
		{
			return this.dt;
		}
		set
		{
			this.dt=value;
		}
	}

	/// <summary>
	/// Gets or sets the numeric value of the tick.
	/// </summary>
	/// <value>A <see langword="double"/> value.</value>
	public double NumericValue
	{
		get
		{
			return this.t;
		}
		set
		{
			this.t=value;
		}
	}

	internal TickSettings Settings
	{
		get
		{
			return this.tickSettings;
		}
		set
		{
			this.tickSettings=value;
		}
	}

	/// <summary>
	/// Returns the tick value format according with the  axisscale
	/// </summary>
	/// <returns>A <see langword="string"/> object.</returns>
	public string FormatValue()
	{
		string ret = string.Empty;
		// The axis scale picks which of the two stored values is shown, so only one of them
		// matters at a time. ParentAxis must be set before this is called.
		if (this.axis.AxisScale == AxisScale.Numeric) 
		{
			if (tickSettings!=null)
			{
				// NumericFormat is placed inside a composite format item, so a setting of "N2"
				// turns 1234.5 into "1,234.50" under the current culture.
				string format="{0:"+tickSettings.NumericFormat+"}";
				ret=String.Format(format,this.t);
			}
			else
			{
				ret=t.ToString();
			}
		}
		else
		{
			if (tickSettings!=null)
			{
				ret=this.dt.ToString(tickSettings.DateFormat);
			}
			else
			{
				ret=this.dt.ToString();
			}
		}
		return ret;
	}
	#endregion
	#region Method
	/// <summary>
	/// Draws the current <see cref="TickMarker"/> object.
	/// </summary>
	/// <param name="paintManager">A <see cref="PaintManager"/> object specifies the paint manager.</param>
	public void Draw(PaintManager paintManager)
	{
		// A tick without settings draws nothing, not even its line.
		if (tickSettings==null)
			return;

		// An empty label text means the formatted value is shown. The text is only set for this
		// one draw and is put back at the end.
		string sLabel= tickSettings.Label.Text;
		if (sLabel==string.Empty) 
			tickSettings.Label.SetText(this.FormatValue());

		SizeF sizeF=tickSettings.Label.MeasureSize(paintManager);

		// When the scroll tool is visible, the tick moves outward by its height so the line and
		// label clear the scroll bar.
		int iDockSize=0;
		if(this.axis.ScrollTool.IsVisible())
			iDockSize=this.axis.ScrollTool.Height;


		// Here the tick sits on a horizontal line at the axis tail point Y, and the converted
		// coordinate is used as X.
		if (this.axis.IsVertical==false)
		{
			int iYCoordinate=0;
			if (this.axis.AxisScale==AxisScale.Numeric)
			{
				iYCoordinate=this.axis.CoordinateConverter.FromDoubleToScreen(t); 
			}
			else
			{
				iYCoordinate=this.axis.CoordinateConverter.FromDateToScreen(dt); 
			}
			
			// DrawInfoUnderAxis flips the side the tick grows toward. For example, with a tail
			// point Y of 100, a length of 5 and a dock of 0, the line runs from 100 to 95, or from
			// 100 to 105 when DrawInfoUnderAxis is true.
			PointF pointFStart=new PointF(iYCoordinate,(float)(this.axis.DrawInfoUnderAxis?this.axis.TailPoint.Y+iDockSize :this.axis.TailPoint.Y-iDockSize));
			PointF pointFEnd=new PointF(iYCoordinate,this.axis.DrawInfoUnderAxis?this.axis.TailPoint.Y+(float)tickSettings.Length+iDockSize:this.axis.TailPoint.Y-(float)tickSettings.Length-iDockSize);		
			paintManager.DrawLine(pointFStart,pointFEnd,tickSettings.LineStyle,null);	

		
			//Draw the label
			PointF pointFLabel=new PointF(pointFEnd.X-sizeF.Width/2,this.axis.DrawInfoUnderAxis?pointFEnd.Y+2:pointFEnd.Y-sizeF.Height-2);
			// The label has one shared location, so it is saved, moved for this draw and restored.
			// The same label can then serve every tick.
			PointF pointFLocation=tickSettings.Label.Location;
			tickSettings.Label.Location=pointFLabel;
			tickSettings.Label.Draw(paintManager);
			tickSettings.Label.Location=pointFLocation;
		}
		else
		{
			// Here the converted coordinate is used as Y and the tick grows along X from the
			// tail point X.
			int iXCoordinate=0;
			if (this.axis.AxisScale==AxisScale.Numeric)
			{
				iXCoordinate=this.axis.CoordinateConverter.FromDoubleToScreen(t);   
			}
			else
			{
				iXCoordinate=this.axis.CoordinateConverter.FromDateToScreen(this.DateValue);   
			}
			PointF pointFStart=default(PointF);
			PointF pointFEnd=default(PointF);
			pointFStart=new PointF((!this.axis.DrawInfoUnderAxis)?this.axis.TailPoint.X-iDockSize:this.axis.TailPoint.X+iDockSize,iXCoordinate);
			pointFEnd=new PointF((!this.axis.DrawInfoUnderAxis)?this.axis.TailPoint.X-(float)tickSettings.Length-iDockSize:this.axis.TailPoint.X+(float)tickSettings.Length+iDockSize,iXCoordinate);
			paintManager.DrawLine(pointFStart,pointFEnd,tickSettings.LineStyle,null);

			//Draw the label
			PointF pointFLabel=new PointF(this.axis.DrawInfoUnderAxis?pointFEnd.X+2:pointFEnd.X-sizeF.Width-2,pointFEnd.Y-sizeF.Height/2);
			PointF pointFLocation=tickSettings.Label.Location;
			tickSettings.Label.Location=pointFLabel;
			tickSettings.Label.Draw(paintManager);
			tickSettings.Label.Location=pointFLocation;
		}
		// This restores the label text changed above so that the next tick formats its own value.
		tickSettings.Label.SetText(sLabel);
	}

	/// <summary>
	/// Creating a copy of the current TickMarker object.
	/// </summary>
	/// <returns>A <see langword="object"/> that is a copy this instance.</returns>
	public object Clone()
	{
		// The axis and settings are shared with the copy, not cloned. A change to the settings
		// affects both ticks.
		TickMarker tick=new TickMarker();
		tick.DateValue=this.dt;
		tick.t=this.t;
		tick.axis=this.axis;
		tick.tickSettings=this.tickSettings;
		return tick;
	}
	public void Serialize(XmlTextWriter tw, IDictionary propsDictionary,bool serializeSelected, CultureInfo culture)
	{
		StringCollection stringCollectionName=new StringCollection();
		bool boolselectall=false;
		if (propsDictionary!=null)
		{
			// The entry under the "All" key lists the names that are either selected or excluded,
			// depending on serializeSelected.
			stringCollectionName=(StringCollection) propsDictionary["All"];
		}	
		// When excluding, an "All" entry skips the whole tick.
		if (serializeSelected==false && stringCollectionName!=null && stringCollectionName.Contains("All"))
		{
			return;
		}
		// When selecting, a dictionary without an "All" entry means nothing of this tick is
		// written.
		if (serializeSelected==true && (propsDictionary!=null && stringCollectionName==null)) 
		{
			return ;
		}
		if (serializeSelected==true && (stringCollectionName!=null && stringCollectionName.Contains("All"))) 
		{
			boolselectall=true;
		};
		if (propsDictionary == null || stringCollectionName == null || boolselectall || (serializeSelected && stringCollectionName.Contains("Value") || (!serializeSelected && !stringCollectionName.Contains("Value")))) 
		{
			// The value is written with the given culture, so Deserialize must be passed the same
			// culture to read it back.
			tw.WriteAttributeString("Value",System.Convert.ToString(t,culture));
		}
		if (propsDictionary == null || stringCollectionName == null || boolselectall || (serializeSelected && stringCollectionName.Contains("Time") || (!serializeSelected && !stringCollectionName.Contains("Time")))) 
		{
			tw.WriteAttributeString("Time",System.Convert.ToString(dt,culture));
		}
	}

	public void Deserialize(XmlTextReader tr, CultureInfo culture)
	{
		// An attribute that is not present leaves the current value as it is.
		if (tr.GetAttribute("Value")!=null)
		{
			t=Convert.ToDouble(tr.GetAttribute("Value"),culture);
		}
		if (tr.GetAttribute("Time")!=null)
		{
			dt=Convert.ToDateTime(tr.GetAttribute("Time"),culture);
		}		
	}
	#endregion


}

/*
 * Lays out one X axis and two Y axes inside the area's bounds, turns the primary Y axis range and
 * the point and figure series' box size into a grid of square boxes, and paints fills, grid lines,
 * the series and the axes on it. A scale change flows through RecalculateBoxLevels, which fills
 * yGridValues with one price per box row. UpdateGridSpacing then derives stepX and the pixel
 * geometry that Draw and the mouse code read, so it must always run after the levels are rebuilt.
 * Mouse handlers do drag-to-select zoom, middle-button pan and wheel zoom, pushing earlier ranges
 * on a stack that the undo methods pop. Serialize and Deserialize store the area as XML, and
 * Deserialize rebuilds the layout afterwards.
 */
using System;

using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Xml; 
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;
using EvneRen.Common;



namespace EvneRen.Controls
{
	/// <summary>
	/// Chart area that draws a point and figure series on a grid of boxes.
	/// </summary>
	public class PFChartArea : ChartArea
	{
		/// <summary>
		/// Sets styles and flags, then creates and lays out the three axes before the series.
		/// RecalculateBoxLevels and UpdateGridSpacing read axis locations and widths, so the axes
		/// must be placed first. Each style field gets the result of Clone on its static default
		/// rather than the shared static instance itself.
		/// </summary>
		public PFChartArea()
		{
			//line styles
			innerBorderStyle = (LineStyle) defaultInnerBorderStyle.Clone(); 
			horizontalLineStyle = (LineStyle) defaultHorizontalLineStyle.Clone();
			verticalLineStyle = (LineStyle) defaultVerticalLineStyle.Clone();

			firstVerticalFillStyle = (FillStyle) defaultFirstVerticalFillStyle.Clone();
			secondVerticalFillStyle = (FillStyle) defaultSecondVerticalFillStyle.Clone();
			firstHorizontalFillStyle = (FillStyle) defaultFirstHorizontalFillStyle.Clone();
			secondHorizontalFillStyle = (FillStyle) defaultSecondHorizontalFillStyle.Clone();

			// Start with the series shifted one column right. SetScaleToDefault resets the offset
			// to this same value.
			firstColumnOffset = 1;
			zoomBySelect = true;
			panActive = true;
			zoomByWheel = true;
			zoomFillStyle = (FillStyle) defaultZoomFillStyle.Clone();
			zoomLineStyle = (LineStyle) defaultZoomLineStyle.Clone();

			// Holds AxisRange entries (minimum, maximum, column offset) for the undo methods; the
			// most recent zoom or pan is on top.
			undoZoomPanList = new Stack();

			// create an x axis for the chart area
			xAxis = new XPFAxis(false, true, false);
			xAxis.Visible = true;
			((PFAxis)xAxis).SetParent(this);

			// create a primary y axis for the chart area
			primaryYAxis = new YPFAxis(true, false, false);
			primaryYAxis.Visible = true;
			primaryYAxis.SetParent(this);

			// create a secondary y axis for the chart area
			secondaryYAxis = new YPFAxis(true, true, true);
			secondaryYAxis.Visible = true;
			secondaryYAxis.SetParent(this);

			// create a default space between axes and chart area borders
			axisMargins = new Margins(40, 40, 40, 40);

			//calculate the axes rectangles
			UpdateAxesLayout();

			// create a default PFSeries
			pfSeries = new PFSeries();
			// The series needs this area as its parent before it draws. A generated name is used
			// when none is set.
			pfSeries.Parent = this;
			pfSeries.SeriesName = this.GenSeriesName(pfSeries);

			// Levels must exist before spacing: UpdateGridSpacing divides the Y axis height by the
			// number of levels.
			this.RecalculateBoxLevels();
			this.UpdateGridSpacing();

			// set up drawing the horizontal and vertical lines 
			drawVerticalLine = true;
			drawHorizontalLine = true;


			// These subscriptions are made only in debug mode, as DetectDebugMode reports it. They
			// relay any style or axis edit to OnPropertyChanged.
			if (ChartControl.DetectDebugMode()==true)
			{
				this.xAxis.PropertyChanged += new System.EventHandler(this.OnChartAreaPropertyChanged);
				this.primaryYAxis.PropertyChanged += new System.EventHandler(this.OnChartAreaPropertyChanged);
				this.secondaryYAxis.PropertyChanged += new System.EventHandler(this.OnChartAreaPropertyChanged);
				this.innerBorderStyle.PropertyChanged += new System.EventHandler(this.InnerBorderStyle_Changed);
				this.firstVerticalFillStyle.PropertyChanged += new EventHandler(this.StripeColor0_Changed);
				this.secondVerticalFillStyle.PropertyChanged += new EventHandler(this.StripeColor1_Changed);
				firstHorizontalFillStyle.PropertyChanged += new EventHandler(FirstHorizontalColor_Changed);
				secondHorizontalFillStyle.PropertyChanged += new EventHandler(SecondHorizontalColor_Changed);
				this.zoomFillStyle.PropertyChanged += new EventHandler(ZoomFillStyle_Changed);
				this.zoomLineStyle.PropertyChanged += new EventHandler(ZoomLineStyle_Changed);
			}				
					
		
			// Always subscribed, in any mode: a new range on either Y axis is mirrored to the
			// other one, recorded for undo, and the grid is rebuilt.
			primaryYAxis.ScaleChanged += new YPFAxis.ScaleChangedEventHandler(primaryAxis_ScaleChanged);
			secondaryYAxis.ScaleChanged += new YPFAxis.ScaleChangedEventHandler(secondaryAxis_ScaleChanged);

		}

		#region Private fields

		/// <summary>
		/// Static default styles built from StringDecoder.Decode init strings. Each instance uses
		/// Clone of these, so an edit through a property touches its own object, not these
		/// defaults.
		/// </summary>
		private static LineStyle defaultVerticalLineStyle = new LineStyle(StringDecoder.Decode("ᒥᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒼᓝᓎᓎᓕᒫᓕᓞᓎᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒭᓊᓜᓑᒬᓊᓙᒐᒉᒿᓊᓕᓞᓎᒦᒐᒯᓕᓊᓝᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᓀᓒᓍᓝᓑᒐᒉᒿᓊᓕᓞᓎᒦᒐᒚᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒭᓊᓜᓑᒼᓝᓢᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒼᓘᓕᓒᓍᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒵᓒᓗᓎᒳᓘᓒᓗᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓎᓟᓎᓕᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᒘᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧ")); 
	
		private static LineStyle defaultHorizontalLineStyle = new LineStyle(StringDecoder.Decode("ᒥᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒼᓝᓎᓎᓕᒫᓕᓞᓎᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒭᓊᓜᓑᒬᓊᓙᒐᒉᒿᓊᓕᓞᓎᒦᒐᒯᓕᓊᓝᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᓀᓒᓍᓝᓑᒐᒉᒿᓊᓕᓞᓎᒦᒐᒚᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒭᓊᓜᓑᒼᓝᓢᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒼᓘᓕᓒᓍᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒵᓒᓗᓎᒳᓘᓒᓗᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓎᓟᓎᓕᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᒘᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧ")); 
	
		private static LineStyle defaultInnerBorderStyle = new LineStyle(StringDecoder.Decode("ᒥᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒚᒚᒝᒕᒚᒛᒢᒕᒚᒝᒡᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒭᓊᓜᓑᒬᓊᓙᒐᒉᒿᓊᓕᓞᓎᒦᒐᒯᓕᓊᓝᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᓀᓒᓍᓝᓑᒐᒉᒿᓊᓕᓞᓎᒦᒐᒚᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒭᓊᓜᓑᒼᓝᓢᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒼᓘᓕᓒᓍᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒵᓒᓗᓎᒳᓘᓒᓗᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓎᓟᓎᓕᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᒘᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧ")); 
	
		private static LineStyle defaultZoomLineStyle = new LineStyle(StringDecoder.Decode("ᒥᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓕᓊᓌᓔᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒭᓊᓜᓑᒬᓊᓙᒐᒉᒿᓊᓕᓞᓎᒦᒐᒯᓕᓊᓝᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᓀᓒᓍᓝᓑᒐᒉᒿᓊᓕᓞᓎᒦᒐᒚᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒭᓊᓜᓑᒼᓝᓢᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒼᓘᓕᓒᓍᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒵᓒᓗᓎᒳᓘᓒᓗᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓎᓟᓎᓕᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᒘᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧ")); 
	
		private static FillStyle defaultFirstVerticalFillStyle = new FillStyle(StringDecoder.Decode("ᒥᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓎᓐᓒᓗᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓕᓊᓌᓔᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒮᓗᓍᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᓀᓑᓒᓝᓎᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒰᓛᓊᓍᓒᓎᓗᓝᒼᓝᓢᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒭᓒᓊᓐᓘᓗᓊᓕᒾᓙᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓕᓎᓗᓍᒯᓘᓌᓞᓜᒐᒉᒿᓊᓕᓞᓎᒦᒐᒙᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓊᓌᓔᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓕᓊᓌᓔᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒯᓘᓛᓎᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᓀᓑᓒᓝᓎᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒱᓊᓝᓌᓑᒼᓝᓢᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒵᓊᓛᓐᓎᒰᓛᓒᓍᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒲᓖᓊᓐᓎᒹᓘᓜᓒᓝᓒᓘᓗᒐᒉᒿᓊᓕᓞᓎᒦᒐᒽᓒᓕᓎᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒯᓒᓕᓕᒽᓢᓙᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒬᓘᓕᓘᓛᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᒘᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧ"));
	
		private static FillStyle defaultSecondVerticalFillStyle = new FillStyle(StringDecoder.Decode("ᒥᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓎᓐᓒᓗᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓕᓊᓌᓔᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒮᓗᓍᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᓀᓑᓒᓝᓎᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒰᓛᓊᓍᓒᓎᓗᓝᒼᓝᓢᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒭᓒᓊᓐᓘᓗᓊᓕᒾᓙᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓕᓎᓗᓍᒯᓘᓌᓞᓜᒐᒉᒿᓊᓕᓞᓎᒦᒐᒙᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓊᓌᓔᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓕᓊᓌᓔᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒯᓘᓛᓎᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒛᒚᒚᒕᒉᒛᒛᒟᒕᒉᒛᒝᒢᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒱᓊᓝᓌᓑᒼᓝᓢᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒵᓊᓛᓐᓎᒰᓛᓒᓍᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒲᓖᓊᓐᓎᒹᓘᓜᓒᓝᓒᓘᓗᒐᒉᒿᓊᓕᓞᓎᒦᒐᒽᓒᓕᓎᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒯᓒᓕᓕᒽᓢᓙᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒬᓘᓕᓘᓛᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᒘᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧ"));


		private static FillStyle defaultFirstHorizontalFillStyle = new FillStyle(StringDecoder.Decode("ᒥᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓎᓐᓒᓗᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓕᓊᓌᓔᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒮᓗᓍᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᓀᓑᓒᓝᓎᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒰᓛᓊᓍᓒᓎᓗᓝᒼᓝᓢᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒭᓒᓊᓐᓘᓗᓊᓕᒾᓙᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓕᓎᓗᓍᒯᓘᓌᓞᓜᒐᒉᒿᓊᓕᓞᓎᒦᒐᒙᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓊᓌᓔᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓕᓊᓌᓔᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒯᓘᓛᓎᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒛᒙᒙᒕᒛᒞᒞᒕᒛᒞᒞᒕᒛᒞᒞᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒱᓊᓝᓌᓑᒼᓝᓢᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒵᓊᓛᓐᓎᒰᓛᓒᓍᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒲᓖᓊᓐᓎᒹᓘᓜᓒᓝᓒᓘᓗᒐᒉᒿᓊᓕᓞᓎᒦᒐᒽᓒᓕᓎᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒯᓒᓕᓕᒽᓢᓙᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒬᓘᓕᓘᓛᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᒘᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧ"));

	
		private static FillStyle defaultSecondHorizontalFillStyle = new FillStyle(StringDecoder.Decode("ᒥᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓎᓐᓒᓗᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓕᓊᓌᓔᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒮᓗᓍᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᓀᓑᓒᓝᓎᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒰᓛᓊᓍᓒᓎᓗᓝᒼᓝᓢᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒭᓒᓊᓐᓘᓗᓊᓕᒾᓙᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓕᓎᓗᓍᒯᓘᓌᓞᓜᒐᒉᒿᓊᓕᓞᓎᒦᒐᒙᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓊᓌᓔᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓕᓊᓌᓔᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒯᓘᓛᓎᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒛᒙᒙᒕᒛᒚᒚᒕᒉᒛᒛᒟᒕᒉᒛᒝᒢᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒱᓊᓝᓌᓑᒼᓝᓢᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒵᓊᓛᓐᓎᒰᓛᓒᓍᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒲᓖᓊᓐᓎᒹᓘᓜᓒᓝᓒᓘᓗᒐᒉᒿᓊᓕᓞᓎᒦᒐᒽᓒᓕᓎᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒯᓒᓕᓕᒽᓢᓙᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒬᓘᓕᓘᓛᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᒘᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧ"));


		private static FillStyle defaultZoomFillStyle = new FillStyle(StringDecoder.Decode("ᒥᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓎᓐᓒᓗᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓕᓊᓌᓔᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒮᓗᓍᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᓀᓑᓒᓝᓎᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒰᓛᓊᓍᓒᓎᓗᓝᒼᓝᓢᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒭᓒᓊᓐᓘᓗᓊᓕᒾᓙᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓕᓎᓗᓍᒯᓘᓌᓞᓜᒐᒉᒿᓊᓕᓞᓎᒦᒐᒙᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓊᓌᓔᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓕᓊᓌᓔᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒯᓘᓛᓎᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒚᒟᒙᒕᒉᒚᒛᒠᒕᒉᒚᒠᒞᒕᒉᒛᒜᒢᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒱᓊᓝᓌᓑᒼᓝᓢᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒵᓊᓛᓐᓎᒰᓛᓒᓍᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒲᓖᓊᓐᓎᒹᓘᓜᓒᓝᓒᓘᓗᒐᒉᒿᓊᓕᓞᓎᒦᒐᒽᓒᓕᓎᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒯᓒᓕᓕᒽᓢᓙᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒬᓘᓕᓘᓛᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᒘᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧ")); 
	
		/// <summary>
		/// Returned as-is by CanStoreSeries.
		/// </summary>
		private bool startUp; 

		private XPFAxis xAxis;
		private YPFAxis primaryYAxis;
		private YPFAxis secondaryYAxis;

		private Margins axisMargins;

		private LineStyle innerBorderStyle;

		// vertical grid properties
		private double stepX;
		/// <summary>
		/// The single series drawn on this area's grid; its BoxSize and ScaleMode decide how levels
		/// are spaced.
		/// </summary>
		private PFSeries pfSeries;
		/// <summary>
		/// Price of each box row from bottom (index 0) to top. It is null when no level could be
		/// computed.
		/// </summary>
		private double[] yGridValues;
		private LineStyle horizontalLineStyle;
		private LineStyle verticalLineStyle;
		private bool drawVerticalLine;
		private bool drawHorizontalLine;
		private FillStyle firstVerticalFillStyle;
		private FillStyle secondVerticalFillStyle;
		private FillStyle firstHorizontalFillStyle; 
		private FillStyle secondHorizontalFillStyle; 

		private bool fillVerticalGrid; 
		private bool fillHorizontalGrid; 
	
		/// <summary>
		/// Column shift of the series on the grid: panning adds whole boxes, a select-zoom
		/// subtracts the selection's left column. Its parity also picks the starting vertical
		/// stripe colour.
		/// </summary>
		private int firstColumnOffset;
		/// <summary>
		/// Endpoint pairs: entries 2k and 2k+1 are the left and right ends of one horizontal line.
		/// </summary>
		private PointF[] horizontalGridLines;
		/// <summary>
		/// Endpoint pairs: entries 2k and 2k+1 are the bottom and top ends of one vertical line.
		/// </summary>
		private PointF[] verticalGridLines;
		/// <summary>
		/// Pixel X of the plot's left edge at index 0, then of each vertical grid line in order.
		/// </summary>
		private double[] xGridValues;
		/// <summary>
		/// Pixel Y of each row's top edge, in row order; the last entry is the top of the plot.
		/// </summary>
		private double[] rowPositions;
		/// <summary>
		/// One fill rectangle per box row; built only while FillHorizontalGrid is on.
		/// </summary>
		private RectangleF[] horizontalColors;
		/// <summary>
		/// One fill rectangle per box column; built only while FillVerticalGrid is on.
		/// </summary>
		private RectangleF[] verticalColors;

		// fields to zoom/pan
		private bool zoomBySelect; 
		private bool panActive; 
		private bool zoomByWheel; 
		private bool selecting;
	
		/// <summary>
		/// Mouse-down point. During a pan it moves by each applied drag step, so later moves are
		/// measured from there.
		/// </summary>
		private Point topLeft;
		/// <summary>
		/// Current far corner of a select-zoom. It is updated only while the pointer stays inside
		/// the plot.
		/// </summary>
		private Point bottomRight;
		private FillStyle zoomFillStyle; 
		private LineStyle zoomLineStyle;
		private RectangleF zoomRect;
		/// <summary>
		/// Grid indices set by ZoomRectFromPoints: bottomStep and topStep are the lowest and
		/// highest selected rows, and leftStep is the leftmost selected column. FinishZoomPan reads
		/// them.
		/// </summary>
		private int bottomStep;
		private int topStep;
		private int leftStep;
		/// <summary>
		/// Undo history of earlier ranges; see PushCurrentZoom, PushZoom and PopZoom.
		/// </summary>
		private Stack undoZoomPanList; 
		/// <summary>
		/// True between a middle-button press inside the plot and the next button release.
		/// </summary>
		private bool panning;

		private TitleBox titleBox;

		#endregion

		#region PFChartArea properties

		[ Browsable(false) ]
		public TitleBox TitleBox
		{
			get
			{
				return titleBox;
			}

			set
			{
				// Assigning the same box again returns at once, so its PropertyChanged handler is
				// never attached twice.
				if (titleBox == value) return;
			
				// Detach from the old title box so its later edits no longer reach this area.
				if (titleBox != null)
				{
					titleBox.PropertyChanged -= new EventHandler(this.TitleBox_Changed);
				}

				titleBox = value;
			
				if (titleBox != null)
				{
					// The new title box is given this area and its chart, then a legend name
					// unique among the chart's areas, before it is hooked up.
					titleBox.ChartArea = this;
					titleBox.Parent = parent;
					ConstructName(titleBox);
					titleBox.PropertyChanged += new EventHandler(this.TitleBox_Changed);
				}
							
			}
		}


		/// <summary>
		/// Returns the vertical grid positions made by ComputeVerticalLines: the left edge first,
		/// then one X per line. It is null until the grid has been computed or when there are no
		/// levels.
		/// </summary>
		internal double[] IsSelected()
		{
			return this.xGridValues;
		}

		/// <summary>
		/// Returns the row top edges made by ComputeVerticalLines, or null when there are no
		/// levels.
		/// </summary>
		internal double[] GetRowPositions()
		{
			return this.rowPositions;
		}

		[Category("Zoom/Pan")]
		[Description("Adjust the border of the area that is used to select boxes.")]
		[DefaultValue(typeof(LineStyle), 
			"<InitString>" +
			"<item Name='Color' Value='Black'></item>" +
			"<item Name='DashCap' Value='Flat'></item>" +
			"<item Name='Width' Value='1'></item>" +
			"<item Name='DashStyle' Value='Solid'></item>" +
			"<item Name='LineJoin' Value='Bevel'></item>" +
			"</InitString>")] 
		public LineStyle ZoomLineStyle
		{
			get { return this.zoomLineStyle; }
			set
			{
				// Every style setter below follows one pattern. The handler is moved from the old
				// style to the new one only in debug mode, and OnPropertyChanged reports the swap.
				if (this.zoomLineStyle != null && ChartControl.DetectDebugMode() == true)
					this.zoomLineStyle.PropertyChanged -= new System.EventHandler (this.ZoomLineStyle_Changed);

				this.zoomLineStyle = value;
				
				OnPropertyChanged();
				if (this.zoomLineStyle != null && ChartControl.DetectDebugMode() == true)
					this.zoomLineStyle.PropertyChanged += new System.EventHandler(this.ZoomLineStyle_Changed);
			}
		}

		[Category("Zoom/Pan")]
		[Description("Adjust the fill of the area where the cells selected for zoom are highlighted.")]
		[DefaultValue(typeof(DefaultFillStyle), 
			"<InitString>" +
			"<item Name='BeginColor' Value='Black'></item>" +
			"<item Name='EndColor' Value='White'></item>" +
			"<item Name='GradientStyle' Value='DiagonalUp'></item>" +
			"<item Name='BlendFocus' Value='0'></item>" +
			"<item Name='BackColor' Value='Black'></item>" +
			"<item Name='ForeColor' Value='160, 127, 175, 239'></item>" +
			"<item Name='HatchStyle' Value='LargeGrid'></item>" +
			"<item Name='ImagePosition' Value='Tile'></item>" +
			"<item Name='FillType' Value='Color'></item>" +
			"</InitString>")] 
		public FillStyle ZoomFillStyle
		{
			get { return zoomFillStyle; }
			set
			{
				if(ChartControl.DetectDebugMode() == true && zoomFillStyle != null)
					this.zoomFillStyle.PropertyChanged -= new EventHandler(this.ZoomFillStyle_Changed);
				this.zoomFillStyle = value;
				if(ChartControl.DetectDebugMode() == true && this.zoomFillStyle != null)
					this.zoomFillStyle.PropertyChanged += new EventHandler(this.ZoomFillStyle_Changed);
				OnPropertyChanged();
			}
		}
		[Description("A flag that indicates whether an area should be zoomed when the mouse wheel is spun.")] 
		[DefaultValue(true)]
		[Category("Zoom/Pan")]
		public bool ZoomByWheel
		{
			get { return zoomByWheel; }
			set { zoomByWheel = value; }
		}
		[Category("Zoom/Pan")]
		[DefaultValue(true)]
		[Description("A flag that indicates whether the coordinate system should be scrolled being dragged with mouse.")] 
		public bool PanActive
		{
			get { return panActive; }
			set { panActive = value; }
		}
		[DefaultValue(true)]
		[Category("Zoom/Pan")]
		[Description("A flag that indicates whether the selected area should be zoomed.")] 
		public bool ZoomBySelect
		{
			get { return zoomBySelect; }
			set { zoomBySelect = value; }
		}
		[Category("Appearance")]
		[Description("Adjust the second fill style for horizontal lines of boxes grid.")]
		[DefaultValue(typeof(DefaultFillStyle), 
			"<InitString>" +
			"<item Name='BeginColor' Value='Black'></item>" +
			"<item Name='EndColor' Value='White'></item>" +
			"<item Name='GradientStyle' Value='DiagonalUp'></item>" +
			"<item Name='BlendFocus' Value='0'></item>" +
			"<item Name='BackColor' Value='Black'></item>" +
			"<item Name='ForeColor' Value='200,211, 226, 249'></item>" +
			"<item Name='HatchStyle' Value='LargeGrid'></item>" +
			"<item Name='ImagePosition' Value='Tile'></item>" +
			"<item Name='FillType' Value='Color'></item>" +
			"</InitString>")] 
		public FillStyle SecondHorizontalFillStyle 
		{
			get
			{
				return secondHorizontalFillStyle;
			}
			set
			{
				if(ChartControl.DetectDebugMode() == true && secondHorizontalFillStyle != null)
					secondHorizontalFillStyle.PropertyChanged -= new EventHandler(SecondHorizontalColor_Changed);
				secondHorizontalFillStyle = value;
				if(ChartControl.DetectDebugMode() == true && secondHorizontalFillStyle != null)
					secondHorizontalFillStyle.PropertyChanged += new EventHandler(SecondHorizontalColor_Changed);
				OnPropertyChanged();
			}
		}
		
		[Category("Appearance")]
		[Description("Adjust the second fill style for horizontal lines of boxes grid.")]
		[DefaultValue(typeof(DefaultFillStyle), 
			"<InitString>" +
			"<item Name='BeginColor' Value='Black'></item>" +
			"<item Name='EndColor' Value='White'></item>" +
			"<item Name='GradientStyle' Value='DiagonalUp'></item>" +
			"<item Name='BlendFocus' Value='0'></item>" +
			"<item Name='BackColor' Value='Black'></item>" +
			"<item Name='ForeColor' Value='200,255,255,255'></item>" +
			"<item Name='HatchStyle' Value='LargeGrid'></item>" +
			"<item Name='ImagePosition' Value='Tile'></item>" +
			"<item Name='FillType' Value='Color'></item>" +
			"</InitString>")] 
		public FillStyle FirstHorizontalFillStyle 
		{
			get
			{
				return firstHorizontalFillStyle;
			}
			set
			{
				
				if(ChartControl.DetectDebugMode() == true && firstHorizontalFillStyle != null)
					firstHorizontalFillStyle.PropertyChanged -= new EventHandler(FirstHorizontalColor_Changed);
				firstHorizontalFillStyle = value;
				if(ChartControl.DetectDebugMode() == true && firstHorizontalFillStyle != null)
					firstHorizontalFillStyle.PropertyChanged += new EventHandler(FirstHorizontalColor_Changed);
				OnPropertyChanged();
			}
		}

		[Category("Appearance")]
		[Description("Adjust the second fill style for vertical lines of boxes grid.")]
		[DefaultValue(typeof(DefaultFillStyle), 
			"<InitString>" +
			"<item Name='BeginColor' Value='Black'></item>" +
			"<item Name='EndColor' Value='White'></item>" +
			"<item Name='GradientStyle' Value='DiagonalUp'></item>" +
			"<item Name='BlendFocus' Value='0'></item>" +
			"<item Name='BackColor' Value='Black'></item>" +
			"<item Name='ForeColor' Value='211, 226, 249'></item>" +
			"<item Name='HatchStyle' Value='LargeGrid'></item>" +
			"<item Name='ImagePosition' Value='Tile'></item>" +
			"<item Name='FillType' Value='Color'></item>" +
			"</InitString>")] 
		public FillStyle SecondVerticalFillStyle
		{
			get { return secondVerticalFillStyle; }
			set
			{
				if (ChartControl.DetectDebugMode() == true && this.secondVerticalFillStyle != null)
					this.secondVerticalFillStyle.PropertyChanged -= new EventHandler(StripeColor1_Changed);

				this.secondVerticalFillStyle  = value;

				if (ChartControl.DetectDebugMode() == true && this.secondVerticalFillStyle != null)
					this.secondVerticalFillStyle.PropertyChanged += new EventHandler(StripeColor1_Changed);
				OnPropertyChanged();
			}
		}

		
		[Category("Appearance")]
		[Description("Adjust the first fill style for vertical lines of boxes grid.")]
		[DefaultValue(typeof(DefaultFillStyle), 
			"<InitString>" +
			"<item Name='BeginColor' Value='Black'></item>" +
			"<item Name='EndColor' Value='White'></item>" +
			"<item Name='GradientStyle' Value='DiagonalUp'></item>" +
			"<item Name='BlendFocus' Value='0'></item>" +
			"<item Name='BackColor' Value='Black'></item>" +
			"<item Name='ForeColor' Value='White'></item>" +
			"<item Name='HatchStyle' Value='LargeGrid'></item>" +
			"<item Name='ImagePosition' Value='Tile'></item>" +
			"<item Name='FillType' Value='Color'></item>" +
			"</InitString>")] 
		public FillStyle FirstVerticalFillStyle
		{
			get { return firstVerticalFillStyle; }
			set
			{
				if (ChartControl.DetectDebugMode() == true && this.firstVerticalFillStyle != null)
					this.firstVerticalFillStyle.PropertyChanged -= new EventHandler(this.StripeColor0_Changed);

				this.firstVerticalFillStyle = value;
			
				if (ChartControl.DetectDebugMode() == true && this.firstVerticalFillStyle != null)
					this.firstVerticalFillStyle.PropertyChanged += new EventHandler(StripeColor0_Changed);
				OnPropertyChanged();
			}
		}

		[Category("Appearance")]
		[Description("The initial offset of the first column of PFSeries figures on the boxes grid.")] 
		[DefaultValue(1)]
		public int FirstColumnOffset
		{
			get { return firstColumnOffset; }
			set
			{
				// Nothing is recomputed here because the grid geometry does not depend on the
				// offset. A repaint is enough for the series and the stripe parity.
				firstColumnOffset = value;
				if (parent != null)
				{
					parent.Invalidate(bounds);
				}
			}
		}

		[Category("Appearance")]
		[Description("The flag indicates whether the horizontal lines of boxes grid should be filled.")] 
		[DefaultValue(false)]
		public bool FillHorizontalGrid
		{
			get { return fillHorizontalGrid; }
			set
			{
				fillHorizontalGrid = value;
				// ComputeGridRects builds fill rectangles only for enabled fills, so turning a
				// fill on needs the geometry rebuilt.
				UpdateGridSpacing();
				if (parent != null)
				{
					parent.Invalidate(bounds);
				}
			}
		}
		[Category("Appearance")]
		[Description("The flag indicates whether the vertical lines of boxes grid should be filled.")] 
		[DefaultValue(false)]
		public bool FillVerticalGrid
		{
			get { return fillVerticalGrid; }
			set
			{
				fillVerticalGrid = value;
				UpdateGridSpacing();
				if (parent != null)
				{
					parent.Invalidate(bounds);
				}
			}
		}

		/// <summary>
		/// Pixel size of one box. The same value is used for its width and its height, so boxes are
		/// square.
		/// </summary>
		internal double GetPixelsPerBox()
		{
			return stepX;
		}

		/// <summary>
		/// Returns the price levels from RecalculateBoxLevels, bottom first.
		/// </summary>
		internal double[] GetBoxLevels()
		{
			return this.yGridValues;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override Size MinSize
		{
			get
			{
				// Smallest bounds in which the axes still fit: the minimum axis sizes plus the
				// margins on each side. UpdateAxesLayout keeps the old layout below this.
				return new Size(axisMargins.LeftMargin + this.MinXAxisSize + axisMargins.RightMargin,
					axisMargins.TopMargin + this.MinYAxisSize + axisMargins.BottomMargin);
			}
		}

		[Category("Appearance")]
		[Description("Adjust visibility of the vertical lines on the boxes grid.")] 
		[DefaultValue(true)]
		public bool DrawVerticalLine
		{
			get { return drawVerticalLine; }
			set
			{
				drawVerticalLine = value;
				// Rebuilds the line geometry so it matches the current axes before the repaint.
				UpdateGridSpacing();
				if (parent != null)
				{
					parent.Invalidate(bounds);
				}
			}
		}
		[Category("Appearance")]
		[DefaultValue(true)]
		[Description("Adjust visibility of the vertical lines on the boxes grid.")] 
		public bool DrawHorizontalLine
		{
			get { return drawHorizontalLine; }
			set
			{
				drawHorizontalLine = value;
				UpdateGridSpacing();
				if (parent != null)
				{
					parent.Invalidate(bounds);
				}
			}
		}

		[Browsable(false)]
		public PFSeries PFSeries
		{
			get { return pfSeries; }
			set
			{
				// No zoom history is cleared here; InitializeSeries does that. A null series
				// leaves the old levels in place, because RecalculateBoxLevels returns early.
				pfSeries = value;
				if (pfSeries != null) 
				{
					pfSeries.Parent = this;
					// A series with no name gets one generated from this area.
					if (pfSeries.SeriesName == null || pfSeries.SeriesName.Equals(""))
						pfSeries.SeriesName = this.GenSeriesName(value);
				}

				// Levels and spacing are rebuilt because the new series may use another box size
				// or scale mode.
				RecalculateBoxLevels();
				UpdateGridSpacing();

				if (parent != null)
				{
					parent.Invalidate(bounds);
				}
			}
		}

		[Description("Adjust the X axis with ticks of period dates.")]
		[Category("Axis")]
		public XPFAxis XAxis
		{
			get { return xAxis; }
			set 
			{
				if (xAxis != null && ChartControl.DetectDebugMode() == true)
					xAxis.PropertyChanged-= new EventHandler(OnChartAreaPropertyChanged);//for design time attribute
				// The axis is cast to PFAxis for SetParent. The new axis is then laid out before
				// the grid, which reads its location and width.
				xAxis = value;
				((PFAxis)xAxis).SetParent(this);

				this.UpdateAxesLayout();
				this.RecalculateBoxLevels();
				this.UpdateGridSpacing();
				

				if (xAxis != null && ChartControl.DetectDebugMode() == true)
					xAxis.PropertyChanged += new EventHandler(OnChartAreaPropertyChanged);//for design time attribute

				if (parent != null)
				{
					parent.Invalidate(bounds);
				}
			}
		}

		[Description("Adjust the Y axis with labels for boxes.")]
		[Category("Axis")]
		public YPFAxis PrimaryYAxis
		{
			get { return primaryYAxis; }
			set 
			{
				// The old axis loses both handlers first, so it can no longer change this area's
				// scale or raise a redraw.
				if (primaryYAxis != null)
				{
					if (ChartControl.DetectDebugMode() == true)
						primaryYAxis.PropertyChanged -= new EventHandler(OnChartAreaPropertyChanged);//for design time attribute
					primaryYAxis.ScaleChanged -= new YPFAxis.ScaleChangedEventHandler(primaryAxis_ScaleChanged);
				}
				primaryYAxis = value;
				primaryYAxis.SetParent(this);

				// Layout, then levels, then spacing: each step reads what the one before it
				// produced.
				this.UpdateAxesLayout();
				this.RecalculateBoxLevels();
				this.UpdateGridSpacing();
				if (primaryYAxis != null)
				{
					if (ChartControl.DetectDebugMode() == true)
						primaryYAxis.PropertyChanged += new EventHandler(OnChartAreaPropertyChanged);//for design time attribute
					primaryYAxis.ScaleChanged += new YPFAxis.ScaleChangedEventHandler(primaryAxis_ScaleChanged);
				}

				if (parent != null)
				{
					parent.Invalidate(bounds);
				}
			}
		}

		[Description("Adjust the Y right axis with labels for boxes.")]
		[Category("Axis")]
		public YPFAxis SecondaryYAxis
		{
			get { return secondaryYAxis; }
			set
			{
				if (secondaryYAxis != null)
				{
					if (ChartControl.DetectDebugMode() == true)
						secondaryYAxis.PropertyChanged -= new EventHandler(OnChartAreaPropertyChanged);
					secondaryYAxis.ScaleChanged -= new YPFAxis.ScaleChangedEventHandler(secondaryAxis_ScaleChanged);
				}
				secondaryYAxis = value;
				secondaryYAxis.SetParent(this);

				this.UpdateAxesLayout();
				this.RecalculateBoxLevels();
				this.UpdateGridSpacing();
				
				if (secondaryYAxis != null)
				{
					if (ChartControl.DetectDebugMode() == true)
						secondaryYAxis.PropertyChanged += new EventHandler(OnChartAreaPropertyChanged);
					secondaryYAxis.ScaleChanged += new YPFAxis.ScaleChangedEventHandler(secondaryAxis_ScaleChanged);
				}

				if (parent != null)
				{
					parent.Invalidate(bounds);
				}
			}
		}

		[Category("Axis")]
		[Description("Indicated the margins between the CartesianChartArea border and axes.")]
		public Margins AxisMargins
		{
			get { return axisMargins; }
			set
			{
				// Margins move the axes but not the price range, so only layout and spacing are
				// rebuilt and the levels stay.
				axisMargins = value;
				
				this.UpdateAxesLayout();
				this.UpdateGridSpacing();
				
				if (parent != null)
				{
					parent.Invalidate(bounds);
				}
			}
		}


		[Category("Appearance")]
		[DefaultValue(typeof(LineStyle), 
			"<InitString>" +
			"<item Name='Color' Value='114,129,148'></item>" +
			"<item Name='DashCap' Value='Flat'></item>" +
			"<item Name='Width' Value='1'></item>" +
			"<item Name='DashStyle' Value='Solid'></item>" +
			"<item Name='LineJoin' Value='Bevel'></item>" +
			"</InitString>")]
		[Description("Indicated the style of the line that is drawn instead of invisible axes.")] 
		public LineStyle InnerBorderStyle
		{
			get { return innerBorderStyle; }
			set
			{
				if (innerBorderStyle != null && ChartControl.DetectDebugMode() == true)
					innerBorderStyle.PropertyChanged -= new EventHandler(InnerBorderStyle_Changed);

				innerBorderStyle = value;

				OnPropertyChanged();
				if (innerBorderStyle != null && ChartControl.DetectDebugMode() == true)
					innerBorderStyle.PropertyChanged += new EventHandler(InnerBorderStyle_Changed);
			}
		}

		[DefaultValue(typeof(LineStyle), 
			"<InitString>" +
			"<item Name='Color' Value='SteelBlue'></item>" +
			"<item Name='DashCap' Value='Flat'></item>" +
			"<item Name='Width' Value='1'></item>" +
			"<item Name='DashStyle' Value='Solid'></item>" +
			"<item Name='LineJoin' Value='Bevel'></item>" +
			"</InitString>")]
		[Description("The property adjusts the style of vertical lines of the boxes grid.")]
		[Category("Appearance")]
		public LineStyle VerticalLineStyle
		{
			get { return verticalLineStyle; }
			set
			{
				if (verticalLineStyle != null && ChartControl.DetectDebugMode() == true)
					verticalLineStyle.PropertyChanged -= new EventHandler(VerticalLineStyle_Changed);

				verticalLineStyle = value;

				OnPropertyChanged();
				if (verticalLineStyle != null && ChartControl.DetectDebugMode() == true)
					verticalLineStyle.PropertyChanged += new EventHandler(VerticalLineStyle_Changed);
			}
		}

		[Description("The property adjusts the style of horizontal lines of the boxes grid.")]
		[DefaultValue(typeof(LineStyle), 
			"<InitString>" +
			"<item Name='Color' Value='SteelBlue'></item>" +
			"<item Name='DashCap' Value='Flat'></item>" +
			"<item Name='Width' Value='1'></item>" +
			"<item Name='DashStyle' Value='Solid'></item>" +
			"<item Name='LineJoin' Value='Bevel'></item>" +
			"</InitString>")]
		[Category("Appearance")] 
		public LineStyle HorizontalLineStyle
		{
			get { return horizontalLineStyle; }
			set
			{
				if (horizontalLineStyle != null && ChartControl.DetectDebugMode() == true)
					horizontalLineStyle.PropertyChanged -= new EventHandler(HorizontalLineStyle_Changed);
				horizontalLineStyle = value;
				OnPropertyChanged();
				if (horizontalLineStyle != null && ChartControl.DetectDebugMode() == true)
					horizontalLineStyle.PropertyChanged += new EventHandler(HorizontalLineStyle_Changed);
			}
		}

		public override Rectangle Bounds
		{
			get { return base.Bounds; }
			set
			{
				// Layout and grid are rebuilt only when the rectangle really changed, which saves
				// work on repeated equal assignments.
				Rectangle rOld = Bounds;
				Rectangle rNew = value;
				base.Bounds = rNew;
				if (rOld != rNew)
				{
					UpdateAxesLayout();
					UpdateGridSpacing();
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override Point Location
		{
			get { return base.Location; }
			set { base.Location = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override Size Size
		{
			get { return base.Size; }
			set { base.Size = value; }
		}

		#endregion

		#region Public Methods

		public override void SetScaleToDefault()
		{
			// With no boxes there is nothing to fit, so the current scale stays as it is.
			if (pfSeries.BoxCollection.Count == 0)
				return;

			// Scans every box for the lowest and highest YBox.
			double dMinArea = pfSeries.BoxCollection[0].YBox;
			double dMaxArea = pfSeries.BoxCollection[0].YBox;
			foreach (PfBox b in pfSeries.BoxCollection)
			{
				if (b.YBox < dMinArea)
					dMinArea = b.YBox;
				if (b.YBox > dMaxArea)
					dMaxArea = b.YBox;
			}

			// Columns are counted from the last box's column; the +1 turns a zero-based index into
			// a count.
			PfBox lastBox = pfSeries.BoxCollection[pfSeries.BoxCollection.Count - 1];
			int firstColumn = lastBox.XColumn + 1;
			// The inner division gives pixels per column, and the outer one gives how many
			// such columns fit into the plot height. Example: x axis width 600, last box in column
			// 29, so firstColumn is 30 and 600 / 30 = 20 px. A height of 400 then gives 20 columns
			// in view.
			int columsInView = (int)(this.primaryYAxis.Width / ((double)this.xAxis.Width / firstColumn));
			double dAdd;

			// Price at the top of a view with columsInView boxes. CustomBoxSize adds a fixed step
			// per box, and the other mode lets ProjectPrice go up that many boxes. Example:
			// minimum 100, box size 1 and 20 columns give 120.
			if (pfSeries.ScaleMode == PFScaleMode.CustomBoxSize)
				dAdd = dMinArea + (pfSeries.BoxSize * columsInView);
			else
				dAdd = PointFigureMath.ProjectPrice(dMinArea, columsInView, PfTrend.Up);

			// Stretching the maximum keeps the vertical box count at least the column count. With
			// a data maximum of 110 and dAdd of 120, the axis becomes 100 to 120, so boxes are not
			// taller than wide.
			if (dAdd > dMaxArea)
				dMaxArea = dAdd;

			// Only the primary axis is set here; keeping the secondary axis in step is left to the
			// ScaleChanged handler wired in the constructor.
			this.primaryYAxis.SetScale(dMinArea, dMaxArea);
			this.firstColumnOffset = 1;


			this.RecalculateBoxLevels();
			this.UpdateGridSpacing();
		}

		internal void PushCurrentZoom()
		{
			// Records the primary axis range and the current offset as one undo step.
			YPFAxis yAxis = this.primaryYAxis;
			AxisRange undoEntry = new AxisRange (yAxis.MinValue, yAxis.MaxValue, this.firstColumnOffset);
			undoZoomPanList.Push(undoEntry);
		}

		/// <summary>
		/// Pan uses this to record values captured before the pan step changed them.
		/// </summary>
		internal void PushZoom(double min, double max, int firstColumnOffset)
		{
			AxisRange undoEntry = new AxisRange (min, max, firstColumnOffset);
			undoZoomPanList.Push(undoEntry);
		}

		internal void PopZoom() 
		{
			// An empty history is a no-op.
			if (undoZoomPanList.Count == 0) 
				return;

			// Restores offset and both Y axis ranges from the top entry, then rebuilds the grid
			// for that range.
			AxisRange prevScale = (AxisRange)undoZoomPanList.Pop();
			firstColumnOffset = prevScale.Offset;

			primaryYAxis.SetScale(prevScale.Minimum, prevScale.Maximum);
			secondaryYAxis.SetScale(prevScale.Minimum, prevScale.Maximum);
			RecalculateBoxLevels();
			UpdateGridSpacing();
		}

		internal void ClearZoomHistory() 
		{
			// Drops every undo step; later undo calls do nothing until a new zoom or pan pushes
			// one.
			undoZoomPanList.Clear();
		}

		/// <summary>
		/// Fits the area to a series just assigned to it: the zoom history kept for the previous
		/// series is dropped and the scale is set to the new series' boxes (an empty series keeps
		/// the current scale).
		/// </summary>
		internal void InitializeSeries()
		{
			ClearZoomHistory();
			SetScaleToDefault();
		}

		internal void RecalculateBoxLevels()
		{
			// Without an axis or a series the previous levels are kept.
			if(primaryYAxis == null || this.pfSeries == null)
				return;
			double h = pfSeries.BoxSize;

			double minY = 0;
			double maxY = 0;
			int count = 0;

			if (pfSeries.ScaleMode == PFScaleMode.CustomBoxSize)
			{
				// Both ends are floored to a multiple of the box size, and the round to 5 decimals
				// removes floating-point noise such as 99.99999999.
				minY = System.Math.Round (PointFigureMath.FloorToMultiple (this.PrimaryYAxis.MinValue, h), 5);
				maxY = System.Math.Round (PointFigureMath.FloorToMultiple (this.PrimaryYAxis.MaxValue, h), 5);
				// The 0.00001 keeps an exact span from truncating one short. Example: axis 100.3
				// to 110.9 with box size 1 floors to 100 and 110, so (10 + 0.00001) / 1 gives 10,
				// plus 1 is 11 levels.
				count = (int)((maxY - minY + 0.00001)/h) + 1;
			}
			else
				count = PointFigureMath.CountBoxesTo(this.PrimaryYAxis.MinValue, this.PrimaryYAxis.MaxValue) + 1;

			// A zero count means no grid: the levels become null and Draw skips the backplane and
			// grid.
			if (count == 0 )
			{
				this.yGridValues = null;
				return;
			}

			this.yGridValues = new double[count];

			if (pfSeries.ScaleMode == PFScaleMode.CustomBoxSize)
			{
				// Each level is minY plus i box sizes, rounded the same way so later equality
				// checks compare clean values.
				yGridValues[0] = minY ;
				for (int i = 1; i < count; i++)	
					yGridValues[i] = System.Math.Round (minY + i * h, 5); 
			}
			else
			{
				// The first level is ProjectPrice of the axis minimum by zero boxes. Each next
				// level is one box up from the one before, so the step follows whatever size
				// ProjectPrice uses at each price.
				yGridValues[0] = PointFigureMath.ProjectPrice (this.PrimaryYAxis.MinValue, 0, PfTrend.Up); 
		
				for (int i=1; i < this.yGridValues.Length;i++)
					yGridValues[i] = (PointFigureMath.ProjectPrice (this.yGridValues[i-1], 1, PfTrend.Up)); 
			}
		
			if (parent != null)
				parent.Invalidate (bounds);
		}

		internal void UpdateGridSpacing()
		{
			// The primary Y axis Width is the plot's pixel height. Dividing it by the level count
			// gives the box size, e.g. 400 / 20 = 20 pixels. The same step is used for columns,
			// which keeps boxes square. yGridValues must already be built.
			this.stepX = (double)this.primaryYAxis.Width/this.yGridValues.Length;
			this.ComputeVerticalLines();
			this.ComputeGridRects();
		}


		internal void ComputeVerticalLines()
		{
			// Everything is cleared first, so an empty grid never leaves stale lines behind.
			this.horizontalGridLines = null;
			this.verticalGridLines = null;
			this.xGridValues = null; 
			this.rowPositions = null;
			
			if(this.yGridValues != null && this.yGridValues.Length > 0)
			{
				int xMin, xMax;
				float y0;
				System.Drawing.Point pt;

				// Horizontal lines.
				pt = xAxis.Location;
				xMin = pt.X;
				xMax = pt.X + xAxis.Width;
				y0 = pt.Y;

				// One line per boundary between levels, two endpoints each: n levels give n - 1
				// lines.
				this.horizontalGridLines = new PointF[(this.yGridValues.Length -1) * 2];
				this.rowPositions = new double[this.yGridValues.Length];
				// The last row's top is the plot top, taken from the axis height rather than from
				// rounding.
				this.rowPositions[this.yGridValues.Length - 1] = y0 - primaryYAxis.Width;

				// Line i sits i boxes above the bottom and is also the top of row i - 1. Example:
				// bottom 440 and step 20 put row 0's top at 420 and row 1's at 400.
				for (int i = 1; i < this.yGridValues.Length; i++) 
				{
					int y = (int)Math.Round(y0 - this.stepX*i);
					this.rowPositions[i-1] = y;

					this.horizontalGridLines[2 * (i-1)] = new PointF(xMin, y);
					this.horizontalGridLines[2 * (i-1)+1] = new PointF(xMax, y);
				}


				// Vertical grid lines.
				pt = primaryYAxis.Location;
				y0 = pt.Y;
				int yTop = pt.Y - primaryYAxis.Width;

				pt = xAxis.Location;
				float currLinePos = pt.X;
				int j = 1;

				// Room for as many lines as whole boxes fit across the X axis width. xGridValues
				// has one slot more for the left edge.
				this.verticalGridLines = new PointF[2 * (int)(xAxis.Width/this.stepX)];
				this.xGridValues = new double[(int)(xAxis.Width/this.stepX) + 1]; 
				xGridValues[0] = currLinePos; 

				// Lines step right by one box and stop before the secondary Y axis, which is the
				// right edge of the plot. Example: left 40, width 600, step 20 puts lines at 60,
				// 80, ... 620.
				int i2 = (int)Math.Round(currLinePos + this.stepX * j);

				while( i2 < this.secondaryYAxis.Location.X)	
				{
					this.verticalGridLines[2 * (j - 1)] = new PointF(i2, y0);
					this.verticalGridLines[2*(j-1) + 1] = new PointF(i2, yTop);
					xGridValues[j] = i2;

					j += 1;

					i2 = (int)Math.Round(currLinePos + this.stepX * j);
				}
			}
		}

		internal void ComputeGridRects()
		{
			// Both rectangle sets are reset, and only the enabled fills are rebuilt.
			horizontalColors = null; 
			verticalColors = null;
			int lineWidth;
			System.Drawing.Point pt;
			if(this.fillVerticalGrid == true)
			{
				pt = this.primaryYAxis.Location;
				int top = pt.Y - this.primaryYAxis.Width;
				int height = this.primaryYAxis.Width;

				// Each stripe is one pixel wider than a box, so rounded neighbours overlap and
				// leave no gaps.
				lineWidth = (int)this.stepX + 1;
				pt = this.xAxis.Location;
				float x0 = pt.X;

				int i = 0;
				int currentRectPosition = (int)Math.Round(x0 + this.stepX * i);
				verticalColors = new RectangleF[(int)(this.xAxis.Width / this.stepX) + 1];
				// Columns step right from the plot's left edge and stop before the secondary Y
				// axis.
				while (currentRectPosition < this.secondaryYAxis.Location.X) 
				{
					verticalColors[i] = new RectangleF(currentRectPosition, top, lineWidth, height);
					
					i++; 
					currentRectPosition = (int)Math.Round(x0 + this.stepX * i);
				}
			}

			if(this.fillHorizontalGrid == true)
			{
				lineWidth = (int)this.stepX + 1;
				int colorWidth = this.xAxis.Width;

				pt = this.xAxis.Location;
				int posi = pt.X;
				float y0 = pt.Y;

				// One band per level. Band i - 1 has its top at i boxes above the bottom, matching
				// rowPositions, and it is stepX + 1 pixels high.
				this.horizontalColors = new RectangleF[this.yGridValues.Length];
				for (int i = this.yGridValues.Length; i > 0; i--) 
				{
					int currentRectPosition = (int)Math.Round(y0 - this.stepX * i);
					horizontalColors[i - 1] = new RectangleF(posi, currentRectPosition, colorWidth, lineWidth);
				}
			}
		}

		#endregion

		#region Private methods

		internal override bool CanStoreSeries(Series series)
		{
			// Returns the startUp flag unchanged.
			return startUp; 
		}

		internal void UpdateAxesLayout()
		{
			// Layout is skipped until all three axes exist.
			if(this.xAxis == null || this.primaryYAxis == null || this.secondaryYAxis == null)
				return;
			
			Margins margins;
			// If the bounds are smaller than MinSize, the axes keep their previous layout.
			if(Bounds.Width < MinSize.Width || Bounds.Height < MinSize.Height)
				return;
			else
				margins = this.axisMargins;

			// Each axis places itself from the same bounds and margins, so their corners line up
			// for the grid code.
			this.xAxis.Update(Bounds, margins);
			this.primaryYAxis.Update(Bounds, margins);
			this.secondaryYAxis.Update(Bounds, margins);

		}

		internal override string GetDefaultName(int index)
		{
			// A fixed prefix followed by the index, e.g. index 3 gives the prefix then "3".
			return StringDecoder.Decode("ᒹᒯᒬᓑᓊᓛᓝᒪᓛᓎᓊ") + index.ToString();
		}

		public override void UndoAllZoomPan()
		{
			// Drops every entry except the oldest. PopZoom then restores that oldest range and
			// offset, so all zoom and pan steps are undone at once. On an empty history this does
			// nothing.
			while (undoZoomPanList.Count > 1)
			{
				undoZoomPanList.Pop();
			}
			this.PopZoom(); 
		}

		public override void UndoZoomPan()
		{
			// Undoes one step by restoring the most recently pushed range.
			this.PopZoom(); 
		}

		internal override void UndoZoomPan(AxisType axisType)
		{
		
		}

		public override void Draw(PaintManager paintManager)
		{
			base.Draw(paintManager);

			// A parameterless GDI+ Region is infinite. When there are no levels, the series is
			// drawn unclipped and restoring oldR has no effect.
			Region chartBounds = new Region();
			Region oldR = new Region();

			if (this.titleBox != null)
				this.titleBox.Draw(paintManager); 

			// Draws backplane and grid.
			if (this.yGridValues != null && this.yGridValues.Length > 0)
			{
				oldR = paintManager.ClipRegion;
				RectangleF rect = this.GetPlotRectangle();
				// The clip is inset one pixel from the plot rectangle, so fills do not paint over
				// the border lines.
				chartBounds = new Region(ResourceImages.ToRectangle(new RectangleF(rect.X + 1, this.GetPlotRectangle().Y + 1, this.GetPlotRectangle().Width - 1, this.GetPlotRectangle().Height - 1)));
				paintManager.ClipRegion = chartBounds;
				
				if(fillVerticalGrid == true)
					this.DrawVerticalFillings(paintManager);
				
				if(fillHorizontalGrid == true)
					DrawHorizontalFillings(paintManager);
				
				// Grid lines are drawn after the clip is restored, so they reach the plot edges.
				paintManager.ClipRegion = oldR;

				//draw horizontal grid
				if(this.drawHorizontalLine == true)
				{
					for (int i = 0; i < this.horizontalGridLines.Length/2; i++) 
						paintManager.DrawLine(this.horizontalGridLines[i * 2], this.horizontalGridLines[i * 2 + 1], this.horizontalLineStyle, null);
				}

				//draw vertical grid
				if(this.drawVerticalLine == true)
				{
					for (int i = 0; i < this.verticalGridLines.Length/2; i++) 
						paintManager.DrawLine(
							this.verticalGridLines[i * 2], this.verticalGridLines[i * 2 + 1], this.verticalLineStyle, null);
				}
			}
		
			// The series and the zoom rectangle are clipped to the plot.
			paintManager.ClipRegion = chartBounds;

			// The selection rectangle is drawn both under and over the series.
			if(this.selecting == true)
				this.DrawZoomRect(paintManager);

			if (this.pfSeries != null)
				this.pfSeries.Draw (paintManager);

			if(this.selecting == true)
				this.DrawZoomRect(paintManager);

			paintManager.ClipRegion = oldR;

			// Draw the axes
			if (this.xAxis.Visible) 
				xAxis.Draw(paintManager);
			else
				paintManager.DrawLine(
					this.xAxis.Location, 
					new PointF((this.xAxis.Location.X + this.xAxis.Width), this.xAxis.Location.Y),
					this.innerBorderStyle, null);

			if (this.primaryYAxis.Visible) 
				primaryYAxis.Draw(paintManager);
			else
				paintManager.DrawLine(
					this.primaryYAxis.Location, 
					new PointF(this.primaryYAxis.Location.X, this.primaryYAxis.Location.Y - this.primaryYAxis.Width),
					this.innerBorderStyle, null);

			if(this.secondaryYAxis.Visible) 
					secondaryYAxis.Draw(paintManager);
			else
				paintManager.DrawLine(
					this.secondaryYAxis.Location, 
					new PointF(this.secondaryYAxis.Location.X, this.secondaryYAxis.Location.Y - this.secondaryYAxis.Width),
					this.innerBorderStyle, null);

			paintManager.DrawLine(
				new PointF(this.primaryYAxis.Location.X, this.primaryYAxis.Location.Y - this.primaryYAxis.Width),
				new PointF(this.secondaryYAxis.Location.X, this.secondaryYAxis.Location.Y - this.secondaryYAxis.Width),    this.innerBorderStyle, null);

		}

		/// <summary>
		/// Snaps the two mouse points to whole grid cells and records the selected row and column
		/// indices in topStep, bottomStep and leftStep for FinishZoomPan. Example with left 40,
		/// bottom 440 and step 20: points (95, 300) and (150, 360) give columns 2 to 5 and rows 4
		/// to 7, so the rectangle is (80, 280, 80, 80).
		/// </summary>
		private RectangleF ZoomRectFromPoints()
		{
			System.Drawing.Point pt;

			pt = this.primaryYAxis.Location;
			float y0 = pt.Y;
			pt = this.xAxis.Location;
			int x0 = pt.X;

			// Top-left cell of the selection.
			int column = (int)(topLeft.X > bottomRight.X
				? (bottomRight.X - this.xAxis.Location.X) / this.stepX
				: (topLeft.X - this.xAxis.Location.X) / this.stepX);
			double rowValue;
			if (topLeft.Y <= bottomRight.Y)
				rowValue = (this.xAxis.Location.Y - topLeft.Y) / this.stepX;
			else
				rowValue = (this.xAxis.Location.Y - bottomRight.Y) / this.stepX;
			int row = (int)rowValue;

			topStep = row;
			leftStep = column;
			// Row r's top edge lies r + 1 boxes above the bottom, so the index is bumped before
			// converting to pixels.
			row++;

			int left = (int)Math.Round(x0 + this.stepX * column);
			int top = (int)Math.Round(y0 - this.stepX * row);

			// Bottom-right cell of the selection.
			column = (int)(topLeft.X > bottomRight.X
				? (topLeft.X - this.xAxis.Location.X) / this.stepX
				: (bottomRight.X - this.xAxis.Location.X) / this.stepX);
			if (topLeft.Y <= bottomRight.Y)
				rowValue = (this.xAxis.Location.Y - bottomRight.Y) / this.stepX;
			else
				rowValue = (this.xAxis.Location.Y - topLeft.Y) / this.stepX;
			row = (int)rowValue;

			bottomStep = row;
			// The right edge of column c is c + 1 boxes from the left.
			column++;

			int right = (int)Math.Round(x0 + this.stepX * column);
			int bottom = (int)Math.Round(y0 - this.stepX * row);

			return new RectangleF(left, top, right - left, bottom - top);
		}

		private void DrawZoomRect(PaintManager g)
		{
			g.DrawRectangle (zoomFillStyle, zoomLineStyle, zoomRect, null);
		}

		void DrawVerticalFillings(PaintManager paintManager)
		{
			if (verticalColors == null)
				return;
			int  n;
			bool BackActive;
	
			// The starting stripe style follows the parity of firstColumnOffset. Each stripe then
			// keeps its colour as pan or zoom shifts the series by whole columns. An odd offset
			// such as 1 starts with the second style.
			n = firstColumnOffset % 2 == 0 ? 1 : 0;
			BackActive = (n == 1); 
			
			for (int i = 0; i < verticalColors.Length; i ++)
			{
				paintManager.DrawRectangle(BackActive ? firstVerticalFillStyle : secondVerticalFillStyle, null, verticalColors[i], null);
				BackActive = !BackActive;
			}
		}

		void DrawHorizontalFillings(PaintManager paintManager)
		{
			if (horizontalColors == null)
				return;
			
			// The start colour depends on the parity of the lowest level divided by its box size.
			// Example: level 100 with box size 1 gives 100, which is even, so the first style is
			// used. Colours then alternate while walking the bands from the top index down.
			double boxSize = PointFigureMath.BoxSize(this.yGridValues[0]);

			int n;
			bool lightActive;
			if ((int)(this.yGridValues[0] / boxSize) % 2 == 0) 
				n = 1; 
			else
				n = 0;
			lightActive = (n == 1); 
	
			for (int i = horizontalColors.Length - 1; i >= 0; i--)
			{
				paintManager.DrawRectangle(lightActive? firstHorizontalFillStyle : secondHorizontalFillStyle, null, horizontalColors[i], null);
				lightActive = !lightActive;
			}
		}

		internal RectangleF GetPlotRectangle()
		{
			System.Drawing.Point pt = this.primaryYAxis.Location;
			// The plot rectangle runs from the primary Y axis bottom-left corner up by the axis
			// height and across the X axis width.
			return new RectangleF(pt.X, this.primaryYAxis.Location.Y - this.primaryYAxis.Width, this.xAxis.Width, this.primaryYAxis.Width);
		}

		public override void OnMouseDown(MouseEventArgs e)
		{
			Point pt = new Point(e.X, e.Y);
			// No interaction in debug mode, as DetectDebugMode reports it.
			if (ChartControl.DetectDebugMode() == true)
				return; 

			if (e.Button == MouseButtons.Left && this.IsPointInPlot(pt) && zoomBySelect)
			{
				// Selection starts unless exactly Shift alone is held. The first rectangle is the
				// single cell under the pointer.
				if (Control.ModifierKeys != Keys.Shift)
				{
					this.selecting = true;
					this.topLeft = pt;
					this.bottomRight = pt;
					this.zoomRect = this.ZoomRectFromPoints();

					// Making this area the layout's active element keeps it as the target of the
					// following mouse events until the button is released.
					this.GraphicsChanged(this, true);
					this.parent.Invalidate(bounds);
				}
			}
			else
				if (e.Button == MouseButtons.Middle && this.IsPointInPlot(pt) && panActive)
				{
					// The pan anchor is the press point; PanByX and PanByY measure drags from it.
					this.panning = true;
					this.topLeft = pt;
					this.GraphicsChanged(this, true);
				}
				
		}
		public override void OnMouseMove(MouseEventArgs e)
		{
			Point pt = new Point(e.X, e.Y);
			if (this.selecting)
			{
				if (this.IsPointInPlot(pt))
				{
					this.bottomRight = pt;
				}

				// Need to calculate the invalid rect.
				int pixelIncrease = (this.zoomLineStyle.Width * 2);
				RectangleF newZoomRect = this.ZoomRectFromPoints();
				Region r = new Region(RectangleF.Inflate(newZoomRect, pixelIncrease, pixelIncrease));
				r.Union (RectangleF.Inflate(this.zoomRect, pixelIncrease, pixelIncrease));

				this.zoomRect = newZoomRect;
				parent.Invalidate (r);
			}
			if (this.panning)
			{
				double min = this.primaryYAxis.MinValue;
				double max = this.secondaryYAxis.MaxValue;
				// Values from before this move are kept so one undo entry is pushed, and only when
				// the step actually changed the range or offset.
				int firstColumnOffset = this.firstColumnOffset;
				
				this.PanByX (pt.X);
				this.PanByY (pt.Y);

				if (min != this.primaryYAxis.MinValue || max != this.primaryYAxis.MaxValue || firstColumnOffset != this.firstColumnOffset)
					this.PushZoom(min, max, firstColumnOffset); 

				this.parent.Invalidate (this.bounds);
			}
		}

		private void PanByX(int x)
		{
			// Drags shorter than one box are ignored. Otherwise the offset moves by whole boxes:
			// at step 20, a 45-pixel drag adds 2 columns. The anchor moves by the full 45, so the
			// leftover 5 pixels are dropped.
			int i1 = x - topLeft.X;

			if (i1 == 0)
				return; 
			
			if (Math.Abs(i1) >= this.stepX)
			{
				this.firstColumnOffset +=(int)(i1/stepX); 
				topLeft.X += i1; 
			}
		}

		private void PanByY(int y)
		{
			int i1 = y - topLeft.Y;

			if (i1 == 0)
				return; 
			
			double minValue, maxValue;
			double h = this.pfSeries.BoxSize;

			if (Math.Abs(i1) >= this.stepX)
			{
				//'changing the grid-range in Y direction
				minValue = primaryYAxis.MinValue;
				maxValue = primaryYAxis.MaxValue;

				// The range never moves up past a bottom level of 0 when the pointer moves up.
				if (yGridValues[0] == 0 && i1 < 0)
					return; 

				if (pfSeries.ScaleMode == PFScaleMode.CustomBoxSize)
				{
					// Levels shift by whole boxes, plus h/6 so the floor in RecalculateBoxLevels
					// lands on the intended level despite rounding. Example: levels 100 to 120, h
					// 1, a 45-pixel drag down at step 20 gives 102.1667 to 122.1667, which floors
					// to 102 to 122.
					minValue = yGridValues[0] + (int)(i1/stepX) * h  + h/6;
					maxValue = yGridValues[yGridValues.Length - 1] + (int)(i1/stepX) * h + h/6;
				}
				else
				{
					PfTrend direction; 
					if (i1 > 0)
						direction = PfTrend.Up;
					else
						direction = PfTrend.Down;

					// In the other mode, ProjectPrice moves both ends by the same number of boxes,
					// up when dragging down and down when dragging up.
					minValue = PointFigureMath.ProjectPrice (yGridValues[0], Math.Abs((int)(i1/stepX)), direction);
					maxValue =  PointFigureMath.ProjectPrice (yGridValues[yGridValues.Length - 1], Math.Abs((int)(i1/stepX)), direction); 
				}

				// The anchor moves with the applied drag; both axes get the new range and the grid
				// is rebuilt.
				topLeft.Y += i1; 
				this.primaryYAxis.SetScale(minValue, maxValue);
				this.secondaryYAxis.SetScale(minValue, maxValue);
				this.RecalculateBoxLevels();
				this.UpdateGridSpacing();
			}
		}



		public override void OnMouseUp(MouseEventArgs e)
		{
			if (this.selecting)
			{
				// The active element is released before the selection becomes the new range.
				this.GraphicsChanged(null, false); 
				this.selecting = false;
				this.FinishZoomPan();
				// Clearing the rectangle lets the repaint remove the selection frame.
				this.zoomRect = RectangleF.Empty;
				this.parent.Invalidate(bounds);
			}
			if (this.panning)
			{
				this.GraphicsChanged(null, false); 
				this.panning = false;
			}
		}

		private void FinishZoomPan()
		{
			// Turns the rows recorded by ZoomRectFromPoints into a new range. The h/6 nudge makes
			// flooring keep those rows. Example: levels from 100 in steps of 1, bottomStep 4 and
			// topStep 7 give 104.1667 to 107.1667, which shows rows 104 to 107.
			double minValue = 0;
			double maxValue = 0;
			double currentMin = primaryYAxis.MinValue;
			double currentMax = primaryYAxis.MaxValue;

			if (pfSeries.ScaleMode == PFScaleMode.CustomBoxSize)
			{
				double h = this.pfSeries.BoxSize;
				minValue = yGridValues[bottomStep] + h/6;
				maxValue = yGridValues[topStep] + h/6;
			}
			else
			{
				// In the other mode, the box size at the bottom selected level sets the nudge for
				// both ends.
				double boxSize = PointFigureMath.BoxSize(yGridValues[bottomStep]);
				minValue = yGridValues[bottomStep] + boxSize/6;
				maxValue = yGridValues[topStep] + boxSize/6;
			}

			// A click that selects the same range without moving the left column records no undo
			// step.
			if (leftStep == 0 && currentMin == minValue && currentMax == maxValue)
				return;

			this.PushCurrentZoom(); 
			// Subtracting the left column makes the first selected column the first one shown.
			firstColumnOffset -= leftStep;

			primaryYAxis.SetScale(minValue, maxValue);
			secondaryYAxis.SetScale(minValue, maxValue);	
			RecalculateBoxLevels();
			UpdateGridSpacing();
		}

		public override void OnMouseWheel(MouseEventArgs e)
		{
			// With no levels or wheel zoom off, the wheel does nothing.
			if(yGridValues == null || zoomByWheel == false) 
				return; 
			double yMin = yGridValues[0]; 
			double yMax = yGridValues[yGridValues.Length - 1];
			
			double h = this.pfSeries.BoxSize;
			double koef = 0;

			double min = primaryYAxis.MinValue;
			double max = primaryYAxis.MaxValue;

			if (e.Delta > 0)
			{
				// Zooming in drops one level at each end, so at least three levels are needed for
				// one to remain.
				if(this.yGridValues.Length < 3)
					return; 
				if (pfSeries.ScaleMode == PFScaleMode.ClassicBoxSize)
				{
					koef = PointFigureMath.BoxSize (yGridValues[1]);
					// One box size in from each end plus one sixth of a box, so flooring lands on
					// the second and second-to-last levels.
					yMin = yGridValues[1] + (double)koef/6;
					yMax = yGridValues[yGridValues.Length - 2] + (double)koef/6;
				}
				else
				{
					yMin = yGridValues[1] + h/6;
					yMax = yGridValues[yGridValues.Length - 2] + h/6;
				}
			}
			else
			{
				if (pfSeries.ScaleMode == PFScaleMode.ClassicBoxSize)
				{
					// Zooming out adds one level at each end. The bottom is not extended when the
					// lowest level is 0 or below.
					if (yGridValues[0] > 0 )
						yMin = PointFigureMath.ProjectPrice(yGridValues[0], 1, PfTrend.Down);
					yMax = PointFigureMath.ProjectPrice(yGridValues[yGridValues.Length - 1], 1, PfTrend.Up);
				}
				else
				{
					if (yGridValues[0] > 0 )
						yMin = yGridValues[0] - (h - h/6);
					yMax = yGridValues[yGridValues.Length - 1] + h + h/6;
				}			
			}

			// An unchanged range adds no undo entry.
			if(min == yMin && max == yMax)
				return; 

			this.PushCurrentZoom();
			
			primaryYAxis.SetScale(yMin, yMax);
			secondaryYAxis.SetScale(yMin, yMax);

			RecalculateBoxLevels();
			UpdateGridSpacing(); 
		}

		private void GraphicsChanged(ChartElement element, bool subscribe)
		{
			if (this.parent != null)
			{
				// Subscribing makes the given element the layout's active one; unsubscribing
				// clears it. The area is repainted either way.
				ChartLayout layout = parent.GetLayoutManager();
				if (layout != null)
				{
					if (subscribe)
						layout.SetActiveElement(element);
					else
						layout.SetActiveElement(null);
				}
				parent.Invalidate (bounds);
			}
		}

		internal bool IsPointInPlot(Point pt)
		{
			Rectangle r;
			// The same rectangle as GetPlotRectangle, but measured from the X axis corner.
			r = new Rectangle(this.xAxis.Location.X, 
				this.xAxis.Location.Y - this.primaryYAxis.Width, 
				this.xAxis.Width,
				this.primaryYAxis.Width);

	
			return r.Contains(pt); 
		}

		private void TitleBox_Changed(object sender, System.EventArgs e)
		{
			OnPropertyChanged();
		}

		private void ConstructName (TitleBox tb)
		{
			// Starts from a base legend name. On each clash with another area's title box it tries
			// the base followed by the next number, from 2 up, until no clash remains. Only areas
			// that cast to CartesianChartArea are compared.
			string name = StringDecoder.Decode ("ᓝᓒᓝᓕᓎᒫᓘᓡᒚ");
			int j = 1;
			int i = 0;
		
			// Without a parent chart the name is left unchanged.
			if (this.parent == null)
				return;
			
			do
			{
				for (int z = 0; z < this.parent.ChartAreas.Count; z++)
				{
					CartesianChartArea ihh = this.parent.ChartAreas[z] as CartesianChartArea;
					
					if (ihh != null && ihh.TitleBox != null && ihh.TitleBox.LegendName == name)
					{
						i++;
						break;
					}
				}
				if (i > 0)	
				{				
					j++; 
					name = StringDecoder.Decode ("ᓝᓒᓝᓕᓎᒫᓘᓡ") + j.ToString();
					i = 0;
				}
				else
					break;
			}
			while (true);

			tb.LegendName  = name;

		}

		private void ZoomFillStyle_Changed (object sender, System.EventArgs e)
		{
			this.OnPropertyChanged();
		}

		private void ZoomLineStyle_Changed (object sender, System.EventArgs e)
		{
			this.OnPropertyChanged();
		}

		protected internal override void SetBounds(Rectangle newBounds)
		{
			// Bounds set through this path also relayout the axes and grid.
			base.SetBounds (newBounds);
			this.UpdateAxesLayout();
			this.UpdateGridSpacing();
		}

		private void OnChartAreaPropertyChanged(object sender, System.EventArgs e)
		{
			OnPropertyChanged();
		}

		private void InnerBorderStyle_Changed(object sender, System.EventArgs e)
		{
			OnPropertyChanged();
		}

		private void VerticalLineStyle_Changed(object sender, System.EventArgs e)
		{
			OnPropertyChanged();
		}

		private void HorizontalLineStyle_Changed(object sender, System.EventArgs e)
		{
			this.OnPropertyChanged();
		}
		private void primaryAxis_ScaleChanged (object sender, double min, double max)
		{
			// Mirrors the new range to the other Y axis, records it for undo, and rebuilds levels
			// and spacing.
			if (this.secondaryYAxis != null)
				this.secondaryYAxis.SetScale (min, max);

			this.PushCurrentZoom();
			this.RecalculateBoxLevels();
			this.UpdateGridSpacing();
		}

		private void secondaryAxis_ScaleChanged (object sender, double min, double max)
		{
			if (this.primaryYAxis != null)
				this.primaryYAxis.SetScale (min, max);

			this.PushCurrentZoom();
			this.RecalculateBoxLevels();
			this.UpdateGridSpacing();
		}

		private void StripeColor0_Changed (object sender, System.EventArgs e)
		{
			this.OnPropertyChanged();
		}

		private void StripeColor1_Changed (object sender, System.EventArgs e)
		{
			this.OnPropertyChanged();
		}

		private void FirstHorizontalColor_Changed (object sender, System.EventArgs e)
		{
			this.OnPropertyChanged();
		}

		private void SecondHorizontalColor_Changed (object sender, System.EventArgs e)
		{
			this.OnPropertyChanged();
		}

		#endregion

		#region Persistence
		public override void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, System.Globalization.CultureInfo culture)
		{
			// propsDictionary maps a key to a StringCollection of property names. With
			// serializeSelected false, the listed names are excluded, and a listed area key skips
			// the whole area. With serializeSelected true, only listed names are written, and a
			// listed area key sets bAttr so every property is written. No dictionary means
			// everything is written.
			StringCollection propertyList = new StringCollection();
			bool bAttr = false;

			if(propsDictionary != null)
				propertyList = (StringCollection)propsDictionary[StringDecoder.Decode ("ᒹᒯᒬᓑᓊᓛᓝᒪᓛᓎᓊ")];

			if(serializeSelected == false && propertyList != null && propertyList.Contains (StringDecoder.Decode ("ᒹᒯᒬᓑᓊᓛᓝᒪᓛᓎᓊ")))
				return;
			
			// In selected mode, a dictionary with no list for this area means nothing here was
			// selected.
			if(serializeSelected == true && propsDictionary != null && propertyList == null) 
				return;

			if(serializeSelected == true && propertyList != null && propertyList.Contains (StringDecoder.Decode ("ᒹᒯᒬᓑᓊᓛᓝᒪᓛᓎᓊ")))
				bAttr = true;

			RectangleConverter rectConv  = new RectangleConverter();

			tw.WriteStartElement(StringDecoder.Decode ("ᒬᓑᓊᓛᓝᒪᓛᓎᓊ"));
			// The runtime type name is written so a reader can tell which area type produced the
			// element.
			tw.WriteAttributeString(StringDecoder.Decode ("ᓝᓢᓙᓎ"), this.GetType().ToString());

			{
				string strAttrName = StringDecoder.Decode ("ᒫᓘᓞᓗᓍᓜ");

				// Each attribute below uses the same test: write it with no filter, for a
				// whole-area selection, when it is listed in selected mode, or when it is unlisted
				// in exclude mode.
				if(propsDictionary == null
					|| propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strAttrName)) 
					|| (serializeSelected == false && !propertyList.Contains(strAttrName))
					)
					tw.WriteAttributeString(strAttrName, (string)rectConv.ConvertTo(null, culture, bounds, typeof(string)));
			}
			{
				string strAttrName = StringDecoder.Decode ("ᒬᓑᓊᓛᓝᒪᓛᓎᓊᒷᓊᓖᓎ");

				if(propsDictionary == null
					|| propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strAttrName)) 
					|| (serializeSelected == false && !propertyList.Contains(strAttrName))
					)
					tw.WriteAttributeString(strAttrName, this.ChartAreaName);
			}
			{
				string strAttrName = StringDecoder.Decode ("ᒭᓘᓌᓔᒼᓝᓢᓕᓎ");

				if(propsDictionary == null
					|| propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strAttrName)) 
					|| (serializeSelected == false && !propertyList.Contains(strAttrName))
					)
					tw.WriteAttributeString(strAttrName, dockStyle.ToString());
			}
			{
				string strAttrName = StringDecoder.Decode ("ᒶᓒᓗᓁᒪᓡᓒᓜᒼᓒᓣᓎ");

				if(propsDictionary == null
					|| propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strAttrName)) 
					|| (serializeSelected == false && !propertyList.Contains(strAttrName))
					)
					tw.WriteAttributeString(strAttrName, this.minXAxisSize.ToString());
			}
			{
				string strAttrName = StringDecoder.Decode ("ᒶᓒᓗᓂᒪᓡᓒᓜᒼᓒᓣᓎ");

				if(propsDictionary == null
					|| propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strAttrName)) 
					|| (serializeSelected == false && !propertyList.Contains(strAttrName))
					)
					tw.WriteAttributeString(strAttrName, this.minYAxisSize.ToString());
			}
			{
				string strAttrName = StringDecoder.Decode ("ᓃᒸᓛᓍᓎᓛ");

				if(propsDictionary == null
					|| propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strAttrName)) 
					|| (serializeSelected == false && !propertyList.Contains(strAttrName))
					)
					tw.WriteAttributeString(strAttrName, this.zOrder.ToString());
			}

			{
				string strAttrName = StringDecoder.Decode ("ᒭᓛᓊᓠᒱᓘᓛᓒᓣᓘᓗᓝᓊᓕᒵᓒᓗᓎ");

				if(propsDictionary == null
					|| propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strAttrName)) 
					|| (serializeSelected == false && !propertyList.Contains(strAttrName))
					)
					tw.WriteAttributeString(strAttrName, this.drawHorizontalLine.ToString());
			}
		
			{
				string strAttrName = StringDecoder.Decode ("ᒭᓛᓊᓠᒿᓎᓛᓝᓒᓌᓊᓕᒵᓒᓗᓎ");

				if(propsDictionary == null
					|| propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strAttrName)) 
					|| (serializeSelected == false && !propertyList.Contains(strAttrName))
					)
					tw.WriteAttributeString(strAttrName, this.drawVerticalLine.ToString());
			}
			{
				string strAttrName = StringDecoder.Decode ("ᒯᓒᓕᓕᒱᓘᓛᓒᓣᓘᓗᓝᓊᓕᒰᓛᓒᓍ");

				if(propsDictionary == null
					|| propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strAttrName)) 
					|| (serializeSelected == false && !propertyList.Contains(strAttrName))
					)
					tw.WriteAttributeString(strAttrName, this.fillHorizontalGrid.ToString());
			}
			{
				string strAttrName = StringDecoder.Decode ("ᒯᓒᓕᓕᒿᓎᓛᓝᓒᓌᓊᓕᒰᓛᓒᓍ");

				if(propsDictionary == null
					|| propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strAttrName)) 
					|| (serializeSelected == false && !propertyList.Contains(strAttrName))
					)
					tw.WriteAttributeString(strAttrName, this.fillVerticalGrid.ToString());
			}
			{
				string strAttrName = StringDecoder.Decode ("ᒯᓒᓛᓜᓝᒬᓘᓕᓞᓖᓗᒸᓏᓏᓜᓎᓝ");

				if(propsDictionary == null
					|| propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strAttrName)) 
					|| (serializeSelected == false && !propertyList.Contains(strAttrName))
					)
					tw.WriteAttributeString(strAttrName, this.firstColumnOffset.ToString());
			}
			{
				string strAttrName = StringDecoder.Decode ("ᒹᓊᓗᒪᓌᓝᓒᓟᓎ");

				if(propsDictionary == null
					|| propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strAttrName)) 
					|| (serializeSelected == false && !propertyList.Contains(strAttrName))
					)
					tw.WriteAttributeString(strAttrName, this.PanActive.ToString());
			}
			{
				string strAttrName = StringDecoder.Decode ("ᓃᓘᓘᓖᒫᓢᒼᓎᓕᓎᓌᓝ");

				if(propsDictionary == null
					|| propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strAttrName)) 
					|| (serializeSelected == false && !propertyList.Contains(strAttrName))
					)
					tw.WriteAttributeString(strAttrName, this.ZoomBySelect.ToString());
			}
			{
				string strAttrName = StringDecoder.Decode ("ᓃᓘᓘᓖᒫᓢᓀᓑᓎᓎᓕ");

				if(propsDictionary == null
					|| propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strAttrName)) 
					|| (serializeSelected == false && !propertyList.Contains(strAttrName))
					)
					tw.WriteAttributeString(strAttrName, this.ZoomByWheel.ToString());
			}
			{
				string strFieldName = StringDecoder.Decode ("ᒪᓡᓒᓜᒶᓊᓛᓐᓒᓗᓜ");

				if(propsDictionary == null || propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strFieldName)) 
					|| (serializeSelected == false && !propertyList.Contains(strFieldName)))
				{
					// Child objects write their own content inside a named element and get the
					// same filter arguments.
					tw.WriteStartElement(strFieldName);
					this.axisMargins.Serialize(tw, propsDictionary, serializeSelected, culture);
					tw.WriteEndElement();
				}
			}
			{
				string strFieldName = StringDecoder.Decode ("ᒯᓒᓛᓜᓝᒱᓘᓛᓒᓣᓘᓗᓝᓊᓕᒯᓒᓕᓕᒼᓝᓢᓕᓎ");

				if(propsDictionary == null || propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strFieldName)) 
					|| (serializeSelected == false && !propertyList.Contains(strFieldName)))
				{
					tw.WriteStartElement(strFieldName);
					this.firstHorizontalFillStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
					tw.WriteEndElement();
				}
			}
			{
				string strFieldName = StringDecoder.Decode ("ᒯᓒᓛᓜᓝᒿᓎᓛᓝᓒᓌᓊᓕᒯᓒᓕᓕᒼᓝᓢᓕᓎ");

				if(propsDictionary == null || propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strFieldName)) 
					|| (serializeSelected == false && !propertyList.Contains(strFieldName)))
				{
					tw.WriteStartElement(strFieldName);
					this.firstVerticalFillStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
					tw.WriteEndElement();
				}
			}
			{
				string strFieldName = StringDecoder.Decode ("ᒱᓘᓛᓒᓣᓘᓗᓝᓊᓕᒵᓒᓗᓎᒼᓝᓢᓕᓎ");

				if(propsDictionary == null || propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strFieldName)) 
					|| (serializeSelected == false && !propertyList.Contains(strFieldName)))
				{
					tw.WriteStartElement(strFieldName);
					this.horizontalLineStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
					tw.WriteEndElement();
				}
			}
			{
				string strFieldName = StringDecoder.Decode ("ᒲᓗᓗᓎᓛᒫᓘᓛᓍᓎᓛᒼᓝᓢᓕᓎ");

				if(propsDictionary == null || propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strFieldName)) 
					|| (serializeSelected == false && !propertyList.Contains(strFieldName)))
				{
					tw.WriteStartElement(strFieldName);
					this.innerBorderStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
					tw.WriteEndElement();
				}
			}
			{
				string strFieldName = StringDecoder.Decode ("ᒹᒯᒼᓎᓛᓒᓎᓜ");

				if(propsDictionary == null || propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strFieldName)) 
					|| (serializeSelected == false && !propertyList.Contains(strFieldName)))
				{
					tw.WriteStartElement(strFieldName);
					this.pfSeries.Serialize(tw, propsDictionary, serializeSelected, culture);
					tw.WriteEndElement();
				}
			}
			{
				string strFieldName = StringDecoder.Decode ("ᒹᓛᓒᓖᓊᓛᓢᓂᒪᓡᓒᓜ");

				if(propsDictionary == null || propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strFieldName)) 
					|| (serializeSelected == false && !propertyList.Contains(strFieldName)))
				{
					tw.WriteStartElement(strFieldName);
					this.primaryYAxis.Serialize(tw, propsDictionary, serializeSelected, culture);
					tw.WriteEndElement();
				}
			}
			{
				string strFieldName = StringDecoder.Decode ("ᒼᓎᓌᓘᓗᓍᓊᓛᓢᓂᒪᓡᓒᓜ");

				if(propsDictionary == null || propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strFieldName)) 
					|| (serializeSelected == false && !propertyList.Contains(strFieldName)))
				{
					tw.WriteStartElement(strFieldName);
					this.secondaryYAxis.Serialize(tw, propsDictionary, serializeSelected, culture);
					tw.WriteEndElement();
				}
			}
			{
				string strFieldName = StringDecoder.Decode ("ᒼᓎᓌᓘᓗᓍᒱᓘᓛᓒᓣᓘᓗᓝᓊᓕᒯᓒᓕᓕᒼᓝᓢᓕᓎ");

				if(propsDictionary == null || propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strFieldName)) 
					|| (serializeSelected == false && !propertyList.Contains(strFieldName)))
				{
					tw.WriteStartElement(strFieldName);
					this.secondHorizontalFillStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
					tw.WriteEndElement();
				}
			}
			{
				string strFieldName = StringDecoder.Decode ("ᒼᓎᓌᓘᓗᓍᒿᓎᓛᓝᓒᓌᓊᓕᒯᓒᓕᓕᒼᓝᓢᓕᓎ");

				if(propsDictionary == null || propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strFieldName)) 
					|| (serializeSelected == false && !propertyList.Contains(strFieldName)))
				{
					tw.WriteStartElement(strFieldName);
					this.secondVerticalFillStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
					tw.WriteEndElement();
				}
			}
			{
				string strFieldName = StringDecoder.Decode ("ᒽᓒᓝᓕᓎᒫᓘᓡ");
				// The title box is optional and is written only when one is set.
				if (this.titleBox != null && (bAttr == true || propsDictionary == null || propertyList == null 
					|| (serializeSelected == true && propertyList.Contains(strFieldName)) 
					|| (serializeSelected == false && !propertyList.Contains(strFieldName))))
				{
					tw.WriteStartElement(strFieldName);
					this.titleBox.Serialize (tw, propsDictionary, serializeSelected, culture);
					tw.WriteEndElement();
				}
			}
			{
				string strFieldName = StringDecoder.Decode ("ᒿᓎᓛᓝᓒᓌᓊᓕᒵᓒᓗᓎᒼᓝᓢᓕᓎ");

				if(propsDictionary == null || propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strFieldName)) 
					|| (serializeSelected == false && !propertyList.Contains(strFieldName)))
				{
					tw.WriteStartElement(strFieldName);
					this.verticalLineStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
					tw.WriteEndElement();
				}
			}
			{
				string strFieldName = StringDecoder.Decode ("ᓁᒪᓡᓒᓜ");
				if(propsDictionary == null || propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strFieldName)) 
					|| (serializeSelected == false && !propertyList.Contains(strFieldName)))
				{
					tw.WriteStartElement(strFieldName);
					this.xAxis.Serialize(tw, propsDictionary, serializeSelected, culture);
					tw.WriteEndElement();
				}
			}
			{
				string strFieldName = StringDecoder.Decode ("ᓃᓘᓘᓖᒯᓒᓕᓕᒼᓝᓢᓕᓎ");
				
				if(propsDictionary == null || propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strFieldName)) 
					|| (serializeSelected == false && !propertyList.Contains(strFieldName)))
				{
					tw.WriteStartElement(strFieldName);
					this.zoomFillStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
					tw.WriteEndElement();
				}
			}
			{
				string strFieldName = StringDecoder.Decode ("ᓃᓘᓘᓖᒵᓒᓗᓎᒼᓝᓢᓕᓎ");
				
				if(propsDictionary == null || propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strFieldName)) 
					|| (serializeSelected == false && !propertyList.Contains(strFieldName)))
				{
					tw.WriteStartElement(strFieldName);
					this.zoomLineStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
					tw.WriteEndElement();
				}
			}
			{
				string strFieldName = StringDecoder.Decode ("ᒫᓊᓌᓔᓙᓕᓊᓗᓎᒼᓝᓢᓕᓎ");

				if(propsDictionary == null || propertyList == null 
					|| bAttr == true
					|| (serializeSelected == true && propertyList.Contains(strFieldName)) 
					|| (serializeSelected == false && !propertyList.Contains(strFieldName)))
				{
					tw.WriteStartElement(strFieldName);
					this.backplaneStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
					tw.WriteEndElement();
				}
			}

			tw.WriteEndElement();
		}

		public override void Deserialize(XmlTextReader tr, System.Globalization.CultureInfo culture)
		{
			RectangleConverter rectConv  = new RectangleConverter();

			// Each attribute is optional; a missing one leaves the current value unchanged.
			string str = tr.GetAttribute(StringDecoder.Decode ("ᒫᓘᓞᓗᓍᓜ"));
			if(str != null)
				bounds = (Rectangle)rectConv.ConvertFrom(null, culture, str);

			if(tr.GetAttribute(StringDecoder.Decode ("ᒬᓑᓊᓛᓝᒪᓛᓎᓊᒷᓊᓖᓎ")) != null)
				this.name = tr.GetAttribute(StringDecoder.Decode ("ᒬᓑᓊᓛᓝᒪᓛᓎᓊᒷᓊᓖᓎ"));

			if(tr.GetAttribute(StringDecoder.Decode ("ᒭᓘᓌᓔᒼᓝᓢᓕᓎ")) != null)
				this.dockStyle= (DockStyle)System.Enum.Parse (typeof(DockStyle),  tr.GetAttribute(StringDecoder.Decode ("ᒭᓘᓌᓔᒼᓝᓢᓕᓎ")));

			if(tr.GetAttribute(StringDecoder.Decode ("ᒶᓒᓗᓁᒪᓡᓒᓜᒼᓒᓣᓎ")) != null)
				this.minXAxisSize = int.Parse(tr.GetAttribute(StringDecoder.Decode ("ᒶᓒᓗᓁᒪᓡᓒᓜᒼᓒᓣᓎ")), culture);

			if(tr.GetAttribute(StringDecoder.Decode ("ᒶᓒᓗᓂᒪᓡᓒᓜᒼᓒᓣᓎ")) != null)
				this.minYAxisSize = int.Parse(tr.GetAttribute(StringDecoder.Decode ("ᒶᓒᓗᓂᒪᓡᓒᓜᒼᓒᓣᓎ")), culture);

			if(tr.GetAttribute(StringDecoder.Decode ("ᓃᒸᓛᓍᓎᓛ")) != null)
				this.zOrder = int.Parse(tr.GetAttribute(StringDecoder.Decode ("ᓃᒸᓛᓍᓎᓛ")), culture);
			
			if(tr.GetAttribute(StringDecoder.Decode ("ᒭᓛᓊᓠᒱᓘᓛᓒᓣᓘᓗᓝᓊᓕᒵᓒᓗᓎ")) != null)
				this.drawHorizontalLine = bool.Parse(tr.GetAttribute(StringDecoder.Decode ("ᒭᓛᓊᓠᒱᓘᓛᓒᓣᓘᓗᓝᓊᓕᒵᓒᓗᓎ")));
			
			if(tr.GetAttribute(StringDecoder.Decode ("ᒭᓛᓊᓠᒿᓎᓛᓝᓒᓌᓊᓕᒵᓒᓗᓎ")) != null)
				this.drawVerticalLine = bool.Parse(tr.GetAttribute(StringDecoder.Decode ("ᒭᓛᓊᓠᒿᓎᓛᓝᓒᓌᓊᓕᒵᓒᓗᓎ")));

			if(tr.GetAttribute(StringDecoder.Decode ("ᒯᓒᓕᓕᒱᓘᓛᓒᓣᓘᓗᓝᓊᓕᒰᓛᓒᓍ")) != null)
				this.fillHorizontalGrid = bool.Parse(tr.GetAttribute(StringDecoder.Decode ("ᒯᓒᓕᓕᒱᓘᓛᓒᓣᓘᓗᓝᓊᓕᒰᓛᓒᓍ")));
			
			if(tr.GetAttribute(StringDecoder.Decode ("ᒯᓒᓕᓕᒿᓎᓛᓝᓒᓌᓊᓕᒰᓛᓒᓍ")) != null)
				this.fillVerticalGrid = bool.Parse(tr.GetAttribute(StringDecoder.Decode ("ᒯᓒᓕᓕᒿᓎᓛᓝᓒᓌᓊᓕᒰᓛᓒᓍ")));

			// This one is parsed with the current culture, while the other numbers use the culture
			// argument.
			if(tr.GetAttribute(StringDecoder.Decode ("ᒯᓒᓛᓜᓝᒬᓘᓕᓞᓖᓗᒸᓏᓏᓜᓎᓝ")) != null)
				this.firstColumnOffset = int.Parse(tr.GetAttribute(StringDecoder.Decode ("ᒯᓒᓛᓜᓝᒬᓘᓕᓞᓖᓗᒸᓏᓏᓜᓎᓝ")));
			
			if(tr.GetAttribute(StringDecoder.Decode ("ᒹᓊᓗᒪᓌᓝᓒᓟᓎ")) != null)
				this.panActive = bool.Parse(tr.GetAttribute(StringDecoder.Decode ("ᒹᓊᓗᒪᓌᓝᓒᓟᓎ")));
			
			if(tr.GetAttribute(StringDecoder.Decode ("ᓃᓘᓘᓖᒫᓢᒼᓎᓕᓎᓌᓝ")) != null)
				this.zoomBySelect = bool.Parse(tr.GetAttribute(StringDecoder.Decode ("ᓃᓘᓘᓖᒫᓢᒼᓎᓕᓎᓌᓝ")));

			if(tr.GetAttribute(StringDecoder.Decode ("ᓃᓘᓘᓖᒫᓢᓀᓑᓎᓎᓕ")) != null)
				this.zoomByWheel = bool.Parse(tr.GetAttribute(StringDecoder.Decode ("ᓃᓘᓘᓖᒫᓢᓀᓑᓎᓎᓕ")));

			// An empty element has no child styles, axes or series to read, so the method ends
			// here.
			if (tr.IsEmptyElement)
				return; 
			
			// Reads nodes until the area's end element and dispatches each child element by name
			// into the existing style and margin objects.
			do
			{
				tr.Read();
				if(tr.NodeType == XmlNodeType.Element)
				{
					if(tr.Name== StringDecoder.Decode ("ᒫᓊᓌᓔᓙᓕᓊᓗᓎᒼᓝᓢᓕᓎ"))
						this.backplaneStyle.Deserialize(tr, culture);
					else if(tr.Name== StringDecoder.Decode ("ᒪᓡᓒᓜᒶᓊᓛᓐᓒᓗᓜ"))
						this.axisMargins.Deserialize(tr, culture);
					else if(tr.Name== StringDecoder.Decode ("ᒯᓒᓛᓜᓝᒱᓘᓛᓒᓣᓘᓗᓝᓊᓕᒯᓒᓕᓕᒼᓝᓢᓕᓎ"))
						this.firstHorizontalFillStyle.Deserialize(tr, culture);
					else if(tr.Name== StringDecoder.Decode ("ᒯᓒᓛᓜᓝᒿᓎᓛᓝᓒᓌᓊᓕᒯᓒᓕᓕᒼᓝᓢᓕᓎ"))
						this.firstVerticalFillStyle.Deserialize(tr, culture);
					else if(tr.Name== StringDecoder.Decode ("ᒱᓘᓛᓒᓣᓘᓗᓝᓊᓕᒵᓒᓗᓎᒼᓝᓢᓕᓎ"))
						this.horizontalLineStyle.Deserialize(tr, culture);
					else if(tr.Name== StringDecoder.Decode ("ᒲᓗᓗᓎᓛᒫᓘᓛᓍᓎᓛᒼᓝᓢᓕᓎ"))
						this.innerBorderStyle.Deserialize(tr, culture);
					else if(tr.Name == StringDecoder.Decode ("ᒹᒯᒼᓎᓛᓒᓎᓜ") && !tr.IsEmptyElement)
					{
						do
						{
							tr.Read();
							if(tr.NodeType == XmlNodeType.Element && !tr.IsEmptyElement)
							{
								// Every non-empty element inside the series container is created
								// from its type attribute. Only PFSeries or a subclass is
								// accepted; anything else throws InvalidCastException.
								Type seriesType = Type.GetType(tr.GetAttribute(StringDecoder.Decode ("ᓝᓢᓙᓎ")));
								if (seriesType == null || !typeof(PFSeries).IsAssignableFrom(seriesType))
									throw new InvalidCastException();
								PFSeries series = (PFSeries)Activator.CreateInstance(seriesType);
								series.Deserialize(tr, culture); 
								// Assigned through the PFSeries property so it gets this area as
								// parent and the levels are rebuilt.
								this.PFSeries = series;
							}
						}
						while(!(tr.NodeType == XmlNodeType.EndElement && tr.Name == StringDecoder.Decode ("ᒹᒯᒼᓎᓛᓒᓎᓜ")));
					}
					else if(tr.Name== StringDecoder.Decode ("ᒹᓛᓒᓖᓊᓛᓢᓂᒪᓡᓒᓜ"))
					{
						do
						{
							tr.Read();
							// The axis wrapper is scanned until its end tag, and only its inner
							// axis element is read into the existing axis.
							if(tr.NodeType == XmlNodeType.Element && !tr.IsEmptyElement && tr.Name == StringDecoder.Decode ("ᓂᒹᒯᒪᓡᓒᓜ"))
							{
								this.primaryYAxis.Deserialize(tr, culture);
							}
						}
						while(!(tr.NodeType == XmlNodeType.EndElement && tr.Name == StringDecoder.Decode ("ᒹᓛᓒᓖᓊᓛᓢᓂᒪᓡᓒᓜ")));

					}
					else if(tr.Name== StringDecoder.Decode ("ᒼᓎᓌᓘᓗᓍᓊᓛᓢᓂᒪᓡᓒᓜ"))
					{
						do
						{
							tr.Read();
							if(tr.NodeType == XmlNodeType.Element && !tr.IsEmptyElement && tr.Name == StringDecoder.Decode ("ᓂᒹᒯᒪᓡᓒᓜ"))
							{
								this.secondaryYAxis.Deserialize(tr, culture);
							}
						}
						while(!(tr.NodeType == XmlNodeType.EndElement && tr.Name == StringDecoder.Decode ("ᒼᓎᓌᓘᓗᓍᓊᓛᓢᓂᒪᓡᓒᓜ")));
					}
					else if(tr.Name== StringDecoder.Decode ("ᒼᓎᓌᓘᓗᓍᒱᓘᓛᓒᓣᓘᓗᓝᓊᓕᒯᓒᓕᓕᒼᓝᓢᓕᓎ"))
						this.secondHorizontalFillStyle.Deserialize(tr, culture);
					else if(tr.Name== StringDecoder.Decode ("ᒼᓎᓌᓘᓗᓍᒿᓎᓛᓝᓒᓌᓊᓕᒯᓒᓕᓕᒼᓝᓢᓕᓎ"))
						this.secondVerticalFillStyle.Deserialize(tr, culture);
					else if(tr.Name== StringDecoder.Decode ("ᒽᓒᓝᓕᓎᒫᓘᓡ"))
					{
						// A fresh TitleBox goes through the TitleBox property, which wires its
						// parent, name and change handler.
						TitleBox hhh = new TitleBox();
						hhh.Deserialize (tr, culture);
						this.TitleBox = hhh;
					}
					else if(tr.Name== StringDecoder.Decode ("ᒿᓎᓛᓝᓒᓌᓊᓕᒵᓒᓗᓎᒼᓝᓢᓕᓎ"))
						this.verticalLineStyle.Deserialize(tr, culture);
					else if(tr.Name== StringDecoder.Decode ("ᓁᒪᓡᓒᓜ"))
					{
						do
						{
							tr.Read();
							if(tr.NodeType == XmlNodeType.Element && !tr.IsEmptyElement && tr.Name == StringDecoder.Decode ("ᓁᒹᒯᒪᓡᓒᓜ"))
							{
								this.xAxis.Deserialize(tr, culture);
							}
						}
						while(!(tr.NodeType == XmlNodeType.EndElement && tr.Name == StringDecoder.Decode ("ᓁᒪᓡᓒᓜ")));
					}
					else if(tr.Name== StringDecoder.Decode ("ᓃᓘᓘᓖᒯᓒᓕᓕᒼᓝᓢᓕᓎ"))
						this.zoomFillStyle.Deserialize(tr, culture);
					else if(tr.Name== StringDecoder.Decode ("ᓃᓘᓘᓖᒵᓒᓗᓎᒼᓝᓢᓕᓎ"))
						this.zoomLineStyle.Deserialize(tr, culture);

				}
			}
			while(!(tr.NodeType == XmlNodeType.EndElement && tr.Name == StringDecoder.Decode ("ᒬᓑᓊᓛᓝᒪᓛᓎᓊ")));

			// The restored bounds, margins, axes and series are turned back into layout, levels
			// and spacing, in that order.
			this.UpdateAxesLayout();
			this.RecalculateBoxLevels();
			this.UpdateGridSpacing();
		}
		#endregion
	}
}

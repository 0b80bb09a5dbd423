/*
 * Holds a chart area's background settings: visibility, fill, shadow and border styles, and a
 * style and percentage size for each of four corners. Shared defaults are built once from init
 * strings and cloned into each new instance; the string constructor then overlays them with values
 * parsed by LoadXml. CreatePath turns the corners into a GraphicsPath for a rectangle, and Paint
 * hands that path and the three styles to a PaintManager. Setters raise PropertyChanged, and
 * changes inside nested styles are forwarded too, but only when ChartControl.DetectDebugMode()
 * returned true at hook-up time. Serialize and Deserialize carry the same values through
 * XmlTextWriter and XmlTextReader.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Xml;
using EvneRen.Common;
using EvneRen.Serialization;

namespace EvneRen.Controls
{
	[TypeConverterAttribute(typeof(BackplaneStyleConverter))]
	public class BackplaneStyle : ICloneable, IXmlSerializable
	{
		/// <summary>
		/// The name of the element a backplane style is written into by its owner.
		/// </summary>
		internal const string strBackplane = "BackplaneStyle";

		/// <summary>
		/// Prototypes shared by the class and filled once by the static constructor. Constructors
		/// take Clone() copies of the three style objects instead of using these instances, while
		/// the corner value is assigned as is.
		/// </summary>
		private static FillStyle defaultFillStyle;
		private static ShadowStyle defaultShadowStyle;
		private static LineStyle defaultBorderStyle;
		private static Corner defaultCorner;
		private bool visible = true;

		private FillStyle fillStyle;

		private ShadowStyle shadowStyle;

		private LineStyle borderStyle;

		private Corner leftTopCorner;

		private Corner rightTopCorner;

		private Corner leftBottomCorner;

		private Corner rightBottomCorner;

		/// <summary>
		/// Backing delegate for the PropertyChanged event. It is null while there are no
		/// subscribers, which OnPropertyChanged checks before invoking.
		/// </summary>
		private EventHandler propertyChanged;

		/// <summary>
		/// Runs once before the type is first used, and builds the prototypes through the style
		/// constructors and TextValueConverters.ConvertToCorner.
		/// </summary>
		static BackplaneStyle()
		{
			defaultFillStyle = new FillStyle(StringDecoder.a("ᒥᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓎᓐᓒᓗᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓕᓊᓌᓔᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒮᓗᓍᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᓀᓑᓒᓝᓎᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒰᓛᓊᓍᓒᓎᓗᓝᒼᓝᓢᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒭᓒᓊᓐᓘᓗᓊᓕᒾᓙᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓕᓎᓗᓍᒯᓘᓌᓞᓜᒐᒉᒿᓊᓕᓞᓎᒦᒐᒙᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒫᓊᓌᓔᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓕᓊᓌᓔᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒯᓘᓛᓎᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᓀᓑᓒᓝᓎᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒱᓊᓝᓌᓑᒼᓝᓢᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒵᓊᓛᓐᓎᒰᓛᓒᓍᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒲᓖᓊᓐᓎᒹᓘᓜᓒᓝᓒᓘᓗᒐᒉᒿᓊᓕᓞᓎᒦᒐᒽᓒᓕᓎᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒯᓒᓕᓕᒽᓢᓙᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒬᓘᓕᓘᓛᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᒘᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧ"));
			defaultShadowStyle = new ShadowStyle(StringDecoder.a("ᒥᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒼᓑᓊᓍᓘᓠᒽᓢᓙᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒷᓘᓗᓎᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒼᓌᓊᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒚᒙᒙᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒸᓏᓏᓜᓎᓝᒐᒉᒿᓊᓕᓞᓎᒦᒐᒛᒕᒛᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᓀᓑᓒᓝᓎᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᒘᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧ"));
			defaultBorderStyle = new LineStyle(StringDecoder.a("ᒥᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒬᓘᓕᓘᓛᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓕᓊᓌᓔᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒭᓊᓜᓑᒬᓊᓙᒐᒉᒿᓊᓕᓞᓎᒦᒐᒯᓕᓊᓝᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᓀᓒᓍᓝᓑᒐᒉᒿᓊᓕᓞᓎᒦᒐᒚᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒭᓊᓜᓑᒼᓝᓢᓕᓎᒐᒉᒿᓊᓕᓞᓎᒦᒐᒼᓘᓕᓒᓍᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᓒᓝᓎᓖᒉᒷᓊᓖᓎᒦᒐᒵᓒᓗᓎᒳᓘᓒᓗᒐᒉᒿᓊᓕᓞᓎᒦᒐᒫᓎᓟᓎᓕᒐᒧᒥᒘᓒᓝᓎᓖᒧᒥᒘᒲᓗᓒᓝᒼᓝᓛᓒᓗᓐᒧ"));
			defaultCorner = TextValueConverters.ConvertToCorner(StringDecoder.a("ᒷᓘᓗᓎᒤᒉᒚᒙᒎ"));
		}

		/// <summary>
		/// Starts every setting from the prototypes, so a new instance matches the defaults field
		/// by field.
		/// </summary>
		public BackplaneStyle()
		{
			fillStyle = (FillStyle)defaultFillStyle.Clone();
			shadowStyle = (ShadowStyle)defaultShadowStyle.Clone();
			borderStyle = (LineStyle)defaultBorderStyle.Clone();
			leftTopCorner = defaultCorner;
			rightTopCorner = defaultCorner;
			leftBottomCorner = defaultCorner;
			rightBottomCorner = defaultCorner;

			// Forwarding from nested styles is wired only when ChartControl.DetectDebugMode()
			// returns true. Otherwise edits made directly on the FillStyle, BorderStyle or
			// ShadowStyle objects raise no PropertyChanged on this instance.
			if (ChartControl.DetectDebugMode())
			{
				fillStyle.PropertyChanged += new EventHandler(OnFillStyleChanged);
				borderStyle.PropertyChanged += new EventHandler(OnBorderStyleChanged);
				shadowStyle.PropertyChanged += new EventHandler(OnShadowStyleChanged);
			}
		}

		/// <summary>
		/// Applies the defaults first so that any setting the init string leaves out keeps its
		/// default value, then lets LoadXml overwrite the rest.
		/// </summary>
		internal BackplaneStyle(string initString)
		{
			fillStyle = (FillStyle)defaultFillStyle.Clone();
			shadowStyle = (ShadowStyle)defaultShadowStyle.Clone();
			borderStyle = (LineStyle)defaultBorderStyle.Clone();
			leftTopCorner = defaultCorner;
			rightTopCorner = defaultCorner;
			leftBottomCorner = defaultCorner;
			rightBottomCorner = defaultCorner;
			this.LoadXml(initString);

			// Hooks up only after LoadXml, because LoadXml replaces the nested style objects with
			// new ones. Handlers attached earlier would stay on the discarded default clones.
			if (ChartControl.DetectDebugMode())
			{
				fillStyle.PropertyChanged += new EventHandler(OnFillStyleChanged);
				borderStyle.PropertyChanged += new EventHandler(OnBorderStyleChanged);
				shadowStyle.PropertyChanged += new EventHandler(OnShadowStyleChanged);
			}
		}

		/// <summary>
		/// When false, CreatePath returns null, so Paint draws nothing.
		/// </summary>
		[DefaultValue(true)]
		[Description("Indicated the background visibility.")]
		public bool Visible
		{
			get
			{
				return this.visible;
			}
			set
			{
				this.visible = value;
				this.OnPropertyChanged();
			}
		}

		[DefaultValue(typeof(DefaultFillStyle), "<InitString><item Name='BeginColor' Value='Black'></item><item Name='EndColor' Value='White'></item><item Name='GradientStyle' Value='DiagonalUp'></item><item Name='BlendFocus' Value='0'></item><item Name='BackColor' Value='Black'></item><item Name='ForeColor' Value='White'></item><item Name='HatchStyle' Value='LargeGrid'></item><item Name='ImagePosition' Value='Tile'></item><item Name='FillType' Value='Color'></item></InitString>")]
		[Description("Indicated the background fill style.")]
		public FillStyle FillStyle
		{
			get
			{
				return this.fillStyle;
			}
			set
			{
				// Detaches from the outgoing style so that an object no longer in use cannot keep
				// raising this instance's event. A fresh delegate removes the earlier one because
				// delegates compare by target and method.
				if (ChartControl.DetectDebugMode() && this.fillStyle != null)
				{
					this.fillStyle.PropertyChanged -= new EventHandler(this.OnFillStyleChanged);
				}

				this.fillStyle = value;
				// A null value is stored as is and left unsubscribed.
				if (ChartControl.DetectDebugMode() && this.fillStyle != null)
				{
					this.fillStyle.PropertyChanged += new EventHandler(this.OnFillStyleChanged);
				}
				this.OnPropertyChanged();
			}
		}

		[DefaultValue(typeof(DefaultShadowStyle), "<InitString><item Name='ShadowType' Value='None'></item><item Name='Scale' Value='100'></item><item Name='Offset' Value='2,2'></item><item Name='Color' Value='White'></item></InitString>")]
		[Description("Indicated the background shadow style.")]
		public ShadowStyle ShadowStyle
		{
			get
			{
				return this.shadowStyle;
			}
			set
			{
				if (ChartControl.DetectDebugMode() && this.shadowStyle != null)
				{
					this.shadowStyle.PropertyChanged -= new EventHandler(this.OnShadowStyleChanged);
				}

				this.shadowStyle = value;
				if (ChartControl.DetectDebugMode() && this.shadowStyle != null)
				{
					this.shadowStyle.PropertyChanged += new EventHandler(this.OnShadowStyleChanged);
				}
				this.OnPropertyChanged();
			}
		}

		[DefaultValue(typeof(DefaultLineStyle), "<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>")]
		[Description("Indicated the background border style.")]
		public LineStyle BorderStyle
		{
			get
			{
				return this.borderStyle;
			}
			set
			{
				if (ChartControl.DetectDebugMode() && this.borderStyle != null)
				{
					this.borderStyle.PropertyChanged -= new EventHandler(this.OnBorderStyleChanged);
				}

				this.borderStyle = value;
				if (ChartControl.DetectDebugMode() && this.borderStyle != null)
				{
					this.borderStyle.PropertyChanged += new EventHandler(this.OnBorderStyleChanged);
				}
				this.OnPropertyChanged();
			}
		}

		[DefaultValue(typeof(Corner), "None; 10%")]
		[Description("Indicated the settings to display left top corner of the area.")]
		public Corner LeftTopCorner
		{
			get
			{
				return this.leftTopCorner;
			}
			set
			{
				this.leftTopCorner = value;
				this.OnPropertyChanged();
			}
		}

		[Description("Indicated the settings to display right top corner of the area.")]
		[DefaultValue(typeof(Corner), "None; 10%")]
		public Corner RightTopCorner
		{
			get
			{
				return this.rightTopCorner;
			}
			set
			{
				this.rightTopCorner = value;
				this.OnPropertyChanged();
			}
		}

		[DefaultValue(typeof(Corner), "None; 10%")]
		[Description("Indicated the settings to display left bottom corner of the area.")]
		public Corner LeftBottomCorner
		{
			get
			{
				return this.leftBottomCorner;
			}
			set
			{
				this.leftBottomCorner = value;
				this.OnPropertyChanged();
			}
		}

		[DefaultValue(typeof(Corner), "None; 10%")]
		[Description("Indicated the settings to display right bottom corner of the area.")]
		public Corner RightBottomCorner
		{
			get
			{
				return this.rightBottomCorner;
			}
			set
			{
				this.rightBottomCorner = value;
				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// Builds the outline with no rotation.
		/// </summary>
		internal GraphicsPath CreatePath(RectangleF rectangleF)
		{
			return this.CreatePath(rectangleF, 0f);
		}

		/// <summary>
		/// Traces the outline clockwise, starting on the left side of the top-left corner: each
		/// corner piece, then the straight edge to the next corner, ending with the left edge back
		/// at the start. Coordinates are truncated to int. Returns null for a zero or negative
		/// width or height, or when Visible is false; otherwise the caller owns the returned path.
		/// </summary>
		internal GraphicsPath CreatePath(RectangleF rectangleF, float rotationAngleInDegree)
		{
			if (rectangleF.Width <= 0f || rectangleF.Height <= 0f || !this.visible)
			{
				return null;
			}

			GraphicsPath result = new GraphicsPath();

			// Corner sizes scale with the shorter side. Example: a 200 by 100 rectangle with
			// Percent 10 gives minSize 100, so num = (int)(100 * 0.1) = 10 pixels.
			float minSize = Math.Min(rectangleF.Height, rectangleF.Width);

			int num = (int)(minSize * (this.leftTopCorner.Percent / 100f));
			Point point;
			Point bottomRight;
			// None draws two lines that meet at the sharp corner, Edge draws one diagonal that
			// cuts the corner off, and Round draws a quarter arc of radius num. Any other style
			// adds nothing for the corner.
			switch (this.leftTopCorner.Style)
			{
				case CornerStyle.None:
					point = new Point((int)rectangleF.Left, (int)(rectangleF.Top + (float)num));
					bottomRight = new Point((int)rectangleF.Left, (int)rectangleF.Top);
					result.AddLine(point, bottomRight);

					point = new Point((int)rectangleF.Left, (int)rectangleF.Top);
					bottomRight = new Point((int)(rectangleF.Left + (float)num), (int)rectangleF.Top);
					result.AddLine(point, bottomRight);
					break;

				case CornerStyle.Edge:
					point = new Point((int)rectangleF.Left, (int)(rectangleF.Top + (float)num));
					bottomRight = new Point((int)rectangleF.Left + num, (int)rectangleF.Top);
					result.AddLine(point, bottomRight);
					break;

				case CornerStyle.Round:
					// The arc is skipped when num is 0. The connecting lines then meet at the
					// corner point itself.
					if (num != 0)
					{
						// The bounding square has side 2*num and sits in the top-left corner.
						// Starting at -180 degrees and sweeping 90 runs from the left side up to
						// the top, which matches the clockwise direction.
						result.AddArc((int)rectangleF.Left, (int)rectangleF.Top, num * 2, num * 2, -180f, 90f);
					}
					break;
			}


			// The top edge starts where the top-left piece ended. num still holds that corner's
			// size here, so this point must be taken before num is recomputed for the top-right
			// corner.
			point = new Point((int)rectangleF.Left + num, (int)rectangleF.Top);

			num = (int)(minSize * (this.rightTopCorner.Percent / 100f));
			bottomRight = new Point((int)rectangleF.Right - num, (int)rectangleF.Top);
			// Inside one open figure, GraphicsPath joins each new segment to the previous one, so
			// any gap between pieces becomes a straight line.
			result.AddLine(point, bottomRight);
			switch (this.rightTopCorner.Style)
			{
				case CornerStyle.None:
					point = new Point((int)rectangleF.Right - num, (int)rectangleF.Top);
					bottomRight = new Point((int)rectangleF.Right, (int)rectangleF.Top);
					result.AddLine(point, bottomRight);

					point = new Point((int)rectangleF.Right, (int)rectangleF.Top);
					bottomRight = new Point((int)rectangleF.Right, (int)rectangleF.Top + num);
					result.AddLine(point, bottomRight);
					break;

				case CornerStyle.Edge:
					point = new Point((int)rectangleF.Right - num, (int)rectangleF.Top);
					bottomRight = new Point((int)rectangleF.Right, (int)rectangleF.Top + num);
					result.AddLine(point, bottomRight);
					break;

				case CornerStyle.Round:
					if (num != 0)
					{
						result.AddArc((int)rectangleF.Right - num * 2, (int)rectangleF.Top, num * 2, num * 2, -90f, 90f);
					}
					break;
			}


			// The same pattern repeats for each remaining corner: the edge starts from the
			// previous corner's end using that corner's num, and then num is recomputed for the
			// next corner.
			point = new Point((int)rectangleF.Right, (int)rectangleF.Top + num);

			num = (int)(minSize * (this.rightBottomCorner.Percent / 100f));
			bottomRight = new Point((int)rectangleF.Right, (int)rectangleF.Bottom - num);
			result.AddLine(point, bottomRight);
			switch (this.rightBottomCorner.Style)
			{
				case CornerStyle.None:
					point = new Point((int)rectangleF.Right, (int)rectangleF.Bottom - num);
					bottomRight = new Point((int)rectangleF.Right, (int)rectangleF.Bottom);
					result.AddLine(point, bottomRight);

					point = new Point((int)rectangleF.Right, (int)rectangleF.Bottom);
					bottomRight = new Point((int)rectangleF.Right - num, (int)rectangleF.Bottom);
					result.AddLine(point, bottomRight);
					break;

				case CornerStyle.Edge:
					point = new Point((int)rectangleF.Right, (int)rectangleF.Bottom - num);
					bottomRight = new Point((int)rectangleF.Right - num, (int)rectangleF.Bottom);
					result.AddLine(point, bottomRight);
					break;

				case CornerStyle.Round:
					if (num != 0)
					{
						result.AddArc((int)rectangleF.Right - num * 2, (int)rectangleF.Bottom - num * 2, num * 2, num * 2, 0f, 90f);
					}
					break;
			}


			point = new Point((int)rectangleF.Right - num, (int)rectangleF.Bottom);

			num = (int)(minSize * (this.leftBottomCorner.Percent / 100f));
			bottomRight = new Point((int)rectangleF.Left + num, (int)rectangleF.Bottom);
			result.AddLine(point, bottomRight);
			switch (this.leftBottomCorner.Style)
			{
				case CornerStyle.None:
					point = new Point((int)rectangleF.Left + num, (int)rectangleF.Bottom);
					bottomRight = new Point((int)rectangleF.Left, (int)rectangleF.Bottom);
					result.AddLine(point, bottomRight);

					point = new Point((int)rectangleF.Left, (int)rectangleF.Bottom);
					bottomRight = new Point((int)rectangleF.Left, (int)rectangleF.Bottom - num);
					result.AddLine(point, bottomRight);
					break;

				case CornerStyle.Edge:
					point = new Point((int)rectangleF.Left + num, (int)rectangleF.Bottom);
					bottomRight = new Point((int)rectangleF.Left, (int)rectangleF.Bottom - num);
					result.AddLine(point, bottomRight);
					break;

				case CornerStyle.Round:
					if (num != 0)
					{
						result.AddArc((int)rectangleF.Left, (int)rectangleF.Bottom - num * 2, num * 2, num * 2, 90f, 90f);
					}
					break;
			}


			point = new Point((int)rectangleF.Left, (int)rectangleF.Bottom - num);

			// num is recomputed from the top-left corner so that the left edge ends where the
			// trace began.
			num = (int)(minSize * (this.leftTopCorner.Percent / 100f));
			bottomRight = new Point((int)rectangleF.Left, (int)rectangleF.Top + num);
			result.AddLine(point, bottomRight);

			// Angles within float.Epsilon of zero skip the matrix entirely.
			if (Math.Abs(rotationAngleInDegree) > float.Epsilon)
			{
				Matrix matrix = new Matrix();
				// Rotation pivots on the rectangle's top-left point, not its centre.
				matrix.RotateAt(rotationAngleInDegree, rectangleF.Location, MatrixOrder.Append);
				result.Transform(matrix);
			}

			return result;
		}

		internal void Paint(PaintManager paintManager, RectangleF rectangleF)
		{
			this.Paint(paintManager, rectangleF, 0f);
		}

		/// <summary>
		/// f is the rotation angle in degrees and is passed to CreatePath. Nothing is drawn when
		/// the path is null (empty rectangle or hidden background) or when paintManager is null.
		/// </summary>
		internal void Paint(PaintManager paintManager, RectangleF rectangleF, float f)
		{
			var graphicsPath = this.CreatePath(rectangleF, f);
			if (graphicsPath == null || paintManager == null)
			{
				return;
			}

			// Fill, border and shadow are drawn in one call on the same path. The path is disposed
			// afterwards because CreatePath leaves ownership with the caller.
			paintManager.DrawPath(this.fillStyle, this.borderStyle, graphicsPath, this.shadowStyle);

			graphicsPath.Dispose();
		}

		/// <summary>
		/// Value equality over all eight settings. Nested styles compare through their own Equals,
		/// and corners through the Corner == operator.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			BackplaneStyle backplaneStyle = obj as BackplaneStyle;
			if (backplaneStyle == null)
			{
				return false;
			}

			return this.visible == backplaneStyle.visible && 
				this.fillStyle.Equals(backplaneStyle.fillStyle) && 
				this.shadowStyle.Equals(backplaneStyle.shadowStyle) && 
				this.borderStyle.Equals(backplaneStyle.borderStyle) && 
				this.leftTopCorner == backplaneStyle.leftTopCorner && 
				this.rightTopCorner == backplaneStyle.rightTopCorner && 
				this.rightBottomCorner == backplaneStyle.rightBottomCorner && 
				this.leftBottomCorner == backplaneStyle.leftBottomCorner;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Each child of the root element is one setting: the attribute looked up with the first
		/// key selects which field is set, and the attribute looked up with the second key supplies
		/// the value. Children with an unrecognised selector are skipped, and a later child
		/// overrides an earlier one for the same field. Fields are assigned directly, so no
		/// PropertyChanged is raised and no handlers are moved to the new nested objects.
		/// </summary>
		internal void LoadXml(string xmlInit)
		{
			XmlDocument xmlDocument = new XmlDocument();
			// A null resolver stops the parser from fetching external DTDs or entities referenced
			// by the string.
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(xmlInit);

			// The document's first node is taken as the root, so the string must begin directly
			// with the root element. A leading declaration or comment would be treated as the root
			// instead.
			XmlNode xmlNode = xmlDocument.FirstChild.FirstChild;
			CornerConverter styleConverter = new CornerConverter();
			while (xmlNode != null)
			{
				XmlAttributeCollection attributes = xmlNode.Attributes;
				// A child that lacks either attribute yields null here, and the dereference in the
				// comparisons below then throws.
				XmlAttribute xmlAttribute = attributes[StringDecoder.a("ᒷᓊᓖᓎ")];
				XmlAttribute xmlAttribute2 = attributes[StringDecoder.a("ᒿᓊᓕᓞᓎ")];
				if (xmlAttribute.Value == StringDecoder.a("ᒿᓒᓜᓒᓋᓕᓎ"))
				{
					// Convert.ToBoolean accepts True or False in any letter case and throws
					// FormatException for any other text.
					this.visible = Convert.ToBoolean(xmlAttribute2.Value.ToString());
				}
				else if (xmlAttribute.Value == StringDecoder.a("ᒯᓒᓕᓕᒼᓝᓢᓕᓎ"))
				{
					// A nested style receives the whole child element, with its attributes and
					// content, as its own init string.
					this.fillStyle = new FillStyle(xmlNode.OuterXml);
				}
				else if (xmlAttribute.Value == StringDecoder.a("ᒼᓑᓊᓍᓘᓠᒼᓝᓢᓕᓎ"))
				{
					this.shadowStyle = new ShadowStyle(xmlNode.OuterXml);
				}
				else if (xmlAttribute.Value == StringDecoder.a("ᒫᓘᓛᓍᓎᓛᒼᓝᓢᓕᓎ"))
				{
					this.borderStyle = new LineStyle(xmlNode.OuterXml);
				}
				else if (xmlAttribute.Value == StringDecoder.a("ᒵᓎᓏᓝᒽᓘᓙᒬᓘᓛᓗᓎᓛ"))
				{
					// Corner text is parsed by CornerConverter, and the cast throws if the result
					// is not a Corner.
					this.leftTopCorner = (Corner)styleConverter.ConvertFrom(xmlAttribute2.Value.ToString());
				}
				else if (xmlAttribute.Value == StringDecoder.a("ᒻᓒᓐᓑᓝᒽᓘᓙᒬᓘᓛᓗᓎᓛ"))
				{
					this.rightTopCorner = (Corner)styleConverter.ConvertFrom(xmlAttribute2.Value.ToString());
				}
				else if (xmlAttribute.Value == StringDecoder.a("ᒵᓎᓏᓝᒫᓘᓝᓝᓘᓖᒬᓘᓛᓗᓎᓛ"))
				{
					this.leftBottomCorner = (Corner)styleConverter.ConvertFrom(xmlAttribute2.Value.ToString());
				}
				else if (xmlAttribute.Value == StringDecoder.a("ᒻᓒᓐᓑᓝᒫᓘᓝᓝᓘᓖᒬᓘᓛᓗᓎᓛ"))
				{
					this.rightBottomCorner = (Corner)styleConverter.ConvertFrom(xmlAttribute2.Value.ToString());
				}

				xmlNode = xmlNode.NextSibling;
			}
		}

		/// <summary>
		/// Re-raises a change inside a nested style as a change of this backplane, so a single
		/// subscription covers every nested setting.
		/// </summary>
		private void OnFillStyleChanged(object obj, EventArgs eventArgs)
		{
			this.OnPropertyChanged();
		}

		private void OnBorderStyleChanged(object obj, EventArgs eventArgs)
		{
			this.OnPropertyChanged();
		}

		private void OnShadowStyleChanged(object obj, EventArgs eventArgs)
		{
			this.OnPropertyChanged();
		}

		/// <summary>
		/// Raises PropertyChanged with this instance as sender and empty arguments, and does
		/// nothing when there are no subscribers.
		/// </summary>
		private void OnPropertyChanged()
		{
			if (this.propertyChanged != null)
			{
				this.propertyChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Copies into a freshly constructed instance, so any field not overwritten below keeps its
		/// default. Nested styles are cloned rather than shared, and the copy does not inherit this
		/// instance's PropertyChanged subscribers.
		/// </summary>
		public object Clone()
		{
			BackplaneStyle backplaneStyle = new BackplaneStyle();
			// A null border or fill here leaves the copy with its own default clone instead of
			// copying the null.
			if (this.borderStyle != null)
			{
				backplaneStyle.borderStyle = (LineStyle)this.borderStyle.Clone();
			}

			if (this.fillStyle != null)
			{
				backplaneStyle.fillStyle = (FillStyle)this.fillStyle.Clone();
			}

			// The copy has no PropertyChanged subscribers while these run, so the events raised by
			// the setters reach nobody.
			backplaneStyle.LeftBottomCorner = this.leftBottomCorner;
			backplaneStyle.leftTopCorner = this.leftTopCorner;
			backplaneStyle.RightBottomCorner = this.rightBottomCorner;
			backplaneStyle.RightTopCorner = this.rightTopCorner;
			backplaneStyle.ShadowStyle = (ShadowStyle)this.shadowStyle.Clone();
			backplaneStyle.Visible = this.visible;

			return backplaneStyle;
		}

		/// <summary>
		/// Explicit accessors combine handlers into, and remove them from, the private delegate
		/// that OnPropertyChanged invokes.
		/// </summary>
		public event EventHandler PropertyChanged
		{
			add
			{
				this.propertyChanged = (EventHandler)Delegate.Combine(this.propertyChanged, value);
			}
			remove
			{
				this.propertyChanged = (EventHandler)Delegate.Remove(this.propertyChanged, value);
			}
		}

		/// <summary>
		/// Writes Visible as an attribute on the element the caller has already opened, then writes
		/// each nested style and corner as a child element. propsDictionary may hold a
		/// StringCollection of names under this class's key. With serializeSelected false it lists
		/// names to leave out; with serializeSelected true it lists names to write. A null
		/// dictionary writes everything.
		/// </summary>
		public void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)
		{
			StringCollection stringCollection = new StringCollection();
			bool isAllPropsSerializable = false;
			
			if (propsDictionary != null)
			{
				// A missing entry yields null here, and an entry of another type makes the cast
				// throw.
				stringCollection = (StringCollection)propsDictionary[StringDecoder.a("ᒫᓊᓌᓔᓙᓕᓊᓗᓎᒼᓝᓢᓕᓎ")];
			}
			
			// In excluding mode, listing the class key itself drops the whole backplane.
			if (!serializeSelected && stringCollection != null && stringCollection.Contains(StringDecoder.a("ᒫᓊᓌᓔᓙᓕᓊᓗᓎᒼᓝᓢᓕᓎ")))
			{
				return;
			}

			// In selecting mode, a dictionary with no entry for this class means nothing here was
			// selected.
			if (serializeSelected && propsDictionary != null && stringCollection == null)
			{
				return;
			}

			// isAllPropsSerializable marks that the whole object is selected, which bypasses the per-property checks
			// below.
			if (serializeSelected && stringCollection != null && stringCollection.Contains(StringDecoder.a("ᒫᓊᓌᓔᓙᓕᓊᓗᓎᒼᓝᓢᓕᓎ")))
			{
				isAllPropsSerializable = true;
			}

			// Each block writes its property when there is no filter, when the whole object is
			// selected, when the name is selected, or, in excluding mode, when the name is not
			// excluded. Example: serializeSelected false with a collection holding only the key
			// that the ShadowStyle block tests writes everything except the shadow element.
			if (propsDictionary == null || stringCollection == null || isAllPropsSerializable || 
				(serializeSelected && stringCollection.Contains(StringDecoder.a("ᒿᓒᓜᓒᓋᓕᓎ")) || !serializeSelected && !stringCollection.Contains(StringDecoder.a("ᒿᓒᓜᓒᓋᓕᓎ"))))
			{
				// Written first because XmlTextWriter accepts attributes only before any child
				// content of the element.
				tw.WriteAttributeString(StringDecoder.a("ᒿᓒᓜᓒᓋᓕᓎ"), this.visible.ToString());
			}

			if (propsDictionary == null || stringCollection == null || isAllPropsSerializable || 
				(serializeSelected && stringCollection.Contains(StringDecoder.a("ᒼᓑᓊᓍᓘᓠᒼᓝᓢᓕᓎ")) || 
				!serializeSelected && !stringCollection.Contains(StringDecoder.a("ᒼᓑᓊᓍᓘᓠᒼᓝᓢᓕᓎ"))))
			{
				tw.WriteStartElement(StringDecoder.a("ᒼᓑᓊᓍᓘᓠᒼᓝᓢᓕᓎ"));
				// Nested objects receive the same dictionary and flag so they can filter their own
				// properties with them.
				this.shadowStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			if (propsDictionary == null || stringCollection == null || isAllPropsSerializable || 
				(serializeSelected && stringCollection.Contains(StringDecoder.a("ᒯᓒᓕᓕᒼᓝᓢᓕᓎ")) || 
				!serializeSelected && !stringCollection.Contains(StringDecoder.a("ᒯᓒᓕᓕᒼᓝᓢᓕᓎ"))))
			{
				tw.WriteStartElement(StringDecoder.a("ᒯᓒᓕᓕᒼᓝᓢᓕᓎ"));
				this.fillStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			if (propsDictionary == null || stringCollection == null || isAllPropsSerializable || 
				(serializeSelected && stringCollection.Contains(StringDecoder.a("ᒫᓘᓛᓍᓎᓛᒼᓝᓢᓕᓎ")) || 
				!serializeSelected && !stringCollection.Contains(StringDecoder.a("ᒫᓘᓛᓍᓎᓛᒼᓝᓢᓕᓎ"))))
			{
				tw.WriteStartElement(StringDecoder.a("ᒫᓘᓛᓍᓎᓛᒼᓝᓢᓕᓎ"));
				this.borderStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			if (propsDictionary == null || stringCollection == null || isAllPropsSerializable || 
				(serializeSelected && stringCollection.Contains(StringDecoder.a("ᒵᓎᓏᓝᒽᓘᓙᒬᓘᓛᓗᓎᓛ")) || 
				!serializeSelected && !stringCollection.Contains(StringDecoder.a("ᒵᓎᓏᓝᒽᓘᓙᒬᓘᓛᓗᓎᓛ"))))
			{
				tw.WriteStartElement(StringDecoder.a("ᒵᓎᓏᓝᒽᓘᓙᒬᓘᓛᓗᓎᓛ"));
				this.leftTopCorner.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			if (propsDictionary == null || stringCollection == null || isAllPropsSerializable || 
				(serializeSelected && stringCollection.Contains(StringDecoder.a("ᒻᓒᓐᓑᓝᒽᓘᓙᒬᓘᓛᓗᓎᓛ")) || 
				!serializeSelected && !stringCollection.Contains(StringDecoder.a("ᒻᓒᓐᓑᓝᒽᓘᓙᒬᓘᓛᓗᓎᓛ"))))
			{
				tw.WriteStartElement(StringDecoder.a("ᒻᓒᓐᓑᓝᒽᓘᓙᒬᓘᓛᓗᓎᓛ"));
				this.rightTopCorner.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			if (propsDictionary == null || stringCollection == null || isAllPropsSerializable || 
				(serializeSelected && stringCollection.Contains(StringDecoder.a("ᒵᓎᓏᓝᒫᓘᓝᓝᓘᓖᒬᓘᓛᓗᓎᓛ")) || 
				!serializeSelected && !stringCollection.Contains(StringDecoder.a("ᒵᓎᓏᓝᒫᓘᓝᓝᓘᓖᒬᓘᓛᓗᓎᓛ"))))
			{
				tw.WriteStartElement(StringDecoder.a("ᒵᓎᓏᓝᒫᓘᓝᓝᓘᓖᒬᓘᓛᓗᓎᓛ"));
				this.leftBottomCorner.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			if (propsDictionary == null || stringCollection == null || isAllPropsSerializable || 
				(serializeSelected && stringCollection.Contains(StringDecoder.a("ᒻᓒᓐᓑᓝᒫᓘᓝᓝᓘᓖᒬᓘᓛᓗᓎᓛ")) || 
				!serializeSelected && !stringCollection.Contains(StringDecoder.a("ᒻᓒᓐᓑᓝᒫᓘᓝᓝᓘᓖᒬᓘᓛᓗᓎᓛ"))))
			{
				tw.WriteStartElement(StringDecoder.a("ᒻᓒᓐᓑᓝᒫᓘᓝᓝᓘᓖᒬᓘᓛᓗᓎᓛ"));
				this.rightBottomCorner.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}
		}

		/// <summary>
		/// Expects the reader to sit on the start element that Serialize filled. Reads Visible,
		/// then walks the child nodes up to the matching end element, and passes each known child
		/// element to the existing nested object, which updates itself in place rather than being
		/// replaced.
		/// </summary>
		public void Deserialize(XmlTextReader tr, CultureInfo culture)
		{
			// Attributes must be read now, before Read moves off the start element. A missing
			// attribute leaves Visible unchanged, and bool.Parse throws on any text other than
			// true or false.
			if (tr.GetAttribute(StringDecoder.a("ᒿᓒᓜᓒᓋᓕᓎ")) != null)
			{
				this.visible = bool.Parse(tr.GetAttribute(StringDecoder.a("ᒿᓒᓜᓒᓋᓕᓎ")));
			}

			// An empty element has no end tag for the loop to stop at, so the method returns with
			// the reader still on the element.
			if (tr.IsEmptyElement)
			{
				return;
			}
			
			// The element name is saved so the loop stops at this element's own end tag and not at
			// the end of a child.
			string name = tr.Name;
			
			do
			{
				// The checks below run in turn on the reader's current node. If a nested
				// Deserialize leaves the reader on the start of another known element, that
				// element is handled in the same pass.
				tr.Read();
				if (tr.NodeType == XmlNodeType.Element && tr.Name == StringDecoder.a("ᒼᓑᓊᓍᓘᓠᒼᓝᓢᓕᓎ"))
				{
					this.shadowStyle.Deserialize(tr, culture);
				}

				if (tr.NodeType == XmlNodeType.Element && tr.Name == StringDecoder.a("ᒯᓒᓕᓕᒼᓝᓢᓕᓎ"))
				{
					this.fillStyle.Deserialize(tr, culture);
				}

				if (tr.NodeType == XmlNodeType.Element && tr.Name == StringDecoder.a("ᒫᓘᓛᓍᓎᓛᒼᓝᓢᓕᓎ"))
				{
					this.borderStyle.Deserialize(tr, culture);
				}

				if (tr.NodeType == XmlNodeType.Element && tr.Name == StringDecoder.a("ᒵᓎᓏᓝᒽᓘᓙᒬᓘᓛᓗᓎᓛ"))
				{
					this.leftTopCorner.Deserialize(tr, culture);
				}

				if (tr.NodeType == XmlNodeType.Element && tr.Name == StringDecoder.a("ᒻᓒᓐᓑᓝᒽᓘᓙᒬᓘᓛᓗᓎᓛ"))
				{
					this.rightTopCorner.Deserialize(tr, culture);
				}

				if (tr.NodeType == XmlNodeType.Element && tr.Name == StringDecoder.a("ᒵᓎᓏᓝᒫᓘᓝᓝᓘᓖᒬᓘᓛᓗᓎᓛ"))
				{
					this.leftBottomCorner.Deserialize(tr, culture);
				}

				if (tr.NodeType == XmlNodeType.Element && tr.Name == StringDecoder.a("ᒻᓒᓐᓑᓝᒫᓘᓝᓝᓘᓖᒬᓘᓛᓗᓎᓛ"))
				{
					this.rightBottomCorner.Deserialize(tr, culture);
				}
			}
			while (tr.NodeType != XmlNodeType.EndElement || !(tr.Name == name));
		}
	}
}

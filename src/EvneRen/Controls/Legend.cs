/*
 * Implements a chart legend component that holds layout and style settings, builds legend entries
 * from a bound series' data or takes them from a manual list, and paints a header, icon-and-text
 * rows and column headers inside its bounds. Setters store the new value; where the entry list
 * depends on it they set rebuildLegendCollectionEntry and call UpdateLegendEntries, and they raise
 * PropertyChanged. Draw runs on each paint: it re-docks the legend to its chart area if asked,
 * paints the backplane, then calls PrepareHeader, PrepareEntries and PrepareColumnHeaders in that
 * order. The column headers use the text start x that PrepareEntries returns. Serialize and
 * Deserialize move the settings to and from XML, and a per-type property dictionary filters what
 * is written.
 */
namespace EvneRen.Controls
{
	using System;
	using System.ComponentModel;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Runtime.CompilerServices;
	using System.Windows.Forms;
	using System.Drawing;
	using System.Xml;
	using EvneRen.Serialization;
	using EvneRen.Collections;
	using EvneRen.Common;
	
	/// <summary>
	/// <para>Represents an object that displays a legend.</para>
	/// </summary>
	[ToolboxItem(false), ToolboxBitmap(typeof(Legend), "Legend.png")]
	public partial class Legend : Component, IChartDrawable, ChartElement, IXmlSerializable
	{
		/// <summary>
		/// ParseEntryFormat splits Data, EntryFormat and ColumnNames on this character. It is the
		/// same character as COLUMN_SEPARATOR, so the Data that LegendCollectionUpdate joins splits
		/// back into the same columns at draw time.
		/// </summary>
		private const char STRING_DIVIDER = ';';
		/// <summary>
		/// String form of the divider, used to join column values into one entry's Data string.
		/// </summary>
		private const string COLUMN_SEPARATOR = ";";
		/// <summary>
		/// Pixel inset used by the layout code: entries, column headers and separator lines keep
		/// this distance from the working area's edges and from the header.
		/// </summary>
		private const int MARGIN_ELEMENTS = 5;
		/// <summary>
		/// The Bounds setter ignores any rectangle whose width or height is at or below these
		/// limits. For example, a width of 10 is dropped and a width of 11 is accepted.
		/// </summary>
		private const int LEGEND_MIN_WIDTH = 10;
		private const int LEGEND_MIN_HEIGHT = 10;

		/// <summary>
		/// Shared templates built once in the static constructor. InitDefault clones the style
		/// templates so that each legend edits its own copy.
		/// </summary>
		private static TextStyle LEGEND_CAPTION_TEXT_STYLE_DEFAULT;
		private static TextStyle COLUMN_NAME_STYLE_DEFAULT;
		private static TextStyle ENTRY_TEXT_STYLE_DEFAULT;
		private static LineStyle LINE_STYLE_DEFAULT;
		private static ShadowStyle LEGEND_SHADOW_STYLE_DEFAULT;
		private static BackplaneStyle LEGEND_BACKPLANE_STYLE_DEFAULT;
		private static Margins LEGEND_MARGIN_DEFAULT;

		/// <summary>
		/// <para> Represents parent chart control </para>
		/// </summary>
		protected ChartControl	parent;

		/// <summary>
		/// <para>Represents name of legend</para>
		/// </summary>
		protected string name;

		/// <summary>
		/// <para>Represents bounds of the legendary </para>
		/// </summary>
		protected Rectangle bounds;

		/// <summary>
		/// <para>Represents Z-order of the legend element.</para>
		/// </summary>
		protected int zOrder;

		/// <summary>
		/// <para>Represents backplane settings.</para>
		/// </summary>
		protected BackplaneStyle backplaneStyle;

		/// <summary>
		/// <para>Represents whether the legend is docked(moves automatically) to
		/// ChartArea or not.</para>
		/// </summary>
		protected bool dockToChartArea;

		/// <summary>
		/// <para>Represents distance from the legend to the ChartArea.</para>
		/// </summary>
		protected int dockDistance;

		/// <summary>
		/// <para>Represents the corner of ChartArea the legend is docked to.</para>
		/// </summary>
		protected DockCorner dockCorner;

		/// <summary>
		/// <para>Represents the value indicating whether the header is
		/// displayed or not.</para>
		/// </summary>
		protected bool showHeader;

		/// <summary>
		/// <para>Represents the header text.</para>
		/// </summary>
		protected string headerText;

		/// <summary>
		/// <para>Represents the mode of the legendary.</para>
		/// </summary>
		protected LegendMode legendMode;

		/// <summary>
		/// <para>Represents the format of legends when the mode is DisplayDataPoints.</para>
		/// </summary>
		protected string entryFormat;

		/// <summary>
		/// <para>Represents the names of columns displayed in legend.</para>
		/// </summary>
		protected string columnNames;

		/// <summary>
		/// <para>Represents text style of the header caption.</para>
		/// </summary>
		protected TextStyle headerCaptionTextStyle;

		/// <summary>
		/// <para>Represents text style of Column names.</para>
		/// </summary>
		protected TextStyle columnNamesTextStyle;
	
		/// <summary>
		/// <para>Represents text style of the legend entry.</para>
		/// </summary>
		protected TextStyle legendEntryTextStyle;

		/// <summary>
		/// <para>Indicates the style of the icon border.</para>
		/// </summary>
		protected LineStyle iconBorderStyle;

		/// <summary>
		/// <para>Represents the legend's entry mode.</para>
		/// </summary>
		protected LegendEntryMode legendEntryMode;

		/// <summary>
		/// <para>Represents margins for legend elements.</para>
		/// </summary>
		protected Margins margins;

		/// <summary>
		/// <para>Represents row space of legends.</para>
		/// </summary>
		protected int rowSpace;

		/// <summary>
		/// <para>Represents columns space of legends.</para>
		/// </summary>
		protected int columnSpace;

		/// <summary>
		/// <para>Indicates width of each column of the legend.</para>
		/// </summary>
		protected int columnWidth;

		/// <summary>
		/// <para>Represents the line separating header style.</para>
		/// </summary>
		protected LineStyle separatorHeaderLineStyle;

		/// <summary>
		/// <para>Represents the legend entries collection (when the mode is manual)</para>
		/// </summary>
		protected LegendEntryCollection legendEntries;

		/// <summary>
		/// <para>Represents the legend entries collection connected with a series but not with
		/// ChartArea</para>
		/// </summary>
		protected LegendEntryCollection automaticLegendEntries;

		/// <summary>
		/// <para>Indicates the series which data points need to be displayed.</para>
		/// </summary>
		protected Series series;

		/// <summary>
		/// <para>Indicates the ChartArea which series need to be displayed.</para>
		/// </summary>
		protected ChartArea chartArea;

		/// <summary>
		/// <para>Indicates common shadow style.</para>
		/// </summary>
		protected ShadowStyle commonShadowStyle;

		/// <summary>
		/// <para>Indicates whether legend should draw a separator line between entries or not</para>
		/// </summary>
		protected bool drawEntriesSeparatorLine;

		/// <summary>
		/// <para>Indicates the line style that will separate the rows in legend</para>
		/// </summary>
		protected LineStyle separatorEntriesLineStyle ;

		/// <summary>
		/// <para>Represents whether LegendCollection entries need to be rebuilded or not.</para>
		/// </summary>
		protected bool rebuildLegendCollectionEntry;

		/// <summary>
		/// <para>Indicates whether the legend is visible or not.</para>
		/// </summary>
		protected bool visible;

		/// <summary>
		/// Backing delegate behind the PropertyChanged event. RaisePropertyChanged invokes it with
		/// this legend as sender.
		/// </summary>
		private EventHandler PropertyChangedEvent;

		/// <summary>
		/// <para>A standard "on property changed" event.</para>  
		/// </summary>
		public event EventHandler PropertyChanged 
		{
			// Synchronized makes the accessor lock the instance while the handler list is
			// combined, so two threads subscribing at once cannot lose a handler.
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add 
			{ 
				this.PropertyChangedEvent += value;
			}
        
			// Removal is serialized on the same lock as add.
			[MethodImpl(MethodImplOptions.Synchronized)] 
			remove 
			{ 
				this.PropertyChangedEvent -= value;
			}
		}
		
		/// <summary>
		/// <para>Infrastructure. Ctor</para>
		/// </summary>
		public Legend()
		{
            // All instance defaults come from InitDefault. That method relies on the static
            // templates, which the static constructor has already built by this point.
            InitDefault();
		}

		/// <summary>
		/// Sets the default values
		/// </summary>
		private void InitDefault()
		{
			// The template is cloned so that editing this legend's backplane does not change the
			// shared default or any other legend.
			this.backplaneStyle = (BackplaneStyle)LEGEND_BACKPLANE_STYLE_DEFAULT.Clone();
			this.dockDistance	= 5;
			this.dockCorner		= DockCorner.RightRightTop;
			this.showHeader		= true;
			this.headerText		= "Legend";
			this.legendMode		= LegendMode.DisplaySeries;
			this.entryFormat	= "String";
			this.columnNames	= "Column1";
			this.headerCaptionTextStyle = (TextStyle)LEGEND_CAPTION_TEXT_STYLE_DEFAULT.Clone();
			this.columnNamesTextStyle	= (TextStyle)COLUMN_NAME_STYLE_DEFAULT.Clone();
			this.legendEntryTextStyle	= (TextStyle)ENTRY_TEXT_STYLE_DEFAULT.Clone();
			this.iconBorderStyle		= (LineStyle)LINE_STYLE_DEFAULT.Clone();
			this.legendEntryMode		= LegendEntryMode.Fill;
			// Unlike the style fields, margins takes the shared default object as it is, without a
			// Clone call.
			this.margins				= LEGEND_MARGIN_DEFAULT;
			this.rowSpace				= 1;
			this.columnSpace			= 1;
			this.columnWidth			= 60;
			this.separatorHeaderLineStyle = (LineStyle)LINE_STYLE_DEFAULT.Clone();
            this.commonShadowStyle	= (ShadowStyle)LEGEND_SHADOW_STYLE_DEFAULT.Clone();
			this.separatorEntriesLineStyle = (LineStyle)LINE_STYLE_DEFAULT.Clone();
			this.visible				= true;
			// This initial rectangle goes straight into the field, so it bypasses the Bounds
			// minimum-size check and raises no event.
			this.bounds					= new Rectangle(100, 100, 150, 100);
			// Both collections start empty. legendEntries is filled by the user or by Deserialize,
			// and automaticLegendEntries is filled by LegendCollectionUpdate.
			this.legendEntries = new LegendEntryCollection();
			this.automaticLegendEntries = new LegendEntryCollection();

			// The backplane change handler is wired only when DetectDebugMode returns true. In any
			// other case, edits inside the default backplane do not raise this legend's
			// PropertyChanged.
			if (ChartControl.DetectDebugMode())
			{
				this.backplaneStyle.PropertyChanged += new EventHandler(this.LegendSubObjectChanged);
			}
		}

		/// <summary>
		/// <para>Represents the Series connected with the Legend.</para>
		/// </summary>
		[
		TypeConverter(typeof(ReferenceConverter)),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
		Category("Data source"),
		Description("Indicated the series which data points need to be displayed.")
		]
		public Series Series
		{
			get
			{
				return series;
			}
			set
			{
				// Assigning the series that is already bound does nothing, so no handler is added
				// twice and no rebuild runs.
				if (series == value) return;

				// Detach from the old series before replacing it. A new delegate over the same
				// target and method compares equal to the one added earlier, so -= removes that
				// one.
				if (ChartControl.DetectDebugMode() && series != null)
					series.PropertyChanged -= new EventHandler(this.LegendCollectionUpdate);
				
				series = value;
				
				// From here on, edits raised by the new series flag and rebuild the entries
				// through the LegendCollectionUpdate event handler.
				if (ChartControl.DetectDebugMode() && series != null)
					series.PropertyChanged += new EventHandler(this.LegendCollectionUpdate);
				
				// The flag is the guard LegendCollectionUpdate checks before regenerating entries.
				// It is set before UpdateLegendEntries runs so the new series is not skipped.
				this.rebuildLegendCollectionEntry = true;
				this.UpdateLegendEntries();
				
				// The event is raised last, after the entries reflect the new series.
				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// <para>Represents the ChartArea connected with the Legend.</para>
		/// </summary>
		[
		TypeConverter(typeof(ReferenceConverter)),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
		Category("Data source"),
		Description("Indicated the ChartArea which series need to be displayed.")
		]
		public ChartArea ChartArea
		{
			get
			{
				return chartArea;
			}
			set
			{
				// Same-object assignment returns early, so handlers are never attached twice to
				// one area.
				if (chartArea == value) return;

				// Handlers are only touched when the area has at least one series at the moment of
				// assignment. The same test guards attaching below, so an area assigned while it
				// was empty was never subscribed.
				if (ChartControl.DetectDebugMode() && chartArea != null && chartArea.Series != null && chartArea.Series.Count != 0)
				{
					// Removes the insert and remove handlers from the old area's series
					// collection, then removes each series' change handler, so the old area no
					// longer refreshes this legend.
					chartArea.Series.ItemInserted -= new SeriesCollection.CollectionChangeHandler(this.SeriesInInsertedToChartArea);
					chartArea.Series.ItemRemoved -= new SeriesCollection.CollectionChangeHandler(this.SeriesInRemovedFromChartArea);

					foreach(Series S in chartArea.Series)
					{
						if (S != null)
							S.PropertyChanged -= new EventHandler(this.SeriesInChartAreaChanged);
					}
				}
				
				chartArea = value;

				// Hooks insert and remove on the new area's series collection, and PropertyChanged
				// on every non-null series. Adding, removing or editing a series in the area then
				// reaches this legend.
				if (ChartControl.DetectDebugMode() && chartArea != null && chartArea.Series != null && chartArea.Series.Count != 0)
				{
					chartArea.Series.ItemInserted += new SeriesCollection.CollectionChangeHandler(this.SeriesInInsertedToChartArea);
					chartArea.Series.ItemRemoved += new SeriesCollection.CollectionChangeHandler(this.SeriesInRemovedFromChartArea);

					foreach(Series S in chartArea.Series)
					{
						if (S != null)
							S.PropertyChanged += new EventHandler(this.SeriesInChartAreaChanged);
					}
				}
				
				// Changing the area changes which series DisplaySeries mode lists, so the entries
				// are flagged and rebuilt.
				this.rebuildLegendCollectionEntry = true;
				this.UpdateLegendEntries();
				
				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// <para>Represents the name of the Legend.</para>
		/// </summary>
		public string LegendName
		{
			get
			{
				return name;
			}

			set
			{
				// The name is stored without raising PropertyChanged, unlike most other settings.
				name = value;
			}
		}

		/// <summary>
		/// <para>Indicates backplane style.</para>
		/// </summary>
		[
		DefaultValue(typeof(DefaultBackplaneStyle), "<InitString><item Name='Visible' Value='True'></item><item Name='FillStyle'><subitem Name='BeginColor' Value='127,175,239'></subitem><subitem Name='EndColor' Value='114, 90, 142, 218'></subitem><subitem Name='GradientStyle' Value='Vertical'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='White'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Gradient'></subitem></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item><item Name='BorderStyle'><subitem Name='Color' Value='114,129,148'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='LeftTopCorner' Value='Round; 5%'></item><item Name='RightTopCorner' Value='Round; 5%'></item><item Name='LeftBottomCorner' Value='Round; 5%'></item><item Name='RightBottomCorner' Value='Round; 5%'></item></InitString>"),
		Category("Appearance"),
		Description("Indicated the background settings of the legend.")
		]
		public BackplaneStyle BackplaneStyle
		{
			get
			{
				return backplaneStyle;
			}
			set
			{
				// This setter has no equality check, so assigning the same style still raises
				// PropertyChanged. The debug-mode handler is moved from the old style to the new
				// one around the assignment.
				if (backplaneStyle != null && ChartControl.DetectDebugMode())
				{
					this.backplaneStyle.PropertyChanged -= new EventHandler(this.LegendSubObjectChanged);
				}

				backplaneStyle = value;

				// The event is raised before the handler is attached to the new style, so the new
				// style's own change events reach the legend only after this call.
				this.RaisePropertyChanged();

				if (backplaneStyle != null && ChartControl.DetectDebugMode())
				{
					this.backplaneStyle.PropertyChanged += new EventHandler(this.LegendSubObjectChanged);
				}
			}
		}

		/// <summary>
		/// <para>Indicates whether the legend is bound to the ChartArea or not.</para>
		/// </summary>
		[
		DefaultValue(false),
		Category("Layout"),
		Description("Indicated whether binding to ChartArea or not.")
		]
		public bool DockToChartArea
		{
			get
			{
				return dockToChartArea;
			}
			set
			{
				// Layout setters like this one return early on an unchanged value, so
				// PropertyChanged fires only on a real change. A docking change takes effect at
				// the next Draw, when SetPosition runs.
				if (dockToChartArea == value) return;

				dockToChartArea = value;
				this.RaisePropertyChanged();
			}
		}


		/// <summary>
		/// <para>Indicates the dock distance between ChartArea and Legend.</para>
		/// </summary>
		[
		DefaultValue(5),
		Category("Layout"),
		Description("Indicated the dock distance between ChartArea and Legend.")
		]
		public int DockDistance
		{
			get
			{
				return dockDistance;
			}
			set
			{
				if (dockDistance == value) return;

				dockDistance = value;
				this.RaisePropertyChanged();
			}
		}


		/// <summary>
		/// <para>Indicates corner of the ChartArea the Legend will be docked to.</para>
		/// </summary>
		[
		DefaultValue(DockCorner.RightRightTop),
		Category("Layout"),
		Description("Indicated the dock corner.")
		]
		public DockCorner DockCorner
		{
			get
			{
				return dockCorner;
			}
			set
			{
				if (dockCorner == value) return;

				dockCorner = value;
				this.RaisePropertyChanged();
			}
		}


		/// <summary>
		/// <para>Indicates whether the header of legend is displayed or not</para>
		/// </summary>
		[
		DefaultValue(true),
		Category("Header"),
		Description("Indicated whether to display a header.")
		]
		public bool ShowHeader
		{
			get
			{
				return showHeader;
			}
			set
			{
				if (showHeader == value) return;

				showHeader = value;
				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// <para>Indicates whether the control is visible at runtime or not.</para>
		/// </summary>
		[
		Category("Layout"),
		DefaultValue(true),
		Description("Determines whether the control is visible or hidden.")
		]
		public bool Visible
		{
			get
			{
				return visible;
			}
			set
			{
				if (visible == value) return;

				visible = value;
				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// <para>Indicates the legend mode.</para>
		/// </summary>
		[
		DefaultValue(LegendMode.DisplaySeries),
		Category("Data source"),
		Description("Indicated the mode to fill in the legend with data.")
		]
		public LegendMode LegendMode
		{
			get
			{
				return legendMode;
			}
			set
			{
				if (legendMode == value) return;
				// The mode decides which collection is drawn (legendEntries for Manual,
				// automaticLegendEntries otherwise) and whether LegendCollectionUpdate builds
				// anything, so the entries are flagged for rebuild.
				this.legendMode = value;

				this.rebuildLegendCollectionEntry = true;
				
				this.UpdateLegendEntries();

				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// <para>Indicates header's text.</para>
		/// </summary>
		[
		DefaultValue("Legend"),
		Category("Header"),
		Description("Indicated the text of the legend's header.")
		]
		public string HeaderText
		{
			get
			{
				return headerText;
			}
			set
			{
				// The header text is read again at every Draw, so it needs no rebuild. An empty
				// string hides the header even when ShowHeader is true.
				if (headerText == value) return;

				headerText = value;
				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// <para>Indicates the style of icon's border</para>
		/// </summary>
		[
		DefaultValue(typeof(DefaultLineStyle), "<InitString><item Name='Color' Value='114,129,148'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>"),
		Category("Rows"),
		Description("Indicated the style of icon's border.")
		]
		public LineStyle IconBorderStyle 
		{
			get
			{
				return iconBorderStyle;
			}
			set
			{
				// Style setters compare references. Assigning the same object raises nothing, and
				// edits made inside a style object raise nothing here either, because only the
				// backplane is subscribed to.
				if (iconBorderStyle == value) return;
				iconBorderStyle = value;

				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// <para>Indicates the common shadow style for all elements of legend.</para>
		/// </summary>
		[
		DefaultValue(typeof(DefaultShadowStyle), "<InitString><item Name='ShadowType' Value='None'></item><item Name='Scale' Value='100'></item><item Name='Offset' Value='2,2'></item><item Name='Color' Value='Gray'></item></InitString>"),
		Category("Appearance"),
		Description("Determines shadow style for all elements of the legend.")
		]
		public ShadowStyle CommonShadowStyle 
		{
			get
			{
				return commonShadowStyle;
			}
			set
			{
				if (commonShadowStyle == value) return;
				commonShadowStyle = value;

				this.RaisePropertyChanged();
			}
		}


		/// <summary>
		/// <para>Indicates format of legend entries when the mode is "Data point" mode.</para>
		/// </summary>
		[
		DefaultValue("xValue"),
		Category("Data source"),
		Description("Indicated the format that is used for data processing and output in the mode when data points are displayed. Each next value is separated from the previous one with a semicolon (;)")
		]
		public string EntryFormat
		{
			get
			{
				return entryFormat;
			}
			set
			{
				if (entryFormat == value) return;

				// The format lists which series fields become columns, so changing it rebuilds the
				// entries.
				entryFormat = value;
				
				this.rebuildLegendCollectionEntry = true;
				this.UpdateLegendEntries();

				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// <para>Indicates Column's names in legend.</para>
		/// </summary>
		[
		DefaultValue("Column1"),
		Category("Columns"),
		Description("Indicated the header's names for columns of the legend. Each next value is separated from the previous one with a semicolon (;).")
		]
		public string ColumnNames
		{
			get
			{
				return columnNames;
			}
			set
			{
				if (columnNames == value) return;

				// Column names only affect painting. They are split on ';' at draw time, so no
				// rebuild is needed.
				columnNames = value;
				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// <para>Indicates legend's entry mode.</para>
		/// </summary>
		[
		DefaultValue(LegendEntryMode.Fill),
		Category("Data source"),
		Description("Indicated the mode of icons type displayed on the legend.")
		]
		public LegendEntryMode LegendEntryMode 
		{
			get
			{
				return legendEntryMode;
			}
			set
			{
				if (legendEntryMode == value) return;
				legendEntryMode = value;

				// Refresh flags and regenerates the entry list before PropertyChanged is raised,
				// so listeners see entries built after the change.
				Refresh();
				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// <para>Indicates text style of header caption.</para>
		/// </summary>
		[
		DefaultValue(typeof(DefaultTextStyle), "<InitString><item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='White'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='BorderStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='Font' Value='Arial; 13pt;style=Bold'></item><item Name='Orientation' Value='0'></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item><item Name='DrawBorder' Value='False'></item></InitString>"),
		Category("Header"),
		Description("Indicated the style of the legend's header.")
		]
		public TextStyle HeaderCaptionTextStyle 
		{
			get
			{
				return headerCaptionTextStyle;
			}
			set
			{
				if (headerCaptionTextStyle == value) return;
				headerCaptionTextStyle = value;

				this.RaisePropertyChanged();
			}
		}
		
		/// <summary>
		/// <para>Indicates text style of column names.</para>
		/// </summary>
		[
		DefaultValue(typeof(DefaultTextStyle), "<InitString><item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='White'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='BorderStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='Font' Value='Arial; 9pt;style=Bold'></item><item Name='Orientation' Value='0'></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item><item Name='DrawBorder' Value='False'></item></InitString>"),
		Category("Columns"),
		Description("Indicated the text style of column's names.")
		]
		public TextStyle ColumnNamesTextStyle 
		{
			get
			{
				return columnNamesTextStyle;
			}
			set
			{
				if (columnNamesTextStyle == value) return;
				columnNamesTextStyle = value;

				this.RaisePropertyChanged();
			}
		}
		
		/// <summary>
		/// <para>Indicates text style of legend entry.</para>
		/// </summary>
		[
		DefaultValue(typeof(DefaultTextStyle), "<InitString><item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='White'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='BorderStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='Font' Value='Arial; 9pt;style=Bold'></item><item Name='Orientation' Value='0'></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item><item Name='DrawBorder' Value='False'></item></InitString>"),
		Category("Rows"),
		Description("Indicated the text style of the legend's entries.")
		]
		public TextStyle LegendEntryTextStyle
		{
			get
			{
				return legendEntryTextStyle;
			}
			set
			{
				if (legendEntryTextStyle == value) return;
				legendEntryTextStyle = value;

				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// <para>Indicates Margins of the legend.</para>
		/// </summary>
		[
		DefaultValue(typeof(Margins), "5;5;5;5"),
		Category("Layout"),
		Description("Indicated the Margins of the legend.")
		]
		public Margins Margins	
		{
			get
			{
				return margins;
			}
			set
			{
				if (margins == value) return;
				margins = value;

				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// <para>Indicates distance between rows in pixels.</para>
		/// </summary>
		[
		DefaultValue(1),
		Category("Rows"),
		Description("Indicated the distance between rows of legend in pixels.")
		]
		public int RowSpace 
		{
			get
			{
				return rowSpace;
			}
			set
			{
				// A negative spacing is ignored silently and the old value is kept.
				if (value < 0 || rowSpace == value) return;
				rowSpace = value;

				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// <para>Indicates distance between columns in pixels.</para>
		/// </summary>
		[
		DefaultValue(1),
		Category("Columns"),
		Description("Indicated the distance between columns in pixels.")
		]
		public int ColumnSpace
		{
			get
			{
				return columnSpace;
			}
			set
			{
				// Same rule as RowSpace: negative values are ignored.
				if (value < 0 || columnSpace == value) return;
				columnSpace = value;

				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// <para>Indicates width of each column of the legend in pixels.</para>
		/// </summary>
		[
		DefaultValue(60),
		Category("Columns"),
		Description("Indicated the width of columns of the legend in pixels.")
		]
		public int ColumnWidth 
		{
			get
			{
				return columnWidth;
			}
			set
			{
				// A width of zero or less is ignored and the old value is kept. Every column
				// position is a multiple of this width.
				if (value <= 0 || columnWidth == value) return;
				columnWidth = value;

				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// <para>Indicates the style of the line separating header.</para>
		/// </summary>
		[
		DefaultValue(typeof(DefaultLineStyle), "<InitString><item Name='Color' Value='114,129,148'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>"),
		Category("Header"),
		Description("Indicated the style of the line separating the header.")
		]
		public LineStyle SeparatorHeaderLineStyle 
		{
			get
			{
				return separatorHeaderLineStyle;
			}
			set
			{
				if (separatorHeaderLineStyle == value) return;
				separatorHeaderLineStyle = value;
				
				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// <para>Indicates whether a legend should draw the line that will separate the rows in legend</para>
		/// </summary>
		[
		DefaultValue(false),
		Category("Rows"),
		Description("Indicated whether the line separating rows should be displayed.")
		]
		public bool DrawEntriesSeparatorLine
		{
			get
			{
				return drawEntriesSeparatorLine;
			}
			set
			{
				if (drawEntriesSeparatorLine == value) return;
				drawEntriesSeparatorLine = value;

				// Only entries already in the automatic list are updated. Manual entries keep
				// their own DrawSeparatorLine, and automatic entries built later copy this field
				// in LegendCollectionUpdate.
				for (int i = 0, count = automaticLegendEntries.Count; i < count; i++)
				{
					automaticLegendEntries[i].DrawSeparatorLine = value;
				}

				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// <para>Indicates the line style that will separate the rows in legend</para>
		/// </summary>
		[
		DefaultValue(typeof(DefaultLineStyle), "<InitString><item Name='Color' Value='114,129,148'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>"),
		Category("Rows"),
		Description("Indicated the style of the lines separating each legend's row.")
		]
		public LineStyle SeparatorEntriesLineStyle 
		{
			get
			{
				return separatorEntriesLineStyle;
			}
			set
			{
				if (separatorEntriesLineStyle == value) return;
				separatorEntriesLineStyle = value;

				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// <para>Indicates the collection of legend entries (when the mode is manual)</para>
		/// </summary>
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Category("Data source"),
		Description("Indicated the collection of legend entries. It is used only in the manual mode of entries display when LegendMode is set to Manual.")
		]
		public LegendEntryCollection LegendEntries 
		{
			get
			{
				return legendEntries;
			}
			set
			{
				// A new manual list is accepted only in Manual mode and only if it is a different
				// object. Any other assignment is dropped without an event.
				if (legendEntries == value) return;
				if (legendMode != LegendMode.Manual) return;

				legendEntries = value;

				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// <para>Refresh the view of the legend</para>
		/// </summary>
		public void Refresh()
		{
			// Sets the rebuild flag itself, so the entries are regenerated even when no setter has
			// flagged them.
			rebuildLegendCollectionEntry = true;
			this.UpdateLegendEntries();
		}		

		/// <summary>
		/// <para>Positions legend in accordance to DockToChartArea mode.</para>
		/// </summary>
		private void SetPosition()
		{
			// Docking recomputes bounds.X and bounds.Y from the area's bounds on every call and
			// keeps the legend's own width and height. With docking off or no area, bounds stay as
			// last set. Example for RightRightTop: area (0,0,400,300), width 150 and dockDistance
			// 5 give X = 405, Y = 0.
			if (dockToChartArea && chartArea != null)
			{
				switch(dockCorner)
				{
					case DockCorner.LeftLeftTop:			//горизонтально
						// Left of the area: the legend's width is subtracted along with the
						// distance, so its right edge ends dockDistance pixels before the area's
						// left edge.
						bounds.X = chartArea.Bounds.Left - bounds.Width - dockDistance;
						bounds.Y = chartArea.Bounds.Top;
						break;

					case DockCorner.LeftTopTop:				//вертикально
						bounds.X = chartArea.Bounds.Left;
						// Above the area: the legend's height is subtracted so its bottom edge
						// ends dockDistance pixels above the area's top.
						bounds.Y = chartArea.Bounds.Top - bounds.Height - dockDistance;
						break;

					case DockCorner.RightTopTop:				//вертикально
						// The right edges of the legend and the area line up.
						bounds.X = chartArea.Bounds.Right - bounds.Width;
						bounds.Y = chartArea.Bounds.Top - bounds.Height - dockDistance;
						break;

					case DockCorner.RightRightTop:			//горизонтально
						bounds.X = chartArea.Bounds.Right + dockDistance;
						bounds.Y = chartArea.Bounds.Top;
						break;

					case DockCorner.RightRightBottom:		//горизонтально
						bounds.X = chartArea.Bounds.Right + dockDistance;
						// The bottom edges of the legend and the area line up.
						bounds.Y = chartArea.Bounds.Bottom - bounds.Height;
						break;

					case DockCorner.RightBottomBottom:		//вертикально
						bounds.X = chartArea.Bounds.Right - bounds.Width;
						// Below the area, dockDistance pixels under its bottom edge.
						bounds.Y = chartArea.Bounds.Bottom + dockDistance;
						break;

					case DockCorner.LeftBottomBottom:		//вертикально
						bounds.X = chartArea.Bounds.Left;
						bounds.Y = chartArea.Bounds.Bottom + dockDistance;
						break;

					case DockCorner.LeftLeftBottom:			//горизонтально
						bounds.X = chartArea.Bounds.Left - bounds.Width - dockDistance;
						bounds.Y = chartArea.Bounds.Bottom - bounds.Height;
						break;
				}
			}
		}

		/// <summary>
		/// <para>Refresh legend collection, so that it would contain right number of entries.</para>
		/// </summary>
		private void LegendCollectionUpdate()
		{
			// Only DisplayDataPoints mode builds entries here. In every other mode this method
			// leaves both collections as they are.
			if (legendMode == LegendMode.DisplayDataPoints)
			{
				if (series == null)
				{
					// With no series bound, the automatic entries are emptied, so Draw shows no
					// rows.
					this.automaticLegendEntries.Clear();
					return;
				}

				if (rebuildLegendCollectionEntry)
				{
					// The flag is cleared before building, so later calls do nothing until a
					// setter, Refresh or an event handler sets it again.
					this.rebuildLegendCollectionEntry = false;

					// Line is the fallback when the series casts to none of the listed subclasses.
					SeriesType seriesType = SeriesType.Line;

					Marker marker;
					FillStyle iconFillStyle;
					LegendEntry newLegent;
					
					LineSeries	lineSeries = series as LineSeries;
					StockSeries stockSeries = series as StockSeries;
					KagiSeries	kagiSeries = series as KagiSeries;
					PFSeries	pfSeries = series as PFSeries;
					TLBSeries	tlbSeries = series as TLBSeries;

					//detecting series type
					if (lineSeries != null) seriesType = SeriesType.Line;
					// The checks run in order and a later match overwrites an earlier one. A
					// series that casts to more than one of these types therefore ends up with the
					// last one listed.
					if (stockSeries != null) seriesType = SeriesType.Stock;
					if (kagiSeries != null) seriesType = SeriesType.Kagi;
					if (pfSeries != null) seriesType = SeriesType.PF;
					if (tlbSeries != null) seriesType = SeriesType.TLB;

					// fieldNames are the names the series reports as valid. fieldToUse are the
					// ';'-separated names from entryFormat, and each is compared after trimming.
					string[] fieldNames = series.GetValidDataNames();
					string[] fieldToUse = this.ParseEntryFormat(entryFormat);

					//checking whether field that was writen in the entryFormat string belongs to avaliable field names
			
					//fields that don't match any field name are marked as unused
					int used = 0;
					// Each requested name is searched for among the valid names. A name still
					// unmatched after the last valid name is set to null, and each match
					// increments used. Example: 'xValue; foo' against {xValue, yValue} gives
					// fieldToUse ['xValue', null] and used = 1.
					for (int i = 0; i < fieldToUse.Length; i++)
					{
						for (int j = 0; j < fieldNames.Length; j++)
						{
							if (fieldToUse[i].Trim() != fieldNames[j])
							{
								if (j+1 == fieldNames.Length)
									fieldToUse[i] = null;
							}
							else
							{
								used++;
								break;
							}
						}
					}

					//collecting the data of the used fields and adding a legend entry for every point
					Array Field;
					// DataField is a flat list holding every kept field's values, one field after
					// another.
					System.Collections.ArrayList DataField = new System.Collections.ArrayList();
					int DataCount = 0;
						
					// The arrays of the kept fields are appended in format order. DataCount takes
					// the length of the last non-empty one. Example: xValue [1,2,3] then yValue
					// [4,5,6] give DataField [1,2,3,4,5,6] and DataCount 3.
					for (int k = 0; k < fieldToUse.Length; k++)
					{
						if (fieldToUse[k] != null)
						{
							Field = series.GetData(fieldToUse[k].Trim());

							// A field that returns null or no values adds nothing and leaves
							// DataCount as it was.
							if (Field != null && Field.Length > 0)
							{
								DataField.AddRange(Field);
								DataCount = Field.Length;
							}
						}
					}

					// One entry is created per data index. The index i is also passed to
					// ChooseColor, so each point's icon is chosen for that point.
					for (uint i = 0; i < DataCount; i++)
					{
						newLegent = new LegendEntry();

						// The legend-wide separator flag and style are copied onto each entry,
						// because PrepareEntries reads them from the entry.
						newLegent.DrawSeparatorLine = drawEntriesSeparatorLine;
						newLegent.SeparatorLineStyle = separatorEntriesLineStyle;

						// ChooseColor returns the entry mode and fills marker and iconFillStyle
						// through out parameters. Only the value that matches the returned mode is
						// stored on the entry.
						newLegent.EntryMode = this.ChooseColor(seriesType, series, out marker, out iconFillStyle, i);

						if (newLegent.EntryMode == LegendEntryMode.Fill)
							newLegent.IconFillStyle = iconFillStyle;

						if (newLegent.EntryMode == LegendEntryMode.Marker)
							newLegent.Marker  = marker;
			
						// Column j of entry i is DataField[i + j*DataCount], and the columns are
						// joined with ';' but not after the last one. In the example above, entry
						// 1 gets '2;5'.
						for (int j = 0; j < used; j++)
						{
							newLegent.Data += DataField[(int)(i + j * DataCount)];

							if (j + 1 != used)
								newLegent.Data += COLUMN_SEPARATOR;
						}

						if (legendMode == LegendMode.Manual)
							legendEntries.Add(newLegent);
						else
							automaticLegendEntries.Add(newLegent);
					}
				}
			}
		}

		/// <summary>
		/// <para>Calculates rectangle for header.</para>
		/// </summary>
		/// <param name="g"></param>
		/// <param name="pm"></param>
		/// <param name="workingArea"></param>
		/// <param name="headerRect"></param>
		/// <param name="headerExist"></param>
		private void PrepareHeader(System.Drawing.Graphics g, PaintManager pm, RectangleF workingArea, out RectangleF headerRect, out bool headerExist)
		{
			// The defaults mean 'no header': a 1x1 placeholder rectangle and headerExist false.
			// The later layout then starts from the working area's top.
			headerRect = new RectangleF(0, 0, 1, 1);
			headerExist = false;
						
			// A header is drawn only when it is enabled and its text is not empty.
			if (showHeader && headerText != String.Empty)
			{
				SizeF sizeF = g.MeasureString(headerText, headerCaptionTextStyle.Font);

				// The measured caption must fit inside the legend's bounds after the margins are
				// removed, or the header is skipped entirely rather than clipped. Example: a
				// 60-pixel-wide caption with 5-pixel side margins needs a bounds width above 70.
				if (bounds.Width > sizeF.Width + margins.LeftMargin + margins.RightMargin &&
					bounds.Height > sizeF.Height + margins.TopMargin + margins.BottomMargin)
				{
					// The header spans the full working area width at the caption's measured
					// height. The text is centered and painted right here, so this method draws as
					// well as measures.
					headerRect = new RectangleF(workingArea.X, workingArea.Y, 
						workingArea.Width, sizeF.Height);

					StringFormat strFormat = new StringFormat();
					strFormat.Alignment = StringAlignment.Center;
					
					pm.DrawTextRectangle(headerCaptionTextStyle, 
										 headerText, 
										 headerRect,
										 strFormat);
					// Set only after painting, so callers reserve header space only when a caption
					// was actually drawn.
					headerExist = true;
				}
			}
		}

		/// <summary>
		/// <para>Returns position from which the drawing of the columnHeaders begins.</para>
		/// </summary>
		/// <param name="workingArea"></param>
		/// <param name="headerRect"></param>
		/// <param name="headerExist"></param>
		/// <returns></returns>
		private PointF GetCoordinatesForDrawingEntriesAnsColumnHeader(System.Drawing.Graphics g, RectangleF workingArea, RectangleF headerRect, bool headerExist)
		{
			PointF startedPoint;

			// The x coordinate starts MARGIN_ELEMENTS pixels in from the left. The y coordinate
			// starts 5 pixels above the header's bottom when a header was drawn, and otherwise 5
			// pixels below the working area's top.
			if (headerExist)
			{
				startedPoint = new PointF(workingArea.X + MARGIN_ELEMENTS, headerRect.Bottom - MARGIN_ELEMENTS);
			}
			else
			{
				startedPoint = new PointF(workingArea.X + MARGIN_ELEMENTS, workingArea.Top + MARGIN_ELEMENTS);
			}

			// Room for the column-name row is reserved using the height of the first name only,
			// measured in the column-name font. The other names are not measured.
			if (columnNames != null && columnNames != String.Empty)
			{
				string[] headerColName = this.ParseEntryFormat(columnNames);
				SizeF BiggestColumnNamesSize = g.MeasureString(headerColName[0], columnNamesTextStyle.Font);

				startedPoint.Y += BiggestColumnNamesSize.Height;
			}

			return startedPoint;
		}

		/// <summary>
		/// <para>Draws the legend entries.</para>
		/// </summary>
		/// <param name="g"></param>
		/// <param name="pm"></param>
		/// <param name="workingArea"></param>
		/// <param name="headerRect"></param>
		/// <param name="headerExist"></param>
		/// <param name="separatorLineY"></param>
		private void PrepareEntries(System.Drawing.Graphics g, PaintManager pm, RectangleF workingArea, RectangleF headerRect, bool headerExist, out float separatorLineY)
		{
				// Manual mode draws the user's list and every other mode draws the built list.
				// Draw chooses the collection with the same test.
				LegendEntryCollection kindOfLegendEntryCollection = null;

			 if (legendMode == LegendMode.Manual)
			 {
				kindOfLegendEntryCollection = legendEntries;
			 }
			 else
			 {
				kindOfLegendEntryCollection = automaticLegendEntries;
			 }

			// Stays 0 when there is no collection to draw.
			separatorLineY = 0;

			if (kindOfLegendEntryCollection != null)
			{
				SizeF BiggestLegendEntrySize;
				// The row height H comes from the first entry's text, or from a sample string when
				// the list is empty. Every row uses this one height.
				if (kindOfLegendEntryCollection.Count > 0)
					BiggestLegendEntrySize = g.MeasureString(kindOfLegendEntryCollection[0].Data, legendEntryTextStyle.Font);
				else
					BiggestLegendEntrySize = g.MeasureString("WSmith", legendEntryTextStyle.Font);

				PointF startedPoint = this.GetCoordinatesForDrawingEntriesAnsColumnHeader(g, workingArea, headerRect, headerExist);
				// Entries begin 10 pixels plus one row space below the column-name row.
				startedPoint.Y += 10 + rowSpace;

				PointF drawedPoint = startedPoint;
				// The icon is H/2 tall and twice that wide, placed H/4 below the row top. Example:
				// H = 16 gives a 16x8 icon that starts 4 pixels below the row top.
				RectangleF iconRectangle = new RectangleF(new PointF(drawedPoint.X, drawedPoint.Y + BiggestLegendEntrySize.Height/4), new SizeF((BiggestLegendEntrySize.Height - BiggestLegendEntrySize.Height/2) * 2, BiggestLegendEntrySize.Height - BiggestLegendEntrySize.Height/2)); 
				int currRow = 0;

			
				StringFormat drawFormat = new StringFormat();
				// Text that overflows a column is cut at a word boundary and ends with an
				// ellipsis.
				drawFormat.Trimming = StringTrimming.EllipsisWord;
				
				foreach(LegendEntry legendEntry in kindOfLegendEntryCollection)
				{
					// Entries with empty Data are skipped and do not advance currRow, so no blank
					// row appears.
					if(legendEntry.Data != String.Empty)
					{
						if (legendEntry.EntryMode == LegendEntryMode.Marker)
						{
							// In marker mode drawedPoint is the marker's center: half a row below
							// the row top and half an icon width in from the left. Rows step down
							// by H + rowSpace.
							drawedPoint.Y = startedPoint.Y + BiggestLegendEntrySize.Height/2 + currRow * (BiggestLegendEntrySize.Height + rowSpace);
							drawedPoint.X = startedPoint.X + iconRectangle.Width/2;

							if(legendEntry.Marker != null && legendEntry.Marker.MarkerType != MarkerType.None)
							{
								// The marker is drawn only if its right and bottom halves stay
								// inside the working area.
								if(workingArea.Right > drawedPoint.X + legendEntry.Marker.Size.Width/2f && workingArea.Bottom > drawedPoint.Y + legendEntry.Marker.Size.Height/2f)
									legendEntry.Marker.Draw(drawedPoint, pm, true);
							}

							// The entry's Data is split back into its column values.
							string[] SeparatedData = this.ParseEntryFormat(legendEntry.Data);

							for(int j = 0; j < SeparatedData.Length; j++)
							{
								// Column j starts at the icon's right edge + 5 + j*(columnSpace +
								// columnWidth) and is drawn only if its right end fits. The first
								// column that does not fit ends the row. Example: icon right 30,
								// width 60, space 1: column 0 spans 35 to 95 and needs the working
								// area's right edge above 96.
								if (workingArea.Right > iconRectangle.Right + 5 + (j+1) * columnSpace + (j+1) * columnWidth && workingArea.Bottom > drawedPoint.Y + BiggestLegendEntrySize.Height/2)
									pm.DrawTextRectangle(legendEntryTextStyle, SeparatedData[j], new RectangleF(iconRectangle.Right + 5 + j * columnSpace + j * columnWidth, drawedPoint.Y - BiggestLegendEntrySize.Height/2, columnWidth, BiggestLegendEntrySize.Height), drawFormat);
								else
									break;
							}

							// The separator sits half a row space below the row's bottom,
							// truncated to a whole pixel. It spans the working area minus
							// MARGIN_ELEMENTS on each side and is drawn only if it stays inside.
							if (legendEntry.DrawSeparatorLine && workingArea.Bottom > drawedPoint.Y + BiggestLegendEntrySize.Height/2 + rowSpace/2f)
								pm.DrawLine(new PointF(workingArea.Location.X + MARGIN_ELEMENTS, (int)(drawedPoint.Y + BiggestLegendEntrySize.Height/2 + rowSpace/2f)), new PointF(workingArea.Right - MARGIN_ELEMENTS, (int)(drawedPoint.Y + BiggestLegendEntrySize.Height/2 + rowSpace/2f)), legendEntry.SeparatorLineStyle, this.commonShadowStyle);
						}
						//Type is Fill or None
						else
						{
							// In Fill or None mode drawedPoint is the icon's top-left corner, a
							// quarter row below the row top. The text rectangles are placed a
							// quarter row higher, back at the row top.
							drawedPoint.Y = startedPoint.Y + BiggestLegendEntrySize.Height/4 + currRow * (BiggestLegendEntrySize.Height + rowSpace);
							drawedPoint.X = iconRectangle.X;
							iconRectangle.Location = drawedPoint;

							// Only Fill draws an icon, and only if the whole icon fits. None
							// leaves the icon area blank but the text is still indented past it.
							if (legendEntry.EntryMode == LegendEntryMode.Fill)
							{
								if (workingArea.Right > iconRectangle.Right && workingArea.Bottom > iconRectangle.Bottom)
									pm.DrawRectangle(legendEntry.IconFillStyle, iconBorderStyle, iconRectangle, commonShadowStyle);
							}

							string[] SeparatedData = this.ParseEntryFormat(legendEntry.Data);

							for(int j = 0; j < SeparatedData.Length; j++)
							{
								if (workingArea.Right > iconRectangle.Right + 5 + (j+1) * columnSpace + (j+1) * columnWidth && workingArea.Bottom > drawedPoint.Y + BiggestLegendEntrySize.Height/2)
									pm.DrawTextRectangle(legendEntryTextStyle, SeparatedData[j], new RectangleF(iconRectangle.Right + 5 + j * columnSpace + j * columnWidth, drawedPoint.Y - BiggestLegendEntrySize.Height/4, columnWidth, BiggestLegendEntrySize.Height), drawFormat);
								else
									break;
							}

							// The row's bottom is y - H/4 + H, and the separator goes half a row
							// space below that, the same rule as in marker mode.
							if (legendEntry.DrawSeparatorLine && workingArea.Bottom > drawedPoint.Y + BiggestLegendEntrySize.Height - BiggestLegendEntrySize.Height/4 + rowSpace/2f)
								pm.DrawLine(new PointF(workingArea.Location.X + MARGIN_ELEMENTS, (int)(drawedPoint.Y + BiggestLegendEntrySize.Height - BiggestLegendEntrySize.Height/4 + rowSpace/2f)), new PointF(workingArea.Right - MARGIN_ELEMENTS, (int)(drawedPoint.Y + BiggestLegendEntrySize.Height - BiggestLegendEntrySize.Height/4 + rowSpace/2f)), legendEntry.SeparatorLineStyle, this.commonShadowStyle);
						}

						// Counts only drawn rows, so skipped empty entries leave no gap.
						currRow++;
					}
				}
			
				// separatorLineY receives an x coordinate, the left edge of text column 0
				// (iconRectangle.Right + 5). PrepareColumnHeaders uses it so headers line up over
				// the entry text.
				separatorLineY = iconRectangle.Right + 5;
			}
		}

		/// <summary>
		/// <para>Draws the column headers and the line under them.</para>
		/// </summary>
		/// <param name="g"></param>
		/// <param name="pm"></param>
		/// <param name="workingArea"></param>
		/// <param name="headerRect"></param>
		/// <param name="headerExist"></param>
		///	<param name="separatorLineX"></param>
		private void PrepareColumnHeaders(System.Drawing.Graphics g, PaintManager pm, RectangleF workingArea, RectangleF headerRect, bool headerExist, float separatorLineX)
		{
			// Nothing is drawn when no column names are set.
			if (columnNames != null && columnNames != String.Empty)
			{
				string[] headerColName = this.ParseEntryFormat(columnNames);
				if (headerColName.Length == 0) return;

				// The height of the first name sets the header row height, as in
				// GetCoordinatesForDrawingEntriesAnsColumnHeader, so headers and entries agree on
				// where the rows start.
				SizeF BiggestColumnNamesSize = g.MeasureString(headerColName[0], columnNamesTextStyle.Font);

				PointF startedPoint;

				if (headerExist)
				{
					// The vertical start is computed the same way as for entries, but the x
					// coordinate is the text start passed in rather than the working area's left
					// edge.
					startedPoint = new PointF(separatorLineX, headerRect.Bottom - MARGIN_ELEMENTS);
				}
				else
				{
					startedPoint = new PointF(separatorLineX, workingArea.Top + MARGIN_ELEMENTS);
				}
					
				StringFormat drawFormat = new StringFormat();
				drawFormat.Trimming = StringTrimming.EllipsisWord;

				for(int i = 0; i < headerColName.Length ; i++)
				{
					// Header i uses the same x and width as entry column i, and drawing stops at
					// the first header that does not fit horizontally or vertically. Each header
					// is drawn MARGIN_ELEMENTS pixels below the start point.
					if (workingArea.Right > separatorLineX + i * columnSpace + (i+1) * columnWidth && workingArea.Bottom > startedPoint.Y + BiggestColumnNamesSize.Height + MARGIN_ELEMENTS)
						pm.DrawTextRectangle(columnNamesTextStyle, headerColName[i], new RectangleF(separatorLineX + i * columnSpace + i * columnWidth, startedPoint.Y + MARGIN_ELEMENTS, columnWidth, BiggestColumnNamesSize.Height), drawFormat);
					else
						break;
				}

				// The underline runs below the header text from the text start to the right
				// margin. It is drawn only if more than 10 pixels of width remain.
				if (headerColName.Length != 0 && workingArea.Right > separatorLineX + 10 && workingArea.Bottom > startedPoint.Y + BiggestColumnNamesSize.Height + MARGIN_ELEMENTS)
					pm.DrawLine(new PointF(separatorLineX, (int)(startedPoint.Y + BiggestColumnNamesSize.Height + MARGIN_ELEMENTS)), new PointF(workingArea.Right - MARGIN_ELEMENTS, (int)(startedPoint.Y + BiggestColumnNamesSize.Height + MARGIN_ELEMENTS)), separatorHeaderLineStyle, this.commonShadowStyle);
			}
		}

		/// <summary>
		/// <para>Splits the string by using ';' as divider.</para>
		/// </summary>
		private string[] ParseEntryFormat(string entryFormatString)
		{
			// Split keeps empty segments and does not trim, so 'a;;b ' gives 'a', '', 'b '. A null
			// string gives an empty array, so callers can loop over the result without a null
			// check.
			char[] divider = {Legend.STRING_DIVIDER};
			if(entryFormatString != null)
				return entryFormatString.Split(divider);
			else
				return new string[0];
		}

		/// <summary>
		/// <para>Draw the legend</para>
		/// </summary>
		/// <param name="paintManager">object to draw with</param>
		public void Draw(PaintManager paintManager) 
		{
			// A hidden legend also skips docking, so its bounds are not re-docked until it is
			// shown again.
			if (!this.visible) return;
	
			// Docking runs before any painting, so the backplane and the contents both use the
			// updated position.
			SetPosition();

			if (backplaneStyle.Visible)
				backplaneStyle.Paint(paintManager, bounds);

			// Text measurement needs a Graphics object taken from the paint manager. This requires
			// paintManager to be a GraphicsPaintManager, because the as cast yields null for any
			// other type.
			System.Drawing.Graphics g = (paintManager as GraphicsPaintManager).GetGraphics();

			// The working area is the bounds minus the margins. Example: the default bounds
			// (100,100,150,100) with 5-pixel margins give (105,105,140,90).
			RectangleF workingArea = new RectangleF(bounds.X + margins.LeftMargin, 
													bounds.Y + margins.TopMargin, 
													bounds.Width - (margins.LeftMargin + margins.RightMargin), 
													bounds.Height - (margins.TopMargin + margins.BottomMargin));

			//Calculates rectangle for header
			RectangleF headerRectangle;
			bool headerDrawed = false;
			// The header is drawn first, because its rectangle and whether it was drawn decide
			// where the entries and column headers start.
			this.PrepareHeader(g, paintManager, workingArea, out headerRectangle, out headerDrawed);

			LegendEntryCollection kindOfLegendEntryCollection = null;

			 if (legendMode == LegendMode.Manual)
			 {
				kindOfLegendEntryCollection = legendEntries;
			 }
			 else
			 {
				kindOfLegendEntryCollection = automaticLegendEntries;
			 }				

			if (kindOfLegendEntryCollection != null)
			{
				float columnHeaderDrawingStartX;

				// Entries are drawn before column headers because their layout yields the text
				// start x that the headers must align to.
				this.PrepareEntries(g , paintManager, workingArea, headerRectangle, headerDrawed, out columnHeaderDrawingStartX);

				this.PrepareColumnHeaders(g, paintManager, workingArea, headerRectangle, headerDrawed, columnHeaderDrawingStartX);
			}
  		}

		/// <summary>
		/// <para>Represents the bounds of the legend.</para>
		/// </summary>
		[
		Description("Indicated the bounds of the control."),
		Category("Layout")
		]
		public Rectangle Bounds
		{
			get
			{
				return bounds;
			}
			set
			{
				// Rectangles that are too small are dropped silently. Deserialize and the docking
				// code write the field directly and skip this check.
				if (value.Width <= Legend.LEGEND_MIN_WIDTH ||
					value.Height <= Legend.LEGEND_MIN_HEIGHT) return;

				bounds = value;
				this.RaisePropertyChanged();
			}

		}	

		/// <summary>
		/// <para>Indicates the Z-order of the control.</para>
		/// </summary>
		[
		Category("Layout"),
		Description("Indicated the Z-order for the control.")
		]
		public int ZOrder
		{
			get
			{
				return zOrder;
			}
			set
			{
				// Any value is accepted and PropertyChanged is always raised, even when the value
				// is unchanged.
				zOrder = value;
				this.RaisePropertyChanged();
			}
		}	
		
		/// <summary>
		/// <para>Returns or sets the corresponding chart control (such that the legend itself is a 
		/// part of).</para>
		/// </summary>
		[
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public ChartControl Parent 
		{
			get
			{
				return parent;
			}
			set
			{
				// Setting the parent raises no event.
				parent = value;
			}
		} 

		/// <summary>
		/// <para>Performs actions when mouse pointer moves. Does not returns anything.</para>
		/// </summary>
		/// <param name="e">^Mouse event / pointer</param>
		public void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
		}

		/// <summary>
		/// <para>Performs actions when mouse button is released. Does not returns anything.</para>
		/// </summary>
		/// <param name="e">^Mouse event / pointer</param>
		public void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
		}

		
		/// <summary>
		/// <para>Performs actions when mouse button is pressed. Does not returns anything.
		/// </para>
		/// </summary>
		/// <param name="e">^Mouse event / pointer</param>
		public void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
		}
		
		
		/// <summary>
		/// <para>Performs actions when mouse moves over the object. Does not returns anything.
		/// </para>
		/// </summary>
		public void OnMouseOver()
		{
		}

		/// <summary>
		/// <para>Serializes the contents of this class to the XmlTextWriter and returns it. </para>
		/// </summary>
		/// <param name="tw">The XmlTextWriter object to serialize to.</param>
		/// <param name="propsDictionary">The dictionary with properties</param>
		/// <param name="serializeSelected">Whether to serialize selected properties or not</param>
		public void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, System.Globalization.CultureInfo culture)
		{
			// The element name and the dictionary key are both the runtime type name, so a derived
			// class writes and looks up under its own name. Deserialize stops at an end tag with
			// the same name.
			string propGroup = this.GetType().Name;
			StringCollection sc = null;
			bool serializingAll = false;
			if (propsDictionary != null)
				sc = (StringCollection)propsDictionary[propGroup];
			// The dictionary entry for this type gives three outcomes. In exclude mode
			// (serializeSelected false), a listed type name skips the whole legend. In include
			// mode, a dictionary with no entry for this type skips it. In include mode, a listed
			// type name writes every property.
			if (!serializeSelected && sc != null && sc.Contains(propGroup))
			{
				return;
			}
			else if (serializeSelected && propsDictionary != null && sc == null)
			{
				return;
			}
			else if (serializeSelected && sc != null && sc.Contains(propGroup))
			{
				serializingAll = true;
			}

			RectangleConverter rc = new RectangleConverter();
			tw.WriteStartElement(propGroup);

			propGroup = XmlSerializationName.LEGEND_NAME_Name;
			// A property is written when everything is being written, when there is no filter for
			// this type, when include mode lists it, or when exclude mode does not list it.
			// Example: in include mode, a list holding only ZORDER_Name writes just that
			// attribute.
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
				tw.WriteAttributeString(propGroup, this.name);

			// All plain values are written as attributes before any child element, because
			// XmlTextWriter accepts attributes only while the start tag is still open.
			propGroup = XmlSerializationName.ZORDER_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
				tw.WriteAttributeString(propGroup, this.zOrder.ToString());

			propGroup		= XmlSerializationName.LEGEND_DOCK_TOCHARTAREA_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
				tw.WriteAttributeString(propGroup, this.dockToChartArea.ToString());

			propGroup		= XmlSerializationName.LEGEND_DOCK_DISTANCE_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
				tw.WriteAttributeString(propGroup, this.dockDistance.ToString());

			propGroup		= XmlSerializationName.LEGEND_DOCK_CORNER_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
				tw.WriteAttributeString(propGroup, this.dockCorner.ToString());

			propGroup = XmlSerializationName.COLUMN_NAMES_NAME_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
				tw.WriteAttributeString(propGroup, this.columnNames);

			propGroup		= XmlSerializationName.LEGEND_VISIBLE_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
				tw.WriteAttributeString(propGroup, this.visible.ToString());

			propGroup		= XmlSerializationName.LEGEND_HEADER_VISIBLE_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
				tw.WriteAttributeString(propGroup, this.showHeader.ToString());

			propGroup		= XmlSerializationName.LEGEND_MODE_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
				tw.WriteAttributeString(propGroup, this.legendMode.ToString());

			propGroup = XmlSerializationName.LEGEND_HEADER_TEXT_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
				tw.WriteAttributeString(propGroup, this.headerText);

			propGroup = XmlSerializationName.ENTRIES_FORMAT_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
				tw.WriteAttributeString(propGroup, this.entryFormat);

			propGroup = XmlSerializationName.LEGEND_ENTRY_MODE_LEGEND_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
				tw.WriteAttributeString(propGroup, this.legendEntryMode.ToString());

			propGroup = XmlSerializationName.ROW_SPACE_NAME_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
				tw.WriteAttributeString(propGroup, this.rowSpace.ToString());

			propGroup = XmlSerializationName.COLUMN_SPACE_NAME_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
				tw.WriteAttributeString(propGroup, this.columnSpace.ToString());

			propGroup = XmlSerializationName.COLUMN_WIDTH_NAME_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
				tw.WriteAttributeString(propGroup, this.columnWidth.ToString());

			propGroup = XmlSerializationName.DRAW_ENTRIES_SEPARATOR_LINE_NAME_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
				tw.WriteAttributeString(propGroup, this.drawEntriesSeparatorLine.ToString());

			propGroup = XmlSerializationName.BACKPLANE_NAME_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
			{
				tw.WriteStartElement(propGroup);
				// Nested styles receive the same dictionary and flag and apply their own filtering
				// inside their child element.
				this.backplaneStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			propGroup = XmlSerializationName.BOUNDS_NAME_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
			{
				tw.WriteStartElement(propGroup);
				// Bounds is stored as one value attribute, converted with RectangleConverter under
				// the given culture. Deserialize reverses it with the same converter and culture.
				tw.WriteAttributeString(XmlSerializationName.VALUE_NAME_Name, (string)rc.ConvertTo(null, culture, this.bounds, typeof(string)));
				tw.WriteEndElement();
			}

			propGroup = XmlSerializationName.LEGEND_HEADER_CAPTION_TEXT_STYLE_NAME_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
			{
				tw.WriteStartElement(propGroup);
				this.headerCaptionTextStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			propGroup = XmlSerializationName.COLUMN_NAMES_TEXT_STYLE_NAME_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
			{
				tw.WriteStartElement(propGroup);
				this.columnNamesTextStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			propGroup = XmlSerializationName.LEGEND_ENTRY_TEXT_STYLE_NAME_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
			{
				tw.WriteStartElement(propGroup);
				this.legendEntryTextStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			propGroup = XmlSerializationName.MARGINS_NAME_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
			{
				tw.WriteStartElement(propGroup);
				this.margins.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			propGroup = XmlSerializationName.LEGEND_ENTRIES_NAME_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
			{
				tw.WriteStartElement(propGroup);
				// Only the manual entries are written. Automatic entries are rebuilt from the
				// series and are not saved.
				foreach (LegendEntry le in legendEntries)
				{
					le.Serialize(tw, propsDictionary, serializeSelected, culture);
				}
				tw.WriteEndElement();
			}

			propGroup = XmlSerializationName.ICON_BORDER_STYLE_NAME_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
			{
				tw.WriteStartElement(propGroup);
				this.iconBorderStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			propGroup = XmlSerializationName.LEGEND_SEPARATOR_HEADER_LINE_STYLE_NAME_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
			{
				tw.WriteStartElement(propGroup);
				this.separatorHeaderLineStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			propGroup = XmlSerializationName.LEGEND_SEPARATOR_ENTRIES_LINE_STYLE_NAME_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
			{
				tw.WriteStartElement(propGroup);
				this.separatorEntriesLineStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			propGroup = XmlSerializationName.COMMON_SHADOW_STYLE_Name;
			if (serializingAll || (propsDictionary == null || sc == null || (serializeSelected && sc.Contains(propGroup)) || (!serializeSelected && !sc.Contains(propGroup))))
			{
				tw.WriteStartElement(propGroup);
				this.commonShadowStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
				tw.WriteEndElement();
			}

			// Closes the element named after the runtime type, which Deserialize's loop waits for.
			tw.WriteEndElement();	
		}

		/// <summary>
		/// <para>Deserializes the contents of the XmlTextReader parameter and sets the public 
		/// properties of this instance.</para>
		/// </summary>
		/// <param name="tr">The XmlTextReader object to deserialize from.</param>
		public void Deserialize(XmlTextReader tr, System.Globalization.CultureInfo culture)
		{
			// The reader must sit on the legend's start element. Its attributes are read first,
			// while they are still reachable, and then the child elements are consumed.
			RectangleConverter rc = new RectangleConverter();

			// Values go straight into fields and bypass the setters, so there is no
			// PropertyChanged, no rebuild flag and no range check such as the RowSpace or Bounds
			// limits. A missing attribute leaves the current value, and Enum.Parse, bool.Parse and
			// int.Parse throw on text they do not recognise.
			if (tr.GetAttribute(XmlSerializationName.LEGEND_MODE_Name) != null)
				this.legendMode = (LegendMode)Enum.Parse(typeof(LegendMode), tr.GetAttribute(XmlSerializationName.LEGEND_MODE_Name));
			if (tr.GetAttribute(XmlSerializationName.LEGEND_ENTRY_MODE_LEGEND_Name) != null)
				this.legendEntryMode = (LegendEntryMode)Enum.Parse(typeof(LegendEntryMode), tr.GetAttribute(XmlSerializationName.LEGEND_ENTRY_MODE_LEGEND_Name));
			if (tr.GetAttribute(XmlSerializationName.ZORDER_Name) != null)
				this.zOrder = int.Parse(tr.GetAttribute(XmlSerializationName.ZORDER_Name), culture);
			if (tr.GetAttribute(XmlSerializationName.LEGEND_NAME_Name) != null)
				this.name = tr.GetAttribute(XmlSerializationName.LEGEND_NAME_Name);
			if (tr.GetAttribute(XmlSerializationName.COLUMN_NAMES_NAME_Name) != null)
				this.columnNames = tr.GetAttribute(XmlSerializationName.COLUMN_NAMES_NAME_Name);
			if (tr.GetAttribute(XmlSerializationName.LEGEND_HEADER_TEXT_Name) != null)
				this.headerText = tr.GetAttribute(XmlSerializationName.LEGEND_HEADER_TEXT_Name);
			if (tr.GetAttribute(XmlSerializationName.ENTRIES_FORMAT_Name) != null)
				this.entryFormat = tr.GetAttribute(XmlSerializationName.ENTRIES_FORMAT_Name);
			if (tr.GetAttribute(XmlSerializationName.LEGEND_DOCK_TOCHARTAREA_Name) != null)
				this.dockToChartArea = bool.Parse(tr.GetAttribute(XmlSerializationName.LEGEND_DOCK_TOCHARTAREA_Name));
			if (tr.GetAttribute(XmlSerializationName.LEGEND_DOCK_DISTANCE_Name) != null)
				this.dockDistance = int.Parse(tr.GetAttribute(XmlSerializationName.LEGEND_DOCK_DISTANCE_Name), culture);
			if (tr.GetAttribute(XmlSerializationName.LEGEND_DOCK_CORNER_Name) != null)
				this.dockCorner = (DockCorner)Enum.Parse(typeof(DockCorner), tr.GetAttribute(XmlSerializationName.LEGEND_DOCK_CORNER_Name));
			if (tr.GetAttribute(XmlSerializationName.LEGEND_VISIBLE_Name) != null)
				this.visible = bool.Parse(tr.GetAttribute(XmlSerializationName.LEGEND_VISIBLE_Name));
			if (tr.GetAttribute(XmlSerializationName.LEGEND_HEADER_VISIBLE_Name) != null)
				this.showHeader = bool.Parse(tr.GetAttribute(XmlSerializationName.LEGEND_HEADER_VISIBLE_Name));		
			if (tr.GetAttribute(XmlSerializationName.ROW_SPACE_NAME_Name) != null)
				this.rowSpace = int.Parse(tr.GetAttribute(XmlSerializationName.ROW_SPACE_NAME_Name), culture);
			if (tr.GetAttribute(XmlSerializationName.COLUMN_SPACE_NAME_Name) != null)
				this.columnSpace = int.Parse(tr.GetAttribute(XmlSerializationName.COLUMN_SPACE_NAME_Name), culture);
			if (tr.GetAttribute(XmlSerializationName.COLUMN_WIDTH_NAME_Name) != null)
				this.columnWidth = int.Parse(tr.GetAttribute(XmlSerializationName.COLUMN_WIDTH_NAME_Name), culture);			 		
			if (tr.GetAttribute(XmlSerializationName.DRAW_ENTRIES_SEPARATOR_LINE_NAME_Name) != null)
				this.drawEntriesSeparatorLine = bool.Parse(tr.GetAttribute(XmlSerializationName.DRAW_ENTRIES_SEPARATOR_LINE_NAME_Name));
			// A self-closing element has no children and no end tag, so the loop that waits for
			// the end element must not run.
			if(!tr.IsEmptyElement)
			{
				do
				{
					// Reads node by node and hands each child element, by name, to the matching
					// object's Deserialize. It continues until the end tag named after this type.
					tr.Read();
					if (tr.NodeType == XmlNodeType.Element) {
						if (tr.Name == XmlSerializationName.BACKPLANE_NAME_Name) 
						{
							this.backplaneStyle.Deserialize(tr, culture);
						}
						if (tr.Name == XmlSerializationName.LEGEND_HEADER_CAPTION_TEXT_STYLE_NAME_Name) 
						{
							this.headerCaptionTextStyle.Deserialize(tr, culture);
						}
						if (tr.Name == XmlSerializationName.COLUMN_NAMES_TEXT_STYLE_NAME_Name) 
						{
							this.columnNamesTextStyle.Deserialize(tr, culture);
						}
						if (tr.Name == XmlSerializationName.LEGEND_ENTRY_TEXT_STYLE_NAME_Name) 
						{
							this.legendEntryTextStyle.Deserialize(tr, culture);
						}
						if (tr.Name == XmlSerializationName.MARGINS_NAME_Name) 
						{
							// Margins are read into the existing margins object rather than
							// replacing it.
							this.margins.Deserialize(tr, culture);
						}
						if (tr.Name == XmlSerializationName.LEGEND_ENTRIES_NAME_Name) 
						{
							// Entries are appended to the current manual list, which is not
							// cleared first. Each child element becomes a new LegendEntry, added
							// to the list before its own Deserialize reads it.
							if (!tr.IsEmptyElement)
							{
								do
								{
									tr.Read();
									if (tr.NodeType == XmlNodeType.Element) {
										LegendEntry le = new LegendEntry();
										this.legendEntries.Add(le);
										le.Deserialize(tr, culture);
									}
								} while(!(tr.NodeType == XmlNodeType.EndElement && tr.Name == XmlSerializationName.LEGEND_ENTRIES_NAME_Name));
							}
						}
						if (tr.Name == XmlSerializationName.ICON_BORDER_STYLE_NAME_Name) 
						{
							this.iconBorderStyle.Deserialize(tr, culture);
						}
						if (tr.Name == XmlSerializationName.LEGEND_SEPARATOR_HEADER_LINE_STYLE_NAME_Name) 
						{
							this.separatorHeaderLineStyle.Deserialize(tr, culture);
						}
						if (tr.Name == XmlSerializationName.LEGEND_SEPARATOR_ENTRIES_LINE_STYLE_NAME_Name) 
						{
							this.separatorEntriesLineStyle.Deserialize(tr, culture);
						}
						if (tr.Name == XmlSerializationName.COMMON_SHADOW_STYLE_Name) 
						{
							this.commonShadowStyle.Deserialize(tr, culture);
						}
						if (tr.Name == XmlSerializationName.BOUNDS_NAME_Name) 
						{
							// The parsed rectangle is stored without the minimum-size check the
							// Bounds setter applies.
							this.bounds = (Rectangle)rc.ConvertFrom(null, culture, tr.GetAttribute(XmlSerializationName.VALUE_NAME_Name));
						}
					}
				} while(!(tr.NodeType == XmlNodeType.EndElement && tr.Name == this.GetType().Name));
			
			}
		}

		#region Event Handler for Series synchronization
		/// <summary>
		/// Invokes the handler list once with empty EventArgs, and does nothing when no one has
		/// subscribed.
		/// </summary>
		private void RaisePropertyChanged()
		{
			if (this.PropertyChangedEvent != null) 
				this.PropertyChangedEvent(this, EventArgs.Empty);
		}
	 
		/// <summary>
		/// Passes a change inside a sub-style up as a change of the legend itself.
		/// </summary>
		private void LegendSubObjectChanged(object sender, EventArgs e)
		{
			this.RaisePropertyChanged();
		}

		/// <summary>
		/// Handler for the bound series: any change on it flags the entries and rebuilds them.
		/// </summary>
		private void LegendCollectionUpdate(object sender, EventArgs e)
		{
			rebuildLegendCollectionEntry = true;
			this.UpdateLegendEntries();
		}

		/// <summary>
		/// A newly inserted series is rebuilt for first and then subscribed to, so its later edits
		/// refresh the legend.
		/// </summary>
		private void SeriesInInsertedToChartArea(int index, Series s)
		{
			rebuildLegendCollectionEntry = true;
			this.RebuildForSeries(s);
			s.PropertyChanged += new EventHandler(this.SeriesInChartAreaChanged);
		}

		/// <summary>
		/// The series is unsubscribed before the rebuild, so the removed series no longer triggers
		/// refreshes.
		/// </summary>
		private void SeriesInRemovedFromChartArea(int index, Series s)
		{
			rebuildLegendCollectionEntry = true;
			s.PropertyChanged -= new EventHandler(this.SeriesInChartAreaChanged);
			this.RebuildForSeries(s);
		}

		/// <summary>
		/// Edits to a series in the area matter only in DisplaySeries mode, and the other modes
		/// ignore them.
		/// </summary>
		private void SeriesInChartAreaChanged(object sender, EventArgs e)
		{
			if (this.legendMode == LegendMode.DisplaySeries)
							this.Refresh();
		}

		/// <summary>
		/// <para>Infrastructure. </para>
		/// </summary>
		public void OnMouseWheel(System.Windows.Forms.MouseEventArgs e) {}
		#endregion

		/// <summary>
		/// Runs once before the first Legend is created, so the templates that InitDefault clones
		/// already exist.
		/// </summary>
		static Legend()
		{
			LEGEND_CAPTION_TEXT_STYLE_DEFAULT = new TextStyle("<InitString><item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='White'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='BorderStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='Font' Value='Arial; 13pt;style=Bold'></item><item Name='Orientation' Value='0'></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item><item Name='DrawBorder' Value='False'></item></InitString>");
			COLUMN_NAME_STYLE_DEFAULT = new TextStyle("<InitString><item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='White'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='BorderStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='Font' Value='Arial; 9pt;style=Bold'></item><item Name='Orientation' Value='0'></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item><item Name='DrawBorder' Value='False'></item></InitString>");
			ENTRY_TEXT_STYLE_DEFAULT = new TextStyle("<InitString><item Name='FillStyle'><subitem Name='BeginColor' Value='Black'></subitem><subitem Name='EndColor' Value='White'></subitem><subitem Name='GradientStyle' Value='DiagonalUp'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='White'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Color'></subitem></item><item Name='BorderStyle'><subitem Name='Color' Value='Black'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='Font' Value='Arial; 9pt;style=Bold'></item><item Name='Orientation' Value='0'></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item><item Name='DrawBorder' Value='False'></item></InitString>");
			LINE_STYLE_DEFAULT = new LineStyle("<InitString><item Name='Color' Value='114,129,148'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>");
			LEGEND_SHADOW_STYLE_DEFAULT = new ShadowStyle("<InitString><item Name='ShadowType' Value='None'></item><item Name='Scale' Value='100'></item><item Name='Offset' Value='2,2'></item><item Name='Color' Value='Gray'></item></InitString>");
			LEGEND_BACKPLANE_STYLE_DEFAULT = new BackplaneStyle("<InitString><item Name='Visible' Value='True'></item><item Name='FillStyle'><subitem Name='BeginColor' Value='127,175,239'></subitem><subitem Name='EndColor' Value='114, 90, 142, 218'></subitem><subitem Name='GradientStyle' Value='Vertical'></subitem><subitem Name='BlendFocus' Value='0'></subitem><subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='White'></subitem><subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem><subitem Name='FillType' Value='Gradient'></subitem></item><item Name='ShadowStyle'><subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem><subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item><item Name='BorderStyle'><subitem Name='Color' Value='114,129,148'></subitem><subitem Name='DashCap' Value='Flat'></subitem><subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem><subitem Name='LineJoin' Value='Bevel'></subitem></item><item Name='LeftTopCorner' Value='Round; 5%'></item><item Name='RightTopCorner' Value='Round; 5%'></item><item Name='LeftBottomCorner' Value='Round; 5%'></item><item Name='RightBottomCorner' Value='Round; 5%'></item></InitString>");
			// The default margins come from parsing the same '5;5;5;5' text shown in the Margins
			// property's DefaultValue.
			LEGEND_MARGIN_DEFAULT = TextValueConverters.ConvertToMargins("5;5;5;5");
		}
	}
}

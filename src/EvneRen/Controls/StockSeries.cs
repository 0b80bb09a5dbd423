/*
 * Stores stock points, each with open, high, low and close values and an x value or date, and
 * draws them on a Cartesian chart as candles, sticks or bars, as chosen by SeriesType. The points
 * live in a StockDataPointCollection whose insert, remove and clear events make the parent
 * CartesianChartArea refresh its scale steps and, in auto-scale mode, reset its scale. Data
 * arrives as whole arrays through SetData, one point at a time through NotifyDataPointChanged, or
 * from XML through Deserialize, and leaves through GetData and Serialize. Draw asks GetIndices for
 * the run of points inside the x axis range and hands each one to DrawStock, which picks the up,
 * down or selected styles for that point. A selection is found by x value or by date, depending on
 * the x axis scale, and is remembered as a single index in selectedDataPointIndex.
 */
using System;

using System.ComponentModel;
using System.Xml;
using System.Drawing;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;

using EvneRen.Collections;
using EvneRen.Common;

namespace EvneRen.Controls

{

	/// <summary>

	/// Represents a Stock series to be drawn on 2D chart.

	/// </summary>

    [ToolboxItem(false), ToolboxBitmap(typeof(StockSeries), "StockSeries.png")]

	public class StockSeries:XYSeries

	{

		#region Default properties values



		/// <summary>
		/// Static prototypes for every style, each built from an init string. All series share
		/// them, so the constructor clones them rather than assigning them. The same settings
		/// appear in the DefaultValue attributes of the matching properties.
		/// </summary>
		private static FillStyle _defaultUpCandleFillStyle = new FillStyle("<InitString><item Name=\"BeginColor\" Value=\"Black\"></item><item Name=\"EndColor\" Value=\"White\"></item><item Name=\"GradientStyle\" Value=\"DiagonalUp\"></item><item Name=\"BlendFocus\" Value=\"0\"></item><item Name=\"BackColor\" Value=\"Black\"></item><item Name=\"ForeColor\" Value=\"White\"></item><item Name=\"HatchStyle\" Value=\"LargeGrid\"></item><item Name=\"ImagePosition\" Value=\"Tile\"></item><item Name=\"FillType\" Value=\"Color\"></item></InitString>");



		private static LineStyle _defaultUpCandleBorderStyle = new LineStyle("<InitString><item Name=\"Color\" Value=\"Black\"></item><item Name=\"DashCap\" Value=\"Flat\"></item><item Name=\"Width\" Value=\"1\"></item><item Name=\"DashStyle\" Value=\"Solid\"></item><item Name=\"LineJoin\" Value=\"Bevel\"></item></InitString>");



		/// <summary>
		/// Matches the up-candle fill in every setting except ForeColor, which is Black here and
		/// White there. The two border defaults are identical, so that ForeColor is the only
		/// default setting that tells rising and falling candles apart.
		/// </summary>
		private static FillStyle _defaultDownCandleFillStyle = new FillStyle("<InitString><item Name=\"BeginColor\" Value=\"Black\"></item><item Name=\"EndColor\" Value=\"White\"></item><item Name=\"GradientStyle\" Value=\"DiagonalUp\"></item><item Name=\"BlendFocus\" Value=\"0\"></item><item Name=\"BackColor\" Value=\"Black\"></item><item Name=\"ForeColor\" Value=\"Black\"></item><item Name=\"HatchStyle\" Value=\"LargeGrid\"></item><item Name=\"ImagePosition\" Value=\"Tile\"></item><item Name=\"FillType\" Value=\"Color\"></item></InitString>");



		private static LineStyle _defaultDownCandleBorderStyle = new LineStyle("<InitString><item Name=\"Color\" Value=\"Black\"></item><item Name=\"DashCap\" Value=\"Flat\"></item><item Name=\"Width\" Value=\"1\"></item><item Name=\"DashStyle\" Value=\"Solid\"></item><item Name=\"LineJoin\" Value=\"Bevel\"></item></InitString>");



		private static LineStyle _defaultUpLineStyle = new LineStyle("<InitString><item Name=\"Color\" Value=\"Black\"></item><item Name=\"DashCap\" Value=\"Flat\"></item><item Name=\"Width\" Value=\"1\"></item><item Name=\"DashStyle\" Value=\"Solid\"></item><item Name=\"LineJoin\" Value=\"Bevel\"></item></InitString>");



		private static LineStyle _defaultDownLineStyle = new LineStyle("<InitString><item Name=\"Color\" Value=\"Black\"></item><item Name=\"DashCap\" Value=\"Flat\"></item><item Name=\"Width\" Value=\"1\"></item><item Name=\"DashStyle\" Value=\"Solid\"></item><item Name=\"LineJoin\" Value=\"Bevel\"></item></InitString>");



		private static LineStyle _defaultCloseLineStyle = new LineStyle("<InitString><item Name=\"Color\" Value=\"Black\"></item><item Name=\"DashCap\" Value=\"Flat\"></item><item Name=\"Width\" Value=\"1\"></item><item Name=\"DashStyle\" Value=\"Solid\"></item><item Name=\"LineJoin\" Value=\"Bevel\"></item></InitString>");



		private static LineStyle _defaultOpenLineStyle = new LineStyle("<InitString><item Name=\"Color\" Value=\"Black\"></item><item Name=\"DashCap\" Value=\"Flat\"></item><item Name=\"Width\" Value=\"1\"></item><item Name=\"DashStyle\" Value=\"Solid\"></item><item Name=\"LineJoin\" Value=\"Bevel\"></item></InitString>");



		/// <summary>
		/// Every shadow call in DrawStock receives the clone of this style, and its ShadowType
		/// starts as None.
		/// </summary>
		private static ShadowStyle _defaultShadowStyle = new ShadowStyle("<InitString><item Name=\"ShadowType\" Value=\"None\"></item><item Name=\"Scale\" Value=\"100\"></item><item Name=\"Offset\" Value=\"2,2\"></item><item Name=\"Color\" Value=\"200,100,100,100\"></item></InitString>");



		private static LineStyle _defaultHighLowLineStyle = new LineStyle("<InitString><item Name=\"Color\" Value=\"Black\"></item><item Name=\"DashCap\" Value=\"Flat\"></item><item Name=\"Width\" Value=\"1\"></item><item Name=\"DashStyle\" Value=\"Solid\"></item><item Name=\"LineJoin\" Value=\"Bevel\"></item></InitString>");



		/// <summary>
		/// Differs from the other line defaults only by its Green colour. DrawStock uses its clone
		/// for the border of a selected candle and for the high-low line of a selected stick.
		/// </summary>
		private static LineStyle _defaultSelectedLineStyle = new LineStyle("<InitString><item Name=\"Color\" Value=\"Green\"></item><item Name=\"DashCap\" Value=\"Flat\"></item><item Name=\"Width\" Value=\"1\"></item><item Name=\"DashStyle\" Value=\"Solid\"></item><item Name=\"LineJoin\" Value=\"Bevel\"></item></InitString>");



		/// <summary>
		/// Differs from the candle fill defaults by its Red ForeColor. Its clone fills the body of
		/// a selected candle.
		/// </summary>
		private static FillStyle _defaultSelectedFillStyle = new FillStyle("<InitString><item Name=\"BeginColor\" Value=\"Black\"></item><item Name=\"EndColor\" Value=\"White\"></item><item Name=\"GradientStyle\" Value=\"DiagonalUp\"></item><item Name=\"BlendFocus\" Value=\"0\"></item><item Name=\"BackColor\" Value=\"Black\"></item><item Name=\"ForeColor\" Value=\"Red\"></item><item Name=\"HatchStyle\" Value=\"LargeGrid\"></item><item Name=\"ImagePosition\" Value=\"Tile\"></item><item Name=\"FillType\" Value=\"Color\"></item></InitString>");



		/// <summary>
		/// Unlike the plain line styles, it has Width 2 and an extra ChartType item. Its clone
		/// draws every point when SeriesType is Bar.
		/// </summary>
		private static StockBarStyle _defaultStockBarStyle = new StockBarStyle("<InitString><item Name=\"Color\" Value=\"Black\"></item><item Name=\"DashCap\" Value=\"Flat\"></item><item Name=\"Width\" Value=\"2\"></item><item Name=\"DashStyle\" Value=\"Solid\"></item><item Name=\"LineJoin\" Value=\"Bevel\"></item><item Name=\"ChartType\" Value=\"Regular\"></item></InitString>");



		#endregion

		#region Data members

		/// <summary>
		/// Fill of an unselected candle body whose OpenValue is not above CloseValue. When open
		/// equals close, a line is drawn instead of a body, so this fill goes unused for that
		/// point.
		/// </summary>
		private FillStyle upCandleFillStyle;



		/// <summary>
		/// Border of the same rising candle body, drawn together with upCandleFillStyle by one
		/// DrawRectangle call.
		/// </summary>
		private LineStyle upCandleBorderStyle;



		/// <summary>
		/// Fill of an unselected candle body whose OpenValue is above CloseValue.
		/// </summary>
		private FillStyle downCandleFillStyle;



		/// <summary>
		/// Border of that falling candle body.
		/// </summary>
		private LineStyle downCandleBorderStyle;



		/// <summary>
		/// Stick mode: style of the vertical high-low line of an unselected point whose OpenValue
		/// is not above CloseValue.
		/// </summary>
		private LineStyle upLineStyle;



		/// <summary>
		/// Stick mode: style of the vertical high-low line of an unselected point whose OpenValue
		/// is above CloseValue.
		/// </summary>
		private LineStyle downLineStyle;



		/// <summary>
		/// Stick mode: pen of the tick drawn to the right of the centre, closeLineLength long.
		/// </summary>
		private LineStyle closeLineStyle;



		/// <summary>
		/// Stick mode: pen of the tick drawn to the left of the centre, openLineLength long.
		/// </summary>
		private LineStyle openLineStyle;



		/// <summary>
		/// Length in screen units that is subtracted from the point's centre x to place the far end
		/// of the left tick in Stick mode.
		/// </summary>
		private double openLineLength;



		/// <summary>
		/// Length in screen units that is added to the centre x to place the far end of the right
		/// tick in Stick mode.
		/// </summary>
		private double closeLineLength;



		/// <summary>
		/// Width in screen units of the rectangle built by getPointRect. The rectangle is centred
		/// on the point's x, so a width of 10 spans 5 units on each side.
		/// </summary>
		private double candleWidth;



		/// <summary>
		/// Style passed to every shadow pass in DrawStock; each shadow pass runs before the
		/// matching visible strokes.
		/// </summary>
		private ShadowStyle shadowStyle;



		/// <summary>
		/// Selects the branch taken in DrawStock. The constructor does not set it, so a new series
		/// holds the enum's default value until SeriesType is assigned.
		/// </summary>
		private StockSeriesType stockSeriesType;



		/// <summary>
		/// The points themselves. Replacing them through DataPoints moves the insert, remove and
		/// clear subscriptions to the new collection.
		/// </summary>
		private StockDataPointCollection series;



		/// <summary>
		/// In Candle mode, the pen for the wicks above and below the body and for the flat line of
		/// a candle whose open equals its close. In Stick mode, the style of the single tick used
		/// when high and low land on the same screen y.
		/// </summary>
		private LineStyle highLowLineStyle;



		/// <summary>
		/// Replaces the up or down border style of a selected candle, and the up or down line style
		/// of a selected stick.
		/// </summary>
		private LineStyle selectedLineStyle;



		/// <summary>
		/// Replaces the up or down body fill of a selected candle.
		/// </summary>
		private FillStyle selectedFillStyle;



		/// <summary>
		/// Index in series of the most recently selected point, or -1 when nothing is selected. It
		/// can point past the end after points are removed, which is why ClearSelection checks it
		/// against Count.
		/// </summary>
		private int selectedDataPointIndex;



		/// <summary>
		/// Draws the whole point through its DrawBar method when SeriesType is Bar.
		/// </summary>
		private StockBarStyle stockBarStyle;



		#endregion

		#region Construction



		/// <summary>

		/// Constructor

		/// </summary>

		public StockSeries() 
		{

			// Each style field starts as a Clone of its static default rather than as the shared
			// instance itself.
			upCandleFillStyle = (FillStyle)_defaultUpCandleFillStyle.Clone();

			upCandleBorderStyle = (LineStyle)_defaultUpCandleBorderStyle.Clone();

			downCandleFillStyle = (FillStyle)_defaultDownCandleFillStyle.Clone();

			downCandleBorderStyle = (LineStyle)_defaultDownCandleBorderStyle.Clone();

			upLineStyle = (LineStyle)_defaultUpLineStyle.Clone();

			downLineStyle = (LineStyle)_defaultDownLineStyle.Clone();

			closeLineStyle = (LineStyle)_defaultCloseLineStyle.Clone();

			openLineStyle = (LineStyle)_defaultOpenLineStyle.Clone();

			// The tick lengths and the candle width use the same numbers as the DefaultValue
			// attributes on their properties: 5, 5 and 10.
			openLineLength = 5;

			closeLineLength = 5;

			candleWidth = 10;

			shadowStyle = (ShadowStyle)_defaultShadowStyle.Clone();

			highLowLineStyle = (LineStyle)_defaultHighLowLineStyle.Clone();

			selectedLineStyle = (LineStyle)_defaultSelectedLineStyle.Clone();

			selectedFillStyle = (FillStyle)_defaultSelectedFillStyle.Clone();

			// -1 marks that no point is selected.
			selectedDataPointIndex = -1;

			stockBarStyle = (StockBarStyle)_defaultStockBarStyle.Clone();



			// Created before the event wiring below, because that wiring subscribes to it.
			series = new StockDataPointCollection();



			// Style change events reach OnDataPointChanged only when
			// ChartControl.DetectDebugMode() returns true. Each style setter repeats the same test
			// when it swaps styles, so subscribing and unsubscribing stay paired.
			if( ChartControl.DetectDebugMode() )

			{

				this.upCandleFillStyle.PropertyChanged += new EventHandler(OnDataPointChanged);

				this.upCandleBorderStyle.PropertyChanged += new EventHandler(OnDataPointChanged);



				this.downCandleFillStyle.PropertyChanged += new EventHandler(OnDataPointChanged);

				this.downCandleBorderStyle.PropertyChanged += new EventHandler(OnDataPointChanged);



				this.upLineStyle.PropertyChanged += new EventHandler(OnDataPointChanged);

				this.downLineStyle.PropertyChanged += new EventHandler(OnDataPointChanged);



				this.closeLineStyle.PropertyChanged += new EventHandler(OnDataPointChanged);

				this.openLineStyle.PropertyChanged += new EventHandler(OnDataPointChanged);



				this.shadowStyle.PropertyChanged += new EventHandler(OnDataPointChanged);

				this.highLowLineStyle.PropertyChanged += new EventHandler(OnDataPointChanged);

				this.stockBarStyle.PropertyChanged += new EventHandler(OnDataPointChanged);



			}



			// The collection events are wired whatever that test returns. SetData detaches
			// ItemInserted for a short time while it fills in points.
			this.series.ItemInserted += new StockDataPointCollection.CollectionChangeHandler(OnDataPointInserted);

			this.series.ItemRemoved += new StockDataPointCollection.CollectionChangeHandler(OnDataPointRemoved);

			this.series.collectionCleared += new StockDataPointCollection.CollectionClearHandler(OnCollectionCleared);



			// These six names are the keys that GetData, SetData, ConvertToStockDataPoint and
			// NotifyDataPointChanged switch on.
			validDataNames = new string[] {"Date","HighValue","LowValue","OpenValue","CloseValue","Value"};

		}

		#endregion

		#region Properties



		/// <summary>

		/// Collection of data points.

		/// The series will be drawn according to values

		/// in this collections.

		/// </summary>

		[

		Description("Indicates a collection of data points that correspond to candles on chart."),

		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),

		Category("Data source")

		]

		public StockDataPointCollection DataPoints

		{

			get { return this.series; }

			set 

			{ 

				// Detach from the old collection before replacing it, otherwise its insert,
				// remove and clear events would still reach this series.
				if(this.series != null)

				{

					this.series.ItemInserted -= new StockDataPointCollection.CollectionChangeHandler(OnDataPointInserted);

					this.series.ItemRemoved -= new StockDataPointCollection.CollectionChangeHandler(OnDataPointRemoved);

					this.series.collectionCleared -= new StockDataPointCollection.CollectionClearHandler(OnCollectionCleared);

				}



				// A null collection is stored as given and is left with no subscriptions.
				this.series = value;



				if(this.series != null)

				{

					this.series.ItemInserted += new StockDataPointCollection.CollectionChangeHandler(OnDataPointInserted);

					this.series.ItemRemoved += new StockDataPointCollection.CollectionChangeHandler(OnDataPointRemoved);

					this.series.collectionCleared += new StockDataPointCollection.CollectionClearHandler(OnCollectionCleared);

				}

			}

		}



		/// <summary>

		/// Set to indicate the stock series type

		/// </summary>

		[

			Description("Indicates the series type (Stock, Stick or StockBar)."),

			Category("Shape"),

			DefaultValue(StockSeriesType.Candle)

		]		

		public StockSeriesType SeriesType

		{

			get { return this.stockSeriesType; }

			set 

			{ 

				// Changing the type only changes which branch DrawStock takes; the data points are
				// not touched.
				this.stockSeriesType = value;

				OnPropertyChanged();

			}

		}



		/// <summary>

		/// Sets stock series up candle fill style

		/// </summary>

		[

			DefaultValue(typeof(DefaultFillStyle),"<InitString><item Name='BeginColor' Value='Black'></item><item Name='EndColor' Value='White'></item><item Name='GradientStyle' Value='DiagonalUp'></item><item Name='BlendFocus' Value='0'></item><item Name='BackColor' Value='Black'></item><item Name='ForeColor' Value='White'></item><item Name='HatchStyle' Value='LargeGrid'></item><item Name='ImagePosition' Value='Tile'></item><item Name='FillType' Value='Color'></item></InitString>"),

			Category("Up tendency"),

			Description("Indicates a fill style of the candle that corresponds to price increase.")

		]		

		public FillStyle UpCandleFillStyle

		{

			get { return this.upCandleFillStyle; }

			set 

			{

				// The old style is detached before the field changes and the new one is attached
				// afterwards, under the same DetectDebugMode test as in the constructor. A null
				// value is accepted and leaves nothing subscribed. Detaching after the assignment
				// would instead leave the old style still calling OnDataPointChanged.
				if(ChartControl.DetectDebugMode() && this.upCandleFillStyle != null)

				{

					this.upCandleFillStyle.PropertyChanged -= new EventHandler(OnDataPointChanged);



				}



				this.upCandleFillStyle = value;



				if(ChartControl.DetectDebugMode() && this.upCandleFillStyle != null)

				{

					this.upCandleFillStyle.PropertyChanged += new EventHandler(OnDataPointChanged);

				}

			}

		}



		/// <summary>

		/// Sets stock series up candle border style

		/// </summary>

		[

			DefaultValue(typeof(DefaultLineStyle),"<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>"),

			Category("Up tendency"),

			Description("Indicates a line style for borders of the candle that corresponds to the price increase.")

		]		

		public LineStyle UpCandleBorderStyle

		{

			get { return this.upCandleBorderStyle; }

			set 

			{ 

				// Same detach, assign and attach sequence as UpCandleFillStyle. DrawStock reads
				// the field directly at the next draw.
				if(ChartControl.DetectDebugMode() && this.upCandleBorderStyle != null)

				{

					this.upCandleBorderStyle.PropertyChanged -= new EventHandler(OnDataPointChanged);



				}



				this.upCandleBorderStyle = value;



				if(ChartControl.DetectDebugMode() && this.upCandleBorderStyle != null)

				{

					this.upCandleBorderStyle.PropertyChanged += new EventHandler(OnDataPointChanged);

				}

			}

		}



		/// <summary>

		/// Sets stock series down candle fill style

		/// </summary>

		[

			DefaultValue(typeof(DefaultFillStyle),"<InitString><item Name='BeginColor' Value='Black'></item><item Name='EndColor' Value='White'></item><item Name='GradientStyle' Value='DiagonalUp'></item><item Name='BlendFocus' Value='0'></item><item Name='BackColor' Value='Black'></item><item Name='ForeColor' Value='Black'></item><item Name='HatchStyle' Value='LargeGrid'></item><item Name='ImagePosition' Value='Tile'></item><item Name='FillType' Value='Color'></item></InitString>"),

			Category("Down tendency"),

			Description("Indicates a fill style of the candle that corresponds to price decrease.")

		]		

		public FillStyle DownCandleFillStyle

		{

			get { return this.downCandleFillStyle; }

			set 

			{ 

				// Same sequence. DrawStock reads this field whenever OpenValue is above CloseValue
				// and the point is not selected.
				if(ChartControl.DetectDebugMode() && this.downCandleFillStyle != null)

				{

					this.downCandleFillStyle.PropertyChanged -= new EventHandler(OnDataPointChanged);



				}



				this.downCandleFillStyle = value;



				if(ChartControl.DetectDebugMode() && this.downCandleFillStyle != null)

				{

					this.downCandleFillStyle.PropertyChanged += new EventHandler(OnDataPointChanged);

				}

			}

		}



		/// <summary>

		/// Sets stock series down candle border style

		/// </summary>

		[

			DefaultValue( typeof(DefaultLineStyle),"<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>"),

			Category("Down tendency"),

			Description("Indicates a line style for borders of the candle that corresponds to the price increase.")

		]		

		public LineStyle DownCandleBorderStyle

		{

			get { return this.downCandleBorderStyle; }

			set 

			{ 

				// Same sequence as the other candle styles, for the falling-candle border.
				if(ChartControl.DetectDebugMode() && this.downCandleBorderStyle != null)

				{

					this.downCandleBorderStyle.PropertyChanged -= new EventHandler(OnDataPointChanged);



				}



				this.downCandleBorderStyle = value;



				if(ChartControl.DetectDebugMode() && this.downCandleBorderStyle != null)

				{

					this.downCandleBorderStyle.PropertyChanged += new EventHandler(OnDataPointChanged);

				}

			}

		}



		/// <summary>

		/// Sets stock series up line style

		/// </summary>

		[

			DefaultValue(typeof(DefaultLineStyle),"<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>"),

			Category("Up tendency"),

			Description("Indicates a style that is used to draw a line of price increase in the Stick mode.")

		]		

		public LineStyle UpLineStyle

		{

			get { return this.upLineStyle; }

			set { this.upLineStyle = value;}

		}



		/// <summary>

		/// Sets stock series down line style

		/// </summary>

		[

			DefaultValue( typeof(DefaultLineStyle),"<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>"),

			Category("Down tendency"),

			Description("Indicates a style that is used to draw a line of price decrease in the Stick mode.")

		]		

		public LineStyle DownLineStyle

		{

			get { return this.downLineStyle; }

			set 

			{ 

				// The detach must name the same handler method, OnDataPointChanged, because
				// delegate removal matches on target and method.
				if(ChartControl.DetectDebugMode() && this.downLineStyle != null)

				{

					this.downLineStyle.PropertyChanged -= new EventHandler(OnDataPointChanged);



				}



				this.downLineStyle = value;



				if(ChartControl.DetectDebugMode() && this.downLineStyle != null)

				{

					this.downLineStyle.PropertyChanged += new EventHandler(OnDataPointChanged);

				}

			}

		}



		/// <summary>

		/// Sets stock series close line style

		/// </summary>

		[

			DefaultValue( typeof(DefaultLineStyle),"<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>"),

			Category("Close"),

			Description("Indicates a style that is used to draw a line of closing price in the Stick mode.")

		]		

		public LineStyle CloseLineStyle

		{

			get { return this.closeLineStyle; }

			set 

			{ 

				// Same pattern. DrawStock fetches this style's Pen afresh on every call, so the
				// new style takes effect at the next draw.
				if(ChartControl.DetectDebugMode() && this.closeLineStyle != null)

				{

					this.closeLineStyle.PropertyChanged -= new EventHandler(OnDataPointChanged);



				}



				this.closeLineStyle = value;



				if(ChartControl.DetectDebugMode() && this.closeLineStyle != null)

				{

					this.closeLineStyle.PropertyChanged += new EventHandler(OnDataPointChanged);

				}

			}

		}



		/// <summary>

		/// Sets stock series open line style

		/// </summary>

		[

			DefaultValue( typeof(DefaultLineStyle),"<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>"),

			Category("Open"),

			Description("Indicates a style that is used to draw a line of opening price in the Stick mode.")

		]		

		public LineStyle OpenLineStyle

		{

			get { return this.openLineStyle; }

			set 

			{ 

				// Same pattern, for the left tick style.
				if(ChartControl.DetectDebugMode() && this.openLineStyle != null)

				{

					this.openLineStyle.PropertyChanged -= new EventHandler(OnDataPointChanged);



				}



				this.openLineStyle = value;



				if(ChartControl.DetectDebugMode() && this.openLineStyle != null)

				{

					this.openLineStyle.PropertyChanged += new EventHandler(OnDataPointChanged);

				}

			}

		}



		/// <summary>

		/// Sets stock series open line length

		/// </summary>

		[

			DefaultValue( 5d),

			Category("Open"),

			Description("Specifies a lenght of the line of opening price in the Stick mode.")

		]		

		public double OpenLineLength

		{

			get { return this.openLineLength; }

			set 

			{ 

				// There is no range check: a negative length makes the left tick point to the
				// right. The change is reported through OnPropertyChanged.
				this.openLineLength = value;

				OnPropertyChanged();

			}

		}



		/// <summary>

		/// Sets close line length

		/// </summary>

		[

			DefaultValue( 5d),

			Category("Close"),

			Description("Indicates the a lenght of the line of closing price in the Stick mode.")

		]		

		public double CloseLineLength

		{

			get { return this.closeLineLength; }

			set 

			{ 

				// Same as OpenLineLength, for the right tick.
				this.closeLineLength = value;

				OnPropertyChanged();

			}

		}



		/// <summary>

		/// Sets stock series candle width

		/// </summary>

		[

			DefaultValue( 10d),

			Category("Shape"),

			Description("Indicates a length of the candle.")

		]		

		public double CandleWidth

		{

			get { return this.candleWidth; }

			set 

			{ 

				// There is no range check. getPointRect subtracts half of this value from the
				// point's x, so a width of 10 at x 200 gives a rectangle from 195 to 205.
				this.candleWidth = value;

				OnPropertyChanged();

			}

		}



		/// <summary>

		/// Sets stock series shadow style

		/// </summary>

		[

			DefaultValue( typeof(ShadowStyleConverter),"<InitString><item Name='ShadowType' Value='None'></item><item Name='Scale' Value='100'></item><item Name='Offset' Value='2,2'></item><item Name='Color' Value='200,100,100,100'></item></InitString>"),

			Category("Appearance"),

			Description("Indicates a shadow style for a candle.")

		]		

		public ShadowStyle ShadowStyle

		{

			get { return this.shadowStyle; }

			set 

			{ 

				// Same detach, assign and attach sequence. The new style is what every shadow pass
				// in DrawStock receives.
				if(ChartControl.DetectDebugMode() && this.shadowStyle != null)

				{

					this.shadowStyle.PropertyChanged -= new EventHandler(OnDataPointChanged);



				}



				this.shadowStyle = value;



				if(ChartControl.DetectDebugMode() && this.shadowStyle != null)

				{

					this.shadowStyle.PropertyChanged += new EventHandler(OnDataPointChanged);

				}

			}

		}



		/// <summary>

		/// Sets stock series high low style

		/// </summary>

		[

			DefaultValue( typeof(DefaultLineStyle),"<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>"),

			Category("Shape"),

			Description("Indicates a style of the line that is used to display HighPrice and LowPrice in the Stick mode.")

		]		

		public LineStyle HighLowLineStyle

		{

			get { return this.highLowLineStyle; }

			set 

			{ 

				// Same pattern, for the wick and flat-line style.
				if(ChartControl.DetectDebugMode() && this.highLowLineStyle != null)

				{

					this.highLowLineStyle.PropertyChanged -= new EventHandler(OnDataPointChanged);



				}



				this.highLowLineStyle = value;



				if(ChartControl.DetectDebugMode() && this.highLowLineStyle != null)

				{

					this.highLowLineStyle.PropertyChanged += new EventHandler(OnDataPointChanged);

				}

			}

		}



		/// <summary>

		/// A line style that is used to draw stick in the selected state.

		/// </summary>

		[

			DefaultValue( typeof(DefaultLineStyle),"<InitString><item Name='Color' Value='Green'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='1'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item></InitString>"),

			Category("Shape"),

			Description("A line style that is used to draw stick in the selected state.")

		]		

		public LineStyle SelectedLineStyle

		{

			get { return this.selectedLineStyle; }

			set 

			{ 

				// Same pattern. A change applies to the selected point at its next draw.
				if(ChartControl.DetectDebugMode() && this.selectedLineStyle != null)

				{

					this.selectedLineStyle.PropertyChanged -= new EventHandler(OnDataPointChanged);



				}



				this.selectedLineStyle = value;



				if(ChartControl.DetectDebugMode() && this.selectedLineStyle != null)

				{

					this.selectedLineStyle.PropertyChanged += new EventHandler(OnDataPointChanged);

				}

			}

		}



		/// <summary>

		/// A fill style that is used to draw candle in the selected state.

		/// </summary>

		[

			DefaultValue( typeof(DefaultFillStyle),"<InitString><item Name='BeginColor' Value='Black'></item><item Name='EndColor' Value='White'></item><item Name='GradientStyle' Value='DiagonalUp'></item><item Name='BlendFocus' Value='0'></item><item Name='BackColor' Value='Black'></item><item Name='ForeColor' Value='Red'></item><item Name='HatchStyle' Value='LargeGrid'></item><item Name='ImagePosition' Value='Tile'></item><item Name='FillType' Value='Color'></item></InitString>"),

			Category("Shape"),

			Description("A fill style that is used to draw candle in the selected state.")

		]		

		public FillStyle SelectedFillStyle

		{

			get { return this.selectedFillStyle; }

			set 

			{ 

				// Same pattern, for the selected candle fill.
				if(ChartControl.DetectDebugMode() && this.selectedFillStyle != null)

				{

					this.selectedFillStyle.PropertyChanged -= new EventHandler(OnDataPointChanged);



				}



				this.selectedFillStyle = value;



				if(ChartControl.DetectDebugMode() && this.selectedFillStyle != null)

				{

					this.selectedFillStyle.PropertyChanged += new EventHandler(OnDataPointChanged);

				}

			}

		}



		/// <summary>

		/// Stock bar style.

		/// </summary>

		[

			DefaultValue( typeof(StockBarStyleItem),"<InitString><item Name='Color' Value='Black'></item><item Name='DashCap' Value='Flat'></item><item Name='Width' Value='2'></item><item Name='DashStyle' Value='Solid'></item><item Name='LineJoin' Value='Bevel'></item><item Name='ChartType' Value='Regular'></item></InitString>"),

			Description("Indicates a Stock Bar style.")

		]		

		public StockBarStyle StockBarStyle

		{

			get { return this.stockBarStyle; }

			set 

			{ 

				// Same pattern. Draw reaches this style through the property getter when
				// SeriesType is Bar.
				if(ChartControl.DetectDebugMode() && this.stockBarStyle != null)

				{

					this.stockBarStyle.PropertyChanged -= new EventHandler(OnDataPointChanged);



				}



				this.stockBarStyle = value;



				if(ChartControl.DetectDebugMode() && this.stockBarStyle != null)

				{

					this.stockBarStyle.PropertyChanged += new EventHandler(OnDataPointChanged);

				}

			}

		}



		#endregion

		#region Internal implementation



		/// <summary>

		/// Returns the smallest steps between values and dates of data points,

		/// followed by the smallest high-low range.

		/// </summary>

		/// <returns>array of steps, or null when there are no data points</returns>

		internal override AxisStep[] GetMinimumStep()

		{

			// With no points there is nothing to measure, and the code below would index element
			// 0.
			if(series.Count == 0) return null;

			AxisStep retVal = new AxisStep(new System.TimeSpan(0),0);



			// Seeded with the first point's high-low range, so every later range can only lower
			// it. The loop visits point 0 again, which changes nothing.
			double minVal = System.Math.Abs(series[0].HighValue - series[0].LowValue);

			double auxVal;



			foreach(StockDataPoint sp in series)

			{

				auxVal = System.Math.Abs(sp.HighValue - sp.LowValue);



				if(auxVal < minVal)

				{

					minVal = auxVal;

				}

			}



			// Example: two points with ranges 2 and 0.5 give a ValueStep of 0.5 on the second
			// returned step.
			retVal.ValueStep = minVal;



			AxisStep stepArgs = new AxisStep(new System.TimeSpan(0),0);



			// GetData builds a fresh array, so sorting it here leaves the order of points in the
			// collection unchanged.
			double[] values = (double[])GetData("Value");

			System.Array.Sort(values);

			// When every x value is equal there is no gap, and the ValueStep of the first returned
			// step stays 0.
			if(values[0] != values[values.Length-1])

			{

				// Starting from the full span means no neighbour gap can be larger. For sorted
				// values 1, 2 and 4 the gaps are 1 and 2, so the step is 1.
				minVal = System.Math.Abs(values[0] - values[values.Length-1]);

				for(int i=0;i<values.Length-1;i++)

				{

					auxVal = System.Math.Abs(values[i] - values[i+1]);



					if(auxVal < minVal)

					{

						minVal = auxVal;

					}

				}

				stepArgs.ValueStep = minVal;

			}



			// Dates are handled the same way, using ticks. If all dates are equal, DateStep stays
			// at zero length.
			DateTime[] dates = (DateTime[])GetData("Date");

			System.Array.Sort(dates);

			if(dates[0] != dates[dates.Length-1])

			{

				long lngVal;

				long lngMinVal = System.Math.Abs(dates[0].Ticks - dates[dates.Length-1].Ticks);

				for(int i=0;i<dates.Length-1;i++)

				{

					lngVal = System.Math.Abs(dates[i].Ticks - dates[i+1].Ticks);

					if(lngVal < lngMinVal)

					{

						lngMinVal = lngVal;

					}

				}

				// Example: dates at day 0, day 1 and day 3 give gaps of one and two days, so
				// DateStep is one day.
				stepArgs.DateStep = new System.TimeSpan(lngMinVal);

			}



			// The order is fixed: the x steps come first, then the smallest high-low range as the
			// value step of the second element.
			return new AxisStep[]{stepArgs, retVal};

		}



		/// <summary>
		/// Reports how points should be ordered for the current x axis. It returns true with
		/// SortByValue for a Numeric scale, or true with SortByDate for any other scale. It returns
		/// false with SortByValue when GetNextIndex returns no axis.
		/// </summary>
		internal override bool GetSortingMode(out SortingMode sortingMode)

		{

			bool retVal = false;

			sortingMode = SortingMode.SortByValue;



			Axis axis = GetNextIndex();

			if(axis != null)

			{

				sortingMode = (axis.AxisScale == AxisScale.Numeric)?SortingMode.SortByValue:SortingMode.SortByDate;

				retVal = true;

			}



			return retVal;

		}



		/// <summary>

		/// Clears this series - makes it contain no stock data points

		/// </summary>

		public override void Clear()

		{

			// The collection is emptied first, so the scale refresh below sees no points.
			this.series.Clear();



			CartesianChartArea ca = parent as CartesianChartArea;

			if(ca!=null)

			{

				// Recomputes the steps for the now-empty series and, in auto-scale mode, returns
				// the area's scale to its default.
				ca.UpdateScaleSteps();

				if(ca.AutoScaleMode)

				{

					ca.SetScaleToDefault();

				}

			}

		}



		/// <summary>

		/// Draws the visible part of the series

		/// </summary>

		/// <param name="paintManager">Helper class used for drawing

		/// </param>

		public override void Draw(PaintManager paintManager)

		{

			// Both axes are needed to map a point to the screen; if either is missing, nothing is
			// drawn.
			Axis xAxis = GetNextIndex();

			Axis yAxis = GetValidDataNames();



			if(xAxis == null || yAxis == null) return;



			int leftPoint = -1;

			int rightPoint = -1;

			GetIndices(xAxis, series, out leftPoint, out rightPoint);



			// A -1 from GetIndices means no point lies in or next to the visible x range.
			if(leftPoint == -1 || rightPoint == -1) return;



			// Both ends are inclusive. GetIndices widens the run by one point on each side where
			// it can, so the points just outside the axis range are drawn too.
			for(int i=leftPoint; i <= rightPoint; ++i)

			{

				DrawStock(series, i, xAxis, yAxis, paintManager);

			}

		}



		/// <summary>

		/// Sorts a series by x values or dates as specified by

		/// the sorting mode

		/// </summary>

		/// <param name="sortingMode">Indicated whether values

		/// or dates should be used as a key when sorting</param>

		/// <returns><code>true</code> if series were sorted successfully,

		/// <code>false</code> otherwise</returns>

		public override bool Sort(SortingMode sortingMode)

		{

			// Any exception thrown while sorting, such as a cast failure inside the comparer,
			// makes the method return false instead of passing the exception on.
			StockDataPointComparer sm = new StockDataPointComparer(sortingMode);

			bool success = true;



			try

			{

				series.Sort(sm);

			}

			catch(Exception)

			{

				success = false;

			}



			return success;

		}



		/// <summary>

		/// Returns default series name (used when creating new series but

		/// name was not given)

		/// </summary>

		/// <param name="index">index of this series in parent's series collection</param>

		/// <returns>default series name</returns>

		internal override string GetDefaultName(int index)

		{

			// An index of 3 gives "StockSeries3".
			return "StockSeries" + index;

		}



		/// <summary>

		/// Clears selection

		/// </summary>

		/// <param name="supressRedraw">When set to <code>true</code>, does not

		/// draw series.</param>

		internal override void ClearSelection(bool supressRedraw)

		{

			// When no point is selected, nothing happens, not even a redraw.
			if(selectedDataPointIndex != -1)

			{

				// The stored index may point past the end if points were removed after the
				// selection, so it is only used while it is below Count.
				if(selectedDataPointIndex < series.Count)
				{
					series[selectedDataPointIndex].SetSelected(false);
				}

				selectedDataPointIndex = -1;



				// Callers that select a new point straight away pass true here, then report a
				// single change afterwards.
				if(!supressRedraw)

				{

					OnPropertyChanged();

				}

			}

		}



		/// <summary>
		/// Clears the old selection without notifying, then marks every point whose XValue equals
		/// xValue. selectedDataPointIndex keeps the last match, and one OnPropertyChanged reports
		/// the result even when nothing matched.
		/// </summary>
		internal void SelectByValue(double xValue)

		{

			ClearSelection(true);



			int count = series.Count;

			for(int i = 0;i<count;i++)

			{

				StockDataPoint stockDataPoint = series[i];

				// double.Epsilon is the smallest positive double, so this test accepts only values
				// that are equal or differ by that tiny amount.
				if(System.Math.Abs(stockDataPoint.XValue - xValue) <= double.Epsilon)

				{

					stockDataPoint.SetSelected(true);

					selectedDataPointIndex = i;

				}

			}



			OnPropertyChanged();

		}



		/// <summary>
		/// Date counterpart of SelectByValue. Exact DateTime equality picks the points, the index
		/// of the last match is kept, and a change is reported either way.
		/// </summary>
		internal void SelectByDate(System.DateTime xDate)

		{

			ClearSelection(true);



			int count = series.Count;

			for(int i = 0;i<count;i++)

			{

				StockDataPoint stockDataPoint = series[i];

				if(stockDataPoint.XDate == xDate)

				{

					stockDataPoint.SetSelected(true);

					selectedDataPointIndex = i;

				}

			}



			OnPropertyChanged();

		}



		/// <summary>

		/// Used to select data point enclosed in DataPointPair

		/// structures.

		/// </summary>

		/// <param name="pointData">data array sent by a control.

		/// </param>

		internal override void SelectDataPoint(Series.DataPointPair[] pointData)

		{

			// Null input is ignored and the current selection is left as it is.
			if(pointData == null) return;



			// Only the keys present in pointData are filled in; any missing key keeps whatever a
			// new StockDataPoint starts with.
			StockDataPoint sdp = ConvertToStockDataPoint(pointData);

			if(sdp != null)

			{

				SortingMode mode = SortingMode.SortByValue;

				// The return value is ignored. With no x axis the mode stays SortByValue, so
				// selection falls back to matching XValue.
				GetSortingMode(out mode);

				if(mode == SortingMode.SortByValue)

				{

					this.SelectByValue(sdp.XValue);

				}

				else

				{

					this.SelectByDate(sdp.XDate);

				}

			}

		}



		/// <summary>

		/// Notifies that one of the data points changed its values.

		/// </summary>

		/// <param name="oldData">previous values of a data point</param>

		/// <param name="newData">current values of a data point</param>

		/// <param name="changedPropertyIndex">index of a changed property</param>

		internal override void NotifyDataPointChanged(Series.DataPointPair[] oldData, Series.DataPointPair[] newData, int changedPropertyIndex)

		{

			// Without new data, or with a negative index that would make
			// newData[changedPropertyIndex] invalid, the call is dropped.
			if(newData == null || changedPropertyIndex<0) return;



			StockDataPoint newDataPoint = ConvertToStockDataPoint(newData);

			// The key of the changed pair decides which single field is copied below.
			string propName = newData[changedPropertyIndex].Key;



			SortingMode sm;



			// No previous values means a new point. It is appended, the collection is re-sorted
			// when an x axis exists, and the method returns.
			if(oldData == null)

			{

				series.Add(newDataPoint);

				if(this.GetSortingMode(out sm))

				{

					Sort(sm);

				}

				OnPropertyChanged();



				return;

			}



			// The old values are used only to find the existing point by its x value or date.
			StockDataPoint oldDataPoint = ConvertToStockDataPoint(oldData);



			bool useValue = true;

			Axis axis = GetNextIndex();



			// With no x axis, points are matched by XValue.
			useValue = axis == null || axis.AxisScale == AxisScale.Numeric;

				

			int index = -1;

			int count = series.Count;



			// The first point with the old x wins. When x values are duplicated, the later points
			// are never updated by this path.
			for(int i = 0;i<count;i++)

			{

				StockDataPoint sdp = series[i];



				if(((useValue && oldDataPoint.XValue == sdp.XValue)) ||

					(!useValue && oldDataPoint.XDate == sdp.XDate))

				{

					index = i;

					break;

				}

			}



			if(index != -1)

			{

				// Example: on a numeric axis, changing "Value" from 3 to 7 finds the point with
				// XValue 3, sets it to 7, and re-sorts by value so the points stay in ascending x.
				if(propName == "Value")

				{

					series[index].XValue = newDataPoint.XValue;

					// A Value change on a date axis does not affect the order, so no sort is done.
					// Date changes mirror this on a numeric axis.
					if(useValue)

					{

						Sort(SortingMode.SortByValue);

					}

				}

				else if(propName == "Date")

				{

					series[index].XDate = newDataPoint.XDate;

					if(!useValue)

					{

						Sort(SortingMode.SortByDate);

					}

				}

				else if(propName == "OpenValue")

				{

					series[index].OpenValue = newDataPoint.OpenValue;

				}

				else if(propName == "CloseValue")

				{

					series[index].CloseValue = newDataPoint.CloseValue;

				}

				else if(propName == "LowValue")

				{

					series[index].LowValue = newDataPoint.LowValue;

				}

				else if(propName == "HighValue")

				{

					series[index].HighValue = newDataPoint.HighValue;

				}

			}



			// The change is reported even when no point matched the old x.
			OnPropertyChanged();

		}

		#endregion

		#region Private methods



		/// <summary>
		/// Builds a detached StockDataPoint from key-value pairs; the new point is not added to
		/// series here.
		/// </summary>
		private StockDataPoint ConvertToStockDataPoint(Series.DataPointPair[] tpoints)

		{

			if(tpoints == null) return null;



			StockDataPoint retVal = new StockDataPoint();



			foreach(Series.DataPointPair tp in tpoints)

			{

				// Pairs with a null value are skipped, which leaves that field as a new point has
				// it. Unknown keys are ignored.
				if(tp.Value != null)

				{

					if(tp.Key == "Value")

					{

						// The value must be boxed as exactly this type: a boxed int or float under
						// a double key makes the unboxing cast throw InvalidCastException.
						retVal.XValue = (double)tp.Value;

					}

					else if(tp.Key == "Date")

					{

						retVal.XDate = (System.DateTime)tp.Value;

					}

					else if(tp.Key == "OpenValue")

					{

						retVal.OpenValue = (double)tp.Value;

					}

					else if(tp.Key == "CloseValue")

					{

						retVal.CloseValue = (double)tp.Value;

					}

					else if(tp.Key == "LowValue")

					{

						retVal.LowValue = (double)tp.Value;

					}

					else if(tp.Key == "HighValue")

					{

						retVal.HighValue = (double)tp.Value;

					}

				}

			}

			return retVal;

		}



		/// <summary>
		/// Finds the inclusive index range of points to draw for the current axis range. The scan
		/// walks the collection from the start and treats it as ascending in x. Both outputs stay
		/// -1 when there is nothing to draw.
		/// </summary>
		private void GetIndices(Axis xAxis, StockDataPointCollection DataPoints, out int leftPoint, out int rightPoint)

		{

			leftPoint = -1;

			rightPoint = -1;



			// An empty collection or a missing axis leaves both indices at -1.
			if(DataPoints.Count == 0 || xAxis == null) return;



			AxisScale axisMode = xAxis.AxisScale;



			// Numeric axes compare XValue with the numeric range; the other branch compares XDate
			// with the date range in the same way.
			if(axisMode == AxisScale.Numeric)

			{

				NumericScale numAxisRange = xAxis.NumericScale;



				double minValue = numAxisRange.MinValue;

				double maxValue = xAxis.NumericScale.MaxValue;



				int countPts = DataPoints.Count;

				for(int i=0;i<countPts;++i)

				{

					double val = DataPoints[i].XValue;

					// The first point at or above the minimum fixes leftPoint; later points skip
					// this block.
					if(val >= minValue && leftPoint == -1)

					{

						// If even that first point lies beyond the maximum, no point falls inside
						// the range.
						if(val > maxValue)

						{

							// With no earlier point, nothing lies on either side of the range, so
							// both outputs stay -1.
							if(i == 0)

							{

								return;

							}



							// Otherwise the two points on either side of the empty range are
							// returned.
							leftPoint = i-1;

							rightPoint = i;

							break;

						}

						// One point before the first visible one is included when it exists.
						if( i > 0 )

						{

							leftPoint = i-1;

						}

						else

						{

							leftPoint = i;

						}

					}



					// Example: XValues 1, 3, 5, 7 and 9 with range 4 to 6 give leftPoint 1 (value
					// 3) and rightPoint 3 (value 7), so points 1 to 3 are drawn.
					if(val > maxValue && rightPoint == -1)

					{

						rightPoint = i;

					}



					if(leftPoint != -1 && rightPoint != -1) break;

				}

				

				// No point lies above the maximum, so the run extends to the last point.
				if(leftPoint != -1 && rightPoint == -1)

				{

					rightPoint = countPts-1;

				}



				// Reached when every point is below the minimum; both outputs stay -1.
				if(leftPoint == -1 && rightPoint == -1)

				{

					return;

				}

			}

			else

			{

				// The same scan, run on XDate against MinDate and MaxDate.
				DateTimeScale dtAxisRange = xAxis.DateTimeScale;



				DateTime minValue = dtAxisRange.MinDate;

				DateTime maxValue = xAxis.DateTimeScale.MaxDate;



				int countPts = DataPoints.Count;

				for(int i=0;i<countPts;++i)

				{

					DateTime val = DataPoints[i].XDate;

					if(val >= minValue && leftPoint == -1)

					{

						if(val > maxValue)

						{

							if(i == 0)

							{

								return;

							}



							leftPoint = i-1;

							rightPoint = i;

							break;

						}

						if( i > 0 )

						{

							leftPoint = i-1;

						}

						else

						{

							leftPoint = i;

						}

					}



					if(val > maxValue && rightPoint == -1)

					{

						rightPoint = i;

					}



					if(leftPoint != -1 && rightPoint != -1) break;

				}

				

				if(leftPoint != -1 && rightPoint == -1)

				{

					rightPoint = countPts-1;

				}



				if(leftPoint == -1 && rightPoint == -1)

				{

					return;

				}

			}

		}





		/// <summary>
		/// Draws one point in the mode set by stockSeriesType, then stacks its markers above the
		/// high value. In the Candle and Stick modes the shadows are drawn before the visible
		/// strokes, so the strokes lie over them.
		/// </summary>
		private void DrawStock(StockDataPointCollection stockDataPoints, int index,

			Axis xAxis, Axis yAxis, PaintManager paintManager)

		{

			StockDataPoint dp = stockDataPoints[index];



			// The body rectangle spans from open to close vertically, and candleWidth horizontally
			// around the point's x.
			RectangleF rectStick = getPointRect(dp, xAxis, yAxis);



			// Screen y of the high and of the low, used for the wicks, the stick line and marker
			// placement.
			float ypos1 = yAxis.CoordinateConverter.FromDoubleToScreen(dp.HighValue);

			float ypos2 = yAxis.CoordinateConverter.FromDoubleToScreen(dp.LowValue);



			// Holds the rectangle's centre x, its left edge plus half its width; every vertical
			// line is drawn at this x.
			float halfOfWidth = rectStick.X + rectStick.Width/2.0f;



			switch(this.stockSeriesType)

			{

				case StockSeriesType.Candle:



					// Selection takes priority over direction. Otherwise OpenValue above
					// CloseValue picks the down styles, and an equal or lower OpenValue picks the
					// up styles.
					FillStyle upDownStockFillStyle = (dp.GetSelected())?this.selectedFillStyle:((dp.OpenValue > dp.CloseValue)?this.downCandleFillStyle:this.upCandleFillStyle);

					LineStyle upDownStockBorderStyle = (dp.GetSelected())?this.selectedLineStyle:((dp.OpenValue > dp.CloseValue)?this.downCandleBorderStyle:this.upCandleBorderStyle);



					// Shadow pass: wicks only where the high or low reaches beyond the body, then
					// the flat line or the body.
					Pen highLowPen = this.highLowLineStyle.Pen;

					 



					//first y

					if(ypos1<rectStick.Top)

					{

						paintManager.DrawLineShadow(new PointF(halfOfWidth,rectStick.Top-1),new PointF(halfOfWidth,ypos1),highLowPen,this.shadowStyle);



					}





					//second y

					if(ypos2>rectStick.Bottom)

					{

						paintManager.DrawLineShadow(new PointF(halfOfWidth,rectStick.Bottom+1),new PointF(halfOfWidth,ypos2),highLowPen,this.shadowStyle);

					}

					 



					//candle

					if(dp.OpenValue == dp.CloseValue)

					{

						// Equal open and close would give a zero-height rectangle, so a horizontal
						// line at the body top is drawn with the high-low pen instead.
						paintManager.DrawLineShadow(new PointF(rectStick.Left,rectStick.Top),new PointF(rectStick.Right,rectStick.Top),highLowPen,this.shadowStyle);

					}

					else

					{

						// Called with a null fill and border plus the shadow style, unlike the
						// second DrawRectangle below, which passes the styles and a null shadow.
						paintManager.DrawRectangle(null,null,rectStick,this.shadowStyle);

					}





					//first y			

					if(ypos1<rectStick.Top)

					{

						// Visible pass, in the same order as the shadow pass, with a null shadow
						// argument.
						paintManager.DrawLine(new PointF(halfOfWidth,rectStick.Top-1),new PointF(halfOfWidth,ypos1),this.highLowLineStyle, null);

					}





					//second y			

					if(ypos2>rectStick.Bottom)

					{

						paintManager.DrawLine(new PointF(halfOfWidth,rectStick.Bottom+1),new PointF(halfOfWidth,ypos2),this.highLowLineStyle, null);

					}

					 

					//candle

					if(dp.OpenValue == dp.CloseValue)

					{

						paintManager.DrawLine(new PointF(rectStick.Left,rectStick.Top),new PointF(rectStick.Right,rectStick.Top),this.highLowLineStyle, null);

					}

					else

					{

						// The fill and border chosen above draw the body.
						paintManager.DrawRectangle(upDownStockFillStyle,upDownStockBorderStyle,rectStick, null);

					}



					 

					break;



				case StockSeriesType.Stick:



					// Same rule as for candles: selection first, then direction.
					LineStyle upDownLineStyle = (dp.GetSelected())?this.selectedLineStyle:((dp.OpenValue > dp.CloseValue)?this.downLineStyle:this.upLineStyle);



					// When OpenValue is above CloseValue, the left tick sits at the body top and
					// the right tick at the body bottom; otherwise the two swap.
					float closeY = (dp.OpenValue > dp.CloseValue)?rectStick.Top:rectStick.Bottom;

					float openY = (dp.OpenValue > dp.CloseValue)?rectStick.Bottom:rectStick.Top;



					// Pens are fetched on every call, so style changes apply at the next draw.
					Pen openPen = this.openLineStyle.Pen;



					Pen closePen = this.closeLineStyle.Pen;



					Pen upDownPen = upDownLineStyle.Pen;



					//open

					paintManager.DrawLineShadow(new PointF(halfOfWidth,closeY),new PointF((float)(halfOfWidth-this.openLineLength),closeY),openPen,this.shadowStyle);



					//close

					paintManager.DrawLineShadow(new PointF(halfOfWidth,openY),new PointF((float)(halfOfWidth+this.closeLineLength),openY), closePen, this.shadowStyle);



					//hi - lo

					paintManager.DrawLineShadow(new PointF(halfOfWidth,ypos1),new PointF(halfOfWidth,ypos2),upDownPen,this.shadowStyle);



					// When high and low land on the same screen y, the two ticks are replaced by
					// one line from centre minus openLineLength to centre plus closeLineLength,
					// drawn at closeY with highLowLineStyle.
					if(ypos1 != ypos2)

					{

						//open

						paintManager.DrawLine(new PointF(halfOfWidth,closeY),new PointF((float)(halfOfWidth-this.openLineLength),closeY),this.openLineStyle, null);



						//close

						paintManager.DrawLine(new PointF(halfOfWidth,openY),new PointF((float)(halfOfWidth+this.closeLineLength),openY), this.closeLineStyle, null);

					}

					else

					{

						//open+close

						paintManager.DrawLine(new PointF((float)(halfOfWidth-this.openLineLength),closeY),new PointF((float)(halfOfWidth+this.closeLineLength),closeY),this.highLowLineStyle, null);

					}



					//hi - lo

					paintManager.DrawLine(new PointF(halfOfWidth,ypos1),new PointF(halfOfWidth,ypos2),upDownLineStyle, null);												



					break;



				case StockSeriesType.Bar:



					// Bar mode hands the collection, the index and the body rectangle to the bar
					// style; no shadow pass is done here.
					this.StockBarStyle.DrawBar(stockDataPoints, index, xAxis, yAxis, rectStick, paintManager);



					break;

			}





			//marker

			if(dp.Markers.Count > 0)

			{

				// The first marker is centred half its height plus 3 units above the high's y.
				// With the high at 100 and a marker 10 high, it sits at 92.
				PointF thePoint = new PointF(halfOfWidth,(float)(ypos1-(float)(dp.Markers[0].Size.Height/2)-3));

				for(int i=0;i<dp.Markers.Count;i++)

				{

					dp.Markers[i].Draw(thePoint,paintManager,false);

					if(i+1 < dp.Markers.Count)

					{

						// Each following marker moves up by half its own height, half the previous
						// marker's height, and a 3-unit gap. A marker 6 high after the one at 92
						// lands at 92 - (3 + 5 + 3) = 81.
						thePoint.Y = thePoint.Y-((float)(dp.Markers[i+1].Size.Height/2)+(float)(dp.Markers[i].Size.Height/2)+3);

					}

				}

			}

		}





		/// <summary>
		/// Maps open and close to screen y and returns the body rectangle, with its top at the
		/// smaller y and its height equal to their distance.
		/// </summary>
		private RectangleF getPointRect(StockDataPoint dataPoint, Axis xAxis, Axis yAxis)

		{

			float openScreen	= yAxis.CoordinateConverter.FromDoubleToScreen(dataPoint.OpenValue);

			float closeScreen	= yAxis.CoordinateConverter.FromDoubleToScreen(dataPoint.CloseValue);



			// Example: open at y 120 and close at y 80 give top 80 and height 40. With x 200 and
			// width 10 the rectangle is 195, 80, 10, 40.
			float height = (float)(System.Math.Abs(openScreen - closeScreen));

			float Y		 = (openScreen > closeScreen)?closeScreen:openScreen;



			float X = (float)getXpos(dataPoint, xAxis);



			float width = (float)this.candleWidth;

			// width and candleWidth hold the same value; X is shifted left by half of it to centre
			// the body.
			return	new RectangleF((float)(X-candleWidth/2.0), Y, width, height);

		}

		



		/// <summary>
		/// Numeric axes map XValue; any other scale maps XDate.
		/// </summary>
		private double getXpos(StockDataPoint dataPoint, Axis xAxis)

		{

			double retVal;

			if(xAxis.AxisScale == AxisScale.Numeric)

			{

				retVal = xAxis.CoordinateConverter.FromDoubleToScreen(dataPoint.XValue);

			}

			else

			{

				retVal = xAxis.CoordinateConverter.FromDateToScreen(dataPoint.XDate);

			}



			return retVal;

		}





		/// <summary>

		/// Returns all internal series data as an array.

		/// </summary>

		/// <param name="seriesName">Type of data to return (x,

		/// value, etc.)</param>

		/// <returns>array of all values</returns>

		public override System.Array GetData(string seriesName)

		{

			// The base result is discarded; this override builds its own array.
			base.GetData(seriesName);



			double[] stockFields = null;

			DateTime[] dateFields = null;



			System.Array retVal;

			// "Date" yields a DateTime array; every other name yields a double array of the same
			// length.
			if(seriesName == "Date")

			{

				retVal = dateFields = new DateTime[series.Count];

			}

			else

			{

				retVal = stockFields = new double[series.Count];

			}



			for(int i=0;i<series.Count;++i)

			{

				switch(seriesName)

				{

					case "Date":

						dateFields[i] = series[i].XDate;

						break;

					case "Value":

						stockFields[i] = series[i].XValue;

						break;

					case "HighValue":

						stockFields[i] = series[i].HighValue;

						break;

					case "LowValue":

						stockFields[i] = series[i].LowValue;

						break;

					case "OpenValue":

						stockFields[i] = series[i].OpenValue;

						break;

					case "CloseValue":

						stockFields[i] = series[i].CloseValue;

						break;

					// An unknown name leaves every element at 0, so the array holds one zero per
					// point.
					default:

						break;

				}//switch

			}//main for



			return retVal;

		}



		/// <summary>

		/// Sets all internal series data by getting information

		/// from an array.

		/// </summary>

		/// <param name="data">array that has values for properties</param>

		/// <param name="seriesName">type of data in array (i.e. x,

		/// value, etc.)</param>

		/// <param name="validElements">array that determines which

		/// elements from data array should be imported</param>

		/// <param name="localeString">indicates what culture should

		/// be used for conversion</param>

		public override void SetData(	System.Array data,

										string seriesName,

										System.Collections.BitArray validElements,

										string localeString)

		{

			// Base processing runs first, before any point here changes.
			base.SetData(data,seriesName,validElements,localeString);



			//new stock data points are appended

			//to existent stock data points

			if(validElements != null)

			{

				// validElements must match data element for element, because element i of data is
				// kept only when bit i is set.
				if( data.Length != validElements.Length)

				{

					throw new System.ArgumentException("Length parameter that indicates a valid size of data should be equal to the number of elements in the array");

				}

			}



			StockDataPoint dp;



			// Counts accepted elements only, so the k-th accepted element always writes point k.
			int index = 0;



			// Detaching ItemInserted while points are appended avoids a scale refresh and a change
			// report for each new point. The finally block reattaches it even when a bad element
			// throws, and a single refresh follows the loop.
			this.series.ItemInserted -=new StockDataPointCollection.CollectionChangeHandler(OnDataPointInserted);

			try
			{



			for(int i=0;i<data.Length;i++)

			{

				//validation

				if(validElements == null || validElements[i])

				{

					// Existing points are overwritten in order, and new ones are appended once
					// they run out. Example: data of length 4 with bits 1, 0, 1, 1 and 2 existing
					// points updates points 0 and 1 and appends point 2. Points past the last
					// accepted index keep their values.
					if(index >= this.series.Count)

					{

						dp = new StockDataPoint();

						series.Add(dp);

					}

					else

					{

						dp = series[index];

					}

					index++;



					switch (seriesName)

					{

						case "Date":

							// An element of the wrong type throws here; any points written or
							// appended before it stay as they are.
							if(!(data.GetValue(i) is DateTime) && !(data.GetValue(i) is string))

							{

								throw new ArgumentException("Elements in Date array should either contain strings or DateTime objects");

							}





							// Strings are parsed by DateTimeFromString using the culture named by
							// localeString.
							if(data.GetValue(i) is string)

							{

								dp.XDate = DateTimeFromString((string)data.GetValue(i),localeString);

							}

							else

							{

								dp.XDate = (DateTime)data.GetValue(i);

							}



							break;

						case "Value":

							// Numeric fields accept either a double or a string parsed by
							// DoubleFromString with the same locale. A boxed int fails the type
							// test.
							if(!(data.GetValue(i) is double) && !(data.GetValue(i) is string))

							{

								throw new ArgumentException("Elements in Value array should either contain strings or double objects");

							}







							if(data.GetValue(i) is string)

							{

								dp.XValue = DoubleFromString((string)data.GetValue(i),localeString);

							}

							else

							{

								dp.XValue = (double)data.GetValue(i);

							}

							break;

						case "HighValue":

							if(!(data.GetValue(i) is double) && !(data.GetValue(i) is string))

							{

								throw new ArgumentException("Elements in Date array should either contain strings or double objects");

							}





							if(data.GetValue(i) is string)

							{

								dp.HighValue = DoubleFromString((string)data.GetValue(i),localeString);

							}

							else

							{

								dp.HighValue = (double)data.GetValue(i);

							}



							break;

						case "LowValue":

							if(!(data.GetValue(i) is double) && !(data.GetValue(i) is string))

							{

								throw new ArgumentException("Elements in Date array should either contain strings or double objects");

							}







							if(data.GetValue(i) is string)

							{

								dp.LowValue = DoubleFromString((string)data.GetValue(i),localeString);

							}

							else

							{

								dp.LowValue = (double)data.GetValue(i);

							}

							break;

						case "OpenValue":

							if(!(data.GetValue(i) is double) && !(data.GetValue(i) is string))

							{

								throw new ArgumentException("Elements in Date array should either contain strings or double objects");

							}





							if(data.GetValue(i) is string)

							{

								dp.OpenValue = DoubleFromString((string)data.GetValue(i),localeString);

							}

							else

							{

								dp.OpenValue = (double)data.GetValue(i);

							}

							break;

						case "CloseValue":

							if(!(data.GetValue(i) is double) && !(data.GetValue(i) is string))

							{

								throw new ArgumentException("Elements in Date array should either contain strings or double objects");

							}







							if(data.GetValue(i) is string)

							{

								dp.CloseValue = DoubleFromString((string)data.GetValue(i),localeString);

							}

							else

							{

								dp.CloseValue = (double)data.GetValue(i);

							}

							break;

					}

				}//valid elements

			}



			}
			finally
			{
				// Reattached here so that later insertions again update the chart area.
				this.series.ItemInserted +=new StockDataPointCollection.CollectionChangeHandler(OnDataPointInserted);
			}



			CartesianChartArea ca = parent as CartesianChartArea;

			if(ca!=null)

			{

				// Scale steps are recomputed only when the area asks for it through
				// RecalculateMinimumZoomArea, unlike the insert and remove handlers, which always
				// recompute.
				if(ca.RecalculateMinimumZoomArea)

				{

					ca.UpdateScaleSteps();

				}

				if(ca.AutoScaleMode)

				{

					ca.SetScaleToDefault();

				}

			}

		}



		#endregion Internal implementation

		#region Event handlers

		/// <summary>

		/// Event handler - called when one of the styles of the series changed

		/// </summary>

		private void OnDataPointChanged(object sender, System.EventArgs e)

		{

			// Forwards a style's change event as a change of the series.
			OnPropertyChanged();

		}



		/// <summary>
		/// The index and point are unused: any insertion refreshes the scale steps of the whole
		/// area, and auto-scale areas return to their default scale before the change is reported.
		/// </summary>
		private void OnDataPointInserted(int index, StockDataPoint dataPoint)

		{

			CartesianChartArea ca = parent as CartesianChartArea;

			if(ca!=null)

			{

				ca.UpdateScaleSteps();

				if(ca.AutoScaleMode)

				{

					ca.SetScaleToDefault();

				}

			}



			OnPropertyChanged();

		}



		/// <summary>
		/// Removal is handled exactly like insertion.
		/// </summary>
		private void OnDataPointRemoved(int index, StockDataPoint dataPoint)

		{

			CartesianChartArea ca = parent as CartesianChartArea;

			if(ca!=null)

			{

				ca.UpdateScaleSteps();

				if(ca.AutoScaleMode)

				{

					ca.SetScaleToDefault();

				}

			}



			OnPropertyChanged();

		}



		#endregion

		#region Serialization/Deserialization



		/// <summary>

		/// Stores data to be able to restore to the same state

		/// as when this control was serialized

		/// </summary>

		/// <param name="tw">xml text writer used to store data</param>

		/// <param name="propsDictionary">dictionary that indicates what properties

		/// should be serialized</param>

		/// <param name="serializeSelected">indicates if dictionary enlists properties

		/// that should be serialized or not serialized</param>

		/// <param name="culture">indicates what culture should be used during serialization</param>

		public override void Serialize(XmlTextWriter tw, System.Collections.IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)

		{

			// sc holds the property names listed under "StockSeries" in propsDictionary.
			// serializeSelected says whether that list is an inclusion list or an exclusion list.
			StringCollection sc = null;

			bool serializeAll = false;



			//get all serialized props for a series

			if(propsDictionary!=null)

			{

				sc = (StringCollection)propsDictionary["StockSeries"];

			}



			//testing for correct indication of whether or not series

			//should or should not be serialized in a file

			if(!serializeSelected && sc!=null && sc.Contains("StockSeries"))

			{

				// An exclusion list that names "StockSeries" itself drops the whole series.
				return;

			}

			else if(serializeSelected && propsDictionary!=null && sc == null)

			{

				// In inclusion mode, a dictionary with no "StockSeries" entry means nothing from
				// this series is wanted.
				return;

			}

			else

			{

				if(serializeSelected && sc!=null && sc.Contains("StockSeries"))

				{

					// Naming "StockSeries" in an inclusion list includes every property.
					serializeAll = true;

				}

			}



			//start serializing series

			tw.WriteStartElement("series");

			// The runtime type name records which series class wrote the element.
			tw.WriteAttributeString("type",this.GetType().ToString());



			// The attributes must come before the first child element, because XmlTextWriter
			// cannot add attributes once element content has started.
			string tag = "stockSeriesType";



			// Each property is written when there is no list, when everything is included, when an
			// inclusion list names it, or when an exclusion list does not. && binds tighter than
			// ||, so each of the last two clauses pairs a mode with its test.
			if(propsDictionary == null || sc == null || 

				serializeAll || (serializeSelected && sc.Contains(tag) ||

				!serializeSelected && !sc.Contains(tag)))

			{

				tw.WriteAttributeString(tag, this.stockSeriesType.ToString());

			}



			tag = "openLineLength";



			if(propsDictionary == null || sc == null || 

				serializeAll || (serializeSelected && sc.Contains(tag) ||

				!serializeSelected && !sc.Contains(tag)))

			{

				// Numbers are written with the given culture, and Deserialize reads them back with
				// the culture it receives, so both sides need the same culture.
				tw.WriteAttributeString(tag, System.Convert.ToString(this.openLineLength,culture));

			}



			tag = "closeLineLength";



			if(propsDictionary == null || sc == null || 

				serializeAll || (serializeSelected && sc.Contains(tag) ||

				!serializeSelected && !sc.Contains(tag)))

			{

				tw.WriteAttributeString(tag, System.Convert.ToString(this.closeLineLength,culture));

			}

						

			tag = "candleWidth";



			if(propsDictionary == null || sc == null || 

				serializeAll || (serializeSelected && sc.Contains(tag) ||

				!serializeSelected && !sc.Contains(tag)))

			{

				tw.WriteAttributeString(tag, System.Convert.ToString(this.candleWidth,culture));

			}



			tag = "upCandleFillStyle";



			if(propsDictionary == null || sc == null || 

				serializeAll || (serializeSelected && sc.Contains(tag) ||

				!serializeSelected && !sc.Contains(tag)))

			{

				// Each style is wrapped in an element named by its tag, which is the name
				// Deserialize dispatches on; the style writes its own content inside.
				tw.WriteStartElement(tag);

				this.upCandleFillStyle.Serialize(tw,propsDictionary,serializeSelected,culture);

				tw.WriteEndElement();

			}



			tag = "upCandleBorderStyle";



			if(propsDictionary == null || sc == null || 

				serializeAll || (serializeSelected && sc.Contains(tag) ||

				!serializeSelected && !sc.Contains(tag)))

			{

				tw.WriteStartElement(tag);

				this.upCandleBorderStyle.Serialize(tw,propsDictionary,serializeSelected,culture);

				tw.WriteEndElement();

			}



			tag = "downCandleFillStyle";



			if(propsDictionary == null || sc == null || 

				serializeAll || (serializeSelected && sc.Contains(tag) ||

				!serializeSelected && !sc.Contains(tag)))

			{

				tw.WriteStartElement(tag);

				this.downCandleFillStyle.Serialize(tw,propsDictionary,serializeSelected,culture);

				tw.WriteEndElement();

			}



			tag = "downCandleBorderStyle";



			if(propsDictionary == null || sc == null || 

				serializeAll || (serializeSelected && sc.Contains(tag) ||

				!serializeSelected && !sc.Contains(tag)))

			{

				tw.WriteStartElement(tag);

				this.downCandleBorderStyle.Serialize(tw,propsDictionary,serializeSelected,culture);

				tw.WriteEndElement();

			}



			tag = "upLineStyle";



			if(propsDictionary == null || sc == null || 

				serializeAll || (serializeSelected && sc.Contains(tag) ||

				!serializeSelected && !sc.Contains(tag)))

			{

				tw.WriteStartElement(tag);

				this.upLineStyle.Serialize(tw,propsDictionary,serializeSelected,culture);

				tw.WriteEndElement();

			}



			tag = "downLineStyle";



			if(propsDictionary == null || sc == null || 

				serializeAll || (serializeSelected && sc.Contains(tag) ||

				!serializeSelected && !sc.Contains(tag)))

			{

				tw.WriteStartElement(tag);

				this.downLineStyle.Serialize(tw,propsDictionary,serializeSelected,culture);

				tw.WriteEndElement();

			}



			tag = "closeLineStyle";



			if(propsDictionary == null || sc == null || 

				serializeAll || (serializeSelected && sc.Contains(tag) ||

				!serializeSelected && !sc.Contains(tag)))

			{

				tw.WriteStartElement(tag);

				this.closeLineStyle.Serialize(tw,propsDictionary,serializeSelected,culture);

				tw.WriteEndElement();

			}



			tag = "openLineStyle";



			if(propsDictionary == null || sc == null || 

				serializeAll || (serializeSelected && sc.Contains(tag) ||

				!serializeSelected && !sc.Contains(tag)))

			{

				tw.WriteStartElement(tag);

				this.openLineStyle.Serialize(tw,propsDictionary,serializeSelected,culture);

				tw.WriteEndElement();

			}



			tag = "shadowStyle";



			if(propsDictionary == null || sc == null || 

				serializeAll || (serializeSelected && sc.Contains(tag) ||

				!serializeSelected && !sc.Contains(tag)))

			{

				tw.WriteStartElement(tag);

				this.shadowStyle.Serialize(tw,propsDictionary,serializeSelected,culture);

				tw.WriteEndElement();

			}



			tag = "highLowLineStyle";



			if(propsDictionary == null || sc == null || 

				serializeAll || (serializeSelected && sc.Contains(tag) ||

				!serializeSelected && !sc.Contains(tag)))

			{

				tw.WriteStartElement(tag);

				this.highLowLineStyle.Serialize(tw,propsDictionary,serializeSelected,culture);

				tw.WriteEndElement();

			}



			tag = "selectedLineStyle";



			if(propsDictionary == null || sc == null || 

				serializeAll || (serializeSelected && sc.Contains(tag) ||

				!serializeSelected && !sc.Contains(tag)))

			{

				tw.WriteStartElement(tag);

				this.selectedLineStyle.Serialize(tw,propsDictionary,serializeSelected,culture);

				tw.WriteEndElement();

			}



			tag = "selectedFillStyle";



			if(propsDictionary == null || sc == null || 

				serializeAll || (serializeSelected && sc.Contains(tag) ||

				!serializeSelected && !sc.Contains(tag)))

			{

				tw.WriteStartElement(tag);

				this.selectedFillStyle.Serialize(tw,propsDictionary,serializeSelected,culture);

				tw.WriteEndElement();

			}



			tag = "stockBarStyle";



			if(propsDictionary == null || sc == null || 

				serializeAll || (serializeSelected && sc.Contains(tag) ||

				!serializeSelected && !sc.Contains(tag)))

			{

				tw.WriteStartElement(tag);

				this.stockBarStyle.Serialize(tw,propsDictionary,serializeSelected,culture);

				tw.WriteEndElement();

			}



			tag = "dataPoints";



			if(propsDictionary == null || sc == null || 

				serializeAll || (serializeSelected && sc.Contains(tag) ||

				!serializeSelected && !sc.Contains(tag)))

			{

				// A null or empty collection writes no dataPoints element at all.
				if(this.series != null && this.series.Count>0)

				{

					tw.WriteStartElement(tag);

					foreach(StockDataPoint sdp in this.series)

					{

						// Each point writes its own element, and Deserialize reads a "type"
						// attribute from each child to recreate the point.
						sdp.Serialize(tw, propsDictionary, serializeSelected,culture);

					}

					tw.WriteEndElement();

				}

			}



			//separation in between basic props and new props

			base.Serialize(tw, propsDictionary, serializeSelected,culture);

			// The base properties are written inside this same series element, after the stock
			// properties, as the XYSeries element that Deserialize hands to the base class.
			tw.WriteEndElement();

		}





		/// <summary>

		/// Sets series to the same state it was previously serialized to

		/// </summary>

		public override void Deserialize(XmlTextReader tr, CultureInfo culture)

		{

			// Attributes are read while the reader still sits on the series element, before the
			// loop below moves it.
			string tag = "stockSeriesType";



			string sType = tr.GetAttribute(tag);

			if(sType != null)

			{

				// Goes through the SeriesType setter, so the change is reported. Enum.Parse throws
				// on a name that is not a StockSeriesType member.
				SeriesType = (StockSeriesType)System.Enum.Parse(typeof(StockSeriesType),sType);

			}



			tag = "openLineLength";



			sType = tr.GetAttribute(tag);

			if(sType != null)

			{

				// The open and close lengths are set on the fields directly, skipping the setters'
				// change report; candleWidth uses its setter.
				this.openLineLength = System.Convert.ToDouble(sType,culture);

			}



			tag = "closeLineLength";



			sType = tr.GetAttribute(tag);

			if(sType != null)

			{

				this.closeLineLength = System.Convert.ToDouble(sType,culture);

			}



			tag = "candleWidth";



			sType = tr.GetAttribute(tag);

			if(sType != null)

			{

				this.CandleWidth = System.Convert.ToDouble(sType,culture);

			}



			// A self-closing series element has no children and no end tag, so the loop below
			// would never find its end.
			if(tr.IsEmptyElement)

			{

				return;

			}



			// Reads node by node up to the series end tag, dispatching on child element names;
			// unknown elements are passed over.
			do

			{

				tr.Read();



				if(tr.NodeType == XmlNodeType.Element)

				{

					if(tr.Name == "XYSeries")

					{

						//base series props are deserialized

						//in order to make sure changes got propagated

						//across the series

						base.Deserialize(tr, culture);

					}

					else if(tr.Name == "upCandleFillStyle")

					{

						// The existing style objects are filled in place through the getters, so
						// the subscriptions made earlier still point at them.
						this.UpCandleFillStyle.Deserialize(tr, culture);

					}

					else if(tr.Name == "upCandleBorderStyle")

					{

						this.UpCandleBorderStyle.Deserialize(tr, culture);

					}

					else if(tr.Name == "downCandleFillStyle")

					{

						this.DownCandleFillStyle.Deserialize(tr, culture);

					}

					else if(tr.Name == "downCandleBorderStyle")

					{

						this.DownCandleBorderStyle.Deserialize(tr, culture);

					}

					else if(tr.Name == "upLineStyle")

					{

						this.UpLineStyle.Deserialize(tr, culture);

					}

					else if(tr.Name == "downLineStyle")

					{

						this.DownLineStyle.Deserialize(tr, culture);

					}

					else if(tr.Name == "closeLineStyle")

					{

						this.CloseLineStyle.Deserialize(tr, culture);

					}

					else if(tr.Name == "openLineStyle")

					{

						this.OpenLineStyle.Deserialize(tr, culture);

					}

					else if(tr.Name == "shadowStyle")

					{

						this.ShadowStyle.Deserialize(tr, culture);

					}

					else if(tr.Name == "highLowLineStyle")

					{

						this.HighLowLineStyle.Deserialize(tr, culture);

					}

					else if(tr.Name == "selectedLineStyle")

					{

						this.SelectedLineStyle.Deserialize(tr, culture);

					}

					else if(tr.Name == "selectedFillStyle")

					{

						this.SelectedFillStyle.Deserialize(tr, culture);

					}

					else if(tr.Name == "stockBarStyle")

					{

						this.StockBarStyle.Deserialize(tr, culture);

					}

					else if(tr.Name == "dataPoints" && !tr.IsEmptyElement)

					{

						string endElement = "dataPoints";



						do

						{

							tr.Read();



							if(tr.NodeType == XmlNodeType.Element)

							{

								// The "type" attribute names the point class to create, resolved
								// with Type.GetType.
								System.Type pointType = System.Type.GetType(tr.GetAttribute("type"));

								// A type that is neither StockDataPoint nor derived from it is
								// rejected before any instance is made.
								if(pointType != null && !typeof(StockDataPoint).IsAssignableFrom(pointType))
								{
									throw new InvalidCastException("Type " + pointType.FullName + " is not a stock data point type");
								}

								StockDataPoint sdp = (StockDataPoint)Activator.CreateInstance(pointType);



								// Appended to the points already present, then filled from the
								// reader by its own Deserialize.
								this.series.Add(sdp);



								sdp.Deserialize(tr,culture);

							}

						}

						while(!(tr.NodeType == XmlNodeType.EndElement && tr.Name == endElement));

					}

				}

			}

			while(!(tr.NodeType == XmlNodeType.EndElement && tr.Name == "series"));

		}

		#endregion

		#region Collection cleared

		/// <summary>
		/// Reports the change first, then refreshes the area's scale steps and asks the area's own
		/// parent to invalidate the area's bounds.
		/// </summary>
		private void OnCollectionCleared()

		{

			OnPropertyChanged();

			CartesianChartArea ca = parent as CartesianChartArea;

			if(parent != null && ca != null)

			{

				ca.UpdateScaleSteps();

				if(parent.Parent != null)

				{

					parent.Parent.Invalidate(parent.Bounds);

				}

			}

		}

		#endregion



		/// <summary>

		/// Used to sort data points in a collection

		/// </summary>

		private class StockDataPointComparer:IComparer

		{

			/// <summary>
			/// Fixed at construction; decides whether XValue or XDate is the sort key.
			/// </summary>
			private SortingMode mode;



			public StockDataPointComparer(SortingMode mode)

			{

				this.mode = mode;

			}

			#region IComparer Members



			/// <summary>
			/// Casts both arguments, so an item that is not a StockDataPoint throws
			/// InvalidCastException, which Sort turns into a false result.
			/// </summary>
			public int Compare(object x, object y)

			{

				StockDataPoint dp1 = (StockDataPoint)x;

				StockDataPoint dp2 = (StockDataPoint)y;



				if(this.mode == SortingMode.SortByValue)

				{

					// Ascending order: the smaller XValue sorts first, and equal values compare as
					// 0. Example: comparing 2 with 5 gives -1.
					if(dp1.XValue != dp2.XValue)

					{

						return (dp1.XValue < dp2.XValue)?-1:1;

						

					}

					return 0;

				}

				else

				{

					// The same ascending rule applied to XDate; any mode other than SortByValue
					// sorts by date.
					if(dp1.XDate != dp2.XDate)

					{

						return (dp1.XDate < dp2.XDate)?-1:1;

					}

					return 0;

				}

			}



			#endregion

		}

	}



}

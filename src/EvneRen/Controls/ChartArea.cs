using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using EvneRen.Collections;
using EvneRen.Common;
using EvneRen.Serialization;

namespace EvneRen.Controls
{
	/// <summary>
	/// Indicates a description of chart area with axes and other elements.
	/// </summary>
	[
	ToolboxItem(false),
	Designer(typeof(ChartAreaDesigner))
	]
	public abstract partial class ChartArea : Component, IChartDrawable, ChartElement, IXmlSerializable
	{
		#region Protected properties
		
		/// <summary>
		/// Used to keep the current value of <see cref="Bounds"/> property.
		/// </summary>
		protected Rectangle bounds;

		/// <summary>
		/// Indicated the backplane style for the given ChartArea.
		/// </summary>
		protected BackplaneStyle backplaneStyle;
		
		/// <summary>
		/// Indicated the <see cref="ChartArea"/> Z-order value.
		/// </summary>
		protected int zOrder;
		
		/// <summary>
		/// Indicated the <see cref="ChartControl"/> parent component for a <see cref="ChartArea"/>.
		/// </summary>
		protected ChartControl parent;

		/// <summary>
		/// Used to keep link to DockStyle of ChartArea in <see cref="ChartControl"/>.
		/// </summary>
		protected DockStyle dockStyle;

		/// <summary>
		/// Indicated the minimum size of the X axis.
		/// </summary>
		protected int minXAxisSize;

		/// <summary>
		/// Indicated the minimum size of the Y axis.
		/// </summary>
		protected int minYAxisSize;

		/// <summary>
		/// Indicates the data series that belong to a given ChartArea.
		/// </summary>
		protected SeriesCollection series;

		/// <summary>
		/// Indicated the name of the ChartArea.
		/// Every ChartArea in a given ChartControl must have unique name.
		/// </summary>
		protected string name;

		/// <summary>
		/// Specifies that current item is not processing to prevent recursive propagation of Selected property setting.
		/// </summary>
		private bool inSetSelected = false;

		/// <summary>
		/// Specify additional horizontal line values.
		/// </summary>
        protected double additionalHorizontalLineValue1 = 0;
        /// <summary>
        /// Specify additional horizontal line values.
        /// </summary>
		protected double additionalHorizontalLineValue2 = 0;
        /// <summary>
        /// Specify additional horizontal line values.
        /// </summary>
		protected double additionalHorizontalLineValue3 = 0;

		/// <summary>
		/// Init string of the backplane every new ChartArea starts from, and the DefaultValue of
		/// <see cref="BackplaneStyle"/>.
		/// </summary>
		private const string DEFAULT_BACKPLANE_INIT_STRING =
		"<InitString><item Name='Visible' Value='True'></item>" + 
		"<item Name='FillStyle'>" + 
		"<subitem Name='BeginColor' Value='127,175,239'></subitem><subitem Name='EndColor' Value='211,226,249'></subitem>" + 
		"<subitem Name='GradientStyle' Value='Vertical'></subitem><subitem Name='BlendFocus' Value='0'></subitem>" + 
		"<subitem Name='BackColor' Value='Black'></subitem><subitem Name='ForeColor' Value='White'></subitem>" + 
		"<subitem Name='HatchStyle' Value='LargeGrid'></subitem><subitem Name='ImagePosition' Value='Tile'></subitem>" + 
		"<subitem Name='FillType' Value='Gradient'></subitem></item><item Name='ShadowStyle'>" + 
		"<subitem Name='ShadowType' Value='None'></subitem><subitem Name='Scale' Value='100'></subitem>" + 
		"<subitem Name='Offset' Value='2,2'></subitem><subitem Name='Color' Value='White'></subitem></item>" + 
		"<item Name='BorderStyle'><subitem Name='Color' Value='114,129,148'></subitem><subitem Name='DashCap' Value='Flat'></subitem>" + 
		"<subitem Name='Width' Value='1'></subitem><subitem Name='DashStyle' Value='Solid'></subitem>" + 
		"<subitem Name='LineJoin' Value='Bevel'></subitem></item>" + 
		"<item Name='LeftTopCorner' Value='Round; 5%'></item>" + 
		"<item Name='RightTopCorner' Value='Round; 5%'></item>" + 
		"<item Name='LeftBottomCorner' Value='Round; 5%'></item>" + 
		"<item Name='RightBottomCorner' Value='Round; 5%'></item></InitString>";

		/// <summary>
		/// Backplane style every new ChartArea starts from.
		/// </summary>
		private static BackplaneStyle defaultBackplaneStyle = new BackplaneStyle( DEFAULT_BACKPLANE_INIT_STRING );

		#endregion

		#region Public constructors

		/// <summary>
		/// Public default constructor for ChartArea. Initialize all properties and attach to event notification.
		/// </summary>
		public ChartArea()
		{
			// Create own copy of the default backplane style
			this.backplaneStyle = (BackplaneStyle)ChartArea.defaultBackplaneStyle.Clone();
			
			// These starting minimums match the DefaultValue of 70 on MinXAxisSize and
			// MinYAxisSize.
			this.minXAxisSize = 70;
			this.minYAxisSize = 70;

			int x = 110;
			int y = 75;
			// The starting rectangle of 220 by 150 at (110, 75) is larger than the 70 by 70
			// minimum, so it would also pass the Bounds check.
			this.bounds = new Rectangle(x, y, 220, 150);

			// Create series
			this.series = new SeriesCollection( this );

			// Attach to events
			this.series.ItemInserted += new SeriesCollection.CollectionChangeHandler( this.Series_ItemInserted );
			this.series.ItemRemoved += new SeriesCollection.CollectionChangeHandler( this.Series_ItemRemoved );
			
			// The backplane subscription depends on DetectDebugMode, whereas the series handlers
			// are always attached.
			if( ChartControl.DetectDebugMode() )
			{
				this.backplaneStyle.PropertyChanged	+=new EventHandler(this.OnPropertyChanged);
			}
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Used to set <see cref="Bounds"/> property. Driectly set <see cref="bounds"/> protected property.
		/// </summary>
		/// <param name="newBounds">New value of the <see cref="Bounds"/> property.</param>
		protected internal virtual void SetBounds( Rectangle newBounds )
		{
			// Bypasses the parent veto, the minimum-size check and notification that the Bounds
			// setter applies.
			this.bounds = newBounds;
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// Get the state of "selected" flag
		/// </summary>
		/// <returns></returns>
		internal bool IsSelected()
		{
			return inSetSelected;
		}

		/// <summary>
		/// Set the state of "selected" flag
		/// </summary>
		/// <param name="selected"></param>
		internal void SetSelected( bool selected )
		{
			// Selecting an area clears the flag on every area of the parent first, so at most one
			// area in the same ChartControl holds it afterwards.
			if( this.parent != null )
			{
				if( !inSetSelected )
				{
					if( selected )
					{
						foreach( ChartArea ca in this.parent.ChartAreas )
						{
							ca.inSetSelected = false;
						}
					}
				}
			}
			// The flag takes the argument, and without a parent no other area is
			// cleared.
			inSetSelected = selected;
		}

		#endregion

		#region Public methods, Abstract
		

		#region Abstract methods
		/// <summary>
		/// Use this method to apply the autoscale
		/// </summary>
		public abstract void SetScaleToDefault();

		/// <summary>
		/// Reset the scale to default values
		/// </summary>
		public abstract void UndoAllZoomPan();

		/// <summary>
		/// Use this method to undo last zoom pan operation
		/// </summary>
		public abstract void UndoZoomPan();

		/// <summary>
		/// Used to check is specified series related to this chart area.
		/// </summary>
		/// <param name="series">Series to check.</param>
		/// <returns>True if the specified <see cref="Series"/> could be placed into this ChartArea object.</returns>
		internal abstract bool CanStoreSeries( Series series );

		/// <summary>
		/// Used to get the default name for the given index.
		/// </summary>
		/// <param name="index">Index to build the name from.</param>
		/// <returns>Default name.</returns>
		internal abstract string GetDefaultName( int index );

		#endregion

		#endregion

		#region Public properties

		/// <summary>
		/// Indicated the name of the ChartArea.
		/// Every ChartArea in a given ChartControl must have unique name.
		/// </summary>
		public string ChartAreaName
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		/// <summary>
		/// High level read-write property. Holds collection of data series.
		/// </summary>
		[
		Browsable( false ),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Content )
		]
		public SeriesCollection Series
		{
			get
			{
				return this.series;
			}
			set
			{
				// Remove event handlers
				// Old handlers are detached before the field is replaced so the previous
				// collection no longer calls into this area.
				if( this.series != null )
				{
					this.series.ItemInserted	-= new SeriesCollection.CollectionChangeHandler( this.Series_ItemInserted );
					this.series.ItemRemoved		-= new SeriesCollection.CollectionChangeHandler( this.Series_ItemRemoved );
				}

				// Set new value
				this.series = value;

				// Add event handlers
				if( this.series != null )
				{
					this.series.ItemInserted	+= new SeriesCollection.CollectionChangeHandler( this.Series_ItemInserted );
					this.series.ItemRemoved		+= new SeriesCollection.CollectionChangeHandler( this.Series_ItemRemoved );
				}
			}
		}

		#region IGeometrycComponent Members

		/// <summary>
		/// High level property. Specifies a location of the control in its parent.
		/// </summary>
		[
		Category("Layout"),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden),
		Description("The position of left-top corner of the control with respect to its container.")
		]
		public virtual Point Location
		{
			get
			{
				return Bounds.Location;
			}
			set
			{
				Bounds = new Rectangle(value, Bounds.Size);
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// High level property. Specifies a size of the control. 
		/// </summary>
		[
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden),
		Category("Layout"),
		Description("The size of control in pixels.")
		]
		public virtual Size Size
		{
			get
			{
				return Bounds.Size;
			}
			set
			{
				Bounds = new Rectangle(Bounds.Location, value);
				OnPropertyChanged();
			}
		}
		#endregion

		/// <summary>
		/// High level read-write property.
		/// Indicated the background settings for the given ChartArea.
		/// </summary>
		[	

		Category( "Appearance" ),
		Description( "Indicated the background settings for the given ChartArea." ),
		DefaultValue( typeof( DefaultBackplaneStyle ), DEFAULT_BACKPLANE_INIT_STRING )
		]
		public BackplaneStyle BackplaneStyle
		{
			get
			{
				return backplaneStyle;
			}
			set
			{
				// Unsubscribing before the swap and subscribing after keeps exactly one handler on
				// the current style; the change event is raised between the two steps.
				if( null != backplaneStyle && ChartControl.DetectDebugMode() )
				{
					backplaneStyle.PropertyChanged	-= new EventHandler(this.OnPropertyChanged);
				}

				backplaneStyle = value;
				OnPropertyChanged();

				if( null != backplaneStyle && ChartControl.DetectDebugMode() )
				{
					backplaneStyle.PropertyChanged	+=new EventHandler(this.OnPropertyChanged);
				}
			}
		}

		/// <summary>
		/// High level read-write property. Used to get or set parent <see cref="ChartControl"/> for a ChartArea.
		/// </summary>
		[
		Browsable( false ),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )
		]
		public virtual ChartControl Parent
		{
			get
			{
				return this.parent;
			}

			set
			{
				this.parent = value;
			}
		}

		/// <summary>
		/// High level read-write property. 
		/// Indicated the dock style for the given ChartArea.
		/// </summary>
		[
		Category( "Layout" ),
		DefaultValue(DockStyle.None),
		Description( "Indicated the dock style for the given ChartArea." )
		]
		public DockStyle DockStyle
		{
			get
			{
				return dockStyle;
			}

			set
			{
				dockStyle = value;
				OnPropertyChanged();
				
				if( parent != null )
				{
					// Docking changes layout, so the parent rearranges all areas after the
					// notification.
					parent.ArrangeAll();
				}
			}
		}

		/// <summary>
		/// High level read-write property. 
		/// Indicated the minimum size of the X axis.
		/// </summary>
		[
		Category( "Axis" ),
		DefaultValue( 70 ),
		Description( "Indicated the minimum size of the X axis." )
		]
		public int MinXAxisSize
		{
			get
			{
				return minXAxisSize;
			}
			set
			{
				// Negative sizes are ignored without an exception or notification; zero is
				// accepted.
				if( 0 <= value )
				{
					this.minXAxisSize = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// High level read-write property. 
		/// Indicated the minimum size of the Y axis.
		/// </summary>
		[
		Category( "Axis" ),
		DefaultValue( 70 ),
		Description( "Indicated the minimum size of the Y axis." )
		]
		public int MinYAxisSize
		{
			get
			{
				return this.minYAxisSize;
			}
			set
			{
				if( 0 <= value )
				{
					this.minYAxisSize = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Minimum size for the current chart area in pixels
		/// </summary>
		public virtual Size MinSize
		{
			get
			{
				return new Size( this.MinXAxisSize, this.MinYAxisSize );
			}
		}

		/// <summary>
		/// Specified the first Y value on the Y axis to draw horizontal line
		/// </summary>
		[
		Category("Axis"),
		Description( "Indicated the first Y value on the Y axis to draw horizontal line." )
		]
		public double HorizontalLineValue1
		{
			get
			{
				return additionalHorizontalLineValue1;
			}
			set
			{
				// Negative line values are ignored; unlike the other setters, these raise no
				// PropertyChanged.
				if( value >= 0 )
				{
					this.additionalHorizontalLineValue1 = value;
				}
			}
		}
		
		/// <summary>
		/// Specified the second Y value on the Y axis to draw horizontal line
		/// </summary>
		[
		Category("Axis"),
		Description( "Indicated the second Y value on the Y axis to draw horizontal line." )
		]
		public double HorizontalLineValue2
		{
			get
			{
				return additionalHorizontalLineValue2;
			}
			set
			{
				if( value >= 0 )
				{
					this.additionalHorizontalLineValue2 = value;
				}
			}
		}

		/// <summary>
		/// Specified the third Y value on the Y axis to draw horizontal line
		/// </summary>
		[
		Category("Axis"),
		Description( "Indicated the third Y value on the Y axis to draw horizontal line." )
		]
		public double HorizontalLineValue3
		{
			get
			{
				return additionalHorizontalLineValue3;
			}
			set
			{
				if( value >= 0 )
				{
					this.additionalHorizontalLineValue3 = value;
				}
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Used to get series by its name. Return null if series not found.
		/// </summary>
		/// <param name="name">Series name to search.</param>
		/// <returns>Found series or null.</returns>
		public Series GetSeries( string name )
		{
			Series resSeries = null;

			// The first series with a matching name wins; a null name matches a series whose name
			// is null.
			foreach ( Series s in series )
			{
				if( s.SeriesName == name )
				{
					resSeries = s;
					break;
				}
			}

			return resSeries;
		}

		/// <summary>
		/// Draws ChartArea. Called from <see cref="ChartControl"/>
		/// </summary>
		/// <param name="paintManager">Drawing manager class.</param>
		public virtual void Draw( PaintManager paintManager )
		{
			// An invisible backplane draws nothing.
			if( this.backplaneStyle.Visible )
				this.backplaneStyle.Paint( paintManager, bounds );
		}

		#endregion

		#region Public properties

		/// <summary>
		/// High level read-write property. Indicated the size and position of the object.
		/// </summary>
		[
		Category("Layout"),
		Description("Indicated the bounds of the control. Minimal sizes are automatically managed and do not depend on MinXAxisSize and MinYAxisSize")
		]
		public virtual Rectangle Bounds
		{
			get
			{
				return this.bounds;
			}
			set
			{
				// Setting the same rectangle returns early, so the parent is not asked to
				// rearrange for a no-op.
				if( this.bounds == value )
					return;

				bool canContinue = true;

				// Give parent opportunity to accept or reject proposed value 
				if( parent != null )
				{
					// The parent may veto the new bounds; even when it accepts, a size below
					// MinSize still rejects the change.
					canContinue = parent.ArrangeAreas( this, value );
				}

				// Values smaller than the minimal size are rejected
				if( value.Width < MinSize.Width || value.Height < MinSize.Height )
					canContinue = false;

				// A rejected value is dropped silently and no change notification is raised here;
				// the Location and Size setters raise one anyway.
				if( canContinue )
				{
					this.bounds = value;
				}
			}
		}


		/// <summary>
		/// High level read-write property.
		/// Indicated the Z-order for the control.
		/// </summary>
		[
		Category("Layout"),
		DefaultValue(0),
		Description("Indicated the Z-order for the control.")
		]
		public int ZOrder
		{
			get
			{
				return this.zOrder;
			}
			set
			{
				this.zOrder = value;
				if( parent != null )
					parent.GetLayoutManager().GetZOrderManager().SetZOrders();		// recalculate z-order
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Response to the MouseMove event from Parent <see cref="ChartControl"/>
		/// </summary>
		/// <param name="e">Event argument.</param>
		public virtual void OnMouseMove( MouseEventArgs e )
		{
		}

		/// <summary>
		/// Response to the MouseUp event from Parent <see cref="ChartControl"/>
		/// </summary>
		/// <param name="e">Event argument.</param>
		public virtual void OnMouseUp( MouseEventArgs e )
		{
		}

		/// <summary>
		/// Response to the MouseDown event from Parent <see cref="ChartControl"/>
		/// </summary>
		/// <param name="e">Event argument.</param>
		public virtual void OnMouseDown( MouseEventArgs e )
		{
		}

		/// <summary>
		/// Response to the MouseOver event from Parent <see cref="ChartControl"/>
		/// </summary>
		public virtual void OnMouseOver()
		{
		}

		/// <summary>
		/// Response to the MouseWheel event from Parent <see cref="ChartControl"/>
		/// </summary>
		/// <param name="e">Event argument.</param>
		public virtual void OnMouseWheel( MouseEventArgs e )
		{
		}

		private void Series_ItemInserted( int index, Series item )
		{
			// Every inserted series is parented to this area and its changes are relayed as this
			// area's PropertyChanged.
			item.Parent = this;
			item.PropertyChanged += new EventHandler( this.series_PropertyChanged );

			// Only a null or empty name is replaced; a name already used by another series is kept
			// as is.
			if( item.SeriesName == null ||
				item.SeriesName == "" )
			{
				item.SeriesName = GenSeriesName( item );
			}

			OnPropertyChanged();
		}

		private void Series_ItemRemoved( int index, Series item )
		{
			// The handler is removed with a new delegate of the same target and method, which .NET
			// treats as equal, so the subscription made on insert is undone.
			item.PropertyChanged -= new EventHandler( this.series_PropertyChanged );

			OnPropertyChanged();
		}

		/// <summary>
		/// Generates a series name
		/// </summary>
		/// <param name="s">Series for which to generate new name</param>
		/// <returns></returns>
		protected string GenSeriesName(Series s)
		{
			// A null series gets an empty name, which the insert handler does not retry.
			if( s == null )
				return "";

			// Names are tried from index 1 upwards until GetSeries finds no match, so with series
			// for indexes 1 and 2 already present, index 3 is used.
			int index = 1;
			
			string name = s.GetDefaultName( index );

			while( GetSeries( name ) != null )
			{
				index++;
				name = s.GetDefaultName( index );
			}

			return name;
		}

		#endregion

		#region Protected properties

		/// <summary>
		/// Used to set <see cref="DockStyle"/> property. Driectly set <see cref="dockStyle"/> protected property.
		/// </summary>
		/// <param name="dockStyle">New value of the <see cref="DockStyle"/> property.</param>
		protected internal virtual void SetDockStyle( DockStyle dockStyle )
		{
			// Sets the field directly, so neither notification nor parent arrangement takes place.
			this.dockStyle = dockStyle;
		}

		/// <summary>
		/// Raise <see cref="PropertyChanged"/> event
		/// </summary>
		protected void OnPropertyChanged()
		{
			// The handler is checked for null because no subscriber may be attached.
			if( this.PropertyChanged != null )
			{
				this.PropertyChanged( this, EventArgs.Empty );
			}
		}

		private void OnPropertyChanged(object sender, EventArgs e)
		{
			OnPropertyChanged();
		}

		private void series_PropertyChanged(object sender, EventArgs e)
		{
			OnPropertyChanged();
		}


		#endregion

		#region Events

		/// <summary>
		/// Notifies the user when any of properties changed.
		/// </summary>
		public event EventHandler PropertyChanged;

		#endregion

		#region IXmlSerializable Members

		/// <summary>
		/// Serialize this ChartArea object.
		/// </summary>
		/// <param name="tw">XmlTextWriter used for purpose of serialization.</param>
		/// <param name="propsDictionary">Dictionary of all items of the <b>ChartControl</b>, where as a key is the name, and as a value is a StringCollection of all properties used in ChartControl of the corresponding item.</param>
		/// <param name="serializeSelected">Specifies to serialize all or selected properties.</param>
		/// <param name="culture">Culture to use for serialization strings i.e.</param>
		public virtual void Serialize( XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture )
		{
			#region Initial

			// Create selection filters
			StringCollection filter = null;
			bool serializeAll = false;

			// Check whether all or just modified properties should be
			// serialized
			if( propsDictionary != null )
			{
				filter = (StringCollection)propsDictionary[ChartArea.strSerializableName];
			}
			// When the filter for this area lists the area's own name and only selected properties
			// are wanted, every property is written regardless of the other filter entries.
			if( serializeSelected && filter != null && filter.Contains( ChartArea.strSerializableName ) )
			{
				serializeAll = true;
			}


			// Create converters
			RectangleConverter rectangleConverter = new RectangleConverter();

			// Start serialization
			tw.WriteStartElement( ChartArea.strSerializableName );

			// Serialize ChartAreaType
			tw.WriteAttributeString( ChartControl.strChartAreaType, this.GetType().ToString() );

			#endregion
			
			string itemName;


			#region Serialize Bounds
			
			itemName = "Bounds";
			if( propsDictionary == null || filter == null || serializeAll ||
				serializeSelected && filter.Contains( itemName ) ||
				!serializeSelected && !filter.Contains( itemName ) )
			{
				// Attributes are written before any child element, since XmlTextWriter rejects
				// attributes once content has been written.
				tw.WriteAttributeString( itemName, (string)rectangleConverter.ConvertTo( null, culture, bounds, typeof( string ) ) );
			}

			#endregion
			#region Serialize ChartAreaName
			
			itemName = ChartControl.strChartAreaName;
			if( propsDictionary == null || filter == null || serializeAll ||
				serializeSelected && filter.Contains( itemName ) ||
				!serializeSelected && !filter.Contains( itemName ) )
			{
				tw.WriteAttributeString( itemName, ChartAreaName );
			}

			#endregion
			#region Serialize DockStyle
			
			itemName = ChartArea.strDockStyle;
			if( propsDictionary == null || filter == null || serializeAll ||
				serializeSelected && filter.Contains( itemName ) ||
				!serializeSelected && !filter.Contains( itemName ) )
			{
				tw.WriteAttributeString( itemName, this.dockStyle.ToString() );
			}

			#endregion
			#region Serialize MinXAxisSize
			
			itemName = ChartArea.strMinXAxisSize;
			if( propsDictionary == null || filter == null || serializeAll ||
				serializeSelected && filter.Contains( itemName ) ||
				!serializeSelected && !filter.Contains( itemName ) )
			{
				tw.WriteAttributeString( itemName, minXAxisSize.ToString() );
			}

			#endregion
			#region Serialize MinYAxisSize
			
			itemName = ChartArea.strMinYAxisSize;
			if( propsDictionary == null || filter == null || serializeAll ||
				serializeSelected && filter.Contains( itemName ) ||
				!serializeSelected && !filter.Contains( itemName ) )
			{
				tw.WriteAttributeString( itemName, minYAxisSize.ToString() );
			}

			#endregion
			#region Serialize Z-Order
			
			itemName = ChartControl.strZOrder;
			if( propsDictionary == null || filter == null || serializeAll ||
				serializeSelected && filter.Contains( itemName ) ||
				!serializeSelected && !filter.Contains( itemName ) )
			{
				tw.WriteAttributeString( itemName, this.zOrder.ToString() );
			}

			#endregion
			#region Serialize BackplaneStyle

			itemName = BackplaneStyle.strBackplane;
			// Each property is written when there is no filter, when everything is selected, when
			// it is listed and selected mode is on, or when it is not listed and selected mode is
			// off; in non-selected mode the filter works as an exclusion list.
			if( propsDictionary == null || filter == null || serializeAll ||
				serializeSelected && filter.Contains( itemName ) ||
				!serializeSelected && !filter.Contains( itemName ) )
			{
				tw.WriteStartElement( itemName );
				backplaneStyle.Serialize( tw, propsDictionary, serializeSelected, culture );
				tw.WriteEndElement();
			}

			#endregion
			#region Serialize Series

			itemName = ChartArea.strSeries;
			if( propsDictionary == null || filter == null || serializeAll ||
				serializeSelected && filter.Contains( itemName ) ||
				!serializeSelected && !filter.Contains( itemName ) )
			{
				tw.WriteStartElement( itemName );

				foreach( Series series in this.Series )
				{
					series.Serialize( tw, propsDictionary, serializeSelected, culture );
				}
				tw.WriteEndElement();
			}

			#endregion
			// Finish serialization
			tw.WriteEndElement();
		}


		/// <summary>
		/// Deserialize method used to load this ChartArea object from file
		/// </summary>
		/// <param name="tr">XmlTextReader used for purpose of serialization.</param>
		/// <param name="culture">Culture to use for de-serialization strings i.e.</param>
		public virtual void Deserialize( XmlTextReader tr, CultureInfo culture )
		{
			// Create converters
			RectangleConverter rectangleConverter = new RectangleConverter();

			string itemName;
			string sAttr;


			#region Deserialize Bounds
			
			itemName = "Bounds";
			sAttr = tr.GetAttribute( itemName );
			if( sAttr != null ) {
				// Bounds, DockStyle, the minimum sizes and ZOrder are set through fields, so
				// loading skips parent arrangement, the minimum-size check and change
				// notification.
				this.bounds = (Rectangle)rectangleConverter.ConvertFrom( null, culture, sAttr );
			}

			#endregion
			#region Deserialize ChartAreaName
			
			itemName = ChartControl.strChartAreaName;
			sAttr = tr.GetAttribute( itemName );
			if( sAttr != null ) {
				this.ChartAreaName = sAttr;
			}

			#endregion
			#region Deserialize DockStyle
			
			itemName = ChartArea.strDockStyle;
			sAttr = tr.GetAttribute( itemName );
			if( sAttr != null ) {
				// Parsing ignores case, so "fill" and "Fill" both load as DockStyle.Fill.
				this.dockStyle = (DockStyle)Enum.Parse( typeof( DockStyle ), sAttr, true );
			}

			#endregion
			#region Deserialize MinXAxisSize and MinYAxisSize
			
			itemName = ChartArea.strMinXAxisSize;
			sAttr = tr.GetAttribute( itemName );
			if( sAttr != null ) {
				// Convert.ToInt32 uses the current culture rather than the culture argument, and
				// throws FormatException on a non-numeric value.
				this.minXAxisSize = Convert.ToInt32( sAttr );
			}

			itemName = ChartArea.strMinYAxisSize;
			sAttr = tr.GetAttribute( itemName );
			if( sAttr != null ) {
				this.minYAxisSize = Convert.ToInt32( sAttr );
			}

			#endregion			
			#region Deserialize ZOrder
			
			itemName = ChartControl.strZOrder;
			sAttr = tr.GetAttribute( itemName );
			if( sAttr != null ) {
				this.zOrder = Convert.ToInt32( sAttr );
			}

			#endregion
			#region Deserialize nested items
			
			// Read until the ChartArea tag is closed (end of section).
			do
			{
				// Reading moves past the attributes already consumed above, so attributes must be
				// read before this loop starts.
				tr.Read();
				if( tr.NodeType == XmlNodeType.Element ) 
				{
					if( tr.Name == BackplaneStyle.strBackplane ) 
					{
						this.backplaneStyle.Deserialize( tr, culture );
					}
					else if (tr.Name == ChartArea.strSeries && !tr.IsEmptyElement) 
					{
						itemName = ChartArea.strSeries;
						do
						{
							tr.Read();
							// Empty series elements are skipped, so a self-closing series tag
							// never produces an instance.
							if( tr.NodeType == XmlNodeType.Element && !tr.IsEmptyElement ) 
							{
								// Each nested series element names its own concrete type in the
								// attribute keyed by strChartAreaType; a type that is not a Series
								// is refused here before any instance is created.
								Type seriesType = Type.GetType( tr.GetAttribute( ChartControl.strChartAreaType ) );
								if( seriesType != null && !typeof( Series ).IsAssignableFrom( seriesType ) )
								{
									throw new InvalidCastException( "Type '" + seriesType.FullName + "' is not a series type." );
								}
								Series series = (Series)Activator.CreateInstance( seriesType );
								// The series is added to the collection before its own data is
								// read, so the insert handler sets its parent and, if the name is
								// still empty, assigns a generated name that Deserialize may then
								// overwrite.
								Series.Add( series );
								series.Deserialize( tr, culture );
							}
						}while ( !(tr.NodeType == XmlNodeType.EndElement && tr.Name == itemName) );
					}
				}
			}while( !(tr.NodeType == XmlNodeType.EndElement && tr.Name == ChartArea.strSerializableName) );
			#endregion
		}
		#endregion
	}
}

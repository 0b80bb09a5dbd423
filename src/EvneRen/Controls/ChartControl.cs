/*
 * A Windows Forms control that hosts chart areas, legends and annotations. It docks the areas into
 * its client rectangle, paints a backplane and then every element in one sorted pass, and in
 * master-slave modes links the primary axes of its Cartesian areas. Insert and remove events from
 * the three collections keep the layout element list current, re-run arrangement and axis linking,
 * and hook each element's property changes to a repaint. BeginInit and EndInit bracket loading: a
 * flag suppresses layout until EndInit arranges everything once. The same control also writes and
 * reads itself as one XML element that wraps every child collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Globalization;
using System.Windows.Forms;
using System.Collections;
using EvneRen.Serialization;
using System.Xml;
using EvneRen.Common;
using EvneRen.Collections;
using DeployLX.Licensing.v3;

namespace EvneRen.Controls
{
    /// <summary>
    /// Each of the three collections is built with this control as owner. Serialize and Deserialize
    /// treat the control as the root element, and each child writes and reads its own nested
    /// element.
    /// </summary>
    [ToolboxBitmap(typeof(ChartControl), "chartcontrol16.png")]
    [LicenseProvider(typeof(ActionDispatcher))]
    [Designer(typeof(ChartDesigner))]
    public class ChartControl : System.Windows.Forms.UserControl, ISupportInitialize, IXmlSerializable
	{
        #region License/Debugging
        /// <summary>
        /// The static constructor replaces this value with a log.txt path in the user's desktop
        /// folder before any instance exists.
        /// </summary>
        internal static string _logPath = @"*path*\EvneRen.Controls\log.txt";

        #endregion

        #region XML and data names

        /// <summary>
        /// Attribute holding a chart area's name.
        /// </summary>
        internal const string strChartAreaName = "ChartAreaName";

        /// <summary>
        /// Attribute holding the full type name of a serialized chart area or series; Deserialize
        /// creates the object from it.
        /// </summary>
        internal const string strChartAreaType = "type";

        /// <summary>
        /// Attribute holding an element's z-order.
        /// </summary>
        internal const string strZOrder = "ZOrder";

        #endregion

        #region Private/Internal fields

        /// <summary>
        /// Painted first, behind every chart element, inside the outer margins.
        /// </summary>
        private BackplaneStyle _backplaneStyle;
        /// <summary>
        /// Always created as a GraphicsPaintManager. PaintHandler casts to that type to hand it
        /// each Graphics, so another implementation here would fail with an invalid cast on the
        /// first paint.
        /// </summary>
        private PaintManager _paintManager;
        /// <summary>
        /// Taken off ClientRectangle to get the backplane rectangle, and again before the inner
        /// margins to get the docking rectangle.
        /// </summary>
        private Margins _margins = new Margins(1, 1, 1, 1);
        private Margins _innerMargins = new Margins(4, 4, 4, 4);

        /// <summary>
        /// Gap in pixels left after each docked area: Width after Left and Right areas, Height
        /// after Top and Bottom areas.
        /// </summary>
        private Size _caSpace = new Size(4, 4);
		private ArrangementMode _caArrangementMode = ArrangementMode.None;

        /// <summary>
        /// Holds the element list that the insert and remove handlers maintain. Both
        /// GetLayoutManager and GetSelectionService return this one object.
        /// </summary>
        private ChartLayout _layoutEngine;
        private ChartAreaCollection _chartAreaCollection;
        private LegendCollection _legendCollection;
        private AnnotationCollection _annotationCollection;
        /// <summary>
        /// Static, so one result is shared by every instance; DetectDebugMode explains how it is
        /// cached.
        /// </summary>
        private static bool isInDesignMode = false;
        /// <summary>
        /// True between BeginInit and EndInit. While it is set, ArrangeAreas returns at once, so
        /// areas added during loading are not laid out one at a time.
        /// </summary>
        private bool _deserializing = false;
        /// <summary>
        /// Guards Dispose, so unsubscribing and license disposal run once even if Dispose is called
        /// repeatedly.
        /// </summary>
        private bool _disposed = false;
        private ParsingErrorReportMode _parsingErrorReportMode = ParsingErrorReportMode.ShowMessageBox;
        private string _Locale = string.Empty;

        /// <summary>
        /// Stays null when the license request throws, and PaintHandler then draws nothing.
        /// </summary>
        private SecureLicense license;
        
        #endregion
        
        #region ChartControl()
        /// <summary>
        /// Order matters here. The collections exist before ChartLayout is built over this control,
        /// and every handler is attached before Size is set. As a result, the SizeChanged raised by
        /// that assignment already runs ArrangeAll, against collections that are still empty.
        /// </summary>
        public ChartControl()
        {
            _backplaneStyle= new BackplaneStyle();
			_paintManager = new GraphicsPaintManager();
            try
            {
                // Any exception from the request is swallowed. Construction still succeeds, but
                // license stays null and the control paints nothing.
                license = ActionDispatcher.RequestLicense(this, null, null);
            }
            catch
            {
            }

            InitializeComponent();

            // Double buffering with all painting done in WM_PAINT avoids flicker, and ResizeRedraw
            // repaints the whole control after every resize.
            this.SetStyle(ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.DoubleBuffer, true);
            this.UpdateStyles();

            _chartAreaCollection = new ChartAreaCollection(this);
            _annotationCollection = new AnnotationCollection(this);
            _legendCollection = new LegendCollection(this);

            _caArrangementMode = ArrangementMode.None;
            _backplaneStyle.FillStyle.FillType = FillType.Color;
            _backplaneStyle.FillStyle.ForeColor = System.Drawing.Color.FromArgb(232, 235, 240);
            // Docking layout is the mode a new control ends up with.
            _caArrangementMode = ArrangementMode.DockStyle;

            _layoutEngine = new ChartLayout(this);

            this.Paint += new PaintEventHandler(PaintHandler);

            _chartAreaCollection.ItemInserted += new ChartAreaCollection.CollectionChangeHandler(ChartAreaInsertedHandler);
            _chartAreaCollection.ItemRemoved += new ChartAreaCollection.CollectionChangeHandler(ChartAreaRemovedHandler);

            _annotationCollection.ItemInserted += new AnnotationCollection.CollectionChangeHandler(this.AnnotationInsertedHandler);
            _annotationCollection.ItemRemoved += new AnnotationCollection.CollectionChangeHandler(this.AnnotationRemovedHandler);

            _legendCollection.ItemInserted += new LegendCollection.CollectionChangeHandler(this.LegendInsertedHandler);
            _legendCollection.ItemRemoved += new LegendCollection.CollectionChangeHandler(this.LegendRemovedHandler);

            this.SizeChanged += new EventHandler(ChartControlSizedChanged);

            // Setting the size raises SizeChanged, which runs ArrangeAll through the handler
            // attached just above.
            this.Size = new System.Drawing.Size(440, 273);

            // Backplane property changes repaint the control only when DetectDebugMode finds a
            // devenv command line.
            if(DetectDebugMode())
                _backplaneStyle.PropertyChanged +=new EventHandler(ObjectPropertyChangedHandler);
        }
        #endregion

        #region Static ChartControl()
        /// <summary>
        /// Runs once, before the type is first used.
        /// </summary>
        static ChartControl()
        {
            _logPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\log.txt";
            WriteDebugInfo(DateTime.Now.ToString() + "\n-------- Log Started -------\n");
        }
        #endregion

        
        #region ChartControl Properties

        #region Backplane Style

        [Category("Appearance"), Description("Indicated the background settings.")]
        public BackplaneStyle BackplaneStyle
        {
            get { return _backplaneStyle; }
            set 
            {
                // Moves the repaint subscription from the old style to the new one. Removing with
                // a fresh delegate works because delegates to the same method on the same instance
                // compare equal.
                if (_backplaneStyle != null && DetectDebugMode())
                    _backplaneStyle.PropertyChanged -= new EventHandler(ObjectPropertyChangedHandler);
                _backplaneStyle = value; 
                if (_backplaneStyle != null && DetectDebugMode())
                    _backplaneStyle.PropertyChanged +=new EventHandler(ObjectPropertyChangedHandler);
            }
        }

        #endregion

        #region ChartControl Margins

        /// <summary>
        /// Setting this does not rearrange the areas; the new value takes effect on the next
        /// ArrangeAll or paint.
        /// </summary>
        [Category("Layout"), Description("Indicated the margins between border and control's client area.")]
        public Margins OuterMargins
        {
            get { return _margins; }
            set { _margins = value; }
        }
        #endregion

        #region InnderMargins

        [Category("Layout"), Description("Indicated the margins between border and the inner work area.")]
        public Margins InnerMargins
        {
            get { return _innerMargins; }
            set { _innerMargins = value; }
        }

        #endregion

        #region ChartAreaLayoutEngine

        /// <summary>
        /// Returns the single layout engine created in the constructor. Its element list mirrors
        /// the chart areas, legends and annotations through the insert and remove handlers.
        /// </summary>
        internal ChartLayout GetLayoutManager()
        {
            return _layoutEngine;
        }

        /// <summary>
        /// Gets the layout that tracks the active (mouse-capturing) element; the same object as
        /// GetLayoutManager returns.
        /// </summary>
        internal ChartLayout GetSelectionService()
        {
            return _layoutEngine;
        }

        #endregion

        #region Caption space size

        /// <summary>
        /// Assigning an equal size does nothing, while a different size re-runs layout immediately.
        /// </summary>
        [Category("Layout"), Description("Indicated the space size between ChartAreas.")]
        public Size SpaceSize
		{
			get {return _caSpace;}
			set
			{
				if(_caSpace != value)
				{
					_caSpace = value;
					ArrangeAll();
				}
			}
		}
		#endregion

        #region ArrangementMode

        [Category("Layout"), Description("Indicated the arrangement mode of ChartArea within the ChartControl work area.")]
		public ArrangementMode ArrangementMode
		{
			get	{return _caArrangementMode;}
			set
			{
				if(_caArrangementMode == value) 
					return;

                // CancelAxisSynchronization is driven by the mode that is set, so the links of the
                // previous mode are cancelled before the mode changes.
                CancelAxisSynchronization();
                _caArrangementMode = value;

                // Layout runs before SynchronizeAxes for two reasons. Master selection reads the
                // area bounds that ArrangeAll sets, and in master-slave modes ArrangeAll also
                // forces every area's dock style.
                ArrangeAll();

                // Axis sync is only set up for the master-slave modes.
                if (_caArrangementMode == ArrangementMode.MasterSlaveHorizontal || _caArrangementMode == ArrangementMode.MasterSlaveVertical)
                    SynchronizeAxes();
			}
        }
        #endregion

        #region ChartAreas
        /// <summary>
        /// Content visibility makes the designer write the collection's items rather than replace
        /// the collection itself.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ChartAreaCollection ChartAreas
		{
			get { return _chartAreaCollection; }
			set { _chartAreaCollection = value; }
        }
        #endregion

        #region Legends
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public LegendCollection Legends
		{
			get { return _legendCollection; }
			set { _legendCollection = value; }
        }
        #endregion

        #region Annotations
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public AnnotationCollection Annotations
		{
			get { return _annotationCollection; }
			set { _annotationCollection = value; }
        }
        #endregion

        #region ParsingErrorReportMode

        [Description("Specifies a form the information is presented about error occurred when parsing a string containing DateTime or double value when loading data from an external source - a CSV or XML file.")]
        [DefaultValue(ParsingErrorReportMode.ShowMessageBox)]
        public ParsingErrorReportMode ParsingErrorReportMode
        {
            get { return _parsingErrorReportMode; }
            set { _parsingErrorReportMode = value; }
        }
        #endregion

        #region Locale

        [Description("A string that specifies the locale that should be used to convert strings to DateTime or double values when loading data from external files. For possible values of the locale string see the MSDN sections related to CultureInfo.")]
        [DefaultValue("")]
        public string Locale
        {
            get { return _Locale; }
            set 
            {
                // The CultureInfo constructor throws an ArgumentException-derived exception for a
                // name it does not recognise, so an invalid value is rejected before it is stored.
                CultureInfo info = new CultureInfo(value);
                _Locale = value; 
            }
        }
        #endregion

        #endregion

        #region ChartControl Interface

        #region InDesignMode

        /// <summary>
        /// Reports whether the process command line contains "devenv", matched case-sensitively.
        /// Only a true result is cached in the static flag; while the flag is false, every call
        /// searches the command line again.
        /// </summary>
        static internal bool DetectDebugMode()
        {
            if (!isInDesignMode)
            {
                isInDesignMode = System.Environment.CommandLine.IndexOf("devenv") != -1;
            }
            return isInDesignMode;
        }

        #endregion

        #region GetChartArea

        /// <summary>
        /// A linear search that returns the first area whose name equals name exactly, or null.
        /// GetDefaultChartAreaName relies on null to mean the name is still free.
        /// </summary>
        public ChartArea GetChartArea(string name)
        {
            ChartArea ca = null;
            foreach (ChartArea c in _chartAreaCollection)
            {
                if(c.ChartAreaName == name)
                {
                    ca = c;
                    break;
                }
            }
            return ca;
        }
        #endregion

        #region GetLegend

        /// <summary>
        /// Same contract as GetChartArea: the first legend with an exactly equal name, or null.
        /// </summary>
        public Legend GetLegend(string name)
        {
            Legend leg = null;
            foreach (Legend l in _legendCollection)
            {
                if (l.LegendName == name)
                {
                    leg = l;
                    break;
                }
            }
            return leg;
        }

        #endregion

        #endregion

        #region Logging

        protected internal static void WriteDebugInfo(string str)
        {
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Detaches the handlers this control attached to itself and its collections, disposes the
        /// license, then calls the base Dispose. Removing the VisibleChanged handler does no harm
        /// if EndInit never attached it.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
            if(_disposed)
                return;

			if(disposing)
			{
                this.Paint -= new PaintEventHandler(this.PaintHandler);
                this.VisibleChanged -= new EventHandler(this.ChartControlVisibleChanged);

                _chartAreaCollection.ItemInserted -= new ChartAreaCollection.CollectionChangeHandler(this.ChartAreaInsertedHandler);
                _chartAreaCollection.ItemRemoved -= new ChartAreaCollection.CollectionChangeHandler(this.ChartAreaRemovedHandler);

                _annotationCollection.ItemInserted -= new AnnotationCollection.CollectionChangeHandler(this.AnnotationInsertedHandler);
                _annotationCollection.ItemRemoved -= new AnnotationCollection.CollectionChangeHandler(this.AnnotationRemovedHandler);

                this.SizeChanged -= new System.EventHandler(this.ChartControlSizedChanged);
            }
            // Set before base.Dispose, so any later call returns at the top.
            _disposed = true;

            if (disposing && license != null)
                license.Dispose();

			base.Dispose( disposing );
		}

		#endregion

		#region Event Handlers

        /// <summary>
        /// Uses only e.Graphics and the control's own ClientRectangle, never the clip rectangle.
        /// That is why SaveToBitmap and SaveToMetafile can call it directly with a Graphics of
        /// their own.
        /// </summary>
        private void PaintHandler(object sender, PaintEventArgs e)
        {
            // Without a license nothing is painted and EndPaint is not raised.
            if (license == null)
                return;

            // A hidden control paints nothing, and this also leaves the save methods with only
            // their transparent fill.
            if (!this.Visible)
                return;

            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            ((GraphicsPaintManager)_paintManager).SetGraphics(e.Graphics);

            Rectangle rect = _margins.Inflate(this.ClientRectangle);

            if(_backplaneStyle.Visible)
                _backplaneStyle.Paint(_paintManager, rect);

            // The three collections are merged into one list so that a single sort orders areas,
            // legends and annotations together. Every item must implement IChartDrawable, or the
            // cast in the loop throws.
            ArrayList list = new ArrayList(_chartAreaCollection);
            list.AddRange(_legendCollection);
            list.AddRange(_annotationCollection);
            list.Sort(new RegionComparer());
            // The list is drawn from its end back to its start. The item sorted first is therefore
            // drawn last and covers the others wherever they overlap.
            for (int l = list.Count - 1; l >= 0; --l)
            {
                ((IChartDrawable)list[l]).Draw(this._paintManager);
            }

            // EndPaint fires after all drawing, for screen paints and the save methods alike.
            if (this.EndPaint != null)
                this.EndPaint(this, new EventArgs());
        }


		/// <summary>
		/// Gives an unnamed area a default name before anything else uses the name. It then
		/// registers the area with the layout element list and re-runs layout and axis linking so
		/// the new area takes part in both. Finally it hooks the area's property changes to
		/// repaints.
		/// </summary>
		private void ChartAreaInsertedHandler(int index, ChartArea area)
		{
            if (area.ChartAreaName == null || area.ChartAreaName == string.Empty)
                area.ChartAreaName = GetDefaultChartAreaName(area);

            this.GetLayoutManager().GetElements().AddElement(area);

            ArrangeAll();
            SynchronizeAxes();

            area.PropertyChanged += new EventHandler(ObjectPropertyChangedHandler);
        }

        /// <summary>
        /// Mirrors the insert handler: the area leaves the element list, and layout and axis
        /// linking are rebuilt without it.
        /// </summary>
        private void ChartAreaRemovedHandler(int index, ChartArea area)
		{
			this.GetLayoutManager().GetElements().RemoveElement(area);
            ArrangeAll();
            SynchronizeAxes();
            area.PropertyChanged -= new EventHandler(ObjectPropertyChangedHandler);
        }

        /// <summary>
        /// Asks the area for its default name for 1, 2, 3 and so on, and returns the first name
        /// GetChartArea does not find. For example, if the names for 1 and 2 are taken, the loop
        /// returns the name for 3. A null area yields an empty name.
        /// </summary>
        private string GetDefaultChartAreaName(ChartArea area)
        {
            if (area == null)
                return string.Empty;

            int caNumber = 1;
            string name = area.GetDefaultName(caNumber);
            while (GetChartArea(name) != null)
            {
                caNumber++;
                name = area.GetDefaultName(caNumber);
            }
            return name;
        }

        /// <summary>
        /// Numbering starts at the current legend count rather than at 1. For example, with a Count
        /// of 2 and a legend already named Legend2, the method tries Legend2 and returns Legend3.
        /// </summary>
        private string GetDefaultLegendName()
        {
            int caNumber = _legendCollection.Count;
            string name = "Legend" + caNumber.ToString();
            while (GetLegend(name) != null)
            {
                caNumber++;
                name = "Legend" + caNumber.ToString();
            }
            return name;
        }

        /// <summary>
        /// Annotations receive no default name and trigger no layout. They only join the element
        /// list and repaint the control when they change.
        /// </summary>
        private void AnnotationInsertedHandler(int index, Annotation anno)
        {
            this.GetLayoutManager().GetElements().AddElement(anno);
            anno.PropertyChanged += new EventHandler(ObjectPropertyChangedHandler);
        }

        private void AnnotationRemovedHandler(int index, Annotation anno)
        {
            this.GetLayoutManager().GetElements().RemoveElement(anno);
            anno.PropertyChanged -= new EventHandler(ObjectPropertyChangedHandler);
        }

        /// <summary>
        /// A full layout with no area's size overridden.
        /// </summary>
        internal bool ArrangeAll()
        {
            return ArrangeAreas(null, Rectangle.Empty);
        }

        /// <summary>
        /// Docks each area, in collection order, into whatever remains of the client rectangle
        /// after the outer and inner margins. When element is one of the areas, bounds supplies its
        /// size in place of its current bounds, which lets a caller try out a new size. The result
        /// reports whether every docked area met its MinSize.
        /// </summary>
        internal bool ArrangeAreas(ChartElement element, Rectangle bounds)
        {
            if (_deserializing)
                return true;
            if (_caArrangementMode == ArrangementMode.None)
            {
                this.Invalidate();
                return true;
            }

            Rectangle client = this.ClientRectangle;
            client = _margins.Inflate(client);
            client = _innerMargins.Inflate(client);
            // Current bounds are saved so that a failed layout can be undone completely.
            Rectangle[] caBounds = new Rectangle[_chartAreaCollection.Count];
            for (int ii = 0; ii < caBounds.Length; ii++)
                caBounds[ii] = _chartAreaCollection[ii].Bounds;

            bool layoutFail = false;
            foreach (ChartArea ca in _chartAreaCollection)
            {
                // In master-slave modes every area's dock style is overwritten: horizontal stacks
                // the areas from the bottom up, and vertical places them from the left across.
                if (_caArrangementMode == ArrangementMode.MasterSlaveHorizontal)
                    ca.SetDockStyle(DockStyle.Bottom);
                if (_caArrangementMode == ArrangementMode.MasterSlaveVertical)
                    ca.SetDockStyle(DockStyle.Left);

                // Only the size of rect is used; the position always comes from the remaining
                // client rectangle.
                Rectangle rect = (element != null && (object)ca == (object)element) ? bounds : ca.Bounds;

                switch (ca.DockStyle)
                {
                    // A Top area spans the full remaining width and keeps its own height. The
                    // remaining rectangle then loses that height plus SpaceSize.Height from its
                    // top. For example, with the remainder starting at y = 5, a 100-pixel-high
                    // area and a 4-pixel gap, the next area starts at y = 109.
                    case DockStyle.Top:
                        ca.SetBounds(new Rectangle(client.Location, new Size(client.Width, rect.Size.Height)));
                        client = new Margins(0, rect.Size.Height + _caSpace.Height, 0, 0).Inflate(client);
                        break;
                    // A Right area spans the full remaining height at the right edge and keeps its
                    // own width. Its width plus SpaceSize.Width then comes off the right of the
                    // remainder.
                    case DockStyle.Right:
                        ca.SetBounds(new Rectangle(new Point(client.Right - rect.Size.Width, client.Top), new Size(rect.Size.Width, client.Height)));
                        client = new Margins(0, 0, rect.Size.Width + _caSpace.Width, 0).Inflate(client);
                        break;
                    // A Bottom area spans the full remaining width at the bottom. Its height plus
                    // SpaceSize.Height then comes off the bottom of the remainder.
                    case DockStyle.Bottom:
                        ca.SetBounds(new Rectangle(new Point(client.Left, client.Bottom - rect.Size.Height), new Size(client.Width, rect.Size.Height)));
                        client = new Margins(0, 0, 0, rect.Size.Height + _caSpace.Height).Inflate(client);
                        break;
                    // A Left area spans the full remaining height at the left. Its width plus
                    // SpaceSize.Width then comes off the left of the remainder.
                    case DockStyle.Left:
                        ca.SetBounds(new Rectangle(client.Location, new Size(rect.Size.Width, client.Height)));
                        client = new Margins(rect.Size.Width + _caSpace.Width, 0, 0, 0).Inflate(client);
                        break;
                    // Fill takes everything that remains and does not shrink the remainder, so any
                    // area docked after it is placed on top of the filled area.
                    case DockStyle.Fill:
                        ca.SetBounds(new Rectangle(client.Location, client.Size));
                        break;
                    // Undocked areas keep their bounds and skip the MinSize check.
                    case DockStyle.None:
                        continue;
                }

                // A zero MinSize component means that side has no limit. The first area that ends
                // up smaller than its minimum stops the loop, and the areas after it are not
                // placed.
                Size minSize = ca.MinSize;
                if (minSize.Width != 0)
                {
                    if (ca.Size.Width < minSize.Width)
                    {
                        layoutFail = true;
                        break;
                    }
                }
                if (minSize.Height != 0)
                {
                    if (ca.Size.Height < minSize.Height)
                    {
                        layoutFail = true;
                        break;
                    }
                }
            }
            // Every area gets its saved bounds back, including areas already moved in this pass,
            // so a failed call leaves the layout as it was.
            if (layoutFail)
            {
                for (int ii = 0; ii < caBounds.Length; ii++)
                    _chartAreaCollection[ii].SetBounds(caBounds[ii]);
            }

            // The control is repainted whether the layout succeeded or failed.
            this.Invalidate();

            return !layoutFail;
        }

        /// <summary>
        /// Renders one frame through PaintHandler into an offscreen 32-bit ARGB bitmap the size of
        /// the control, then saves it in the given format. The transparent fill keeps unpainted
        /// pixels transparent where the format supports alpha. The license and visibility checks in
        /// PaintHandler still apply.
        /// </summary>
        public void SaveToBitmap(string filename, System.Drawing.Imaging.ImageFormat format)
        {
            Bitmap bitmap = new Bitmap(this.Width, this.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            Graphics g = Graphics.FromImage(bitmap);
            g.FillRectangle(Brushes.Transparent, this.ClientRectangle);
            this.PaintHandler(this, new PaintEventArgs(g, this.ClientRectangle));

            bitmap.Save(filename, format);
        }

        /// <summary>
        /// Records the same rendering into a metafile on disk. A screen device context from the
        /// control serves only as the reference for creating the metafile and is released before
        /// any drawing. Disposing g before meta ends the recording before the metafile is released.
        /// </summary>
        public void SaveToMetafile(string filename)
        { 
            Graphics gx = this.CreateGraphics();
            IntPtr hdc = gx.GetHdc();
            Metafile meta = new Metafile(filename, hdc);
            gx.ReleaseHdc(hdc);
            gx.Dispose();
            Graphics g = Graphics.FromImage(meta);
            g.FillRectangle(Brushes.Transparent, this.ClientRectangle);
            this.PaintHandler(this, new PaintEventArgs(g, this.ClientRectangle));
            g.Dispose();
            meta.Dispose();
        }
        
        /// <summary>
        /// Clears the links for the current mode. Then, in a master-slave mode with more than one
        /// area, it picks one Cartesian area as master and links every other Cartesian area's
        /// primary X axis (horizontal mode) or primary Y axis (vertical mode) to the master's.
        /// Non-Cartesian areas are never linked, but they still count toward the more-than-one
        /// check.
        /// </summary>
        internal void SynchronizeAxes()
        {
            CancelAxisSynchronization();
            if (this.ArrangementMode == ArrangementMode.MasterSlaveHorizontal)
            {
                if (_chartAreaCollection.Count > 1) //Synchronization works only for more than 1 element
                {
                    // Horizontal master: the Cartesian area furthest down wins, because bottom
                    // moves to each chosen area's Bottom. The start value is the top of the client
                    // area, in the same coordinates as the area bounds.
                    int bottom = this.ClientRectangle.Top;
                    CartesianChartArea master = null;

                    for (int i = 0; i < _chartAreaCollection.Count; i++)
                    {
                        CartesianChartArea ca = _chartAreaCollection[i] as CartesianChartArea;
                        if (ca != null)
                        {
                            // An area wins only if it starts below the previous winner's bottom.
                            // For example, take areas spanning 10 to 110 and 114 to 214, in either
                            // order. Once bottom reaches 214, nothing above it can win, so the
                            // lower area ends as master.
                            if (ca.Bounds.Top > bottom)
                            {
                                bottom = ca.Bounds.Bottom;
                                master = ca;
                            }
                        }
                    }

                    if (master != null)
                    {
                        for (int i = 0; i < _chartAreaCollection.Count; i++)
                        {
                            CartesianChartArea ca = _chartAreaCollection[i] as CartesianChartArea;
                            if (ca != master
                                    && ca != null)
                            {
                                ca.PrimaryXAxis.SynchronizeWithAxis(master.PrimaryXAxis);
                            }
                        }
                    }
                }
            }
            else if (this.ArrangementMode == ArrangementMode.MasterSlaveVertical)
            {
                if (_chartAreaCollection.Count > 1) //Synchronization works only for more than 1 element
                {
                    // Vertical master: the leftmost Cartesian area wins, starting from the
                    // right of the client area, in the same coordinates as the area bounds.
                    int rightH = this.ClientRectangle.Right;
                    CartesianChartArea master = null;

                    for (int i = 0; i < _chartAreaCollection.Count; i++)
                    {
                        CartesianChartArea ca = _chartAreaCollection[i] as CartesianChartArea;
                        if (ca != null)
                        {
                            // For example, with Left values 300, 5 and 150 in that order, the area
                            // at 300 becomes master and then the area at 5. The value 150 is not
                            // less than 5, so the area at 5 remains master.
                            if (ca.Bounds.Left < rightH)
                            {
                                rightH = ca.Bounds.Left;
                                master = ca;
                            }
                        }
                    }

                    if (master != null)
                    {
                        for (int i = 0; i < _chartAreaCollection.Count; i++)
                        {
                            CartesianChartArea ca = _chartAreaCollection[i] as CartesianChartArea;
                            if (ca != master
                                    && ca != null)
                            {
                                ca.PrimaryYAxis.SynchronizeWithAxis(master.PrimaryYAxis);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancels links only on the axis kind the current mode uses: X for horizontal and Y for
        /// vertical. In any other mode it does nothing, and links made under a different mode are
        /// left untouched.
        /// </summary>
        internal void CancelAxisSynchronization()
        {
            if (this.ArrangementMode == ArrangementMode.MasterSlaveHorizontal)
            {
                for (int i = 0; i < _chartAreaCollection.Count; i++)
                {
                    CartesianChartArea ca = _chartAreaCollection[i] as CartesianChartArea;
                    if (ca != null && ca.PrimaryXAxis != null)
                    {
                        ca.PrimaryXAxis.CancelSynchronization();
                    }
                }
            }
            else if (this.ArrangementMode == ArrangementMode.MasterSlaveVertical)
            {
                for (int i = 0; i < _chartAreaCollection.Count; i++)
                {
                    CartesianChartArea ca = _chartAreaCollection[i] as CartesianChartArea;
                    if (ca != null && ca.PrimaryYAxis != null)
                    {
                        ca.PrimaryYAxis.CancelSynchronization();
                    }
                }
            }
        }

        /// <summary>
        /// Every resize re-runs layout so that docked areas follow the new client size.
        /// </summary>
        private void ChartControlSizedChanged(object sender, EventArgs args)
        {
            ArrangeAll();
        }


        /// <summary>
        /// One handler shared by the backplane, areas, legends and annotations: any property change
        /// repaints the whole control.
        /// </summary>
        private void ObjectPropertyChangedHandler(object sender, EventArgs e)
        {
            this.Invalidate();
        }


        /// <summary>
        /// An unnamed legend gets a numbered default name before it joins the layout element list.
        /// </summary>
        private void LegendInsertedHandler(int index, Legend legend)
        {
            if (legend.LegendName == null || legend.LegendName == string.Empty)
                legend.LegendName = GetDefaultLegendName();
            this.GetLayoutManager().GetElements().AddElement(legend);
            legend.PropertyChanged += new EventHandler(ObjectPropertyChangedHandler);
        }

        private void LegendRemovedHandler(int index, Legend legend)
        {
            this.GetLayoutManager().GetElements().RemoveElement(legend);
            legend.PropertyChanged -= new EventHandler(ObjectPropertyChangedHandler);
        }

        /// <summary>
        /// Attached only in EndInit, so visibility changes cause repaints only after initialisation
        /// has ended.
        /// </summary>
        private void ChartControlVisibleChanged(object sender, EventArgs e)
        {
            this.Invalidate();
        }
        
        #region InitializeComponent

        private void InitializeComponent()
        {
            this.Name = "ChartControl";
        }
        #endregion

        #endregion

        #region EndPaint Event

        /// <summary>
        /// Raised at the end of every PaintHandler run that draws, including the renders for
        /// SaveToBitmap and SaveToMetafile.
        /// </summary>
        public event EventHandler EndPaint;

        #endregion

        #region ISupportInitialize Members

        /// <summary>
        /// Removes and disposes only the first area, if there is one, after clearing its Parent;
        /// any further areas stay. It then sets the flag that makes ArrangeAreas do nothing until
        /// EndInit.
        /// </summary>
        public void BeginInit()
        {
            if (_chartAreaCollection.Count > 0)
            {
                ChartArea ca = _chartAreaCollection[0];
                if (ca != null)
                {
                    _chartAreaCollection.Remove(ca);
                    ca.Parent = null;
                    ca.Dispose();
                }
            }
            _deserializing = true;

        }

        /// <summary>
        /// Clears the loading flag, then lays out and links axes once for everything added in the
        /// meantime. Each Cartesian area's reset button gets a visibility check bound to that same
        /// area's IsResetButtonAllowed.
        /// </summary>
        public void EndInit()
        {
            this.VisibleChanged += new EventHandler(this.ChartControlVisibleChanged);

            _deserializing = false;
            ArrangeAll();
            SynchronizeAxes();

            foreach (ChartArea c in _chartAreaCollection)
            {
                CartesianChartArea cc = c as CartesianChartArea;
                if (cc != null)
                    cc.ResetButton.SetVisibilityValidator(new ScrollToolButton.VisibilityValidator(cc.IsResetButtonAllowed));
            }
        }
        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// Writes one ChartControl element, in the order Deserialize reads it. Mode, spacing and
        /// dock go in as attributes; the backplane, margins, bounds and child collections go in as
        /// nested elements. propsDictionary maps "ChartControl" to a StringCollection of property
        /// names, and the dictionary is passed unchanged to every child.
        /// </summary>
        public void Serialize(XmlTextWriter tw, IDictionary propsDictionary, bool serializeSelected, CultureInfo culture)
        {
            // Replaced by the dictionary entry when a dictionary is given. A null entry leaves
            // propList null, and then every property is written.
            System.Collections.Specialized.StringCollection propList = new System.Collections.Specialized.StringCollection();
            bool defaultSettings = false;
            if (propsDictionary != null)
                propList = (System.Collections.Specialized.StringCollection)propsDictionary["ChartControl"];
            // Listing "ChartControl" itself while serializeSelected is true selects every property
            // of this control.
            if ((serializeSelected) && (propList != null) && (propList.Contains("ChartControl")))
                defaultSettings = true;

            SizeConverter sizeConverter = new SizeConverter();
            RectangleConverter rectConverter = new RectangleConverter();
            tw.WriteStartElement("ChartControl");

            // A property is written when: no filter applies; the whole control is selected;
            // serializeSelected is true and the name is listed; or serializeSelected is false and
            // the name is not listed. The list therefore includes names in one mode and excludes
            // them in the other. For example, serializeSelected false with the list {"Bounds"}
            // writes everything except Bounds.
            if (propsDictionary == null || propList == null || defaultSettings || (serializeSelected && propList.Contains("ArrangementMode")) || (!serializeSelected && !propList.Contains("ArrangementMode")))
                tw.WriteAttributeString("ArrangementMode", _caArrangementMode.ToString());

            if (propsDictionary == null || propList == null || defaultSettings || (serializeSelected && propList.Contains("SpaceSize")) || (!serializeSelected && !propList.Contains("SpaceSize")))
                tw.WriteAttributeString("SpaceSize", (string)sizeConverter.ConvertTo(null, culture, _caSpace, typeof(string)));

            if (propsDictionary == null || propList == null || defaultSettings || (serializeSelected && propList.Contains("Dock")) || (!serializeSelected && !propList.Contains("Dock")))
                tw.WriteAttributeString("Dock", this.Dock.ToString());

            if (propsDictionary == null || propList == null || defaultSettings || (serializeSelected && propList.Contains("BackplaneStyle")) || (!serializeSelected && !propList.Contains("BackplaneStyle")))
            {
                tw.WriteStartElement("BackplaneStyle");
                _backplaneStyle.Serialize(tw, propsDictionary, serializeSelected, culture);
                tw.WriteEndElement();
            }

            if (propsDictionary == null || propList == null || defaultSettings || (serializeSelected && propList.Contains("OuterMargins")) || (!serializeSelected && !propList.Contains("OuterMargins")))
            {
                tw.WriteStartElement("OuterMargins");
                _margins.Serialize(tw, propsDictionary, serializeSelected, culture);
                tw.WriteEndElement();
            }

            if (propsDictionary == null || propList == null || defaultSettings || (serializeSelected && propList.Contains("InnerMargins")) || (!serializeSelected && !propList.Contains("InnerMargins")))
            {
                tw.WriteStartElement("InnerMargins");
                _innerMargins.Serialize(tw, propsDictionary, serializeSelected, culture);
                tw.WriteEndElement();
            }
            if (propsDictionary == null || propList == null || defaultSettings || (serializeSelected && propList.Contains("Bounds")) || (!serializeSelected && !propList.Contains("Bounds")))
            {
                tw.WriteStartElement("Bounds");
                // SpaceSize and Bounds are converted with the given culture, so reading them back
                // needs the same culture.
                tw.WriteAttributeString("rect", (string)rectConverter.ConvertTo(null, culture, this.Bounds, typeof(string)));
                tw.WriteEndElement();
            }


            if (propsDictionary == null || propList == null || defaultSettings || (serializeSelected && propList.Contains("ChartAreas")) || (!serializeSelected && !propList.Contains("ChartAreas")))
            {
                tw.WriteStartElement("ChartAreas");
                // Deserialize rebuilds only ChartArea elements whose type attribute names a
                // ChartArea-derived type.
                foreach (ChartArea ca in this.ChartAreas)
                    ca.Serialize(tw, propsDictionary, serializeSelected, culture);
                tw.WriteEndElement();
            }

            if (propsDictionary == null || propList == null || defaultSettings || (serializeSelected && propList.Contains("Legends")) || (!serializeSelected && !propList.Contains("Legends")))
            {
                tw.WriteStartElement("Legends");
                foreach (Legend leg in this.Legends)
                    leg.Serialize(tw, propsDictionary, serializeSelected, culture);
                tw.WriteEndElement();
            }

            if (propsDictionary == null || propList == null || defaultSettings || (serializeSelected && propList.Contains("Annotations")) || (!serializeSelected && !propList.Contains("Annotations")))
            {
                tw.WriteStartElement("Annotations");
                foreach (Annotation anno in this.Annotations)
                    anno.Serialize(tw, propsDictionary, serializeSelected, culture);
                tw.WriteEndElement();
            }


            tw.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader on the ChartControl start element. It reads the attributes there,
        /// then walks child nodes until the matching end element. Values are stored straight into
        /// fields, so no layout or axis linking runs here; that waits for a later ArrangeAll, such
        /// as the one in EndInit.
        /// </summary>
        public void Deserialize(XmlTextReader tr, CultureInfo culture)
        {
            SizeConverter sizeConverter = new SizeConverter();
            RectangleConverter rectConverter = new RectangleConverter();

            
            if (tr.GetAttribute("ArrangementMode") != null)
                _caArrangementMode = (ArrangementMode)System.Enum.Parse(typeof(ArrangementMode), tr.GetAttribute("ArrangementMode"));

            if (tr.GetAttribute("SpaceSize") != null)
                _caSpace = (Size)sizeConverter.ConvertFrom(null, culture, tr.GetAttribute("SpaceSize"));

            if (tr.GetAttribute("Dock") != null)
                this.Dock = (System.Windows.Forms.DockStyle)System.Enum.Parse(typeof(System.Windows.Forms.DockStyle), tr.GetAttribute("Dock"));

            // A self-closing element has no children and no end tag to read up to.
            if (tr.IsEmptyElement)
                return;

            do
            {
                // Each pass reads one node and checks it against every known child name; elements
                // with other names are stepped over. A nested Deserialize must leave the reader on
                // a node from which this loop can continue toward the closing ChartControl tag.
                tr.Read();
                if (tr.NodeType == XmlNodeType.Element && tr.Name == "BackplaneStyle")
                    _backplaneStyle.Deserialize(tr, culture);

                if (tr.NodeType == XmlNodeType.Element && tr.Name == "OuterMargins")
                    _margins.Deserialize(tr, culture);
                if (tr.NodeType == XmlNodeType.Element && tr.Name == "InnerMargins")
                    _innerMargins.Deserialize(tr, culture);
                if (tr.NodeType == XmlNodeType.Element && tr.Name == "Bounds")
                    this.Bounds = (Rectangle)rectConverter.ConvertFrom(null, culture, tr.GetAttribute("rect"));

                // An empty ChartAreas element has no end tag, and the inner loop stops only at
                // that end tag, so it is entered only for non-empty elements.
                if (tr.NodeType == XmlNodeType.Element && tr.Name == "ChartAreas" && !tr.IsEmptyElement)
                {
                    do
                    {
                        tr.Read();
                        if (tr.NodeType == XmlNodeType.Element && tr.Name == "ChartArea")
                        {
                            // A missing type attribute makes Type.GetType throw
                            // ArgumentNullException. A name that does not resolve yields null and
                            // the element is skipped, as is a type not derived from ChartArea.
                            // Accepted types need a public parameterless constructor for
                            // CreateInstance.
                            System.Type areaType = System.Type.GetType(tr.GetAttribute("type"));
                            if (areaType != null && typeof(ChartArea).IsAssignableFrom(areaType))
                            {
                                ChartArea area =
                                (ChartArea)System.Activator.CreateInstance(areaType);

                                // The area is added before it reads its own content, so
                                // ChartAreaInsertedHandler runs first and assigns a default name
                                // if the new area has none.
                                this.ChartAreas.Add(area);
                                area.Deserialize(tr, culture);
                            }
                        }

                    } while ((tr.NodeType != XmlNodeType.EndElement) || (tr.Name != "ChartAreas"));
                }

                if (tr.NodeType == XmlNodeType.Element && tr.Name == "Legends" && !tr.IsEmptyElement)
                {
                    do
                    {
                        tr.Read();
                        if (tr.NodeType == XmlNodeType.Element && tr.Name == "Legend")
                        {
                            // Legends are always created as plain Legend objects, since no type
                            // attribute is read. Adding them first gives an unnamed legend a
                            // default name and puts it in the layout list.
                            Legend l = new Legend();
                            this.Legends.Add(l);
                            l.Deserialize(tr, culture);
                        }

                    } while ((tr.NodeType != XmlNodeType.EndElement) || (tr.Name != "Legends"));
                }


                if (tr.NodeType == XmlNodeType.Element && tr.Name == "Annotations" && !tr.IsEmptyElement)
                {
                    do
                    {
                        tr.Read();
                        if (tr.NodeType == XmlNodeType.Element && tr.Name == "Annotation")
                        {
                            // Annotations are likewise always created as plain Annotation objects
                            // and added before they read their content.
                            Annotation anno = new Annotation();
                            this.Annotations.Add(anno);
                            anno.Deserialize(tr, culture);
                        }

                    } while ((tr.NodeType != XmlNodeType.EndElement) || (tr.Name != "Annotations"));
                }


            } while ((tr.NodeType != XmlNodeType.EndElement) || (tr.Name != "ChartControl"));
        }
		#endregion
	}
}

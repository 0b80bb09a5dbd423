/*
 * Designs a chart control in the Windows Forms designer. Its verbs create chart areas, annotations
 * and legends through the designer host, and it keeps the element it tracks in step with the
 * selection service. It paints that element's selection frame and grab handles, and carries out
 * the resize and move drags chosen by the mouse handlers. Initialize must run first: it finds the
 * services, hooks their events and the control's mouse events, and Dispose unhooks them. The drag
 * handlers share iComponentSelected, iRefreshDelegate, iOldRectangle and the flags below, which
 * OnMouseDown sets, DoMove and the DoResize methods update, and OnMouseUp applies and resets.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing;
using EvneRen.Controls;
using EvneRen.Collections;
using System.Runtime.InteropServices;

internal partial class ChartDesigner : ControlDesigner
{
	/// <summary>
	/// Its SelectionChanged event drives OnSelectionChanged, and SetSelected writes through it; it
	/// stays null when the host offers no such service.
	/// </summary>
	private ISelectionService iSelectionService;
	private DesignerVerbCollection iDesignerVerbCollection;
	private IDesignerHost iDesignerHost;
	/// <summary>
	/// Raises ComponentChanged after a drag in OnMouseUp, and supplies the removing and changed
	/// events handled below.
	/// </summary>
	private IComponentChangeService iComponentChangeService;

	private ChartControl iChartControl;
	/// <summary>
	/// The chart element whose handles are painted and which drags act on; null when the chart
	/// itself or something outside it is selected.
	/// </summary>
	private ChartElement iComponentSelected;

	/// <summary>
	/// Both brushes are built by CreateBrushes in Initialize and disposed in Dispose.
	/// </summary>
	private Brush iActiveAreaBrush;
	private Brush iInactiveAreaBrush;

	/// <summary>
	/// One drag step; the point is in the chart control's client coordinates, as taken from the
	/// mouse event.
	/// </summary>
	private delegate void PointDragHandler(Point newPosition);

	/// <summary>
	/// The step handler chosen by OnMouseDown for the current drag, null when no drag is running;
	/// OnMouseUp clears it.
	/// </summary>
	private PointDragHandler iRefreshDelegate;

	/// <summary>
	/// True until DoMove draws its first outline of a drag; while true, OnMouseUp has no outline to
	/// erase and DoMove ignores a pointer still at the press point.
	/// </summary>
	private bool iForceInvalidation = true;

	/// <summary>
	/// During a move, the outline last drawn and the bounds applied on release; after a change, the
	/// bounds last reported.
	/// </summary>
	private Rectangle iOldRectangle;
	private Point iOffset;
	/// <summary>
	/// Lets OnSelectionChanged keep a selected annotation across a right click, so OnMouseUp can
	/// set its pivot.
	/// </summary>
	private bool iMouseButtonPressedRight=false;
	private bool iMoved=false;
	/// <summary>
	/// Whether the last outline DoMove drew lies inside the client area; OnMouseUp erases only such
	/// an outline.
	/// </summary>
	private bool iInside=false;
	/// <summary>
	/// Bounds at the press; OnMouseUp reports a change only when the bounds differ from these.
	/// </summary>
	private Rectangle iComponentRect;
	private Point iMouseDownPoint;
	/// <summary>
	/// Set when removing an area or annotation moves the selection, so OnSelectionChanged can
	/// reselect inside the chart once the host selects the form.
	/// </summary>
	private bool iComponentDeleted=false;
	/// <summary>
	/// Guards against running the unhooking and brush disposal twice.
	/// </summary>
	private bool iDisposed=false;
	/// <summary>
	/// Win32 SetCursor, called with handles from Cursors to change the pointer shape directly
	/// during hovers and drags.
	/// </summary>
	[DllImport("User32.dll", SetLastError=true)]
	private static extern IntPtr SetCursor(IntPtr newCursorHandle);

	public ChartDesigner() 
	{
		iForceInvalidation = true;

		// The verbs are built once here and handed to the designer through the Verbs property.
		iDesignerVerbCollection = new DesignerVerbCollection();
		iDesignerVerbCollection.Add(new DesignerVerb("AddXYArea...", new EventHandler(this.AddCartesianArea)));
		iDesignerVerbCollection.Add(new DesignerVerb("AddPFArea...", new EventHandler(this.AddPFArea)));
		iDesignerVerbCollection.Add(new DesignerVerb("AddAnnotation...", new EventHandler(this.AddAnnotation)));
		iDesignerVerbCollection.Add(new DesignerVerb("AddLegend...", new EventHandler(this.AddLegend)));
	}

	public override DesignerVerbCollection Verbs
	{
		get
		{
			return iDesignerVerbCollection;
		}
	}

	public override void Initialize(IComponent component)
	{
		base.Initialize(component);

		// For any other control iChartControl stays null, so no events are hooked and the null
		// checks in the handlers return early.
		if (!(Control is ChartControl))
			return;

		iChartControl = Control as ChartControl;

		// Any service may be missing; each subscription below is guarded for that.
		iSelectionService = GetService(typeof(ISelectionService)) as ISelectionService;
		iComponentChangeService = GetService(typeof(IComponentChangeService)) as IComponentChangeService;
		iDesignerHost = GetService(typeof(IDesignerHost)) as IDesignerHost;

		if (iSelectionService != null)
		{
			iSelectionService.SelectionChanged += new EventHandler(this.OnSelectionChanged);
		}

		if (iComponentChangeService != null)
		{
			iComponentChangeService.ComponentRemoving += new ComponentEventHandler(this.OnComponentRemoving);
			iComponentChangeService.ComponentChanged += new ComponentChangedEventHandler(this.OnComponentChanged);
		}

		// The designer handles mouse input on the control itself; GetHitTest decides which points
		// reach these handlers.
		iChartControl.MouseDown += new MouseEventHandler(this.OnMouseDown);
		iChartControl.MouseUp += new MouseEventHandler(this.OnMouseUp);
		iChartControl.MouseMove += new MouseEventHandler(this.OnMouseMove);

		CreateBrushes();
	}

	/// <summary>
	/// A chart newly dropped on a form gets its first area.
	/// </summary>
	public override void InitializeNewComponent(IDictionary defaultValues)
	{
		base.InitializeNewComponent(defaultValues);

		if (iChartControl == null || iDesignerHost == null)
			return;

		// Only after the host is known can the area be created as a designer component.
		CreateDefaultArea();
	}

	/// <summary>
	/// Tells the designer whether the control, and so the mouse handlers here, gets the mouse at a
	/// screen point. A right button or a selected annotation passes every point through. Otherwise
	/// a point counts when it lies within 14 pixels of any element: bounds (10,10,100,50) become
	/// (-4,-4,128,78).
	/// </summary>
	protected override bool GetHitTest(Point point)
	{
		if (iChartControl == null)
			return false;

		if (Control.MouseButtons == MouseButtons.Right || iComponentSelected is Annotation)
			return true;

		Point _ptInControl = iChartControl.PointToClient(point);
		bool _hitTest = false;

		int _count = iChartControl.GetLayoutManager().GetElements().Count;
		// The loop does not stop at a match; any one hit is enough for the result.
		for (int _i = 0; _i < _count; _i++)
		{
			ChartElement _c = iChartControl.GetLayoutManager().GetElements().GetElement(_i);
			Rectangle _rect = _c.Bounds;

			// The margin covers the 7-pixel handles drawn outside the bounds, with room to spare.
			_rect.Inflate(7*2, 7*2);
			if (_c != null && _rect.Contains(_ptInControl))
				_hitTest = true;
		}

		return _hitTest;
	}

	protected override void Dispose(bool disposing)
	{
		if (iDisposed)
			return;

		if (disposing)
		{
			if (iSelectionService != null)
			{
				// New delegates to the same methods compare equal, so these removals undo the
				// subscriptions made in Initialize.
				iSelectionService.SelectionChanged -= new EventHandler(this.OnSelectionChanged);
			}

			if (iComponentChangeService != null)
			{
				iComponentChangeService.ComponentRemoving -= new ComponentEventHandler(this.OnComponentRemoving);
				iComponentChangeService.ComponentChanged -= new ComponentChangedEventHandler(this.OnComponentChanged);
			}

			if (iChartControl != null)
			{
				iChartControl.MouseDown -= new MouseEventHandler(this.OnMouseDown);
				iChartControl.MouseUp -= new MouseEventHandler(this.OnMouseUp);
				iChartControl.MouseMove -= new MouseEventHandler(this.OnMouseMove);
			}

			if (iInactiveAreaBrush != null)
				iInactiveAreaBrush.Dispose();

			if (iActiveAreaBrush != null)
				iActiveAreaBrush.Dispose();
		}
		iDisposed = true;
		// Reached once, because of the iDisposed check above.
		base.Dispose(disposing);
	}

	protected void AddCartesianArea(object sender, EventArgs e)
	{
		if (iChartControl == null || iDesignerHost == null)
			return;

		ChartArea _c = iDesignerHost.CreateComponent(typeof(CartesianChartArea)) as ChartArea;
		
		// With no elements the new area gets Int32.MaxValue - 2; otherwise one less than the
		// element at index 0, so a first ZOrder of 100 gives 99.
		int _nextzOrder = Int32.MaxValue-1;

		if (iChartControl.GetLayoutManager().GetElements().Count > 0)
			_nextzOrder = iChartControl.GetLayoutManager().GetElements().GetElement(0).ZOrder;

		_c.ZOrder = _nextzOrder - 1;

		iChartControl.ChartAreas.Add(_c);

		Random _random = new Random();
		// Math.Max keeps the Random.Next bound from going negative on a small control, where the
		// position becomes 0; otherwise x falls in [0, Width - 100) and y in [0, Height - 62), and
		// the size is the area's MinSize.
		Rectangle _rect = new Rectangle(new Point(_random.Next(Math.Max(0, iChartControl.Width - 100)), _random.Next(Math.Max(0, iChartControl.Height - 62))), _c.MinSize);
		_c.Bounds = _rect;

		// SetSelected triggers OnSelectionChanged, which may already track the area; the
		// assignment that follows makes sure it does.
		SetSelected(_c);
		iComponentSelected = _c;
		iChartControl.ArrangeAreas(_c, _c.Bounds);
		iChartControl.SynchronizeAxes();
	}

	protected void AddPFArea(object sender, EventArgs e)
	{
		if (iChartControl == null || iDesignerHost == null)
			return;

		// Same steps as AddCartesianArea, plus a series for the new area.
		ChartArea _c = iDesignerHost.CreateComponent(typeof(PFChartArea)) as ChartArea;

		int _nextzOrder = Int32.MaxValue-1;

		if (iChartControl.GetLayoutManager().GetElements().Count > 0)
			_nextzOrder = iChartControl.GetLayoutManager().GetElements().GetElement(0).ZOrder;

		_c.ZOrder = _nextzOrder - 1;

		iChartControl.ChartAreas.Add(_c);

		Random _random = new Random();
		Rectangle _rect = new Rectangle(new Point(_random.Next(Math.Max(0, iChartControl.Width - 100)), _random.Next(Math.Max(0, iChartControl.Height - 62))), _c.MinSize);
		_c.Bounds = _rect;

		SetSelected(_c);
		iComponentSelected = _c;
		iChartControl.ArrangeAreas(_c, _c.Bounds);

		PFChartArea _pfarea = _c as PFChartArea;
		if (_c != null)
		{
			// The series is created through the host so it joins the designed container;
			// OnComponentRemoving detaches and disposes it with the area.
			PFSeries _series = iDesignerHost.CreateComponent(typeof(PFSeries)) as PFSeries;
			_pfarea.PFSeries = _series;
			_pfarea.InitializeSeries();
		}

		// Repaints the owner so the area appears with its new series.
		if (_c.Parent != null)
			_c.Parent.Invalidate();
	}

	protected void AddAnnotation(object sender, EventArgs e)
	{
		if (iChartControl == null || iDesignerHost == null)
			return;

		// The annotation gets no bounds here; ArrangeAll below is left to place it.
		Annotation _annotation = iDesignerHost.CreateComponent(typeof(Annotation)) as Annotation;

		int _nextzOrder = Int32.MaxValue-1;

		if (iChartControl.GetLayoutManager().GetElements().Count > 0)
			_nextzOrder = iChartControl.GetLayoutManager().GetElements().GetElement(0).ZOrder;

		_annotation.ZOrder = _nextzOrder - 1;

		iChartControl.Annotations.Add(_annotation);

		SetSelected(_annotation);
		iComponentSelected = _annotation;
		iChartControl.ArrangeAll();
	}

	protected void AddLegend(object sender, EventArgs e)
	{
		if (iChartControl == null || iDesignerHost == null)
			return;

		Legend _legend = iDesignerHost.CreateComponent(typeof(Legend)) as Legend;
		// The name is chosen before the legend is added, so GetLegend cannot find the new legend
		// itself.
		SetName(_legend);

		int _nextzOrder = Int32.MaxValue-1;

		if (iChartControl.GetLayoutManager().GetElements().Count > 0)
			_nextzOrder = iChartControl.GetLayoutManager().GetElements().GetElement(0).ZOrder;

		_legend.ZOrder = _nextzOrder - 1;

		iChartControl.Legends.Add(_legend);

		SetSelected(_legend);
		iComponentSelected = _legend;
	}

	/// <summary>
	/// Tries "Legend", then "Legend2", "Legend3" and so on until the chart has no legend of that
	/// name: with "Legend" and "Legend2" taken, the result is "Legend3".
	/// </summary>
	private void SetName(Legend legend)
	{
		legend.LegendName = "Legend";
		int _count = 2;
		while (true)
		{
			if (iChartControl.GetLegend(legend.LegendName) == null)
				break;
			legend.LegendName = "Legend" + _count;
			_count++;
		}
	}

	internal void SelectItem(ChartElement component)
	{
		// Throws ArgumentException for an element that is not a Component, since only components
		// can enter the selection service.
		if (!(component is System.ComponentModel.Component))
			throw new System.ArgumentException("Component must inherit from System.ComponentModel.Component.");

		// Set before the selection service call, so the field holds the element even if
		// OnSelectionChanged does not take it.
		iComponentSelected = component;
		SetSelected(component as Component);
	}

	protected override void OnPaintAdornments(PaintEventArgs pe)
	{
		base.OnPaintAdornments(pe);

		if (iComponentSelected == null)
			return;

		Rectangle _rect = iComponentSelected.Bounds;

		// Elements under 7 pixels in either direction get no handles, matching the limit in
		// HandleAt.
		if (_rect.Width<7 || _rect.Height<7)
			return;

		DrawSelector(pe.Graphics, _rect);
	}

	protected override void PreFilterProperties(IDictionary properties)
	{
		base.PreFilterProperties(properties);
	}

	protected override void PostFilterProperties(IDictionary properties)
	{
		base.PostFilterProperties(properties);
	}

	/// <summary>
	/// Handles three cases. After a deletion leaves the form selected, the first area or the chart
	/// is reselected. A selected element of this chart becomes the tracked element. Anything else
	/// clears the tracked element, unless it is an annotation and the right button was pressed.
	/// </summary>
	private void OnSelectionChanged(object sender, EventArgs e)
	{
		ChartElement _selection = iSelectionService.PrimarySelection as ChartElement;

		// A deletion in OnComponentRemoving can leave the host selecting the form; this pulls the
		// selection back into the chart once and clears the flag.
		if (iComponentDeleted && iSelectionService.PrimarySelection is Form)
		{
			if (iChartControl.ChartAreas.Count > 0)
			{
				SetSelected(iChartControl.ChartAreas[0]);
				iComponentSelected = iChartControl.ChartAreas[0];
			}
			else
				SetSelected(iChartControl);

			iComponentDeleted = false;
			iChartControl.Invalidate();
			return;
		}
		else if (_selection != null && iChartControl != null && iChartControl.GetLayoutManager().GetElements().Contains(_selection))
		{
			iComponentSelected = _selection;
		}
		else if (iComponentSelected == null || !iMouseButtonPressedRight || !(iComponentSelected is Annotation))
			iComponentSelected = null;

		iChartControl.Invalidate();
	}

	/// <summary>
	/// Clips the screen rectangle to the chart's client area widened by its outer margins, so
	/// outlines stay over the chart. Drawing the same reversible frame twice erases it, and the
	/// same clip each time keeps that pairing intact.
	/// </summary>
	private void DrawReversibleFrame(Rectangle rectangle, Color backColor, FrameStyle style)
	{
		if (iChartControl != null)
		{
			Rectangle _rect = iChartControl.OuterMargins.Inflate(iChartControl.ClientRectangle);
			Rectangle _rect2 = new Rectangle(iChartControl.PointToScreen(_rect.Location), _rect.Size);

			rectangle.Intersect(_rect2);
		}

		ControlPaint.DrawReversibleFrame(rectangle, backColor, style);
	}

	/// <summary>
	/// Called before a component leaves the designer; each kind of chart component is detached from
	/// this chart, and removing the chart disposes all of its children.
	/// </summary>
	private void OnComponentRemoving(object sender, ComponentEventArgs e)
	{
		ChartArea _chartarea = e.Component as ChartArea;
		Annotation _annotation = e.Component as Annotation;
		ChartControl _control = e.Component as ChartControl;
		Legend _legend = e.Component as Legend;

		if (_chartarea != null)
		{
			PFChartArea _pfarea = _chartarea as PFChartArea;
			if (_pfarea != null)
			{
				// The series belongs to the area, so it is detached and disposed before the area
				// goes.
				_pfarea.PFSeries.Parent = null;
				_pfarea.PFSeries.Dispose();
				_pfarea.PFSeries = null;
			}
			// Only areas owned by this chart are removed from it.
			if (iChartControl != null && _chartarea.Parent == iChartControl)
			{
				iChartControl.ChartAreas.Remove(_chartarea);

				// Tells OnSelectionChanged that the next selection of the form comes from this
				// removal.
				iComponentDeleted = true;
				if (iChartControl.ChartAreas.Count > 0)	
					SetSelected(iChartControl.ChartAreas[0]);
				else
					SetSelected(iChartControl);
				iChartControl.Invalidate();
			}
		}

		// Title boxes are skipped, and so is a legend that is the title box of its cartesian area;
		// other legends of this chart are removed.
		if (_legend != null && iChartControl != null && _legend.Parent == iChartControl && !(_legend is TitleBox))
		{
			CartesianChartArea cartesian = _legend.ChartArea as CartesianChartArea;
			if (cartesian == null  || cartesian!=null && _legend != cartesian.TitleBox)
				iChartControl.Legends.Remove(_legend);
		}

		if (_annotation != null && iChartControl != null && _annotation.Parent == iChartControl)
		{
			iChartControl.Annotations.Remove(_annotation);
			iComponentDeleted = true;
			if (iChartControl.Annotations.Count > 0)	
				SetSelected(iChartControl.Annotations[0]);
			else
				SetSelected(iChartControl);
			iChartControl.Invalidate();
		}

		// Removing the chart detaches and disposes every area, legend and annotation it holds.
		if (_control != null)
		{
			foreach (ChartArea _charts in _control.ChartAreas)
			{
				_charts.Parent = null;
				_charts.Dispose();
			}
			foreach (Legend _legends in _control.Legends)
			{
				_legends.Parent = null;
				_legends.Dispose();
			}
			foreach (Annotation _annotations in _control.Annotations)
			{
				_annotations.Parent = null;
				_annotations.Dispose();
			}
		}
	}

	/// <summary>
	/// Ends a drag. A move erases its last outline and applies the outline's bounds if the release
	/// is inside the client area, or else is dropped. Any change in bounds since the press is
	/// reported. A right click sets an annotation's pivot or selects the chart.
	/// </summary>
	private void OnMouseUp(Object sender, MouseEventArgs e)
	{
		if (iChartControl == null)
			return;

		if (iMoved)
		{
			// An outline exists only after DoMove drew one inside the area; drawing it again
			// erases it.
			if (iInside && !iForceInvalidation)
			{
				DrawReversibleFrame(new Rectangle(iChartControl.PointToScreen(iOldRectangle.Location), iOldRectangle.Size), SystemColors.Control, FrameStyle.Thick);
			}
			iForceInvalidation = true;
			if (iChartControl.ClientRectangle.Contains(e.X, e.Y))
			{
				// Released outside the client area, the element keeps its old bounds.
				iComponentSelected.Bounds = iOldRectangle;
			}
			iMoved = false;
		}

		if (iComponentSelected != null && iComponentRect != iComponentSelected.Bounds)
		{
			iOldRectangle = iComponentSelected.Bounds;
			Component _c = iComponentSelected as Component;

			if (_c!=null)
				iComponentChangeService.OnComponentChanged(_c, null, null, null);
		}

		// The pivot is the release point in client coordinates; a right click on anything but an
		// annotation selects the chart.
		if ((e.Button&MouseButtons.Right)==MouseButtons.Right)
		{
			Point _pivot = new Point(e.X, e.Y);

			Annotation _an = iComponentSelected as Annotation;

			if (_an != null)
			{
				_an.Pivot = _pivot;
			}	
			else
				SetSelected(iChartControl);
		}
	
		iRefreshDelegate=null;
		iChartControl.Invalidate();
	}

	/// <summary>
	/// Replaces the whole selection with one component; null is ignored, as is a missing selection
	/// service.
	/// </summary>
	private void SetSelected(Component component)
	{
		if (component == null)
			return;

		Component[] _selection = new Component[1];
		_selection[0] = component;
		if (iSelectionService != null)
			iSelectionService.SetSelectedComponents(_selection);
	}

	/// <summary>
	/// Deselecting means selecting the chart control itself, which OnSelectionChanged turns into a
	/// null tracked element.
	/// </summary>
	private void Deselect()
	{
		if (iChartControl!=null)
			SetSelected(iChartControl);
	}

	private ChartElement SelectComponentByPoint(Point point)
	{
		if (iChartControl == null)
			return null;

		// The layout manager hit-tests in client coordinates and returns null where no element is.
		return iChartControl.GetLayoutManager().HitTest(point.X, point.Y);
	}
		
	/// <summary>
	/// Paints the selection frame as a 7-pixel band around the bounds widened by one pixel, then 6
	/// by 6 handles. An undocked element gets all eight handles. A docked area gets only the handle
	/// in the middle of the edge opposite its dock side. IsInSelection must compute the same
	/// positions for hits to match the drawing.
	/// </summary>
	private void DrawSelector(Graphics g, Rectangle rectangle)
	{
		if (g == null || iComponentSelected == null)
			return;

		rectangle.Width += 1;
		rectangle.Height += 1;

		DockStyle _dockstyle = DockStyle.None;

		ChartArea _area = iComponentSelected as ChartArea;
		if (_area != null)
			_dockstyle = _area.DockStyle;

		// Without an arrangement mode, docking does not limit the handles.
		if (iChartControl.ArrangementMode == ArrangementMode.None)
			_dockstyle = DockStyle.None;

		int _size = 7;
		Rectangle _rect = rectangle;

		_rect.Inflate(_size, _size);
		ControlPaint.DrawSelectionFrame(g, false, _rect, rectangle, SystemColors.Control);

		using (SolidBrush _brush = new SolidBrush(SystemColors.Window))
		{
			using (Pen _pen = new Pen(Color.Black, 1))
			{
				// Ends one pixel short of the widened rectangle's top-left corner: for bounds
				// (10,10,100,50), widened to 101 by 51, it spans (4,4) to (10,10).
				RectangleF _square = new RectangleF(rectangle.Left - _size + 1, rectangle.Top - _size + 1, _size - 1, _size - 1);

				if (_dockstyle==DockStyle.None)
				{
					g.FillRectangle(_brush, Rectangle.Truncate(_square));
					g.DrawRectangle(_pen, Rectangle.Truncate(_square));
				}

				if (_dockstyle==DockStyle.None || _dockstyle==DockStyle.Bottom)
				{
					// Places the square 2 pixels left of the edge's midpoint: x = 10 + 50 - 2 = 58
					// in the example above.
					_square.Location = new Point(rectangle.Left+(rectangle.Width/2)-(_size-3)/2, rectangle.Top - _size + 1);
					g.FillRectangle(_brush, Rectangle.Truncate(_square));
					g.DrawRectangle(_pen, Rectangle.Truncate(_square));
				}

				if (_dockstyle==DockStyle.None)
				{
					// Right-side squares start at the widened right edge, x = 111 in the example.
					_square.Location = new Point(rectangle.Right, rectangle.Top - _size + 1);
					g.FillRectangle(_brush, Rectangle.Truncate(_square));
					g.DrawRectangle(_pen, Rectangle.Truncate(_square));
				}

				if (_dockstyle==DockStyle.None || _dockstyle==DockStyle.Left)
				{
					_square.Location = new Point(rectangle.Right, rectangle.Top+(rectangle.Height/2)-(_size-3)/2);
					g.FillRectangle(_brush, Rectangle.Truncate(_square));
					g.DrawRectangle(_pen, Rectangle.Truncate(_square));
				}

				if (_dockstyle==DockStyle.None)
				{
					_square.Location = new Point(rectangle.Right, rectangle.Bottom);
					g.FillRectangle(_brush, Rectangle.Truncate(_square));
					g.DrawRectangle(_pen, Rectangle.Truncate(_square));
				}

				if (_dockstyle==DockStyle.None || _dockstyle==DockStyle.Top)
				{
					_square.Location = new Point(rectangle.Left+(rectangle.Width/2)-(_size-3)/2, rectangle.Bottom);
					g.FillRectangle(_brush, Rectangle.Truncate(_square));
					g.DrawRectangle(_pen, Rectangle.Truncate(_square));
				}

				if (_dockstyle==DockStyle.None)
				{
					_square.Location = new Point(rectangle.Left - _size + 1, rectangle.Bottom);
					g.FillRectangle(_brush, Rectangle.Truncate(_square));
					g.DrawRectangle(_pen, Rectangle.Truncate(_square));
				}

				if (_dockstyle==DockStyle.None || _dockstyle==DockStyle.Right)
				{
					_square.Location = new Point(rectangle.Left - _size + 1, rectangle.Top+(rectangle.Height/2)-(_size-3)/2);
					g.FillRectangle(_brush, Rectangle.Truncate(_square));
					g.DrawRectangle(_pen, Rectangle.Truncate(_square));
				}
			}
		}
	}
		
	/// <summary>
	/// Builds the same eight squares as DrawSelector, clockwise from the top-left corner. Square i
	/// maps to ResizeHandle value i + 1, with 0 meaning none, so the switch in OnMouseDown expects
	/// that numbering. Where squares overlap, the later one wins. Docking is not checked here.
	/// </summary>
	private ResizeHandle IsInSelection(Rectangle rectangle, Point point)
	{
		ResizeHandle _selectedtype = 0;
		int _selection = 7;

		Rectangle[] _rect = new Rectangle[8];

		Rectangle _point = new Rectangle (rectangle.Left - _selection + 1, rectangle.Top - _selection + 1, _selection-1, _selection-1);

		_rect[0] = _point;
		_point.Location = new Point(rectangle.Left+(rectangle.Width/2)-(_selection-3)/2, rectangle.Top - _selection + 1);
		_rect[1] = _point;
		_point.Location = new Point(rectangle.Right, rectangle.Top - _selection + 1);
		_rect[2] = _point;
		_point.Location = new Point(rectangle.Right, rectangle.Top+(rectangle.Height/2)-(_selection-3)/2);
		_rect[3] = _point;
		_point.Location = new Point(rectangle.Right, rectangle.Bottom);
		_rect[4] = _point;
		_point.Location = new Point(rectangle.Left+(rectangle.Width/2)-(_selection-3)/2, rectangle.Bottom);
		_rect[5] = _point;
		_point.Location = new Point(rectangle.Left - _selection + 1 , rectangle.Bottom);
		_rect[6] = _point;
		_point.Location = new Point(rectangle.Left - _selection + 1 , rectangle.Top+(rectangle.Height/2)-(_selection-3)/2);
		_rect[7] = _point;

		for (int _i = 0; _i < _rect.Length; _i++)
		{
			if (_rect[_i].Contains(point))
				_selectedtype = (ResizeHandle)(_i+1);
		}

		return _selectedtype;
	}
	
	
	/// <summary>
	/// Builds two 8 by 8 textures of Control color with ControlDark dots every 4 pixels. Each row
	/// or column is shifted by 2 from the one before it: the first brush dots row 0 at x = 0 and 4,
	/// and row 1 at x = 2 and 6. The second brush applies the same pattern down the columns.
	/// </summary>
	private void CreateBrushes()
	{
		Bitmap _bitmap = new Bitmap(8, 8);

		using (Graphics _g = Graphics.FromImage(_bitmap))
		{
			using (SolidBrush _brush = new SolidBrush(SystemColors.Control))
				_g.FillRectangle(_brush, 0, 0, _bitmap.Width, _bitmap.Height);
			for (int _i = 0; _i < _bitmap.Height; _i++)
				for (int _j = _i%2 == 0 ? 0 : 2; _j < _bitmap.Width; _j +=4)
					_bitmap.SetPixel(_j, _i, SystemColors.ControlDark);
		}
		iInactiveAreaBrush = new TextureBrush(_bitmap);
		_bitmap.Dispose();
		
		Bitmap _bitmap2 = new Bitmap(8, 8);

		using (Graphics _g = Graphics.FromImage(_bitmap2))
		{
			using (SolidBrush _brush = new SolidBrush(SystemColors.Control))
				_g.FillRectangle(_brush, 0, 0, _bitmap2.Width, _bitmap2.Height);
			for (int _i = 0; _i < _bitmap2.Width; _i++)
				for (int _j = _i%2 == 0 ? 0 : 2; _j < _bitmap2.Height; _j +=4)
					_bitmap2.SetPixel(_i, _j, SystemColors.ControlDark);
		}
		iActiveAreaBrush = new TextureBrush(_bitmap2);
		_bitmap2.Dispose();
	}

	/// <summary>
	/// Snaps each coordinate to the nearest multiple of 5, rounding a remainder of 3 or 4 up: 12
	/// gives 10 and 13 gives 15. Division truncates toward zero, so -3 gives 0 and -8 gives -5.
	/// </summary>
	private Point Roundup(Point point)
	{
		bool _second = (point.X%5)>2;
		int _x = ((point.X/5) + (_second ? 1 : 0)) *5;
		_second = (point.Y%5)>2;
		int _y = ((point.Y/5) + (_second ? 1 : 0)) *5;
		return new Point (_x, _y);
	}

	
	/// <summary>
	/// Moves the top-left corner to the snapped pointer while the bottom-right stays put, for
	/// undocked elements only. For bounds (20,20,100,50), pointer (32,18) snaps to (30,20), giving
	/// (30,20,90,50).
	/// </summary>
	private void DoResizeTopLeft(Point newPosition)
	{
		if (iComponentSelected == null)
			return;

		DockStyle _dockstyle = DockStyle.None;

		ChartArea _area = iComponentSelected as ChartArea;
		if (_area != null)
			_dockstyle = _area.DockStyle;

		if (iChartControl.ArrangementMode == ArrangementMode.None)
			_dockstyle = DockStyle.None;

		if (_dockstyle!=DockStyle.None)
			return;

		SetCursor(System.Windows.Forms.Cursors.SizeNWSE.Handle);

		Point _rounded = Roundup(newPosition);

		// Skips the update when the snapped point equals the current corner.
		if (_rounded!=iComponentSelected.Bounds.Location)
		{
			Rectangle _oldrectangle = iComponentSelected.Bounds;
			Size _oldsize = _oldrectangle.Size;

			int _movex = _rounded.X-iComponentSelected.Bounds.Location.X;
			int _scaley = _rounded.Y-iComponentSelected.Bounds.Location.Y;

			Size _newsize = new Size(iComponentSelected.Bounds.Width-_movex, iComponentSelected.Bounds.Height-_scaley);
			iComponentSelected.Bounds = new Rectangle (_rounded, _newsize);
		}
	}
	/// <summary>
	/// Moves the top edge to the snapped pointer and keeps the bottom edge fixed; allowed for
	/// undocked areas and areas docked to the bottom.
	/// </summary>
	private void DoResizeTop(Point newPosition)
	{
		if (iComponentSelected == null)
			return;

		DockStyle _dockstyle = DockStyle.None;

		ChartArea _area = iComponentSelected as ChartArea;
		if (_area != null)
			_dockstyle = _area.DockStyle;

		if (iChartControl.ArrangementMode == ArrangementMode.None)
			_dockstyle = DockStyle.None;

		if (_dockstyle==DockStyle.None || _dockstyle==DockStyle.Bottom)
		{
			SetCursor(System.Windows.Forms.Cursors.SizeNS.Handle);
			Point _rounded = Roundup(newPosition);
			Rectangle _oldrectangle = iComponentSelected.Bounds;
			Size _oldsize = _oldrectangle.Size;


			int _scaley = _rounded.Y-iComponentSelected.Bounds.Location.Y;
			Size _newsize = new Size(_oldsize.Width, iComponentSelected.Bounds.Height-_scaley);
			iComponentSelected.Bounds = new Rectangle(new Point(iComponentSelected.Bounds.Location.X, _rounded.Y), _newsize);
		}
	}

	/// <summary>
	/// Moves the top edge and the right edge to the snapped pointer, with the left and bottom
	/// fixed; undocked only.
	/// </summary>
	private void DoResizeTopRight(Point newPosition)
	{
		if (iComponentSelected == null)
			return;

		DockStyle _dockstyle = DockStyle.None;

		ChartArea _area = iComponentSelected as ChartArea;
		if (_area != null)
			_dockstyle = _area.DockStyle;

		if (iChartControl.ArrangementMode == ArrangementMode.None)
			_dockstyle = DockStyle.None;

		if (_dockstyle!=DockStyle.None)
			return;

		SetCursor(System.Windows.Forms.Cursors.SizeNESW.Handle);

		Point _rounded = Roundup(newPosition);
		Rectangle _oldrectangle = iComponentSelected.Bounds;
		Size _oldsize = _oldrectangle.Size;

		int _movex = _rounded.X-iComponentSelected.Bounds.Right;
		int _scaley = _rounded.Y-iComponentSelected.Bounds.Location.Y;

		Size _newsize = new Size(iComponentSelected.Bounds.Width+_movex, iComponentSelected.Bounds.Height-_scaley);
		iComponentSelected.Bounds = new Rectangle(new Point(iComponentSelected.Bounds.Location.X, _rounded.Y), _newsize);
	}

	/// <summary>
	/// Moves the right edge to the snapped x, so width grows by snapped x minus Right; allowed for
	/// undocked areas and areas docked to the left.
	/// </summary>
	private void DoResizeRight(Point newPosition)
	{
		if (iComponentSelected == null)
			return;

		DockStyle _dockstyle = DockStyle.None;

		ChartArea _area = iComponentSelected as ChartArea;
		if (_area != null)
			_dockstyle = _area.DockStyle;

		if (iChartControl.ArrangementMode == ArrangementMode.None)
			_dockstyle = DockStyle.None;

		if (_dockstyle==DockStyle.None || _dockstyle==DockStyle.Left)
		{
			SetCursor(System.Windows.Forms.Cursors.SizeWE.Handle);

			Point _rounded = Roundup(newPosition);
			Rectangle _oldrectangle = iComponentSelected.Bounds;
			Size _oldsize = _oldrectangle.Size;

			int _movex = _rounded.X-iComponentSelected.Bounds.Right;
			Size _newsize = new Size(iComponentSelected.Bounds.Width+_movex, iComponentSelected.Bounds.Height);
			iComponentSelected.Bounds = new Rectangle(iComponentSelected.Bounds.Location, _newsize);
		}
	}

	/// <summary>
	/// Moves the right and bottom edges to the snapped pointer, keeping the location; undocked
	/// only.
	/// </summary>
	private void DoResizeBottomRight(Point newPosition)
	{
		if (iComponentSelected == null)
			return;

		DockStyle _dockstyle = DockStyle.None;

		ChartArea _area = iComponentSelected as ChartArea;
		if (_area != null)
			_dockstyle = _area.DockStyle;
	
		if (iChartControl.ArrangementMode == ArrangementMode.None)
			_dockstyle = DockStyle.None;

		if (_dockstyle!=DockStyle.None)
			return;

		SetCursor(System.Windows.Forms.Cursors.SizeNWSE.Handle);
		Point _rounded = Roundup(newPosition);
		Rectangle _oldrectangle = iComponentSelected.Bounds;
		Size _oldsize = _oldrectangle.Size;

		int _movex = _rounded.X-iComponentSelected.Bounds.Right;
		int _movey = _rounded.Y-iComponentSelected.Bounds.Bottom;

		Size _newsize = new Size(iComponentSelected.Bounds.Width+_movex, iComponentSelected.Bounds.Height+_movey);
		iComponentSelected.Bounds = new Rectangle(iComponentSelected.Bounds.Location, _newsize);
	}
	
	/// <summary>
	/// Moves the bottom edge to the snapped y; allowed for undocked areas and areas docked to the
	/// top.
	/// </summary>
	private void DoResizeBottom(Point newPosition)
	{
		if (iComponentSelected == null)
			return;

		DockStyle _dockstyle = DockStyle.None;

		ChartArea _area = iComponentSelected as ChartArea;
		if (_area != null)
			_dockstyle = _area.DockStyle;
	
		if (iChartControl.ArrangementMode == ArrangementMode.None)
			_dockstyle = DockStyle.None;

		if (_dockstyle!=DockStyle.None && _dockstyle!=DockStyle.Top)
			return;

		SetCursor(System.Windows.Forms.Cursors.SizeNS.Handle);
		Point _rounded = Roundup(newPosition);
		Rectangle _oldrectangle = iComponentSelected.Bounds;
		Size _oldsize = _oldrectangle.Size;

		int _movey = _rounded.Y-iComponentSelected.Bounds.Bottom;

		Size _newsize = new Size(iComponentSelected.Bounds.Width, iComponentSelected.Bounds.Height+_movey);
		iComponentSelected.Bounds = new Rectangle(iComponentSelected.Bounds.Location, _newsize);
	}
	
	/// <summary>
	/// Moves the left edge and the bottom edge, keeping the right and top edges fixed; undocked
	/// only.
	/// </summary>
	private void DoResizeBottomLeft(Point newPosition)
	{
		if (iComponentSelected == null)
			return;

		DockStyle _dockstyle = DockStyle.None;

		ChartArea _area = iComponentSelected as ChartArea;
		if (_area != null)
			_dockstyle = _area.DockStyle;

		if (iChartControl.ArrangementMode == ArrangementMode.None)
			_dockstyle = DockStyle.None;

		if (_dockstyle!=DockStyle.None)
			return;

		SetCursor(System.Windows.Forms.Cursors.SizeNESW.Handle);
		Point _rounded = Roundup(newPosition);
		Rectangle _oldrectangle = iComponentSelected.Bounds;
		Size _oldsize = _oldrectangle.Size;

		int _movex = _rounded.X-iComponentSelected.Bounds.Location.X;
		int _movey = _rounded.Y-iComponentSelected.Bounds.Bottom;

		Size _newsize = new Size(iComponentSelected.Bounds.Width-_movex, iComponentSelected.Bounds.Height+_movey);
		iComponentSelected.Bounds = new Rectangle(new Point(iComponentSelected.Bounds.Location.X+_movex, iComponentSelected.Bounds.Location.Y), _newsize);
	}
	
	/// <summary>
	/// Moves the left edge to the snapped x while the right edge stays; allowed for undocked areas
	/// and areas docked to the right.
	/// </summary>
	private void DoResizeLeft (Point newPosition)
	{
		if (iComponentSelected == null)
			return;

		DockStyle _dockstyle = DockStyle.None;

		ChartArea _area = iComponentSelected as ChartArea;
		if (_area != null)
			_dockstyle = _area.DockStyle;

		if (iChartControl.ArrangementMode == ArrangementMode.None)
			_dockstyle = DockStyle.None;

		if (_dockstyle==DockStyle.None || _dockstyle==DockStyle.Right)
		{
			SetCursor(System.Windows.Forms.Cursors.SizeWE.Handle);
			Point _rounded = Roundup(newPosition);
			Rectangle _oldrectangle = iComponentSelected.Bounds;
			Size _oldsize = _oldrectangle.Size;

			int _movex = _rounded.X-iComponentSelected.Bounds.Location.X;
			Size _newsize = new Size(iComponentSelected.Bounds.Width-_movex, iComponentSelected.Bounds.Height);
			iComponentSelected.Bounds = new Rectangle(new Point(iComponentSelected.Bounds.Location.X+_movex, iComponentSelected.Bounds.Location.Y), _newsize);
		}
	}
	
	/// <summary>
	/// Draws the outline of a move and leaves the bounds untouched until OnMouseUp. The outline is
	/// placed at the bounds' location offset by the pointer's distance from the press point, then
	/// snapped. Bounds at (40,30), a press at (50,50) and a pointer at (63,52) give (53,32),
	/// snapped to (55,30).
	/// </summary>
	private void DoMove(Point newPosition)
	{
		DockStyle _dockstyle = DockStyle.None;

		ChartArea _area = iComponentSelected as ChartArea;
		if (_area != null)
			_dockstyle = _area.DockStyle;
		
		if (iChartControl.ArrangementMode == ArrangementMode.None)
			_dockstyle = DockStyle.None;

		// A docked area cannot move: the outline rectangle is reset to the bounds, so a release
		// applies them unchanged.
		if (_dockstyle!=DockStyle.None)
		{
			SetCursor(System.Windows.Forms.Cursors.No.Handle);
			if (iComponentSelected != null)
				iOldRectangle = iComponentSelected.Bounds;

			return;
		}

		// Before the first outline is drawn, a pointer still at the press point changes nothing.
		if (iMouseDownPoint == newPosition && iForceInvalidation)
		{
			if (iComponentSelected != null)
				iOldRectangle = iComponentSelected.Bounds;

			return;
		}

		bool _inside = iChartControl.ClientRectangle.Contains(newPosition);

		SetCursor((_inside)?Cursors.SizeAll.Handle:Cursors.No.Handle);

		// Erases the previous outline by drawing it again.
		DrawReversibleFrame(new Rectangle(iChartControl.PointToScreen(iOldRectangle.Location), iOldRectangle.Size), SystemColors.Control, FrameStyle.Thick);

		// Outside the client area no new outline is drawn, so OnMouseUp has nothing to erase.
		if (!_inside)
		{
			iInside = false;
			return;
		}

		int _moveX = newPosition.X - iOffset.X;
		int _moveY = newPosition.Y - iOffset.Y;
		Point _contentPoint = iComponentSelected.Bounds.Location;

		_contentPoint.Offset(_moveX, _moveY);

		Rectangle _temp = new Rectangle(Roundup(_contentPoint), iComponentSelected.Bounds.Size);
		iOldRectangle = _temp;

		DrawReversibleFrame(new Rectangle(iChartControl.PointToScreen(iOldRectangle.Location), iOldRectangle.Size), SystemColors.Control, FrameStyle.Thick);
		iInside = true;
		iForceInvalidation = false;
	}

	/// <summary>
	/// Repaints the design surface when the chart itself or one of its areas reports a change to a
	/// named member. Changes to other components, legends and annotations included, cause no
	/// repaint here.
	/// </summary>
	private void OnComponentChanged(Object sender, ComponentChangedEventArgs e)
	{
		if (iChartControl == null)
			return;

		bool _refreshsurface = e.Component == iChartControl;

		if (!_refreshsurface)
		{
			ChartAreaCollection areas = iChartControl.ChartAreas;

			for (int i=0; i<areas.Count; i++)
			{
				if (areas[i] == e.Component)
				{
					_refreshsurface = true;
					break;
				}
			}
		}

		if (!_refreshsurface)
			return;

		if (e.Member!=null && iChartControl != null)
		{
			iChartControl.Invalidate();
		}
	}

	private void CreateDefaultArea()
	{
		CartesianChartArea _carea = null;
		// Names start at the container's component count plus one: with 3 components the first try
		// is "ChartArea4".
		int _area = this.iDesignerHost.Container.Components.Count + 1;
		while (_carea == null)
		{
			try
			{
				string _testName = "ChartArea" + System.Convert.ToString(_area);
				_carea = this.iDesignerHost.CreateComponent(typeof(CartesianChartArea), _testName) as CartesianChartArea;
			}
			catch (Exception)
			{
				// A failed CreateComponent, such as one for a name already in use, moves the next
				// try 10 higher: "ChartArea4" then "ChartArea14".
				_area += 10;
			}
		}

		this.iChartControl.ChartAreas.Add(_carea);
		int _nextzOrder = Int32.MaxValue-1;

		_carea.ZOrder = _nextzOrder;
		
		// Insets the area 15 pixels on each side inside the outer margins: a 400 by 300 control
		// with margins of 5 gives (15,15,360,260).
		_carea.Bounds = new Rectangle(15, 15, iChartControl.Bounds.Width-30 - iChartControl.OuterMargins.LeftMargin - iChartControl.OuterMargins.RightMargin, iChartControl.Bounds.Height-30 - iChartControl.OuterMargins.TopMargin - iChartControl.OuterMargins.BottomMargin);
	}
}

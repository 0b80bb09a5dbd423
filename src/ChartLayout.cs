/*
 * Routes mouse input from a ChartControl to the chart element under the pointer. The constructor
 * subscribes to the control's MouseDown, MouseUp, MouseMove and MouseWheel events. Each handler
 * calls HitTest and forwards the event to the element it returns. SetActiveElement captures the
 * mouse so that HitTest keeps returning one element wherever the pointer goes, until it is called
 * with null. Dispose removes the four subscriptions, while the finalizer only marks the instance
 * as disposed.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;

internal class ChartLayout : IDisposable
{
	/// <summary>
	/// Elements in hit-test order: HitTest returns the first one whose bounds contain the point, so
	/// earlier entries win where bounds overlap.
	/// </summary>
	private ElementCollection mTrackers = null;
	private bool disposed = false;
	private EvneRen.Controls.ChartControl mChartPanel;
	/// <summary>
	/// Element that receives all mouse events while set by SetActiveElement, regardless of pointer
	/// position.
	/// </summary>
	private ChartElement mCapturedTracker = null;
	private LayoutPaintManager mPaintManager;
	private ZOrderManager mZOrderManager;

	public ChartLayout(EvneRen.Controls.ChartControl control)
	{
		mTrackers = new ElementCollection();
	
		mChartPanel = control;
		mPaintManager = new LayoutPaintManager(control);
		mZOrderManager = new ZOrderManager(this, control);
		control.MouseDown += new MouseEventHandler(MouseDown);
		control.MouseUp += new MouseEventHandler(MouseUp);
		control.MouseMove += new MouseEventHandler(MouseMove);
		control.MouseWheel += new MouseEventHandler(this.MouseWheel);
	}

	~ChartLayout()
	{
		Release(false);
	}

	public ElementCollection GetElements()
	{
		return mTrackers;
	}

	public void SetElements(ElementCollection value)
	{
		mTrackers = value;
	}

	/// <summary>
	/// Gets the manager that repaints the control when an element's look or order changes.
	/// </summary>
	public LayoutPaintManager GetPaintManager()
	{
		return mPaintManager;
	}

	/// <summary>
	/// Gets the manager that keeps the elements in z-order.
	/// </summary>
	public ZOrderManager GetZOrderManager()
	{
		return mZOrderManager;
	}

	private void MouseDown(object sender, MouseEventArgs e)
	{
		ChartElement tracker = HitTest(e.X, e.Y);

		if(tracker != null)
		{
			tracker.OnMouseDown(e);
		}
	}

	private void MouseUp(object sender, MouseEventArgs e)
	{
		ChartElement tracker = HitTest(e.X, e.Y);

		if(tracker != null)
		{
			tracker.OnMouseUp(e);
		}
	}

	private void MouseMove(object sender, MouseEventArgs e)
	{
		// The hit test runs before the focus change, and the element gets the event even when the
		// control was unfocused.
		ChartElement tracker = HitTest(e.X, e.Y);

		// Moving over the control gives it keyboard focus, except when
		// ChartControl.DetectDebugMode returns true.
		if(mChartPanel != null && !mChartPanel.Focused && !EvneRen.Controls.ChartControl.DetectDebugMode())
		{
			mChartPanel.Focus();
		}
	
		if(tracker != null)
		{
			tracker.OnMouseMove(e);
		}
	}

	public ChartElement HitTest(int x, int y)
	{
		// A captured element short-circuits the search, so dragging outside its bounds still
		// reaches it.
		if (this.mCapturedTracker != null)
			return this.mCapturedTracker;

		ChartElement result = null;

		for (int i = 0; i < mTrackers.Count; i++)
		{
			if (mTrackers[i].Bounds.Contains(x, y))
			{
				result = mTrackers[i];
				break;
			}
		}

		return result;
	}

	public void SetActiveElement(ChartElement tracker)
	{
		if (mChartPanel == null)
			return;

		// Control capture keeps mouse events coming to the control while the pointer is outside
		// it, matching mCapturedTracker; passing null releases both.
		mChartPanel.Capture = (tracker != null);
		this.mCapturedTracker = tracker;
	}

	#region IDisposable Members

	public void Dispose()
	{
		Release(true);
		GC.SuppressFinalize(this);
	}

	protected void Release(bool disposing)
	{
		// Repeated calls do nothing after the first.
		if(disposed)
			return;
		// Event handlers are detached only on an explicit Dispose, not from the finalizer.
		if(disposing)
		{
			mChartPanel.MouseDown -= new MouseEventHandler(MouseDown);
			mChartPanel.MouseUp -= new MouseEventHandler(MouseUp);
			mChartPanel.MouseMove -= new MouseEventHandler(MouseMove);
			mChartPanel.MouseWheel -= new MouseEventHandler(this.MouseWheel);
		}
		disposed = true;
	}

	#endregion

	private void MouseWheel(object sender, MouseEventArgs e)
	{
		ChartElement tracker = HitTest(e.X, e.Y);
		if(tracker != null)
		{
			tracker.OnMouseWheel(e);
		}
	}
}

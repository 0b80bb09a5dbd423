using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

/// <summary>
/// The picture laid over the licence form during transitions. Given one image it shows that
/// image still. Given two images and a step count it cross-fades from the first to the second,
/// one step per timer tick; at the end it hides and raises TransitionCompleted, or, when asked to
/// hold, keeps showing the second image.
/// </summary>
internal sealed class BlurOverlay : Control
{
	/// <summary>Milliseconds between two steps of a cross-fade.</summary>
	private const int StepInterval = 10;

	private Bitmap _from;
	private Bitmap _to;
	private int _steps;
	private int _step;
	private bool _hold;
	private Timer _timer;
	private EventHandler _transitionCompleted;

	/// <summary>
	/// Creates a hidden overlay.
	/// </summary>
	public BlurOverlay()
	{
		SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.Opaque, true);
		_timer = new Timer();
		_timer.Interval = StepInterval;
		_timer.Tick += new EventHandler(OnStep);
	}

	/// <summary>
	/// Adds a handler called when a cross-fade has finished and the overlay is hidden.
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]
	public void AddTransitionCompleted(EventHandler handler)
	{
		_transitionCompleted += handler;
	}

	/// <summary>
	/// True while a cross-fade is running.
	/// </summary>
	public bool IsTransitioning
	{
		get { return _timer.Enabled; }
	}

	/// <summary>
	/// Shows <paramref name="from"/> still when <paramref name="to"/> is null or steps is 0;
	/// otherwise cross-fades to <paramref name="to"/> in the given number of steps and hides.
	/// </summary>
	public void SetBackgroundImages(Bitmap from, Bitmap to, int steps)
	{
		SetBackgroundImages(from, to, steps, false);
	}

	/// <summary>
	/// As the three-argument form; with hold the overlay keeps showing <paramref name="to"/>
	/// after the fade instead of hiding.
	/// </summary>
	public void SetBackgroundImages(Bitmap from, Bitmap to, int steps, bool hold)
	{
		if (InvokeRequired)
		{
			Invoke(new SetImagesCallback(SetBackgroundImages), from, to, steps, hold);
			return;
		}

		_timer.Stop();
		_from = from;
		_to = to;
		_step = 0;
		_steps = steps;
		_hold = hold;

		if (_to != null && _steps <= 0)
		{
			// No steps means no fade: the second picture is shown at once.
			_from = _to;
			_to = null;
		}

		Visible = true;
		BringToFront();
		Invalidate();
		Update();
		if (_to != null)
			_timer.Start();
	}

	private void OnStep(object sender, EventArgs e)
	{
		_step++;
		Invalidate();
		if (_step < _steps)
			return;

		_timer.Stop();
		_from = _to;
		_to = null;
		if (_hold)
			return;
		Visible = false;
		EventHandler handler = _transitionCompleted;
		if (handler != null)
			handler(this, EventArgs.Empty);
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		Graphics g = e.Graphics;
		if (_from == null)
		{
			g.Clear(BackColor);
			return;
		}
		g.DrawImage(_from, 0, 0, _from.Width, _from.Height);
		if (_to != null && _steps > 0)
		{
			// The second picture is laid over the first with an alpha that grows by one step's
			// share each tick, e.g. step 13 of 65 draws it at 20 %.
			ColorMatrix matrix = new ColorMatrix();
			matrix.Matrix33 = Math.Min(1f, (float)_step / _steps);
			using (ImageAttributes attributes = new ImageAttributes())
			{
				attributes.SetColorMatrix(matrix);
				g.DrawImage(_to, new Rectangle(0, 0, _to.Width, _to.Height), 0, 0, _to.Width, _to.Height, GraphicsUnit.Pixel, attributes);
			}
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
			_timer.Dispose();
		base.Dispose(disposing);
	}

	private delegate void SetImagesCallback(Bitmap from, Bitmap to, int steps, bool hold);
}

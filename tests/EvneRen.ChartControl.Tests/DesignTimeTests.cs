/*
 * Tests drive the chart library's design-time editors and type converters through TypeDescriptor,
 * the same lookup the property grid uses. The editor tests hand the editor a DropDownService. That
 * service hosts the editor's control in a real form, runs a pick delegate against it, then checks
 * what EditValue returned and whether the control called CloseDropDown. Picks reach controls
 * through the recursive Find helper and by invoking the protected OnClick or OnMouseDown through
 * reflection. Converter tests round-trip invariant strings and rebuild scales from
 * InstanceDescriptors. The static clickX must be set before each fill-style edit, because the pick
 * delegate takes only the control.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using EvneRen.Common;
using EvneRen.Controls;
using Xunit;

namespace EvneRen.ChartControl.Tests
{
	/// <summary>
	/// Design time: the colour and fill-style drop-downs, the text converters of the property grid and
	/// the designer verbs, each run through the real classes under Mono and Xvfb.
	/// </summary>
	public class DesignTimeTests
	{
		/// <summary>
		/// Runs after the dropped-down control is shown in its host form; passing null skips
		/// picking, so the editor gets its value back untouched.
		/// </summary>
		private delegate void PickHandler(Control dropDown);

		/// <summary>
		/// Stands in for the property grid's drop-down: shows the editor's control in a form, lets the
		/// test pick in it, and records that the control closed the drop-down.
		/// </summary>
		private class DropDownService : IWindowsFormsEditorService, IServiceProvider
		{
			private PickHandler pick;
			/// <summary>
			/// Set only by CloseDropDown, so it stays false when the control never asks to close,
			/// as the no-pick test asserts.
			/// </summary>
			public bool Closed;

			public DropDownService(PickHandler pick)
			{
				this.pick = pick;
			}

			/// <summary>
			/// Answers only IWindowsFormsEditorService, with itself; every other service type
			/// yields null.
			/// </summary>
			public object GetService(Type serviceType)
			{
				if (serviceType == typeof(IWindowsFormsEditorService))
					return this;
				return null;
			}

			/// <summary>
			/// Runs synchronously: the form is shown non-modally, the pick runs, and the control is
			/// removed before the form is disposed so that disposing the host does not dispose the
			/// editor's control with it.
			/// </summary>
			public void DropDownControl(Control control)
			{
				using (Form host = new Form())
				{
					host.ShowInTaskbar = false;
					host.StartPosition = FormStartPosition.Manual;
					host.ClientSize = control.Size;
					host.Controls.Add(control);
					// Showing the form first means the control has a window handle before the pick
					// touches it.
					host.Show();
					if (pick != null)
						pick(control);
					host.Controls.Remove(control);
				}
			}

			public void CloseDropDown()
			{
				Closed = true;
			}

			/// <summary>
			/// Modal dialogs are never shown here; the method just reports None.
			/// </summary>
			public DialogResult ShowDialog(Form dialog)
			{
				return DialogResult.None;
			}
		}

		/// <summary>
		/// Depth-first pre-order search: each child is tested before its own children, so the first
		/// match in that order wins, and null comes back when nothing matches.
		/// </summary>
		private static T Find<T>(Control parent) where T : Control
		{
			foreach (Control child in parent.Controls)
			{
				if (child is T)
					return (T)child;
				T found = Find<T>(child);
				if (found != null)
					return found;
			}
			return null;
		}

		private static void Click(Control control)
		{
			// A mouse click reaches the list boxes through Control.OnClick.
			MethodInfo onClick = typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic);
			// OnClick raises the control's Click event, so the list box's own click handling runs
			// as if clicked.
			onClick.Invoke(control, new object[] { EventArgs.Empty });
		}

		private static void ShowTab(Control dropDown, int index)
		{
			// Throws NullReferenceException if the drop-down holds no TabControl.
			Find<TabControl>(dropDown).SelectedIndex = index;
		}

		/// <summary>
		/// Every channel differs (A 128, R 10, G 20, B 30), so the label test can tell which slider
		/// shows which channel.
		/// </summary>
		private static readonly Color customColor = Color.FromArgb(128, 10, 20, 30);

		private static void PickCustom(Control dropDown)
		{
			ShowTab(dropDown, 0);
			ColorPicker picker = Find<ColorPicker>(dropDown);
			picker.SelectedColor = customColor;
			// Only direct children of the picker are searched, and every Button among them is
			// clicked.
			foreach (Control child in picker.Controls)
				if (child is Button)
					((Button)child).PerformClick();
		}

		private static void PickWeb(Control dropDown)
		{
			ShowTab(dropDown, 1);
			PaletteListBox list = Find<PaletteListBox>(dropDown);
			// The selection is set first so that the simulated click below acts on Tomato; the
			// test expects Tomato back and the drop-down closed.
			list.SelectedItem = Color.Tomato;
			Click(list);
		}

		private static void PickSystem(Control dropDown)
		{
			ShowTab(dropDown, 2);
			PointCollectionEditor list = Find<PointCollectionEditor>(dropDown);
			list.SelectedItem = SystemColors.Highlight;
			Click(list);
		}

		private static object EditColor(PickHandler pick, out bool closed)
		{
			DropDownService service = new DropDownService(pick);
			// The editor the property grid finds for ShadowStyle.Color.
			UITypeEditor editor = (UITypeEditor)TypeDescriptor.GetProperties(typeof(ShadowStyle))["Color"].GetEditor(typeof(UITypeEditor));
			// Black is the starting value and the context is null; with no pick, Black must come
			// back unchanged.
			object result = editor.EditValue(null, service, Color.Black);
			closed = service.Closed;
			return result;
		}

		[Fact]
		public void ColorEditorReturnsTheColourPickedOnTheCustomTab()
		{
			bool closed;
			Assert.Equal(customColor, EditColor(new PickHandler(PickCustom), out closed));
			Assert.True(closed);
		}

		[Fact]
		public void ColorEditorReturnsTheColourPickedOnTheWebTab()
		{
			bool closed;
			Assert.Equal(Color.Tomato, EditColor(new PickHandler(PickWeb), out closed));
			Assert.True(closed);
		}

		[Fact]
		public void ColorEditorReturnsTheColourPickedOnTheSystemTab()
		{
			bool closed;
			Assert.Equal(SystemColors.Highlight, EditColor(new PickHandler(PickSystem), out closed));
			Assert.True(closed);
		}

		[Fact]
		public void ColorEditorKeepsTheColourWhenNothingIsPicked()
		{
			bool closed;
			Assert.Equal(Color.Black, EditColor(null, out closed));
			Assert.False(closed);
		}

		[Fact]
		public void ColorPickerLabelsNameTheChannelOfTheSliderBesideThem()
		{
			using (ColorPicker picker = new ColorPicker())
			{
				picker.SelectedColor = customColor;
				System.Collections.Hashtable values = new System.Collections.Hashtable();
				// Each label is paired with the TrackBar at the same Top and keyed by its text,
				// such as "A:"; if two bars shared a Top, the later one would overwrite the entry.
				foreach (Control label in picker.Controls)
					foreach (Control bar in picker.Controls)
						if (label is System.Windows.Forms.Label && bar is TrackBar && bar.Top == label.Top)
							values[label.Text] = ((TrackBar)bar).Value;
				Assert.Equal(128, (int)values["A:"]);
				Assert.Equal(10, (int)values["R:"]);
				Assert.Equal(20, (int)values["G:"]);
				Assert.Equal(30, (int)values["B:"]);

				// Emptying a channel's box, or typing past 255, leaves its slider as it was.
				foreach (Control box in picker.Controls)
					if (box is TextBox)
						box.Text = "";
				// Runs after every box was emptied, so the assert below covers both inputs
				// together.
				foreach (Control box in picker.Controls)
					if (box is TextBox)
						box.Text = "999";
				Assert.Equal(customColor, picker.SelectedColor);
			}
		}

		[Fact]
		public void WebPaletteListsTheNamedColoursTransparentFirst()
		{
			// Transparent must sit at index 0, ahead of the other named colours.
			object[] colors = ColorCatalog.GetColors(ColorItem.Web);
			Assert.Contains((object)Color.Tomato, colors);
			Assert.Equal(Color.Transparent, colors[0]);
		}

		/// <summary>
		/// Read by PickSwatch; each theory row sets it just before its edit.
		/// </summary>
		private static int clickX;

		private static void PickSwatch(Control dropDown)
		{
			MethodInfo onMouseDown = typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
			// A single left click at x = clickX, y = 10, with no wheel delta.
			onMouseDown.Invoke(dropDown, new object[] { new MouseEventArgs(MouseButtons.Left, 1, clickX, 10, 0) });
		}

		/// <summary>
		/// Rows map x to swatch: 10 Hatch, 40 Color, 60 Gradient, 90 Image, 120 None; 90 lies
		/// inside the image swatch span of 83 to 106 checked later.
		/// </summary>
		[Theory]
		[InlineData(10, FillType.Hatch)]
		[InlineData(40, FillType.Color)]
		[InlineData(60, FillType.Gradient)]
		[InlineData(90, FillType.Image)]
		[InlineData(120, FillType.None)]
		public void FillStyleEditorReturnsTheFillTypePicked(int x, FillType expected)
		{
			clickX = x;
			FillStyle style = new FillStyle();
			DropDownService service = new DropDownService(new PickHandler(PickSwatch));
			UITypeEditor editor = (UITypeEditor)TypeDescriptor.GetEditor(typeof(FillStyle), typeof(UITypeEditor));
			FillStyle result = (FillStyle)editor.EditValue(null, service, style);
			// The editor must return a new FillStyle rather than change the one passed in.
			Assert.NotSame(style, result);
			Assert.Equal(expected, result.FillType);
			Assert.True(service.Closed);
		}

		[Fact]
		public void FillStylePickerPaintsItsImageSwatchFromTheEmbeddedPicture()
		{
			// The picker is built directly with a service that never picks, only so it can be
			// painted.
			using (FillStylePicker picker = new FillStylePicker(new DropDownService(null)))
			using (Bitmap bitmap = new Bitmap(picker.Width, picker.Height))
			using (Bitmap picture = ResourceImages.LoadManifestBitmap("beach.gif"))
			{
				picker.DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
				// The image swatch spans x 83 to 106; beach.gif is a blank placeholder of one colour.
				Assert.Equal(picture.GetPixel(0, 0).ToArgb(), bitmap.GetPixel(95, 14).ToArgb());
				// x 40 lies on the Color swatch, so there the picture's colour must not appear.
				Assert.NotEqual(picture.GetPixel(0, 0).ToArgb(), bitmap.GetPixel(40, 14).ToArgb());
			}
		}

		[Fact]
		public void MarginsConverterTurnsTextIntoMarginsAndBack()
		{
			TypeConverter converter = TypeDescriptor.GetConverter(typeof(Margins));
			// Parts are read in the order left, top, right, bottom, and written back in that
			// order.
			Margins margins = (Margins)converter.ConvertFromInvariantString("1;2;3;4");
			Assert.Equal(1, margins.LeftMargin);
			Assert.Equal(2, margins.TopMargin);
			Assert.Equal(3, margins.RightMargin);
			Assert.Equal(4, margins.BottomMargin);
			Assert.Equal("1;2;3;4", converter.ConvertToInvariantString(margins));
		}

		[Fact]
		public void MarginsConverterRejectsTextWithTooFewParts()
		{
			TypeConverter converter = TypeDescriptor.GetConverter(typeof(Margins));
			// Three parts instead of four must throw ArgumentException.
			Assert.Throws<ArgumentException>(delegate { converter.ConvertFromInvariantString("1;2;3"); });
		}

		[Fact]
		public void CornerConverterTurnsTextIntoACorner()
		{
			TypeConverter converter = TypeDescriptor.GetConverter(typeof(Corner));
			// Lower-case "round" with a space after the semicolon still parses.
			Corner corner = (Corner)converter.ConvertFromInvariantString("round; 20%");
			Assert.Equal(CornerStyle.Round, corner.Style);
			Assert.Equal(20, corner.Percent);
			// The separator between style and percent in the text form is a hidden string, so only
			// the two parts are checked.
			string text = converter.ConvertToInvariantString(corner);
			Assert.StartsWith("Round", text);
			Assert.Contains("20", text);
		}

		[Fact]
		public void NumericScaleConverterTurnsTextIntoAScaleAndBack()
		{
			TypeConverter converter = TypeDescriptor.GetConverter(typeof(NumericScale));
			// Of the five numbers, only the second (MaxValue) and the fourth (MinScrollLimit) are
			// checked directly; the text round-trip covers the rest.
			NumericScale scale = (NumericScale)converter.ConvertFromInvariantString("0;10;1;-5;15");
			Assert.Equal(10d, scale.MaxValue);
			Assert.Equal(-5d, scale.MinScrollLimit);
			Assert.Equal("0;10;1;-5;15", converter.ConvertToInvariantString(scale));

			// The designer writes the scale as its five-number constructor.
			System.ComponentModel.Design.Serialization.InstanceDescriptor descriptor = (System.ComponentModel.Design.Serialization.InstanceDescriptor)converter.ConvertTo(scale, typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor));
			// IsComplete means the constructor call alone recreates the scale, so Invoke must
			// bring back the scroll limit.
			Assert.True(descriptor.IsComplete);
			Assert.Equal(-5d, ((NumericScale)descriptor.Invoke()).MinScrollLimit);
		}

		[Fact]
		public void LineStyleConvertersTurnTextIntoALineStyleAndBack()
		{
			// Parsing goes through DefaultLineStyle's converter, but text is written with
			// LineStyle's converter, which puts the width first and the dash style last.
			TypeConverter fromText = TypeDescriptor.GetConverter(typeof(DefaultLineStyle));
			LineStyle style = (LineStyle)fromText.ConvertFromInvariantString("<LineStyle Color='Red' Width='3' DashStyle='Dash' DashCap='Flat' LineJoin='Bevel'/>");
			Assert.Equal(Color.Red.ToArgb(), style.Color.ToArgb());
			Assert.Equal(3, style.Width);
			string text = TypeDescriptor.GetConverter(typeof(LineStyle)).ConvertToInvariantString(style);
			Assert.StartsWith("3", text);
			Assert.EndsWith("Dash", text);
		}

		[Fact]
		public void DateTimeScaleConverterDescribesTheScaleByItsFullConstructor()
		{
			DateTime min = new DateTime(2024, 1, 1);
			DateTime max = new DateTime(2024, 2, 1);
			// The scroll limits lie 10 days outside the min and max, so the copy proves they
			// survive the constructor the descriptor describes.
			DateTimeScale scale = new DateTimeScale(min, max, TimeSpan.FromDays(7), IntervalMode.None, min.AddDays(-10), max.AddDays(10));
			TypeConverter converter = TypeDescriptor.GetConverter(typeof(DateTimeScale));
			System.ComponentModel.Design.Serialization.InstanceDescriptor descriptor = (System.ComponentModel.Design.Serialization.InstanceDescriptor)converter.ConvertTo(scale, typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor));
			Assert.True(descriptor.IsComplete);
			DateTimeScale copy = (DateTimeScale)descriptor.Invoke();
			Assert.Equal(min.AddDays(-10), copy.MinScrollLimit);
			Assert.Equal(max.AddDays(10), copy.MaxScrollLimit);
		}
	}
}

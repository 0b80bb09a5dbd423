/*
 * Tests chart element behaviour with xUnit facts: an XML round trip of a GraphicsShape, a text
 * round trip of a ShapePoint through its TypeConverter, z-order ordering in ElementCollection and
 * by RegionComparer, and ZoomPanTool's value check, init string, clone and deserialization. The
 * nested Element class is a minimal ChartElement whose z-order can be changed after it is added,
 * which the ordering tests rely on. Each fact builds its own objects, so the facts share no state
 * and can run in any order.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using EvneRen.Collections;
using EvneRen.Controls;
using Xunit;

namespace EvneRen.ChartControl.Tests
{
	public class ChartElementTests
	{
		#region Helpers

		/// <summary>
		/// A bare chart element with a z-order.
		/// </summary>
		private class Element : ChartElement
		{
			/// <summary>
			/// Set by the constructor and changed later through ZOrder, so a test can move an
			/// element after it is already in a collection.
			/// </summary>
			private int zOrder;
			private Rectangle bounds;

			public Element(int zOrder)
			{
				this.zOrder = zOrder;
			}

			public Rectangle Bounds
			{
				get { return bounds; }
				set { bounds = value; }
			}

			public int ZOrder
			{
				get { return zOrder; }
				set { zOrder = value; }
			}

			/// <summary>
			/// The mouse handlers do nothing, and no test here sends mouse events to an element.
			/// </summary>
			public void OnMouseDown(MouseEventArgs e)
			{
			}

			public void OnMouseUp(MouseEventArgs e)
			{
			}

			public void OnMouseMove(MouseEventArgs e)
			{
			}

			public void OnMouseWheel(MouseEventArgs e)
			{
			}
		}

		#endregion

		[Fact]
		public void SavedGraphicsShapeIsReadBackWithItsPoints()
		{
			GraphicsShape shape = new GraphicsShape();
			// The second point uses DateTime.MinValue and a negative Y, so the round trip has to
			// carry an empty-looking date and a sign.
			shape.Points = new ShapePoint[]
			{
				new ShapePoint(new DateTime(2020, 1, 2, 9, 15, 0), 1.5f, 2f),
				new ShapePoint(DateTime.MinValue, 3f, -4.25f)
			};
			shape.LineStyle.Width = 3;

			StringWriter text = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(text);
			shape.Serialize(writer, null, false, CultureInfo.InvariantCulture);
			// The writer is flushed first so that text.ToString() sees the whole document and not
			// just part of it.
			writer.Flush();

			XmlTextReader reader = new XmlTextReader(new StringReader(text.ToString()));
			// MoveToContent puts the reader on the root element, so the name check and Deserialize
			// both start on the shape element.
			reader.MoveToContent();
			Assert.Equal("GraphicsShape", reader.Name);
			GraphicsShape loaded = new GraphicsShape();
			loaded.Deserialize(reader, CultureInfo.InvariantCulture);

			Assert.Equal(2, loaded.Points.Length);
			Assert.Equal(new DateTime(2020, 1, 2, 9, 15, 0), loaded.Points[0].XDate);
			Assert.Equal(1.5f, loaded.Points[0].XValue);
			Assert.Equal(-4.25f, loaded.Points[1].YValue);
			Assert.Equal(3, loaded.LineStyle.Width);
			// Deserialize must stop on the shape's end element rather than read past it.
			Assert.Equal(XmlNodeType.EndElement, reader.NodeType);
		}

		[Fact]
		public void ShapePointTextIsReadBack()
		{
			TypeConverter converter = TypeDescriptor.GetConverter(typeof(ShapePoint));
			ShapePoint point = new ShapePoint(new DateTime(2024, 3, 5, 14, 30, 0), 1.5f, -2.25f);

			string text = converter.ConvertToString(null, CultureInfo.InvariantCulture, point);
			ShapePoint back = (ShapePoint)converter.ConvertFromString(null, CultureInfo.InvariantCulture, text);

			Assert.Equal(point.XDate, back.XDate);
			Assert.Equal(1.5f, back.XValue);
			Assert.Equal(-2.25f, back.YValue);
		}

		[Fact]
		public void ShapePointTextWithoutValuesIsRejected()
		{
			TypeConverter converter = TypeDescriptor.GetConverter(typeof(ShapePoint));
			// A date with no X and Y values after it must be rejected with ArgumentException.
			Assert.Throws<ArgumentException>(delegate { converter.ConvertFromString(null, CultureInfo.InvariantCulture, "03/05/2024"); });
		}

		[Fact]
		public void ElementsStayInZOrderSoTheLowestIsHitFirst()
		{
			ElementCollection elements = new ElementCollection();
			Element back = new Element(5);
			Element front = new Element(1);
			Element middle = new Element(3);
			elements.AddElement(back);
			elements.AddElement(front);
			elements.AddElement(middle);
			// front is added a second time; Count staying at 3 shows the duplicate is not stored
			// again.
			elements.AddElement(front);

			Assert.Equal(3, elements.Count);
			Assert.Same(front, elements[0]);
			Assert.Same(middle, elements[1]);
			Assert.Same(back, elements[2]);
			// An index past the end returns null instead of throwing.
			Assert.Null(elements[3]);

			// After a z-order change the collection is sorted again; equal values keep their order.
			back.ZOrder = 0;
			middle.ZOrder = 1;
			// With back at 0 and front and middle both at 1, the expected order is back, front,
			// middle, with front ahead of middle because of the earlier order.
			elements.SortByZOrder();
			Assert.Same(back, elements[0]);
			Assert.Same(front, elements[1]);
			Assert.Same(middle, elements[2]);
		}

		[Fact]
		public void PaintOrderPutsTheLowestZOrderFirst()
		{
			ArrayList list = new ArrayList();
			list.Add(new Element(7));
			list.Add(new Element(-2));
			list.Add(new Element(4));

			// Sorting 7, -2, 4 must give -2, 4, 7.
			list.Sort(new RegionComparer());

			Assert.Equal(-2, ((Element)list[0]).ZOrder);
			Assert.Equal(7, ((Element)list[2]).ZOrder);
		}

		[Fact]
		public void ZoomPercentChecksTheNewValue()
		{
			ZoomPanTool tool = new ZoomPanTool();
			// 80 is rejected while 10 is accepted; these are the only two values the test checks.
			Assert.Throws<ArgumentException>(delegate { tool.ZoomPercent = 80; });
			tool.ZoomPercent = 10;
			Assert.Equal(10, tool.ZoomPercent);
			// A wheel step on a tool with no axes set zooms nothing.
			tool.MouseWheel(120);
		}

		[Fact]
		public void ZoomPanToolSettingsSurviveTheInitStringAndClone()
		{
			// The init string is XML with one item per setting, and here it turns off both panning
			// and wheel zoom.
			ZoomPanTool tool = new ZoomPanTool("<InitString><item Name=\"PanActive\" Value=\"False\"></item><item Name=\"ZoomByWheel\" Value=\"False\"></item></InitString>");
			Assert.False(tool.PanActive);
			Assert.False(tool.ZoomByWheel);

			tool.ZoomPercent = 20;
			tool.MinimumAreaSize = new Size(20, 30);
			// The clone must carry the init-string flag and both values set afterwards.
			ZoomPanTool copy = (ZoomPanTool)tool.Clone();
			Assert.False(copy.PanActive);
			Assert.Equal(20, copy.ZoomPercent);
			Assert.Equal(new Size(20, 30), copy.MinimumAreaSize);

			XmlTextReader reader = new XmlTextReader(new StringReader("<ZoomPanTool Enabled=\"False\" />"));
			reader.MoveToContent();
			ZoomPanTool disabled = new ZoomPanTool();
			disabled.Deserialize(reader, CultureInfo.InvariantCulture);
			// The element has only an Enabled attribute, and a clone of the resulting tool must
			// compare equal to it.
			Assert.True(disabled.Clone().Equals(disabled));
		}
	}
}

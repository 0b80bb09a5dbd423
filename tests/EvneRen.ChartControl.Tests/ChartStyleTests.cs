/*
 * Tests that chart styles, margins, corners, scales, ticks and the zoom tool read their text forms
 * and round-trip through XML. WriteElement writes one object into a named element inside a Root
 * element and adds an empty Next sibling after it. ReaderOn finds that element again for
 * Deserialize. Several tests check both the restored values and where the reader stops. Props
 * builds the property dictionary that Serialize filters by, and DefaultOf reads a property's
 * DefaultValueAttribute so default styles and scales can be compared with fresh instances.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Xml;
using EvneRen.Common;
using EvneRen.Controls;
using Xunit;

namespace EvneRen.ChartControl.Tests
{
	/// <summary>
	/// Styles parsed from their init strings and written to and read back from XML; margins,
	/// corners and scales parsed from their converter strings.
	/// </summary>
	public class ChartStyleTests
	{
		// Writes the object into an element of the given name and returns the XML text.
		private delegate void WriteBody(XmlTextWriter tw);

		private static string WriteElement(string name, WriteBody body)
		{
			StringWriter sw = new StringWriter();
			XmlTextWriter tw = new XmlTextWriter(sw);
			tw.WriteStartElement("Root");
			tw.WriteStartElement(name);
			body(tw);
			tw.WriteEndElement();
			// The empty Next sibling lets a test confirm that Deserialize stops on the element's
			// own end tag and does not consume what follows.
			tw.WriteStartElement("Next");
			tw.WriteEndElement();
			tw.WriteEndElement();
			// Flush so every written node reaches the StringWriter before its text is taken.
			tw.Flush();
			return sw.ToString();
		}

		// Returns a reader positioned on the first element of the given name.
		private static XmlTextReader ReaderOn(string xml, string name)
		{
			XmlTextReader tr = new XmlTextReader(new StringReader(xml));
			while (tr.Read())
			{
				if (tr.NodeType == XmlNodeType.Element && tr.Name == name)
					return tr;
			}
			// A missing element fails the test here instead of handing Deserialize a reader at the
			// end of the text.
			throw new InvalidOperationException(name + " not found");
		}

		/// <summary>
		/// The key names a style type, and the list holds property names or the type name itself.
		/// The Serialize tests show the bool passed with it decides whether the list includes or
		/// excludes those properties.
		/// </summary>
		private static IDictionary Props(string key, params string[] names)
		{
			StringCollection list = new StringCollection();
			list.AddRange(names);
			Hashtable dictionary = new Hashtable();
			dictionary[key] = list;
			return dictionary;
		}

		#region LineStyle

		[Fact]
		public void LineStyle_FromItemInitString_SetsEveryProperty()
		{
			// The InitString form: one item per property, with the color given as red, green and
			// blue numbers.
			LineStyle style = new LineStyle("<InitString><item Name='Color' Value='90,142,218'></item><item Name='DashCap' Value='Round'></item><item Name='Width' Value='3'></item><item Name='DashStyle' Value='Dash'></item><item Name='LineJoin' Value='Miter'></item></InitString>");

			Assert.Equal(Color.FromArgb(90, 142, 218).ToArgb(), style.Color.ToArgb());
			Assert.Equal(3, style.Width);
			Assert.Equal(DashStyle.Dash, style.DashStyle);
			Assert.Equal(DashCap.Round, style.DashCap);
			Assert.Equal(LineJoin.Miter, style.LineJoin);
		}

		[Fact]
		public void LineStyle_FromNestedItemOfAnOwner_ReadsTheSubitems()
		{
			// The shape an owner passes: the OuterXml of its own item, with subitems inside.
			LineStyle style = new LineStyle("<item Name='BorderStyle'><subitem Name='Color' Value='White'/><subitem Name='Width' Value='2'/></item>");

			Assert.Equal(Color.White.ToArgb(), style.Color.ToArgb());
			Assert.Equal(2, style.Width);
			// Properties the string does not name keep the defaults.
			Assert.Equal(DashStyle.Solid, style.DashStyle);
			Assert.Equal(LineJoin.Bevel, style.LineJoin);
		}

		[Fact]
		public void LineStyle_FromAttributeForm_ReadsTheRootAttributes()
		{
			LineStyle style = new LineStyle("<LineStyle Color='114,129,148' Width='1' DashStyle='DashDot' DashCap='Flat' LineJoin='Round'/>");

			Assert.Equal(Color.FromArgb(114, 129, 148).ToArgb(), style.Color.ToArgb());
			Assert.Equal(DashStyle.DashDot, style.DashStyle);
			Assert.Equal(LineJoin.Round, style.LineJoin);
		}

		[Fact]
		public void LineStyle_FromKeyedItemList_TakesEnumValuesByName()
		{
			// An enum value is named in Name; its number in Value (2 is Round for LineJoin) is
			// not used.
			LineStyle style = new LineStyle("<Items type=\"System.Collections.ArrayList\"><Item type=\"EvneRen.Controls.LineStyle\"><items type=\"System.Collections.Specialized.ListDictionary\">"
				+ "<item key=\"Color\" type=\"System.Drawing.Color\"><items Name=\"Color\" Value=\"Navy\"></items></item>"
				+ "<item key=\"Width\" type=\"System.Int32\"><items Name=\"Width\" Value=\"2\"></items></item>"
				+ "<item key=\"LineJoin\" type=\"System.Drawing.Drawing2D.LineJoin\"><items Name=\"Bevel\" Value=\"2\"></items></item>"
				+ "</items></Item></Items>");

			Assert.Equal(Color.Navy.ToArgb(), style.Color.ToArgb());
			Assert.Equal(2, style.Width);
			Assert.Equal(LineJoin.Bevel, style.LineJoin);
		}

		[Fact]
		public void LineStyle_ColorWithTrailingBlank_IsRead()
		{
			// The default minor grid line of an axis has "145,183,228 ".
			LineStyle style = new LineStyle("<InitString><item Name='Color' Value='145,183,228 '></item><item Name='Unknown' Value='x'></item></InitString>");

			// The item named Unknown is skipped without an error; only Color is checked.
			Assert.Equal(Color.FromArgb(145, 183, 228).ToArgb(), style.Color.ToArgb());
		}

		[Fact]
		public void LineStyle_TextThatIsNotXml_Throws()
		{
			// The text is parsed as XML, so a plain name=value pair fails with an XmlException.
			Assert.Throws<XmlException>(delegate { new LineStyle("Color=Black"); });
		}

		[Fact]
		public void LineStyle_Pen_FollowsAChangedProperty()
		{
			LineStyle style = new LineStyle();
			int raised = 0;
			style.PropertyChanged += delegate { raised++; };

			Pen before = style.Pen;
			// The pen is kept and returned again while no property changes.
			Assert.Same(before, style.Pen);
			style.Width = 4;
			style.DashStyle = DashStyle.Dot;

			Pen after = style.Pen;
			Assert.NotSame(before, after);
			Assert.Equal(4f, after.Width);
			Assert.Equal(DashStyle.Dot, after.DashStyle);
			// Each of the two property sets raised PropertyChanged once, and the pen was rebuilt
			// with both new values.
			Assert.Equal(2, raised);
		}

		[Fact]
		public void LineStyle_EqualsByValue_AndCloneIsIndependent()
		{
			LineStyle style = new LineStyle("<LineStyle Color='Red' Width='2'/>");
			LineStyle copy = (LineStyle)style.Clone();

			Assert.True(style.Equals(copy));
			Assert.Equal(style.GetHashCode(), copy.GetHashCode());
			// A named color and the same unnamed ARGB value count as equal.
			copy.Color = Color.FromArgb(255, 0, 0);
			Assert.True(style.Equals(copy));
			copy.Width = 3;
			Assert.False(style.Equals(copy));
			// The clone is independent: changing its Width left the original at 2.
			Assert.Equal(2, style.Width);
		}

		[Fact]
		public void LineStyle_SerializeThenDeserialize_RestoresTheStyle()
		{
			LineStyle style = new LineStyle("<LineStyle Color='90,142,218' Width='5' DashStyle='DashDotDot' DashCap='Triangle' LineJoin='MiterClipped'/>");
			// With no property list every property is written, as the full comparison after
			// reading shows.
			string xml = WriteElement("BorderStyle", delegate(XmlTextWriter tw) { style.Serialize(tw, null, false, CultureInfo.InvariantCulture); });

			LineStyle loaded = new LineStyle();
			XmlTextReader tr = ReaderOn(xml, "BorderStyle");
			loaded.Deserialize(tr, CultureInfo.InvariantCulture);

			Assert.True(style.Equals(loaded));
			Assert.Equal(5f, loaded.Pen.Width);
		}

		[Fact]
		public void LineStyle_Serialize_FollowsTheIncludeAndExcludeLists()
		{
			LineStyle style = new LineStyle();
			string included = WriteElement("S", delegate(XmlTextWriter tw) { style.Serialize(tw, Props("LineStyle", "Width"), true, CultureInfo.InvariantCulture); });
			string excluded = WriteElement("S", delegate(XmlTextWriter tw) { style.Serialize(tw, Props("LineStyle", "Width"), false, CultureInfo.InvariantCulture); });
			string wholeExcluded = WriteElement("S", delegate(XmlTextWriter tw) { style.Serialize(tw, Props("LineStyle", "LineStyle"), false, CultureInfo.InvariantCulture); });
			string otherKeyOnly = WriteElement("S", delegate(XmlTextWriter tw) { style.Serialize(tw, Props("FillStyle", "Width"), true, CultureInfo.InvariantCulture); });

			// With the include flag only Width is written, at its default of 1. Without the flag
			// Width alone is left out. Listing the type name LeaveStyle out entirely writes
			// nothing, and an include list keyed to another style writes nothing either.
			Assert.Contains("<S Width=\"1\" />", included);
			Assert.DoesNotContain("Width", excluded);
			Assert.Contains("DashStyle=\"Solid\"", excluded);
			Assert.Contains("<S />", wholeExcluded);
			Assert.Contains("<S />", otherKeyOnly);
		}

		#endregion

		#region FillStyle

		[Fact]
		public void FillStyle_FromAttributeForm_ReadsArgbColors()
		{
			// Four color numbers are alpha, red, green and blue, so BackColor has alpha 150; three
			// numbers give an opaque color.
			FillStyle style = new FillStyle("<FillStyle FillType='Gradient' BackColor='150,132,184,242' ForeColor='White' BeginColor='114,129,148' EndColor='Navy' GradientStyle='Vertical' BlendFocus='0.5' ImagePosition='Center' HatchStyle='Cross' />");

			Assert.Equal(FillType.Gradient, style.FillType);
			Assert.Equal(Color.FromArgb(150, 132, 184, 242).ToArgb(), style.BackColor.ToArgb());
			Assert.Equal(Color.FromArgb(114, 129, 148).ToArgb(), style.BeginColor.ToArgb());
			Assert.Equal(GradientStyle.Vertical, style.GradientStyle);
			Assert.Equal(0.5f, style.BlendFocus);
			Assert.Equal(ImagePosition.Center, style.ImagePosition);
			Assert.Equal(HatchStyle.Cross, style.HatchStyle);
		}

		[Fact]
		public void FillStyle_FromNestedSubsubitems_ReadsTheChildren()
		{
			FillStyle style = new FillStyle("<subitem Name='FillStyle'><subsubitem Name='ForeColor' Value='127, 175, 239'></subsubitem><subsubitem Name='FillType' Value='Hatch'></subsubitem></subitem>");

			Assert.Equal(FillType.Hatch, style.FillType);
			Assert.Equal(Color.FromArgb(127, 175, 239).ToArgb(), style.ForeColor.ToArgb());
			// GradientStyle is not named, so it keeps its default DiagonalUp; ForeColor's numbers
			// are read despite the blanks after the commas.
			Assert.Equal(GradientStyle.DiagonalUp, style.GradientStyle);
		}

		[Fact]
		public void FillStyle_ColorFill_PaintsWithTheForeColor()
		{
			FillStyle style = new FillStyle("<InitString><item Name='FillType' Value='Color'/><item Name='ForeColor' Value='Red'/><item Name='BackColor' Value='Blue'/></InitString>");

			// A Color fill paints with ForeColor, not BackColor, and the brush is kept while
			// nothing changes.
			SolidBrush brush = Assert.IsType<SolidBrush>(style.Brush);
			Assert.Equal(Color.Red.ToArgb(), brush.Color.ToArgb());
			Assert.Same(brush, style.Brush);
		}

		[Fact]
		public void FillStyle_Gradient_SpansTheBounds_AndNeedsAnArea()
		{
			FillStyle style = new FillStyle("<FillStyle FillType='Gradient' BeginColor='Black' EndColor='White' GradientStyle='Horizontal'/>");

			// A gradient has no brush until the style has bounds to lay it over.
			Assert.Null(style.Brush);
			style.Bounds = new RectangleF(10, 20, 100, 50);
			LinearGradientBrush brush = Assert.IsType<LinearGradientBrush>(style.Brush);
			Assert.Equal(new RectangleF(10, 20, 100, 50), brush.Rectangle);
			Assert.Equal(Color.Black.ToArgb(), brush.LinearColors[0].ToArgb());
			Assert.Equal(Color.White.ToArgb(), brush.LinearColors[1].ToArgb());

			// Other bounds give a new brush laid over them.
			style.SetGeometry(new Rectangle(0, 0, 40, 40));
			Assert.Equal(new RectangleF(0, 0, 40, 40), ((LinearGradientBrush)style.Brush).Rectangle);
		}

		[Fact]
		public void FillStyle_Hatch_UsesForeAndBackColor_AndNoneHasNoBrush()
		{
			FillStyle style = new FillStyle("<FillStyle FillType='Hatch' HatchStyle='Cross' ForeColor='Red' BackColor='Blue'/>");

			HatchBrush brush = Assert.IsType<HatchBrush>(style.Brush);
			Assert.Equal(HatchStyle.Cross, brush.HatchStyle);
			Assert.Equal(Color.Red.ToArgb(), brush.ForegroundColor.ToArgb());
			Assert.Equal(Color.Blue.ToArgb(), brush.BackgroundColor.ToArgb());

			style.FillType = FillType.None;
			// None gives no brush, and neither does Image while no image is set.
			Assert.Null(style.Brush);
			style.FillType = FillType.Image;
			Assert.Null(style.Brush);
		}

		[Fact]
		public void FillStyle_StretchedImage_IsScaledToTheBounds()
		{
			FillStyle style = new FillStyle();
			style.FillType = FillType.Image;
			style.ImagePosition = ImagePosition.Stretch;
			style.Image = new Bitmap(10, 5);
			style.Bounds = new RectangleF(20, 30, 100, 50);

			TextureBrush brush = Assert.IsType<TextureBrush>(style.Brush);
			float[] m = brush.Transform.Elements;
			// A 10 by 5 image stretched over a 100 by 50 area at 20,30 is scaled by 100/10 = 10
			// and 50/5 = 10, then moved by 20 and 30.
			Assert.Equal(new float[] { 10f, 0f, 0f, 10f, 20f, 30f }, m);
		}

		[Fact]
		public void FillStyle_SerializeThenDeserialize_RestoresTheStyleAndImage()
		{
			FillStyle style = new FillStyle("<FillStyle FillType='Image' BackColor='150,132,184,242' ForeColor='Gray' BeginColor='Red' EndColor='Lime' GradientStyle='Horizontal' BlendFocus='0.25' ImagePosition='Stretch' HatchStyle='Percent50'/>");
			Bitmap image = new Bitmap(3, 2);
			image.SetPixel(1, 1, Color.Red);
			style.Image = image;
			// The German culture writes 0.25 as 0,25, so reading it back to 0.25 shows the same
			// culture is used for writing and reading.
			CultureInfo german = new CultureInfo("de-DE");
			string xml = WriteElement("FillStyle", delegate(XmlTextWriter tw) { style.Serialize(tw, null, false, german); });

			FillStyle loaded = new FillStyle();
			XmlTextReader tr = ReaderOn(xml, "FillStyle");
			loaded.Deserialize(tr, german);

			Assert.Equal(FillType.Image, loaded.FillType);
			Assert.Equal(Color.FromArgb(150, 132, 184, 242).ToArgb(), loaded.BackColor.ToArgb());
			Assert.Equal(Color.Lime.ToArgb(), loaded.EndColor.ToArgb());
			Assert.Equal(0.25f, loaded.BlendFocus);
			Assert.Equal(HatchStyle.Percent50, loaded.HatchStyle);
			Assert.Equal(ImagePosition.Stretch, loaded.ImagePosition);
			// The image is written into the XML and read back with its size and pixels.
			Assert.Equal(new Size(3, 2), loaded.Image.Size);
			Assert.Equal(Color.Red.ToArgb(), ((Bitmap)loaded.Image).GetPixel(1, 1).ToArgb());
			// The reader is left on the style's end tag, so the owner goes on with its next child.
			Assert.Equal(XmlNodeType.EndElement, tr.NodeType);
			Assert.Equal("FillStyle", tr.Name);
			tr.Read();
			Assert.Equal("Next", tr.Name);
		}

		[Fact]
		public void FillStyle_Equals_ComparesValuesAndImage()
		{
			FillStyle a = new FillStyle();
			FillStyle b = new FillStyle("<InitString><item Name='FillType' Value='Color'/></InitString>");
			// A style whose init string names only FillType Color equals the default style, and
			// their hash codes match too.
			Assert.True(a.Equals(b));
			Assert.Equal(a.GetHashCode(), b.GetHashCode());

			b.BlendFocus = 0.5f;
			Assert.False(a.Equals(b));
			FillStyle c = (FillStyle)a.Clone();
			c.Image = new Bitmap(1, 1);
			// The image takes part in equality, so adding one makes the clone differ.
			Assert.False(a.Equals(c));
		}

		#endregion

		#region Default values and converters

		private static object DefaultOf(Type type, string property)
		{
			// The first DefaultValueAttribute is taken; a property without one makes the indexing
			// throw.
			object[] attributes = type.GetProperty(property).GetCustomAttributes(typeof(DefaultValueAttribute), false);
			return ((DefaultValueAttribute)attributes[0]).Value;
		}

		[Fact]
		public void AxisDefaultValues_BecomeStylesEqualToTheDefaults()
		{
			object lineDefault = DefaultOf(typeof(Axis), "LineStyle");
			object fillDefault = DefaultOf(typeof(Axis), "FirstFillStyle");

			Assert.IsAssignableFrom<LineStyle>(lineDefault);
			// The Axis default for LineStyle equals a newly created LineStyle.
			Assert.True(new LineStyle().Equals(lineDefault));
			Assert.IsAssignableFrom<FillStyle>(fillDefault);
		}

		[Fact]
		public void StyleConverter_WritesAnInitStringItReadsBack()
		{
			FillStyle style = new FillStyle("<FillStyle FillType='Gradient' ForeColor='10,20,30' BlendFocus='0.75' GradientStyle='Vertical'/>");
			// The converter comes from DefaultFillStyle but is given a plain FillStyle; ConvertTo
			// writes the InitString form and ConvertFrom reads it back.
			TypeConverter converter = TypeDescriptor.GetConverter(typeof(DefaultFillStyle));

			string text = (string)converter.ConvertTo(style, typeof(string));
			FillStyle back = (FillStyle)converter.ConvertFrom(text);

			Assert.StartsWith("<InitString><item Name='FillType' Value='Gradient'/>", text);
			Assert.True(style.Equals(back));
		}

		[Fact]
		public void Margins_FromConverterString_ShrinkARectangleAndGrowASize()
		{
			// The four numbers are the left, top, right and bottom sides. The rectangle
			// 10,20,100,100 becomes 15,26 with width 100-5-7 = 88 and height 100-6-8 = 86, and the
			// size 10,10 grows to 10+5+7 = 22 by 10+6+8 = 24.
			Margins margins = (Margins)TypeDescriptor.GetConverter(typeof(Margins)).ConvertFromInvariantString("5;6;7;8");

			Assert.Equal(new Rectangle(15, 26, 88, 86), margins.Inflate(new Rectangle(10, 20, 100, 100)));
			Assert.Equal(new SizeF(22f, 24f), margins.Inflate(new SizeF(10f, 10f)));
			Assert.True(margins == new Margins(5, 6, 7, 8));
		}

		[Fact]
		public void Margins_InflatedCopy_LeavesTheOriginal()
		{
			Margins stored = new Margins(1, 1, 1, 1);
			Margins copy = stored;
			// Margins is a value type: inflating the copy's bottom by 14 makes it 15 and leaves
			// the stored value at 1.
			copy.Inflate(0, 0, 0, 14);

			Assert.Equal(15, copy.BottomMargin);
			Assert.Equal(1, stored.BottomMargin);
			Assert.True(copy != stored);
		}

		[Fact]
		public void Margins_BadString_ThrowsFromTheConverter_AndGivesEmptyFromTextValueConverters()
		{
			// Three parts make the converter throw, while TextValueConverters turns a non-number
			// side into all-zero margins instead of throwing.
			Assert.Throws<ArgumentException>(delegate { new MarginsConverter().ConvertFrom("5;5;5"); });
			Assert.Equal(new Margins(0, 0, 0, 0), TextValueConverters.ConvertToMargins("5;x;5;5"));
		}

		[Fact]
		public void Margins_SerializeThenDeserialize_RestoresTheSides()
		{
			Margins margins = new Margins(4, 3, 2, 1);
			string xml = WriteElement("OuterMargins", delegate(XmlTextWriter tw) { margins.Serialize(tw, null, false, CultureInfo.InvariantCulture); });

			Margins loaded = new Margins();
			loaded.Deserialize(ReaderOn(xml, "OuterMargins"), CultureInfo.InvariantCulture);

			Assert.Equal(margins, loaded);
		}

		[Fact]
		public void Corner_FromConverterString_AndBackThroughXml()
		{
			// The style name is read regardless of case, and the blank and the percent sign around
			// 20 are accepted.
			Corner corner = (Corner)TypeDescriptor.GetConverter(typeof(Corner)).ConvertFromInvariantString("round; 20%");
			Assert.Equal(CornerStyle.Round, corner.Style);
			Assert.Equal(20, corner.Percent);

			string xml = WriteElement("LeftTopCorner", delegate(XmlTextWriter tw) { corner.Serialize(tw, null, false, CultureInfo.InvariantCulture); });
			// The target starts with a different percent and style, so the equality check proves
			// Deserialize overwrote both.
			Corner loaded = new Corner(10, CornerStyle.None);
			loaded.Deserialize(ReaderOn(xml, "LeftTopCorner"), CultureInfo.InvariantCulture);
			Assert.True(loaded == corner);
		}

		[Fact]
		public void Corner_WithoutPercent_IsRejected()
		{
			Assert.Throws<ArgumentException>(delegate { new CornerConverter().ConvertFrom("Edge"); });
			// Text without a percent is rejected by the converter, while TextValueConverters
			// returns the default Corner.
			Assert.Equal(default(Corner), TextValueConverters.ConvertToCorner("Edge"));
		}

		[Fact]
		public void NumericScale_AxisDefaultValue_IsTheDefaultScale()
		{
			NumericScale scale = (NumericScale)DefaultOf(typeof(Axis), "NumericScale");

			Assert.Equal(0d, scale.MinValue);
			Assert.Equal(10d, scale.MaxValue);
			Assert.Equal(1d, scale.Step);
			Assert.False(scale.VisibilityCondition);
			scale.MaxScrollLimit = 20d;
			// Raising MaxScrollLimit to 20 turns VisibilityCondition on, though the defaults leave
			// it off.
			Assert.True(scale.VisibilityCondition);
		}

		[Fact]
		public void NumericScale_BadString_IsRejected()
		{
			// A scale string with only three parts is rejected; the scale is built from five
			// values.
			Assert.Throws<ArgumentException>(delegate { TypeDescriptor.GetConverter(typeof(NumericScale)).ConvertFromInvariantString("0;10;1"); });
		}

		[Fact]
		public void NumericScale_SerializeThenDeserialize_RestoresTheValues()
		{
			NumericScale scale = new NumericScale(-2.5, 7.25, 0.1, -10, 100);
			CultureInfo german = new CultureInfo("de-DE");
			string xml = WriteElement("NumericScale", delegate(XmlTextWriter tw) { scale.Serialize(tw, null, false, german); });

			// The target starts from other values, so each of the five asserts shows that value
			// was read from the XML.
			NumericScale loaded = new NumericScale("0;10;1;0;10");
			loaded.Deserialize(ReaderOn(xml, "NumericScale"), german);

			Assert.Equal(-2.5, loaded.MinValue);
			Assert.Equal(7.25, loaded.MaxValue);
			Assert.Equal(0.1, loaded.Step);
			Assert.Equal(-10d, loaded.MinScrollLimit);
			Assert.Equal(100d, loaded.MaxScrollLimit);
		}

		#endregion

		#region Ticks and zoom tool

		[Fact]
		public void TickCollection_CallsItsHandlerForEveryTickAdded()
		{
			TickCollection ticks = new TickCollection(null);
			ArrayList seen = new ArrayList();
			// The handler receives the index of each added tick: 0 for the first and 1 for the
			// second.
			ticks.AddItemsHandler(delegate(int index, TickMarker tick) { seen.Add(index); });

			ticks.Add(new TickMarker());
			ticks.Add(new TickMarker());

			Assert.Equal(new object[] { 0, 1 }, seen.ToArray());
			Assert.Equal(2, ticks.Count);
			// An index past the end returns null instead of throwing.
			Assert.Null(ticks[2]);
		}

		[Fact]
		public void ZoomPanTool_WrittenXml_HasNoDuplicateAttribute_AndLoads()
		{
			ZoomPanTool tool = new ZoomPanTool();
			// ZoomByWheel is moved off its default so the round trip carries a changed value.
			tool.ZoomByWheel = false;
			string xml = WriteElement("ZoomPanTool", delegate(XmlTextWriter tw) { tool.Serialize(tw, null, false, CultureInfo.InvariantCulture); });

			ZoomPanTool loaded = new ZoomPanTool();
			// XmlTextReader throws when an element repeats an attribute, so loading without an
			// exception shows no attribute was written twice.
			loaded.Deserialize(ReaderOn(xml, "ZoomPanTool"), CultureInfo.InvariantCulture);

			Assert.False(loaded.ZoomByWheel);
			Assert.True(tool.Equals(loaded));
		}

		#endregion
	}
}

/*
 * Builds point-and-figure box collections from closes or from highs and lows, on a fixed box size
 * or the classic banded scale, and checks them. The checks look at the distinct columns, the
 * distinct levels within a column and the top level. The box helpers are also checked, counting
 * boxes between two prices and projecting a price a number of boxes away. Each price series is
 * paired with one consecutive day per value, and lengths that differ must throw.
 */
using System;
using System.Collections.Generic;
using EvneRen.Collections;
using EvneRen.Controls;
using Xunit;

namespace EvneRen.ChartControl.Tests
{
	public class PointAndFigureTests
	{
		/// <summary>
		/// Returns count consecutive daily dates, one for each price.
		/// </summary>
		private static DateTime[] Days(int count)
		{
			DateTime[] days = new DateTime[count];
			for (int i = 0; i < count; i++)
				days[i] = new DateTime(2024, 1, 1).AddDays(i);
			return days;
		}

		/// <summary>
		/// Counts distinct XColumn values with a list, since boxes in one column share XColumn.
		/// </summary>
		private static int CountColumns(BoxCollection boxes)
		{
			List<int> columns = new List<int>();
			foreach (PfBox box in boxes)
				if (!columns.Contains(box.XColumn))
					columns.Add(box.XColumn);
			return columns.Count;
		}

		/// <summary>
		/// Counts distinct YBox values among the boxes in the given column.
		/// </summary>
		private static int CountLevels(BoxCollection boxes, int column)
		{
			List<double> levels = new List<double>();
			foreach (PfBox box in boxes)
				if (box.XColumn == column && !levels.Contains(box.YBox))
					levels.Add(box.YBox);
			return levels.Count;
		}

		[Fact]
		public void ClosesWithAFixedBoxReverseOnlyPastTheReversalCount()
		{
			double[] closes = new double[] { 10, 15, 14, 13, 9 };
			// Boxes of 1 with reversal 3. The dips to 14 and 13 are only 1 and 2 boxes below 15,
			// so they leave the rising column alone. The fall to 9 is 6 boxes and opens a second
			// column.
			BoxCollection boxes = PointAndFigureChart.ChartPointFigureByClose(closes, Days(5), 1f, 3);
			Assert.Equal(2, CountColumns(boxes));
			foreach (PfBox box in boxes)
				if (box.XColumn == 2)
					Assert.Equal('O', box.BoxValue);
		}

		[Fact]
		public void HighsAndLowsWithAFixedBox()
		{
			double[] highs = new double[] { 10.5, 15.5, 14.5, 10.5 };
			double[] lows = new double[] { 9.5, 14.5, 13.5, 9 };
			// The rise to a 15.5 high followed by a 9 low must give exactly one reversal column.
			BoxCollection boxes = PointAndFigureChart.ChartPointFigureByHiLow(highs, lows, Days(4), 1f, 3);
			Assert.Equal(2, CountColumns(boxes));
		}

		[Fact]
		public void RisingClosesOnTheClassicScaleStackOneBoxALevel()
		{
			double[] closes = new double[11];
			for (int i = 0; i < closes.Length; i++)
				closes[i] = 10 + i;
			// Ten steady rises never reverse, so all boxes stay in column 1.
			BoxCollection boxes = PointAndFigureChart.ChartPointFigureByCloseAndCalssicScale(closes, Days(11), 3);
			Assert.Equal(1, CountColumns(boxes));
			// Every box has its own level, so no level in the column is stacked twice.
			Assert.Equal(boxes.Count, CountLevels(boxes, 1));
		}

		[Fact]
		public void HighsAndLowsOnTheClassicScale()
		{
			double[] highs = new double[] { 10, 12, 14, 16, 12 };
			double[] lows = new double[] { 9, 11, 13, 15, 8 };
			// Lows fall from 15 to 8, which must reverse the rising column into a second one.
			BoxCollection boxes = PointAndFigureChart.ChartPointFigureByHiLowAndClassicScale(highs, lows, Days(5), 3);
			Assert.Equal(2, CountColumns(boxes));
		}

		[Fact]
		public void ClassicBoxStepsAgreeWithBoxCounts()
		{
			// From 0 up one box lands in the 0-5 band, whose box is 0.25.
			Assert.Equal(0.25, PointFigureMath.ProjectPrice(0, 1, PfTrend.Up), 10);
			Assert.Equal(1, PointFigureMath.CountBoxesTo(0, 0.25));
			// Start 3, target 7: 8 boxes of 0.25 up to 5, then 4 of 0.5.
			Assert.Equal(12, PointFigureMath.CountBoxesTo(3, 7));
			// ProjectPrice undoes CountBoxesTo, so 12 boxes up from 3 lands back on 7.
			Assert.Equal(7.0, PointFigureMath.ProjectPrice(3, 12, PfTrend.Up), 10);
			// Past 99999 the top band's boxes of 2 are counted on: 49924 up to it, 50000 beyond.
			Assert.Equal(99924, PointFigureMath.CountBoxesTo(150, 200000));
			// Counting gives the same number whichever way the prices run.
			Assert.Equal(99924, PointFigureMath.CountBoxesTo(200000, 150));
		}

		private static double Top(BoxCollection boxes)
		{
			// Starts at double.MinValue, so an empty collection returns MinValue.
			double top = double.MinValue;
			foreach (PfBox box in boxes)
				top = Math.Max(top, box.YBox);
			return top;
		}

		[Fact]
		public void AfterAFirstRiseOnlyAFullBoxAboveTheTopExtendsTheColumn()
		{
			// 12.7 lifts the column from 10 to 12; 11.0 and 11.5 neither extend nor reverse it.
			double[] closes = new double[] { 10, 12.7, 11.0, 11.5 };
			Assert.Equal(12.0, Top(PointAndFigureChart.ChartPointFigureByClose(closes, Days(4), 1f, 3)));
			// Passing the closes as both highs and lows makes the high-low builder follow the same
			// path as the close builder.
			Assert.Equal(12.0, Top(PointAndFigureChart.ChartPointFigureByHiLow(closes, closes, Days(4), 1f, 3)));
			// On the classic scale 33.5 lifts the column from 30 to 33, and 32.0 adds nothing.
			double[] classic = new double[] { 30, 33.5, 32.0 };
			Assert.Equal(33.0, Top(PointAndFigureChart.ChartPointFigureByCloseAndCalssicScale(classic, Days(3), 3)));
			Assert.Equal(33.0, Top(PointAndFigureChart.ChartPointFigureByHiLowAndClassicScale(classic, classic, Days(3), 3)));
		}

		[Fact]
		public void MismatchedArraysAreRejected()
		{
			// Two closes against three dates must throw ApplicationException.
			Assert.Throws<ApplicationException>(delegate { PointAndFigureChart.ChartPointFigureByClose(new double[] { 1, 2 }, Days(3), 1f, 3); });
		}
	}
}

using System;
using System.Windows.Forms;
using EvneRen.Controls;

namespace EvneRen.ChartControl.Example
{
	/// <summary>
	/// Shows a form with a chart: one Cartesian area holding a line series of a few points, and a
	/// legend listing the area's series.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// Builds the form and runs it.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new ExampleForm());
		}
	}

	/// <summary>
	/// The example form: a chart control docked to fill it.
	/// </summary>
	internal class ExampleForm : Form
	{
		/// <summary>
		/// Creates the chart, its area, series, data points and legend.
		/// </summary>
		public ExampleForm()
		{
			this.Text = "EvneRen chart example";
			this.ClientSize = new System.Drawing.Size(640, 400);

			EvneRen.Controls.ChartControl chart = new EvneRen.Controls.ChartControl();
			chart.Dock = DockStyle.Fill;

			// The area is docked left and leaves the right of the chart for the legend.
			CartesianChartArea area = new CartesianChartArea();
			area.Bounds = new System.Drawing.Rectangle(0, 0, 460, 390);
			area.DockStyle = DockStyle.Left;
			chart.ChartAreas.Add(area);

			LineSeries series = new LineSeries();
			series.SeriesName = "Sample";
			double[] values = new double[] { 2, 5, 3, 8, 6, 9 };
			for (int i = 0; i < values.Length; i++)
			{
				LineDataPoint point = new LineDataPoint();
				point.XValue = i;
				point.YValue = values[i];
				series.DataPoints.Add(point);
			}
			area.Series.Add(series);

			Legend legend = new Legend();
			legend.ChartArea = area;
			legend.LegendMode = LegendMode.DisplaySeries;
			// Docked to the area's right side, top aligned (DockCorner.RightRightTop).
			legend.DockToChartArea = true;
			legend.Refresh();
			chart.Legends.Add(legend);

			this.Controls.Add(chart);
		}
	}
}

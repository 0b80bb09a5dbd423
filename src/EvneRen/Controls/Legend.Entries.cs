namespace EvneRen.Controls
{
	using System;
	using EvneRen.Collections;

	/// <summary>
	/// Entry building part of <see cref="Legend"/>: the automatic entries made from a chart area's
	/// series or from one series' data points, and their icons.
	/// </summary>
	public partial class Legend
	{
		/// <summary>
		/// <para>Rebuilds the automatic entries for the current mode when a rebuild was
		/// requested. DisplaySeries makes one entry per series of <see cref="ChartArea"/>, named
		/// after the series; DisplayDataPoints makes one entry per data point of
		/// <see cref="Series"/>; Manual keeps the hand-made entries and builds nothing.</para>
		/// </summary>
		private void UpdateLegendEntries()
		{
			if (legendMode == LegendMode.Manual)
				return;

			// The data point builder adds to the automatic entries without clearing them, so the
			// old entries go here, once per requested rebuild.
			if (rebuildLegendCollectionEntry)
				automaticLegendEntries.Clear();

			if (legendMode == LegendMode.DisplayDataPoints)
			{
				this.LegendCollectionUpdate();
				return;
			}

			if (!rebuildLegendCollectionEntry)
				return;
			rebuildLegendCollectionEntry = false;

			if (chartArea == null || chartArea.Series == null)
				return;

			foreach (Series s in chartArea.Series)
			{
				if (s == null)
					continue;

				Marker marker;
				FillStyle iconFillStyle;
				LegendEntry entry = new LegendEntry();
				entry.DrawSeparatorLine = drawEntriesSeparatorLine;
				entry.SeparatorLineStyle = separatorEntriesLineStyle;
				// An index past every data point asks for the colours of the series as a whole.
				entry.EntryMode = this.ChooseColor(GetSeriesType(s), s, out marker, out iconFillStyle, uint.MaxValue);
				if (entry.EntryMode == LegendEntryMode.Fill)
					entry.IconFillStyle = iconFillStyle;
				if (entry.EntryMode == LegendEntryMode.Marker)
					entry.Marker = marker;
				entry.Data = s.SeriesName == null ? String.Empty : s.SeriesName;
				automaticLegendEntries.Add(entry);
			}
		}

		/// <summary>
		/// <para>Brings the entries up to date after a series was added to or removed from the
		/// legend's chart area. Only DisplaySeries, or DisplayDataPoints showing that very series,
		/// depend on it.</para>
		/// </summary>
		private void RebuildForSeries(Series s)
		{
			if (legendMode == LegendMode.DisplaySeries || (legendMode == LegendMode.DisplayDataPoints && s == series))
				this.UpdateLegendEntries();
		}

		/// <summary>
		/// <para>Chooses the icon of an entry: the legend's <see cref="LegendEntryMode"/>, except
		/// that series without markers (all but line series) always show a filled icon. The fill
		/// takes the series' colour: the line colour of a line series, the thick line of a Kagi
		/// series, and for stock, three line break and point &amp; figure series the rising style,
		/// or the falling one for a data point that falls. The marker of a line series is the data
		/// point's own marker once it was changed, else the series' default marker. An index past
		/// the data points gives the series-wide choice.</para>
		/// </summary>
		private LegendEntryMode ChooseColor(SeriesType seriesType, Series s, out Marker marker, out FillStyle iconFillStyle, uint index)
		{
			marker = null;
			iconFillStyle = new FillStyle();
			iconFillStyle.FillType = FillType.Color;

			LegendEntryMode mode = LegendEntryMode.Fill;

			switch (seriesType)
			{
				case SeriesType.Line:
				{
					LineSeries lineSeries = s as LineSeries;
					if (lineSeries == null)
						break;
					iconFillStyle.ForeColor = lineSeries.LineStyle.Color;
					marker = lineSeries.DefaultMarker;
					if (index < (uint)lineSeries.DataPoints.Count)
					{
						LineDataPoint point = lineSeries.DataPoints[(int)index];
						if (point != null && !point.IsDefaultMarker)
							marker = point.Marker;
					}
					mode = legendEntryMode;
					break;
				}
				case SeriesType.Stock:
				{
					StockSeries stockSeries = s as StockSeries;
					if (stockSeries == null)
						break;
					FillStyle fill = stockSeries.UpCandleFillStyle;
					if (index < (uint)stockSeries.DataPoints.Count)
					{
						StockDataPoint point = stockSeries.DataPoints[(int)index];
						if (point != null && point.CloseValue < point.OpenValue)
							fill = stockSeries.DownCandleFillStyle;
					}
					iconFillStyle = (FillStyle)fill.Clone();
					break;
				}
				case SeriesType.Kagi:
				{
					KagiSeries kagiSeries = s as KagiSeries;
					if (kagiSeries == null)
						break;
					iconFillStyle.ForeColor = kagiSeries.ThickLineStyle.Color;
					break;
				}
				case SeriesType.TLB:
				{
					TLBSeries tlbSeries = s as TLBSeries;
					if (tlbSeries == null)
						break;
					FillStyle fill = tlbSeries.UpStripeFillStyle;
					if (index < (uint)tlbSeries.DataPoints.Count)
					{
						TLBDataPoint point = tlbSeries.DataPoints[(int)index];
						if (point != null && point.EndPrice < point.BeginPrice)
							fill = tlbSeries.DownStripeFillStyle;
					}
					iconFillStyle = (FillStyle)fill.Clone();
					break;
				}
				case SeriesType.PF:
				{
					PFSeries pfSeries = s as PFSeries;
					if (pfSeries == null)
						break;
					iconFillStyle = (FillStyle)pfSeries.UpTextStyle.FillStyle.Clone();
					break;
				}
			}

			// A marker entry needs a marker; without one the icon is filled instead.
			if (mode == LegendEntryMode.Marker && marker == null)
				mode = LegendEntryMode.Fill;

			return mode;
		}

		/// <summary>
		/// <para>Tells the kind of a series the same way the data point builder does.</para>
		/// </summary>
		private static SeriesType GetSeriesType(Series s)
		{
			if (s is TLBSeries) return SeriesType.TLB;
			if (s is PFSeries) return SeriesType.PF;
			if (s is KagiSeries) return SeriesType.Kagi;
			if (s is StockSeries) return SeriesType.Stock;
			return SeriesType.Line;
		}
	}
}

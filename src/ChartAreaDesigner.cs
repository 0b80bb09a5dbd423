/*
 * Gives chart areas design-time support. Initialize picks a verb list by chart kind, and each verb
 * creates a child component through the designer host, attaches it to the chart, selects it and
 * repaints the chart's parent control. Initialize must run first, because it captures the chart
 * and the host, selection and change services that every verb and handler reads. Each verb does
 * nothing when the chart or host is missing. The change service feeds two handlers: one repaints
 * on any component change, and the other detaches a removed child or disposes a removed chart
 * area's children.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using EvneRen.Controls;

internal class ChartAreaDesigner : ComponentDesigner
{
	ISelectionService			selectionService;
	DesignerVerbCollection		verbs;
	IDesignerHost				designerHost;
	IComponentChangeService		componentChangeService;
	/// <summary>
	/// The designed component as a ChartArea, or null if Initialize saw another type; every verb
	/// and handler tests it before use.
	/// </summary>
	ChartArea					chart;

	public ChartAreaDesigner()
	{
		// Built empty here so Verbs never returns null, even before Initialize runs or when the
		// component is neither chart kind.
		verbs = new DesignerVerbCollection();
	}

	public override DesignerVerbCollection Verbs
	{
		get { return verbs; }
	}

	public override void Initialize(IComponent component)
	{
		base.Initialize (component);
		// A component that is not a ChartArea gets no verbs and no service subscriptions.
		if ( (Component as ChartArea) == null )
			return;

		if ( Component as CartesianChartArea != null )
		{
			verbs.Add (new DesignerVerb("Add StockSeries", new EventHandler(AddStockSeries)));
			verbs.Add (new DesignerVerb("Add LineSeries", new EventHandler(AddLineSeries)));
			verbs.Add (new DesignerVerb("Add KagiSeries", new EventHandler(AddKagiSeries)));
			verbs.Add (new DesignerVerb("Add TLBSeries", new EventHandler(AddTLBSeries)));
			verbs.Add (new DesignerVerb("Add GraphicsShape", new EventHandler(AddGraphicsShape)));
			verbs.Add (new DesignerVerb("Add TitleBox", new EventHandler(AddTitleBox)));
		}
		// The two type tests are independent, so a type passing both would receive both verb
		// lists.
		if ( Component as PFChartArea != null )
		{
			verbs.Add (new DesignerVerb("Add PFSeries", new EventHandler(AddPFSeries)));
			verbs.Add (new DesignerVerb("Add TitleBox", new EventHandler(AddTitleBox)));
		}
		
		chart = Component as ChartArea;

		// get the services we need
		selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
		componentChangeService = GetService(typeof(IComponentChangeService)) as IComponentChangeService;
		designerHost = GetService(typeof(IDesignerHost)) as IDesignerHost;
		// Any of these services may be absent, and a missing one just turns off the matching
		// behaviour.
		if ( selectionService != null )
			selectionService.SelectionChanged += new EventHandler(OnSelectionChanged);
		if ( componentChangeService != null )
		{
			componentChangeService.ComponentRemoving += new ComponentEventHandler(OnComponentRemoving);
			componentChangeService.ComponentChanged += new ComponentChangedEventHandler(OnComponentChanged);
		}
	}

	// these routines are designer verbs

	protected void AddPFSeries(object sender, EventArgs e)
	{
		PFChartArea pfChart = chart as PFChartArea;
		// A PF chart holds a single PFSeries, so the verb does nothing once one is set.
		if ( pfChart == null || designerHost == null || pfChart.PFSeries != null )
			return;
		// Creating through the host adds the new component to the design container, not only to
		// the chart.
		PFSeries pfSeries = designerHost.CreateComponent(typeof(PFSeries)) as PFSeries;
		pfChart.PFSeries = pfSeries;
	
		// select the newly added series
		Select(pfSeries);

		// refresh our view
		if ( pfChart.Parent != null )
			pfChart.Parent.Invalidate();
	}

	protected void AddStockSeries(object sender, EventArgs e)
	{
		if ( chart == null || designerHost == null )
			return;
		StockSeries series = designerHost.CreateComponent(typeof(StockSeries)) as StockSeries;
		chart.Series.Add (series);
	
		// select the newly added series
		Select(series);

		// refresh our view
		if ( chart.Parent != null )
			chart.Parent.Invalidate();
	}

	protected void AddGraphicsShape(object sender, EventArgs e)
	{
		if ( chart == null || designerHost == null)
			return;
		// This verb is only registered for CartesianChartArea, which is what keeps the cast below
		// from yielding null.
		GraphicsShape shape = designerHost.CreateComponent(typeof(GraphicsShape)) as GraphicsShape;
		(chart as CartesianChartArea).GraphicsShapes.Add (shape);
	
		// select the newly added shape
		Select(shape);
	}

	protected void AddTitleBox(object sender, EventArgs e)
	{
		if ( chart == null || designerHost == null)
			return;
		PFChartArea pfChart = chart as PFChartArea;
		CartesianChartArea cChart = chart as CartesianChartArea;
		// A title box is added only when the chart has none, so a repeat click does nothing;
		// unlike the other verbs, the new box is not selected.
		if ( pfChart != null && pfChart.TitleBox == null )
		{
			TitleBox titleBox = designerHost.CreateComponent(typeof(TitleBox)) as TitleBox;
			pfChart.TitleBox = titleBox;
			if ( pfChart.Parent != null )
				pfChart.Parent.Invalidate();
		}
		else if ( cChart != null && cChart.TitleBox == null )
		{
			TitleBox titleBox = designerHost.CreateComponent(typeof(TitleBox)) as TitleBox;
			cChart.TitleBox = titleBox;
			if ( cChart.Parent != null )
				cChart.Parent.Invalidate();
		}
	}

	protected void AddLineSeries(object sender, EventArgs e)
	{
		if ( chart == null || designerHost == null )
			return;
		LineSeries series = designerHost.CreateComponent(typeof(LineSeries)) as LineSeries;
		chart.Series.Add (series);
	
		// select the newly added series
		Select(series);

		// refresh our view
		if ( chart.Parent != null )
			chart.Parent.Invalidate();
	}

	protected void AddKagiSeries(object sender, EventArgs e)
	{
		if ( chart == null || designerHost == null )
			return;
		KagiSeries series = designerHost.CreateComponent(typeof(KagiSeries)) as KagiSeries;
		chart.Series.Add (series);
	
		// select the newly added series
		Select(series);

		// refresh our view
		if ( chart.Parent != null )
			chart.Parent.Invalidate();
	}

	protected void AddTLBSeries(object sender, EventArgs e)
	{
		if ( chart == null || designerHost == null )
			return;
		TLBSeries series = designerHost.CreateComponent(typeof(TLBSeries)) as TLBSeries;
		chart.Series.Add (series);
	
		// select the newly added series
		Select(series);

		// refresh our view
		if ( chart.Parent != null )
			chart.Parent.Invalidate();
	}

	/// Get notification on deletion of a component
	private void OnComponentRemoving(object sender,ComponentEventArgs e)
	{
		// is the component the right type
		Series series = e.Component as Series;
		PFSeries pfSeries = e.Component as PFSeries;
		GraphicsShape shape = e.Component as GraphicsShape;
		TitleBox titleBox = e.Component as TitleBox;
		// This local shadows the field: it is the component being removed, while this.chart is the
		// chart this designer owns.
		ChartArea chart = e.Component as ChartArea;
		if ( pfSeries != null )
		{
			PFChartArea pfChart = this.chart as PFChartArea;
			// Cleared only when the removed series is the one this chart holds, so removing
			// another chart's PFSeries leaves it alone.
			if ( pfChart != null && pfChart.PFSeries == pfSeries )
				pfChart.PFSeries = null;
		}
		// Every chart area's designer hears every removal, so the Parent test limits the removal
		// to series of this chart, and PF charts are skipped.
		if ( series != null && this.chart != null && series.Parent == this.chart && !(this.chart is PFChartArea))
		{
			// make sure it is in our window
			this.chart.Series.Remove(series);
	
			// refresh our view
			if ( this.chart.Parent != null )
				this.chart.Parent.Invalidate();
		}
		if ( shape != null && this.chart != null && shape.Parent == this.chart)
		{
			CartesianChartArea cChart = this.chart as CartesianChartArea;
			if ( cChart != null )
				// make sure it is in our window
				cChart.GraphicsShapes.Remove(shape);
		}
		if ( titleBox != null )
		{
			// The title box is unhooked from whichever chart it names, which need not be this
			// designer's chart.
			if ( titleBox.ChartArea as CartesianChartArea != null )
				(titleBox.ChartArea as CartesianChartArea).TitleBox = null;
			else if ( titleBox.ChartArea as PFChartArea != null )
				(titleBox.ChartArea as PFChartArea).TitleBox = null;
		}
		// Removing a whole chart area detaches and disposes its children. For example, a Cartesian
		// area with two series and one shape goes through three detach-and-dispose steps, plus
		// disposal of its title box if one is set.
		if ( chart != null )
		{
			foreach ( EvneRen.Controls.Series addSeries in chart.Series )
			{
				addSeries.Parent = null;
				addSeries.Dispose();
			}
			CartesianChartArea newCChart = chart as CartesianChartArea;
			if ( newCChart != null )
			{
				foreach ( GraphicsShape addShape in newCChart.GraphicsShapes )
				{
					addShape.Parent = null;
					addShape.Dispose();
				}
			}
			if ( newCChart != null && newCChart.TitleBox != null )
			{
				newCChart.TitleBox.Dispose();
			}
			PFChartArea newPFChart = chart as PFChartArea;
			if ( newPFChart != null && newPFChart.TitleBox != null )
			{
				newPFChart.TitleBox.Dispose();
			}
		}
	}

	// did something change and if so refresh our view
	private void OnComponentChanged(object sender,ComponentChangedEventArgs e)
	{
		// Raised for a change to any component on the surface, not only this chart's, and simply
		// repaints.
		if ( chart != null && chart.Parent != null )
			chart.Parent.Invalidate();
	}

	/// Helper method to select a certain Component within the host
	private void Select(Component component)
	{
		// make sure we have a valid component
		if ( component == null )
			return;

		// select that component
		Component[] selectComp = new Component[1];
		// SetSelectedComponents takes a collection, so the single component is wrapped in a
		// one-element array.
		selectComp[0] = component;
		if ( selectionService != null )
			selectionService.SetSelectedComponents(selectComp);
	}

	private void OnSelectionChanged(object sender,EventArgs e)
	{
	}
}

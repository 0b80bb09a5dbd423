/*
 * Adds design-time behaviour to a chart area. On Cartesian areas it offers an "Add data point"
 * verb that creates and selects a series, and it repaints the area's parent whenever the designer
 * reports a component change. Initialize must run first, because it sets the services and the area
 * reference that the handlers check for null.
 */
using System;
using System.ComponentModel.Design;
using System.ComponentModel;
using EvneRen.Controls;
using System.Runtime;

internal class PFChartAreaDesigner : ComponentDesigner
{
	private ISelectionService selectionService;
	private DesignerVerbCollection verbs;
	private IDesignerHost designerHost;
	private IComponentChangeService componentChangeService;
	private PFChartArea pfchartarea;

	public PFChartAreaDesigner()
	{
		verbs = new DesignerVerbCollection();
	}

	public override DesignerVerbCollection Verbs
	{
		get 
		{
			return verbs;
		}
	}

	public override void Initialize(IComponent component) 
	{
		base.Initialize (component);
		// base.Initialize must come first so that Component is set. For a non-ChartArea the
		// services stay null, and the verb handler then returns at once.
		if (!(Component is ChartArea))
		{
			return;
		}
		if (Component is CartesianChartArea)
		{
			verbs.Add(new DesignerVerb("Add data point", new EventHandler(this.HandleVerbClicked)));
		}
		// This is null when the component is not a PFChartArea, which turns the verb handler and
		// the repaint into no-ops.
		pfchartarea = Component as PFChartArea;
		selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
		componentChangeService = GetService(typeof(IComponentChangeService)) as IComponentChangeService;
		designerHost = GetService(typeof(IDesignerHost)) as IDesignerHost;
		if (componentChangeService!=null)
		{
			componentChangeService.ComponentChanged += 
				new ComponentChangedEventHandler(OnComponentChanged);
		}
	}

	protected void HandleVerbClicked(object sender, EventArgs e)
	{
		if (pfchartarea == null || designerHost == null)
			return;

		if (pfchartarea.PFSeries == null)
		{
			// The series is created through the designer host so that it is sited on the design
			// surface. This only happens when the area has no series yet.
			PFSeries series = designerHost.CreateComponent(typeof(PFSeries)) as PFSeries;
			pfchartarea.PFSeries = series;

			SelectComponent (series);

			if (pfchartarea.Parent != null)
			{
				pfchartarea.Parent.Invalidate();
			}
		}			
	}

	private void OnComponentChanged(object sender, ComponentChangedEventArgs e) 
	{
		if (pfchartarea != null)
		{
			if (pfchartarea.Parent !=null)
			{
				pfchartarea.Parent.Invalidate();
			}
		}
	}

	
	private void SelectComponent(Component component)
	{
		if (component == null)
			return;

		Component[] temp = new Component[1];
		temp[0] = component;

		if (selectionService != null)
		{
			selectionService.SetSelectedComponents(temp);
		}
	}
}

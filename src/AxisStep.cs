/*
 * Pairs a time step with a numeric step; the constructor's doubleStep argument sets ValueStep.
 */
using System;
using System.Web;
using System.Windows.Forms;
using System.Xml.Serialization;

internal class AxisStep
{
	public TimeSpan DateStep;

	public double ValueStep;

	public AxisStep(TimeSpan dateStep, double doubleStep)
	{
		this.DateStep = dateStep;
		this.ValueStep = doubleStep;
	}
}

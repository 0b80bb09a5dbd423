/*
 * A sealed StockBarStyle subtype with only a default constructor, converted from strings by
 * StockBarStyleStringConverter.
 */
using EvneRen.Controls;

/// <summary>
/// assembly item
/// </summary>
[System.ComponentModel.TypeConverterAttribute(typeof(StockBarStyleStringConverter))] 	
internal sealed class StockBarStyleItem : StockBarStyle
{
	public StockBarStyleItem() : base()
	{
	}
}

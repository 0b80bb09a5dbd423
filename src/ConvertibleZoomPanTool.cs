/*
 * Adds nothing to ZoomPanTool except attaching ZoomPanToolConverter as its TypeConverter.
 */
using System.ComponentModel;
using EvneRen.Controls;

[TypeConverter(typeof(ZoomPanToolConverter))]
internal sealed class ConvertibleZoomPanTool : ZoomPanTool {
	public ConvertibleZoomPanTool() {
	}
}

/*
 * Event data that carries a scale object, exposed read-only through Scale.
 */
namespace EvneRen.Controls
{
	public class ScaleChangedEventArgs
	{
		object _scale;
		public ScaleChangedEventArgs(object scale)
		{
			_scale = scale;
		}

		public object Scale 
		{
			get 
			{
				return _scale; 
			}
		}
	}
}

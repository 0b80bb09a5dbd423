using EvneRen.Common;

namespace EvneRen.Controls
{
	/// <summary>
	/// A chart part that paints itself through a PaintManager.
	/// </summary>
	public interface IChartDrawable
	{
		/// <summary>
		/// Paints the part.
		/// </summary>
		void Draw(PaintManager paintManager);
	}
}

using System;
using System.Collections;
using System.Drawing;

/// <summary>
/// Abstract class that defines operations to compare colors from  
/// local and common lists of colors.
/// </summary>
internal abstract class ColorComparerBase : IComparer
{
	/// <summary>
	/// Performs a comparison of two objects of the same type and returns 
	/// a value indicating whether one object is less than, equal to, 
	/// or greater than the other.
	/// </summary>
	public abstract int Compare(Color c1, Color c2);

	int IComparer.Compare(object obj1,object obj2)
	{
		// Unboxes, so anything other than a Color throws InvalidCastException.
		return this.Compare((Color)obj1,(Color)obj2);
	}
}
/// <summary>
/// Represents a class that compares two colors 
/// by their alpha, hue, saturation and brightness.
/// </summary>
internal class HsbColorComparer : ColorComparerBase
{
	/// <summary>
	/// Compares two colors by their alpha, hue, saturation and brightness.
	/// </summary>
	public override int Compare(Color c1,Color c2)
	{
        int alphaDelta = c1.A - c2.A;
        float hueDelta = c1.GetHue() - c2.GetHue();
        float saturationDelta = c1.GetSaturation() - c2.GetSaturation();
        float brightnessDelta = c1.GetBrightness() - c2.GetBrightness();

        // Alpha is weighted most, then hue, saturation and brightness. Saturation and brightness
        // lie between 0 and 1, so after multiplying by 255 they often contribute little. The final
        // cast truncates toward zero, so small differences compare as equal; a large alpha
        // difference lies past the int range and is clamped to it, so it keeps its sign.
        return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, (long)(((((alphaDelta * 360 + hueDelta) + saturationDelta) * 255) + brightnessDelta) * 255)));

    }
}
/// <summary>
/// Represents a class that compares two 
/// colors by comparing their names as strings.
/// </summary>
internal class NameColorComparer : ColorComparerBase
{
	/// <summary>
	/// Compares two colors by comparing their names as strings.
	/// </summary>
	public override int Compare(Color c1,Color c2)
	{
		// Ordinal-by-culture string comparison of Color.Name, so colors that are not named compare
		// by their hex-style name.
		return c1.Name.CompareTo(c2.Name);
	}
}

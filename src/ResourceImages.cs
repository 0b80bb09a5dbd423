/*
 * Drawing helpers that load a bitmap embedded in this assembly's manifest resources by its full
 * resource name, and that convert a RectangleF to a Rectangle.
 */
using System.IO;
using System.Reflection;
using System.Drawing;

internal class ResourceImages
{
	public static System.Drawing.Bitmap LoadManifestBitmap(string resourceName)
	{
		System.Reflection.Assembly assembly = System.Reflection.Assembly.GetAssembly(typeof(ResourceImages));
		System.IO.Stream stream = assembly.GetManifestResourceStream(resourceName);
		// If no resource matches the name, stream is null and constructing the Bitmap throws.
		return new System.Drawing.Bitmap(stream);
	}
	public static System.Drawing.Rectangle ToRectangle(System.Drawing.RectangleF rect)
	{
		// The casts truncate toward zero rather than round: an X of 2.7 becomes 2 and -1.5 becomes
		// -1. Width and height are truncated independently of X and Y.
		return new System.Drawing.Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
	}
}

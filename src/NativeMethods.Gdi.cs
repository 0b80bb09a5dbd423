using System;
using System.Runtime.InteropServices;

/// <summary>
/// The GDI and user32 calls of the licence UI (the masked edit's painting and its error beep).
/// Windows only.
/// </summary>
internal static partial class NativeMethods
{
	[DllImport("gdi32.dll")]
	public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

	[DllImport("gdi32.dll")]
	public static extern int SetBkMode(IntPtr hdc, int mode);

	[DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
	private static extern bool GdiDeleteObject(IntPtr hObject);

	/// <summary>
	/// Deletes a GDI object. A zero handle is no object, so GDI is not called and false is
	/// returned, as GDI itself would return.
	/// </summary>
	public static bool DeleteObject(IntPtr hObject)
	{
		if (hObject == IntPtr.Zero)
			return false;
		return GdiDeleteObject(hObject);
	}

	[DllImport("gdi32.dll")]
	public static extern int SetTextColor(IntPtr hdc, int color);

	/// <summary>
	/// Fills size (a SIZE: cx then cy, two 32-bit ints) with the extent of the text.
	/// </summary>
	[DllImport("gdi32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetTextExtentPoint32W")]
	public static extern bool GetTextExtentPoint32(IntPtr hdc, string text, int length, byte[] size);

	[DllImport("gdi32.dll", CharSet = CharSet.Unicode, EntryPoint = "TextOutW")]
	public static extern bool TextOut(IntPtr hdc, int x, int y, string text, int length);

	[DllImport("user32.dll")]
	public static extern bool MessageBeep(int type);

	[DllImport("gdi32.dll")]
	private static extern IntPtr CreateCompatibleDC(IntPtr hdc);

	[DllImport("gdi32.dll")]
	private static extern bool DeleteDC(IntPtr hdc);

	[DllImport("gdi32.dll")]
	private static extern int GetObject(IntPtr hgdiobj, int size, ref BITMAP bitmap);

	[DllImport("gdi32.dll")]
	private static extern IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFOHEADER info, uint usage, out IntPtr bits, IntPtr section, uint offset);

	[DllImport("gdi32.dll")]
	private static extern bool BitBlt(IntPtr hdcDest, int x, int y, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, int rop);

	[DllImport("msimg32.dll", EntryPoint = "AlphaBlend")]
	private static extern bool GdiAlphaBlend(IntPtr hdcDest, int xDest, int yDest, int widthDest, int heightDest, IntPtr hdcSrc, int xSrc, int ySrc, int widthSrc, int heightSrc, int blendFunction);

	private const int SRCCOPY = 0x00CC0020;
	/// <summary>BLENDFUNCTION { AC_SRC_OVER, 0, 255, AC_SRC_ALPHA } packed into an int.</summary>
	private const int PerPixelAlphaBlend = 0x01FF0000;

	/// <summary>
	/// Copies a bitmap into a new 32-bit top-down DIB section, the form AlphaBlend needs, and
	/// deletes the source bitmap. Returns the new bitmap, or IntPtr(-1) when it can't be made.
	/// </summary>
	public static IntPtr ConvertHBitmapTo32Bit(IntPtr hbitmap)
	{
		BITMAP info = new BITMAP();
		if (GetObject(hbitmap, Marshal.SizeOf(typeof(BITMAP)), ref info) == 0)
		{
			DeleteObject(hbitmap);
			return new IntPtr(-1);
		}

		BITMAPINFOHEADER header = new BITMAPINFOHEADER();
		header.biSize = Marshal.SizeOf(typeof(BITMAPINFOHEADER));
		header.biWidth = info.bmWidth;
		// A negative height makes the DIB top-down, like the bitmap it is copied from.
		header.biHeight = -info.bmHeight;
		header.biPlanes = 1;
		header.biBitCount = 32;
		IntPtr bits;
		IntPtr dib = CreateDIBSection(IntPtr.Zero, ref header, 0, out bits, IntPtr.Zero, 0);
		if (dib == IntPtr.Zero)
		{
			DeleteObject(hbitmap);
			return new IntPtr(-1);
		}

		IntPtr source = CreateCompatibleDC(IntPtr.Zero);
		IntPtr target = CreateCompatibleDC(IntPtr.Zero);
		IntPtr oldSource = SelectObject(source, hbitmap);
		IntPtr oldTarget = SelectObject(target, dib);
		BitBlt(target, 0, 0, info.bmWidth, info.bmHeight, source, 0, 0, SRCCOPY);
		SelectObject(source, oldSource);
		SelectObject(target, oldTarget);
		DeleteDC(source);
		DeleteDC(target);
		DeleteObject(hbitmap);
		return dib;
	}

	/// <summary>
	/// Draws a 32-bit bitmap with its per-pixel alpha over the device context. srcRect is a RECT
	/// (left, top, right, bottom as 32-bit ints); the bitmap is drawn from its origin into it.
	/// </summary>
	public static bool AlphaBlend(IntPtr hdc, byte[] srcRect, IntPtr hbitmap)
	{
		int left = BitConverter.ToInt32(srcRect, 0);
		int top = BitConverter.ToInt32(srcRect, 4);
		int width = BitConverter.ToInt32(srcRect, 8) - left;
		int height = BitConverter.ToInt32(srcRect, 12) - top;
		IntPtr source = CreateCompatibleDC(hdc);
		IntPtr old = SelectObject(source, hbitmap);
		bool result = GdiAlphaBlend(hdc, left, top, width, height, source, 0, 0, width, height, PerPixelAlphaBlend);
		SelectObject(source, old);
		DeleteDC(source);
		return result;
	}

	[StructLayout(LayoutKind.Sequential)]
	private struct BITMAP
	{
		public int bmType;
		public int bmWidth;
		public int bmHeight;
		public int bmWidthBytes;
		public ushort bmPlanes;
		public ushort bmBitsPixel;
		public IntPtr bmBits;
	}

	[StructLayout(LayoutKind.Sequential)]
	private struct BITMAPINFOHEADER
	{
		public int biSize;
		public int biWidth;
		public int biHeight;
		public short biPlanes;
		public short biBitCount;
		public int biCompression;
		public int biSizeImage;
		public int biXPelsPerMeter;
		public int biYPelsPerMeter;
		public int biClrUsed;
		public int biClrImportant;
	}
}

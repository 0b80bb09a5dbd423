using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

/// <summary>
/// The data half of ImageResources: the byte fields the getters decode. The art is missing, so
/// each picture is a blank transparent placeholder of a size its users can draw, and the icon a
/// blank 16x16 icon. Picture01Bytes and Picture12Bytes also carry key material; they are left
/// unassigned here, so their users fail as they already do for a missing field.
/// </summary>
internal sealed partial class ImageResources
{
    static ImageResources()
    {
        Picture02Bytes = BlankPng(48);
        Picture03Bytes = BlankPng(48);
        Picture04Bytes = BlankPng(48);
        Picture05Bytes = BlankPng(16);
        Picture06Bytes = BlankPng(16);
        Picture07Bytes = BlankPng(24);
        Picture08Bytes = BlankPng(16);
        Picture09Bytes = BlankPng(16);
        Picture10Bytes = BlankPng(16);
        // The skinned panel's nine-slice needs at least 30x24.
        Picture11Bytes = BlankPng(32);
        Picture13Bytes = BlankPng(16);
        Picture15Bytes = BlankPng(16);
        Picture16Bytes = BlankPng(16);
        IconBytes14 = BlankIcon(16);
    }

    /// <summary>
    /// A blank, fully transparent square PNG of the given size.
    /// </summary>
    private static byte[] BlankPng(int size)
    {
        using (Bitmap bitmap = new Bitmap(size, size, PixelFormat.Format32bppArgb))
        using (MemoryStream stream = new MemoryStream())
        {
            bitmap.Save(stream, ImageFormat.Png);
            return stream.ToArray();
        }
    }

    /// <summary>
    /// A blank, fully transparent square icon file of the given size: one 32-bit image, its
    /// colour bits and its mask all zero.
    /// </summary>
    private static byte[] BlankIcon(int size)
    {
        int maskStride = ((size + 31) / 32) * 4;
        int imageLength = 40 + size * size * 4 + maskStride * size;
        using (MemoryStream stream = new MemoryStream())
        {
            BinaryWriter writer = new BinaryWriter(stream);
            // ICONDIR: reserved, type 1 (icon), one image.
            writer.Write((short)0);
            writer.Write((short)1);
            writer.Write((short)1);
            // ICONDIRENTRY: width, height, no palette, reserved, planes, bit count, length, offset.
            writer.Write((byte)size);
            writer.Write((byte)size);
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write((short)1);
            writer.Write((short)32);
            writer.Write(imageLength);
            writer.Write(6 + 16);
            // BITMAPINFOHEADER; the height counts the colour bits and the mask.
            writer.Write(40);
            writer.Write(size);
            writer.Write(size * 2);
            writer.Write((short)1);
            writer.Write((short)32);
            writer.Write(0);
            writer.Write(size * size * 4 + maskStride * size);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(new byte[size * size * 4 + maskStride * size]);
            writer.Flush();
            return stream.ToArray();
        }
    }
}

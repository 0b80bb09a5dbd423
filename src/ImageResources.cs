/*
 * Turns embedded byte arrays into cached GDI+ images and one icon, each decoded the first time its
 * getter is called. Each getter checks its own static cache field, decodes its matching byte array
 * through a MemoryStream on the first call, stores the result, and returns that same object on
 * every later call. The byte arrays and the cached objects are static state, so every caller
 * shares one decoded instance per resource. Apart from the icon, the getters follow one identical
 * pattern that differs only in which field pair it uses.
 */
using System.Drawing;
using System.IO;

internal sealed partial class ImageResources
{
    /// <summary>
    /// Lazy cache for the decoded picture; it stays null until GetPicture01 succeeds once, and
    /// every later call returns this same Bitmap.
    /// </summary>
    private static Image picture01;

    /// <summary>
    /// Raw encoded bytes read by GetPicture01; if this is null on first use, the MemoryStream
    /// constructor throws ArgumentNullException.
    /// </summary>
    internal static readonly byte[] Picture01Bytes;

    private static Image picture02;

    internal static readonly byte[] Picture02Bytes;

    private static Image picture03;

    internal static readonly byte[] Picture03Bytes;

    private static Image picture04;

    internal static readonly byte[] Picture04Bytes;

    private static Image picture05;

    internal static readonly byte[] Picture05Bytes;

    private static Image picture06;

    internal static readonly byte[] Picture06Bytes;

    private static Image picture07;

    internal static readonly byte[] Picture07Bytes;

    private static Image picture08;

    internal static readonly byte[] Picture08Bytes;

    private static Image picture09;

    internal static readonly byte[] Picture09Bytes;

    private static Image picture10;

    internal static readonly byte[] Picture10Bytes;

    private static Image picture11;

    internal static readonly byte[] Picture11Bytes;

    private static Image picture12;

    internal static readonly byte[] Picture12Bytes;

    private static Image picture13;

    internal static readonly byte[] Picture13Bytes;

    /// <summary>
    /// The one cache field holding an Icon rather than an Image, filled by GetIcon14.
    /// </summary>
    private static Icon icon14;

    /// <summary>
    /// Encoded icon bytes, passed to the Icon constructor instead of Image.FromStream.
    /// </summary>
    internal static readonly byte[] IconBytes14;

    private static Image picture15;

    internal static readonly byte[] Picture15Bytes;

    private static Image picture16;

    internal static readonly byte[] Picture16Bytes;



    /// <summary>
    /// The private constructor stops instances from being created, so the static getters are the
    /// only way in.
    /// </summary>
    private ImageResources()
    {
    }



    public static Image GetPicture01()
    {
        // The null check is the only cache test, so the decode below runs once per resource under
        // normal use.
        if (picture01 == null)
        {
            // The stream wraps the byte array and is disposed at the end of the block, so nothing
            // decoded from it may keep needing it afterwards.
            using (MemoryStream stream = new MemoryStream(Picture01Bytes))
            {
                // An image from Image.FromStream relies on its source stream for its whole life,
                // so it cannot be cached directly once the stream is disposed.
                Image image = Image.FromStream(stream);
                // Copying into a new Bitmap of the same size gives pixel data that no longer
                // depends on the stream; for example, a 32x32 source becomes a 32x32 Bitmap with
                // no scaling. If the bytes are not a valid image, FromStream throws before this
                // assignment, the field stays null, and the next call tries the decode again.
                picture01 = new Bitmap(image, image.Size);
            }
        }
        // The shared cached object is returned, so a caller that disposes it leaves the cache
        // holding a disposed image for every other caller.
        return picture01;
    }

    public static Image GetPicture02()
    {
        if (picture02 == null)
        {
            using (MemoryStream stream = new MemoryStream(Picture02Bytes))
            {
                Image image = Image.FromStream(stream);
                picture02 = new Bitmap(image, image.Size);
            }
        }
        return picture02;
    }

    public static Image GetPicture03()
    {
        if (picture03 == null)
        {
            using (MemoryStream stream = new MemoryStream(Picture03Bytes))
            {
                Image image = Image.FromStream(stream);
                picture03 = new Bitmap(image, image.Size);
            }
        }
        return picture03;
    }

    public static Image GetPicture04()
    {
        if (picture04 == null)
        {
            using (MemoryStream stream = new MemoryStream(Picture04Bytes))
            {
                Image image = Image.FromStream(stream);
                picture04 = new Bitmap(image, image.Size);
            }
        }
        return picture04;
    }

    public static Image GetPicture05()
    {
        if (picture05 == null)
        {
            using (MemoryStream stream = new MemoryStream(Picture05Bytes))
            {
                Image image = Image.FromStream(stream);
                picture05 = new Bitmap(image, image.Size);
            }
        }
        return picture05;
    }

    public static Image GetPicture06()
    {
        if (picture06 == null)
        {
            using (MemoryStream stream = new MemoryStream(Picture06Bytes))
            {
                Image image = Image.FromStream(stream);
                picture06 = new Bitmap(image, image.Size);
            }
        }
        return picture06;
    }

    public static Image GetPicture07()
    {
        if (picture07 == null)
        {
            using (MemoryStream stream = new MemoryStream(Picture07Bytes))
            {
                Image image = Image.FromStream(stream);
                picture07 = new Bitmap(image, image.Size);
            }
        }
        return picture07;
    }

    public static Image GetPicture08()
    {
        if (picture08 == null)
        {
            using (MemoryStream stream = new MemoryStream(Picture08Bytes))
            {
                Image image = Image.FromStream(stream);
                picture08 = new Bitmap(image, image.Size);
            }
        }
        return picture08;
    }

    public static Image GetPicture09()
    {
        if (picture09 == null)
        {
            using (MemoryStream stream = new MemoryStream(Picture09Bytes))
            {
                Image image = Image.FromStream(stream);
                picture09 = new Bitmap(image, image.Size);
            }
        }
        return picture09;
    }

    public static Image GetPicture10()
    {
        if (picture10 == null)
        {
            using (MemoryStream stream = new MemoryStream(Picture10Bytes))
            {
                Image image = Image.FromStream(stream);
                picture10 = new Bitmap(image, image.Size);
            }
        }
        return picture10;
    }

    public static Image GetPicture11()
    {
        if (picture11 == null)
        {
            using (MemoryStream stream = new MemoryStream(Picture11Bytes))
            {
                Image image = Image.FromStream(stream);
                picture11 = new Bitmap(image, image.Size);
            }
        }
        return picture11;
    }

    public static Image GetPicture12()
    {
        if (picture12 == null)
        {
            using (MemoryStream stream = new MemoryStream(Picture12Bytes))
            {
                Image image = Image.FromStream(stream);
                picture12 = new Bitmap(image, image.Size);
            }
        }
        return picture12;
    }

    public static Image GetPicture13()
    {
        if (picture13 == null)
        {
            using (MemoryStream stream = new MemoryStream(Picture13Bytes))
            {
                Image image = Image.FromStream(stream);
                picture13 = new Bitmap(image, image.Size);
            }
        }
        return picture13;
    }

    public static Icon GetIcon14()
    {
        // Same lazy check as the picture getters, but for the icon cache.
        if (icon14 == null)
        {
            using (MemoryStream stream = new MemoryStream(IconBytes14))
            {
                // The icon is built straight from the stream with no Bitmap copy; a decode failure
                // leaves icon14 null, so the next call retries.
                icon14 = new Icon(stream);
            }
        }
        return icon14;
    }

    public static Image GetPicture15()
    {
        // Picture15 and Picture16 go back to the Bitmap-copy pattern after the icon getter.
        if (picture15 == null)
        {
            using (MemoryStream stream = new MemoryStream(Picture15Bytes))
            {
                Image image = Image.FromStream(stream);
                picture15 = new Bitmap(image, image.Size);
            }
        }
        return picture15;
    }

    public static Image GetPicture16()
    {
        if (picture16 == null)
        {
            using (MemoryStream stream = new MemoryStream(Picture16Bytes))
            {
                // As in every picture getter, decoding happens only inside the using block so the
                // copy below is made while the stream is still open.
                Image image = Image.FromStream(stream);
                picture16 = new Bitmap(image, image.Size);
            }
        }
        return picture16;
    }
}

/*
 * Builds two cached colour lists by reflection when the class is first used: the Color-typed
 * public static properties of System.Drawing.Color, and those of System.Drawing.SystemColors. Both
 * are filled in the static constructor before any static method runs. Each public method returns a
 * new array, so callers never change the cached lists.
 */
using System;
using System.Reflection;
using System.Collections;

internal class ColorCatalog
{
    /// <summary>
    /// Kept in reflection order; GetColors sorts only copies of it.
    /// </summary>
    private static ArrayList colorArrayList;
    /// <summary>
    /// Returned unsorted by GetSystemColors.
    /// </summary>
    private static ArrayList namedColorsArrayList;

    static ColorCatalog()
    {
        colorArrayList = GetColors();
        namedColorsArrayList = LoadSystemColors();
    }

    private ColorCatalog()
    {
    }

    public static System.Object[] GetSystemColors()
    {
        return (System.Object[])namedColorsArrayList.ToArray(typeof(System.Object));
    }

    /// <summary>
    /// Returns a new array of the palette's colours. The web palette holds the named colours of
    /// System.Drawing.Color, sorted by alpha, hue, saturation and brightness.
    /// </summary>
    public static System.Object[] GetColors(ColorItem palette)
    {
        // Cloning first leaves the cached list in its original order for later calls.
        ArrayList colors = (ArrayList)colorArrayList.Clone();
        colors.Sort(new HsbColorComparer());
        return colors.ToArray();
    }

    private static ArrayList GetColors()
    {
        Type systemColortype = typeof(System.Drawing.Color);
        PropertyInfo [] colorInfo = systemColortype.GetProperties(BindingFlags.Public | BindingFlags.Static );

        ArrayList retVal = new ArrayList();

        foreach (PropertyInfo pInfo in colorInfo)
        {
            // Public static properties of any other type are skipped.
            if( pInfo.PropertyType.Equals(typeof(System.Drawing.Color)) )
            {
                // For a static property the object argument is ignored, so passing the Type has no
                // effect.
                System.Drawing.Color prop = (System.Drawing.Color)pInfo.GetValue(systemColortype, null);
                retVal.Add(prop);
            }
        }

        return retVal;
    }

    private static ArrayList LoadSystemColors()
    {
        Type systemSystemColorstype = typeof(System.Drawing.SystemColors);
        PropertyInfo [] colorInfo = systemSystemColorstype.GetProperties(BindingFlags.Public | BindingFlags.Static);

        ArrayList retVal = new ArrayList();

        foreach (PropertyInfo pInfo in colorInfo)
        {
            if( pInfo.PropertyType.Equals(typeof(System.Drawing.Color)) )
            {
                System.Drawing.Color prop = (System.Drawing.Color)pInfo.GetValue(systemSystemColorstype, null);
                retVal.Add(prop);
            }
        }

        return retVal;
    }
}

/*
 * Serves embedded manifest resources of an assembly for a URI whose host names the assembly and
 * whose path names the resource. GetResourceStream loads the assembly by name, or finds one
 * already loaded, then turns the path into a dotted resource name and tries an exact match before
 * a suffix match.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Reflection;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.IO;
using DeployLX.Licensing.v3;
using Microsoft.Win32;

internal sealed class AssemblyResourceHandler : ProtocolBase
{
    public AssemblyResourceHandler()
    {
    }

    public string Scheme
    {
        get { return StringDecoder.a("ᓊᓜᓖᓛᓎᓜ"); }
    }

    public bool Navigate
    {
        get
        { return true; }
    }

    public bool CanProcessUri(Uri uri)
    {
        if (uri == null)
            throw new ArgumentNullException(StringDecoder.a("ᓞᓛᓒ"));

        return true;
    }

    public Stream GetResourceStream(Uri uri)
    {
        if (uri == null)
            throw new ArgumentNullException(StringDecoder.a("ᓞᓛᓒ"));

        Assembly asm = null;

        // try GAC
        try
        {
            asm = Assembly.Load(uri.Host);
            if (asm == null)
                return null;
        }
        catch
        {
            // try to find assembly from application domain
            try
            {
                // Reached when Assembly.Load throws; the host is compared, ignoring case, with the
                // simple name of each assembly already loaded in the current domain.
                foreach (Assembly asmCur in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (String.Compare(uri.Host, asmCur.GetName().Name, true) == 0)
                    {
                        asm = asmCur;
                        break;
                    }
                }

                if (asm == null)
                    return null;
            }
            catch
            {
                return null;
            }
        }

        int stReal = 0;
        // Skips any run of leading '/' or '\' so the converted name does not start with a dot;
        // PathAndQuery keeps any query text, which becomes part of the name.
        for (; (uri.PathAndQuery.Length > stReal && (uri.PathAndQuery[stReal] == '/' || uri.PathAndQuery[stReal] == '\\')); stReal++) ;

        string strResourceName = uri.PathAndQuery.Substring(stReal);

        // Example: path /images/logo.png becomes images.logo.png.
        strResourceName = strResourceName.Replace('/', '.');
        strResourceName = strResourceName.Replace('\\', '.');

        // look for resource w/o namespace
        Stream stm = asm.GetManifestResourceStream(strResourceName);
        if (stm != null)
            return stm;

        // look for resource w/ namespace
        foreach (String str in asm.GetManifestResourceNames())
        {
            // Manifest names usually carry a namespace prefix, so the first name ending in the
            // converted path, ignoring case, wins: MyLib.images.logo.png matches images.logo.png.
            if (str.Length >= strResourceName.Length
              && String.Compare(str, str.Length - strResourceName.Length, strResourceName, 0, strResourceName.Length, true) == 0)
                return asm.GetManifestResourceStream(str);
        }

        return null;
    }
}

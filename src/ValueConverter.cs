/*
 * Collects static helpers for the licensing code: environment detection, loading streams, images
 * and embedded resources, capturing a control's pixels, opening registry keys, rewriting an access
 * list, and formatting text and support reports. Most environment answers are cached in static int
 * fields, where -1 means not yet known, 0 means no and 1 means yes. The static constructor runs
 * DetectAspNetRuntime once, and IsWebHostingEnvironment and IsNonInteractiveProcess build on that
 * stored result. CaptureControlBitmap relies on EnableControlDoubleBuffer to fill the reflected
 * style methods that DisableDoubleBuffering and its restore loop invoke. BuildSupportReport joins
 * BuildSystemReport and BuildAssemblyReport according to the report options of a LicenseContext.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Microsoft.Win32;
using DeployLX.Licensing.v3;

/// <summary>
/// This class contains misc. system routines which may be used throughout the system.	
/// </summary>
internal sealed class ValueConverter
{
    /// <summary>
    /// Each thread starts at 0 and caches only a positive finding, so 0 means no context has been
    /// seen yet on this thread and the check is repeated. Once it is 1 it stays 1 for the thread,
    /// even after the request ends.
    /// </summary>
    [ThreadStatic]
    private static int s_isWebThread;

    /// <summary>
    /// Starts at -1 and is settled by the first call to IsNonInteractiveProcess. After that it
    /// holds for the whole process.
    /// </summary>
    private static int s_isNonInteractive;

    /// <summary>
    /// Written by DetectAspNetRuntime from the static constructor. Only the value 1 counts as
    /// hosted.
    /// </summary>
    private static int s_isAspNetHosted;

    /// <summary>
    /// Stays -1 until IsWinCE settles it under a lock.
    /// </summary>
    private static int s_isWinCE;

    /// <summary>
    /// Non-public Control methods found through reflection by EnableControlDoubleBuffer. They stay
    /// null until that method has run successfully.
    /// </summary>
    private static MethodInfo s_MI_SetStyle;
    private static MethodInfo s_MI_GetStyle;

    /// <summary>
    /// The mask passed to SetStyle both when buffering is switched off for a capture and when it is
    /// switched back on.
    /// </summary>
    private static readonly ControlStyles s_doubleBufferStyles;

    /// <summary>
    /// Starts at 0. It is read and written without a lock.
    /// </summary>
    private static int s_doubleBufferState;

    /// <summary>
    /// Win32 message that asks a window to paint itself into the device context passed as wParam.
    /// The PRF flags below are OR-ed together into lParam.
    /// </summary>
    private const uint WM_PRINT = 0x0317;
    private const int PRF_CHECKVISIBLE = 0x01;
    private const int PRF_NONCLIENT = 0x02;
    private const int PRF_CLIENT = 0x04;
    private const int PRF_CHILDREN = 0x10;

    /// <summary>
    /// Private, so the class is used only through its static members.
    /// </summary>
    private ValueConverter()
    {
    }

    /// <summary>
    /// Sets the lazily computed flags to unknown and probes for hosting once per process.
    /// </summary>
    static ValueConverter()
    {
        s_isNonInteractive = -1;
        s_isAspNetHosted = -1;
        s_isWinCE = -1;
        // OptimizedDoubleBuffer exists only from runtime 2.0 on. The combined mask lets SetStyle
        // cover whichever flag a control uses.
        s_doubleBufferStyles = Environment.Version.Major >= 2
            ? ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer
            : ControlStyles.DoubleBuffer;
        // If the probe throws, the type still initializes and the process counts as not hosted.
        try
        {
            DetectAspNetRuntime();
        }
        catch
        {
            s_isAspNetHosted = 0;
        }
    }

    /// <summary>
    /// Reads HttpContext.Current only while this thread has not yet seen a context. For example, a
    /// pool thread that served a request keeps answering true afterwards.
    /// </summary>
    public static bool IsHttpContextAvailable()
    {
        if (s_isWebThread == 0 && HttpContext.Current != null)
            s_isWebThread = 1;
        return s_isWebThread == 1;
    }

    /// <summary>
    /// Returns false unless the process-wide probe found hosting. Otherwise it uses this thread's
    /// cached answer or a fresh read of the current context, and a non-null context also sets the
    /// thread flag.
    /// </summary>
    public static bool IsWebHostingEnvironment()
    {
        if (!IsAspNetHosted())
            return false;

        if (IsHttpContextAvailable())
            return true;
        else if (HttpContext.Current != null)
        {
            s_isWebThread = 1;
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// The answer is fixed by the first caller and not recomputed. For example, a service with no
    /// user session, first called outside any request, gets true from then on.
    /// </summary>
    public static bool IsNonInteractiveProcess()
    {
        if (s_isNonInteractive == -1)
        {
            // The || binds tighter than ?:, so the flag becomes 0 when either the session is
            // interactive or a web request is current.
            s_isNonInteractive = Environment.UserInteractive || IsWebHostingEnvironment() ? 0 : 1;
        }
        return s_isNonInteractive == 1;
    }

    /// <summary>
    /// Only reads the stored result of DetectAspNetRuntime and never probes again.
    /// </summary>
    public static bool IsAspNetHosted()
    {
        return s_isAspNetHosted == 1;
    }

    /// <summary>
    /// Sets the flag to 1 when a current HttpContext exists, or when a fixed file in the runtime
    /// directory exists and can be loaded and freed. Every exception is swallowed.
    /// </summary>
    internal static void DetectAspNetRuntime()
    {
        // Reset first, so any failure below leaves the answer at "not hosted".
        s_isAspNetHosted = 0;
        try
        {
            // A failure while reading the current context falls through to the file probe instead
            // of ending detection.
            try
            {
                if (HttpContext.Current != null)
                {
                    s_isAspNetHosted = 1;
                    return;
                }
            }
            catch
            {
            }

            // The file name is a fixed string appended to the runtime directory, which
            // GetRuntimeDirectory returns with a trailing separator.
            string runtimeFile = RuntimeEnvironment.GetRuntimeDirectory() + StringDecoder.Decode("ᓊᓜᓙᓗᓎᓝᓈᓒᓜᓊᓙᓒᒗᓍᓕᓕ");
            if (File.Exists(runtimeFile))
            {
                // If the first call returns a zero handle, the same call is tried once more.
                IntPtr moduleHandle = NativeMethods.LoadLibraryEx(runtimeFile, IntPtr.Zero, 2u);

                if (moduleHandle == IntPtr.Zero)
                {
                    moduleHandle = NativeMethods.LoadLibraryEx(runtimeFile, IntPtr.Zero, 2u);
                }

                // Counts as hosted only when a handle was obtained and FreeLibrary returned
                // nonzero. The module is released at once, so it does not stay loaded.
                if (moduleHandle != IntPtr.Zero && NativeMethods.FreeLibrary(moduleHandle) != 0)
                {
                    s_isAspNetHosted = 1;
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Double-checked locking on ActionDispatcher.SyncRoot, so only one thread queries the
    /// platform. The result is 1 only on a WinCE platform where GetSystemMetrics(4096) returns
    /// nonzero.
    /// </summary>
    public static bool IsWinCE()
    {
        if (s_isWinCE == -1)
        {
            lock (ActionDispatcher.SyncRoot)
            {
                if (s_isWinCE == -1)
                {
                    if (Environment.OSVersion.Platform == PlatformID.WinCE)
                        s_isWinCE = NativeMethods.GetSystemMetrics(4096) != 0 ? 1 : 0;
                    else
                        s_isWinCE = 0;
                }
            }
        }
        return s_isWinCE == 1;
    }

    /// <summary>
    /// Tests only that a TCP connection to the host and port of the address can be opened, without
    /// sending a request. Any failure, such as a DNS error, refusal or timeout, gives false. A null
    /// address is replaced by a fixed default.
    /// </summary>
    public static bool IsInternetReachable(Uri testUri)
    {
        if (testUri == null)
            testUri = new Uri(
                StringDecoder.Decode("ᓑᓝᓝᓙᒣᒘᒘᓠᓠᓠᒗᓐᓘᓘᓐᓕᓎᒗᓌᓘᓖ"));

        try
        {
            // Connect blocks for as long as the operating system's connection timeout.
            TcpClient tcpc = new TcpClient();
            tcpc.Connect(testUri.Host, testUri.Port);
            tcpc.Close();
            return true;
        }
        catch { }
        return false;
    }

    // Sets up username, password, and domain information for a proxy server
    public static WebProxy CreateCredentialedProxy(string proxyul, string proxyun, string proxypw, string proxydn)
    {
        // The cache is keyed by proxy address and authentication scheme. The same credential is
        // registered under four scheme names, so it is offered whichever of those the proxy asks
        // for.
        CredentialCache pCache = new CredentialCache();

        NetworkCredential credentials = new NetworkCredential(proxyun, proxypw, proxydn);

        Uri PUri = new Uri(proxyul);
        pCache.Add(PUri, StringDecoder.Decode("ᒫᓊᓜᓒᓌ"), credentials);
        pCache.Add(PUri, StringDecoder.Decode("ᒷᒽᒵᒶ"), credentials);
        pCache.Add(PUri, StringDecoder.Decode("ᒭᓒᓐᓎᓜᓝ"), credentials);
        pCache.Add(PUri, StringDecoder.Decode("ᒴᓎᓛᓋᓎᓛᓘᓜ"), credentials);

        // The second argument makes local addresses bypass the proxy, and the bypass list is
        // empty.
        return new WebProxy(proxyul, true, new string[0], pCache);
    }

    /// <summary>
    /// Splits a supplied username into usernamename or domain\username format into its component values.
    /// </summary>
    /// <param name="str">The input username.</param>
    /// <param name="username">The output containing the user.</param>
    /// <param name="domain">The output containing the domain.</param>
    public static void SplitCredentials(string str, out string username, out string domain)
    {
        SecurityChecks.ThrowIfNull(str, StringDecoder.Decode("ᓠᓒᓗᒾᓜᓎᓛᓗᓊᓖᓎ"));
        username = null;
        domain = null;

        int i = str.IndexOf('\\');
        if (i > -1)
        {
            domain = str.Substring(0, i);
            username = str.Substring(i + 1);
        }
        else
        {
            i = str.IndexOf('@');
            if (i > -1)
            {
                username = str.Substring(0, i);
                domain = str.Substring(i + 1);
            }
            else
            {
                username = str;
            }
        }
    }

    /// <summary>
    /// Returns the UI culture that was current before the call, so the caller can restore it. A
    /// neutral culture is replaced by the first specific culture whose name starts with its name,
    /// in the order GetCultures yields them; for "fr" that is the first specific culture named
    /// "fr-…" in that order. When none is found, nothing changes.
    /// </summary>
    public static CultureInfo SetUiCultureNear(CultureInfo culture)
    {
        SecurityChecks.ThrowIfNull(culture, StringDecoder.Decode("ᓌᓞᓕᓝᓞᓛᓎ"));

        // CultureInfo does not overload ==, so this compares references. An equal but distinct
        // instance still goes on to be assigned below.
        if (System.Threading.Thread.CurrentThread.CurrentUICulture == culture)
            return culture;

        CultureInfo oldCI = System.Threading.Thread.CurrentThread.CurrentUICulture;
        if (culture.IsNeutralCulture)
        {
            // try to get a more specific culture that we support.
            foreach (CultureInfo pCI in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                if (pCI.Name.StartsWith(culture.Name))
                {
                    culture = pCI;
                    break;
                }
            }

            // not found, couldn't localize this culture
            if (culture.IsNeutralCulture)
                return oldCI;
        }

        // switch to culture.
        System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
        return oldCI;
    }

    /// <summary>
    /// Works through the client's Accept-Language entries in the order sent and stops at the first
    /// one that changes the thread's UI culture. That switch is the effect; the value returned is
    /// the culture from SetUiCultureNear, which is the one in effect before the switch. Outside a
    /// web request, or on any error, the thread is left as it was.
    /// </summary>
    public static CultureInfo GetBrowserUiCulture()
    {
        CultureInfo ci;
        CultureInfo original = System.Threading.Thread.CurrentThread.CurrentUICulture;
        if (!IsWebHostingEnvironment()) return original;
        try
        {
            HttpContext context = HttpContext.Current;

            // Look through the cultures that the client has installed    
            string[] cultures = context.Request.UserLanguages;

            if (cultures != null && cultures.Length > 0)
            {
                foreach (string language in cultures)
                {
                    try
                    {
                        // The User Languages might contain quality or weighting, 
                        // we need to manually strip these out
                        int iIndex = language.IndexOf(';');
                        // Drops a weighting suffix, so "en-US;q=0.8" becomes "en-US".
                        ci = new CultureInfo(iIndex == -1 ? language : language.Substring(0, iIndex));
                        ci = SetUiCultureNear(ci);
                        // Reference comparison against the culture captured at entry, so an entry
                        // that left the culture unchanged moves on to the next language.
                        if (CultureInfo.CurrentUICulture != original)
                            return ci;

                    }
                    catch (ArgumentException)
                    {
                        // Not a valid LCID, continue to next explicit locale
                    }
                }
            }
            return original;
        }
        catch 
        {
            return original; 
        }
    }

    /// <summary>
    /// Looks up a manifest resource in the assembly of the given type. It first tries
    /// namespace-qualified names, then scans every resource name for a suffix match. An exact
    /// suffix match returns at once; otherwise the last resource with the same extension is
    /// returned, or null. sName receives the name that was chosen. With toLower set, both sides are
    /// lower-cased invariantly before comparing.
    /// </summary>
    internal static Stream OpenEmbeddedResource(System.Type type, string resourceName, bool toLower, out string sName)
    {
        // First try loading the resource at the requested namespace
        string ns = type == null ? "" : type.Namespace;
        string fullResource = resourceName;
        sName = null;

        if (ns == null)
            ns = "";

        Stream stream;
        int p;

        while (true)
        {
            // constuct the resource now
            if (ns.Length > 0)
                fullResource = ns + '.' + resourceName;
            else
                fullResource = resourceName;

            // try loading the name based on the namespace
            if ((stream = type.Assembly.GetManifestResourceStream(fullResource)) != null)
            {
                sName = fullResource;
                return stream;
            }

            if (ns.Length == 0)
                break;

            // that failed, start to remove levels and reimplement the name
            p = ns.IndexOf('.');
            if (p > -1)
                ns = ns.Substring(0, p);
            else
                ns = "";
        }

        // try to load the name without a namespace. 

        Stream altStream = null;
        Stream finStream = null;
        // The extension includes its dot, such as ".png". It is empty when the name has none,
        // which turns off the extension fallback.
        string ext =  Path.GetExtension(resourceName);
        if (toLower)
            ext = ext.ToLower(CultureInfo.InvariantCulture);
        try
        {
            string findResName = toLower ? resourceName.ToLower(CultureInfo.InvariantCulture) : resourceName;
            string findResNameTemp;
            foreach (string pRes in type.Assembly.GetManifestResourceNames())
            {
                findResNameTemp = toLower ? pRes.ToLower(CultureInfo.InvariantCulture) : pRes;

                // return exact match from the assembly.
                if (findResNameTemp.EndsWith(findResName))
                {
                    finStream = type.Assembly.GetManifestResourceStream(pRes);
                    sName = pRes;
                    return finStream;
                }

                // try to find a resource that matches teh extension of the suplied name (if it has one).
                if (ext.Length > 0 && findResNameTemp.EndsWith(ext))
                {
                    // A later extension match replaces both the candidate stream and sName.
                    altStream = type.Assembly.GetManifestResourceStream(pRes);
                    finStream = altStream;
                    sName = pRes;
                }
            }
        }
        finally
        {
            // dispose the stream if it exists and is not the same reference as the stream we are returning.
            if (altStream != null && altStream != finStream)
                altStream.Close();
        }

        // Reached only when no exact match was found.
        return altStream;
    }

    internal static Stream OpenEmbeddedResource(System.Type type, string resourceName, out string sName)
    {
        // Case-sensitive lookup.
        return OpenEmbeddedResource(type, resourceName, false, out sName);
    }

    /// <summary>
    /// Checks if the uri uses one of the supported protocols.
    /// </summary>
    /// <param name="uri"></param>
    /// <returns></returns>
    public static bool IsUrlLike(string uri)
    {
        if (uri == null || uri.Length == 0)
            return false;

        if (
            String.Compare(uri, 0, Uri.UriSchemeHttp, 0, Uri.UriSchemeHttp.Length, true, CultureInfo.InvariantCulture) == 0 ||
            String.Compare(uri, 0, Uri.UriSchemeHttps, 0, Uri.UriSchemeHttps.Length, true, CultureInfo.InvariantCulture) == 0 ||
            String.Compare(uri, 0, Uri.UriSchemeFtp, 0, Uri.UriSchemeFtp.Length, true, CultureInfo.InvariantCulture) == 0 ||
            IsLocalPathLike(uri))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks if the uri uses one of the local resource protocols.
    /// </summary>
    /// <param name="uri"></param>
    /// <returns></returns>
    public static bool IsLocalPathLike(string uri)
    {
        if (uri == null || uri.Length == 0)
            return false;

        // Case-insensitive comparison of the first 9, 9 and 7 characters against three fixed
        // prefixes. Text shorter than a prefix does not match it.
        if (
            String.Compare(uri, 0, StringDecoder.Decode("ᓊᓜᓖᓛᓎᓜᒣᒘᒘ"), 0, 9, true, CultureInfo.InvariantCulture) == 0 ||
            String.Compare(uri, 0, StringDecoder.Decode("ᓕᓒᓌᓛᓎᓜᒣᒘᒘ"), 0, 9, true, CultureInfo.InvariantCulture) == 0 ||
            String.Compare(uri, 0, StringDecoder.Decode("ᓑᓝᓖᓕᒣᒘᒘ"), 0, 7, true, CultureInfo.InvariantCulture) == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns null when the source cannot be opened or decoded. The opened stream is always
    /// closed, which works because the returned image is a copy that does not depend on it.
    /// </summary>
    public static Image LoadImageFromPath(string source)
    {
        Stream iis = null;
        try
        {
            iis = OpenStreamFromPath(source);
            if (iis == null)
                return null;

            return LoadBitmapFromStream(iis);
        }
        catch (Exception) { return null; }
        finally
        {
            if (iis != null)
                iis.Close();
        }
    }

    /// <summary>
    /// Loads an image arbitrartily from a stream object.
    /// </summary>
    /// <param name="source">The source stream containing image data.</param>
    /// <returns>A new image instance clones from the image in the stream.</returns>
    public static Image LoadBitmapFromStream(Stream source)
    {
        // GDI+ needs the source stream of an Image.FromStream image to stay open while the image
        // lives. Copying into a new Bitmap and disposing the original frees the caller to close
        // the stream. Any failure, such as data that is not an image, returns null.
        try
        {
            Image image = null; 
            if (source == null)
                return null;

            image = Image.FromStream(source);

            if (image == null)
                return null;

            using (image)
            {
                Bitmap bmp = new Bitmap(image, image.Size);
                return bmp;
            }
        }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// The source may list several addresses, which UriCollection.ParseUris splits. Each one is
    /// resolved against the context and tried in turn, and the first that opens wins. Errors are
    /// swallowed and null is returned when none opens. In the finally block, source is rewritten to
    /// the address resolved in the last attempt, or left as it was if that attempt failed to
    /// resolve.
    /// </summary>
    public static Stream OpenResourceStream(ref string source, LicenseContext context)
    {
        if (source == null || source.Length == 0) return null;
        Uri fin = null;
        try
        {
            if (context == null)
                context = LicenseContext.GetCurrent();

            foreach (string uri in (IEnumerable)UriCollection.ParseUris(source))
            {
                fin = null;
                try
                {
                    fin = ResolveUri(uri, context);

                    // Two fixed scheme names go to AssemblyResourceHandler and
                    // LicensedResourceHandler. Every other scheme goes through WebRequest.
                    if (0 == String.Compare(fin.Scheme, StringDecoder.Decode("ᓊᓜᓖᓛᓎᓜ"), true))
                    {
                        AssemblyResourceHandler arr = new AssemblyResourceHandler();
                        return arr.GetResourceStream(fin);
                    }
                    else if (String.Compare(fin.Scheme, StringDecoder.Decode("ᓕᓒᓌᓛᓎᓜ"), true) == 0)
                    {
                        LicensedResourceHandler uwr = new LicensedResourceHandler();
                        return uwr.GetLicensedStream(fin, context);
                    }
                    else
                    {
                        WebRequest wrq = WebRequest.Create(fin);
                        // Five-second timeout. The response is not closed here, so the caller owns
                        // the returned stream.
                        wrq.Timeout = 5000;
                        WebResponse wrsp = wrq.GetResponse();
                        return wrsp.GetResponseStream();
                    }
                }
                catch (Exception) { }
            }
        }
        finally
        {
            if (fin != null)
                source = fin.ToString();
        }

        return null;
    }

    public static Stream OpenStreamFromPath(string source)
    {
        return OpenResourceStream(ref source, null); 
    }

    public static byte[] ReadAllBytes(string source)
    {
        // Returns null when no source could be opened. The stream is closed when the using block
        // ends.
        using (Stream iis = OpenStreamFromPath(source))
        {
            if (iis == null)
                return null;

            byte[] b = null;

            // Length throws on streams that cannot seek. Those are read in 1024-byte chunks
            // instead, until the stream reports its end.
            try
            {
                b = new byte[iis.Length];
            }
            catch { }

            if (b == null)
            {
                // Chunks are collected in a MemoryStream until Read returns 0.
                byte[] fin = new byte[1024];
                using (MemoryStream ms = new MemoryStream())
                {
                    int read = iis.Read(fin, 0, fin.Length);
                    while (read > 0)
                    {
                        ms.Write(fin, 0, read);
                        read = iis.Read(fin, 0, fin.Length);
                    }

                    return ms.ToArray();
                }
            } else
            {
                iis.Read(b, 0, b.Length);
                return b;
            }
        }
    }

    /// <summary>
    /// Falls back to the current context. If there is still none, CombineUriParts receives null for
    /// all three factor sets.
    /// </summary>
    public static Uri ResolveUri(string uri, LicenseContext context)
    {
        if (context == null)
            context = LicenseContext.GetCurrent();

        return BrowserLauncher.CombineUriParts(uri, context == null ? null : context.UriClientFactors, context == null ? null : context.UriProductFactors, context == null ? null : context.UriLicenseFactors);

    }

    /// <summary>
    /// Must run on the control's UI thread; other threads are marshalled through Invoke and block
    /// until it returns. Returns null when EnableControlDoubleBuffer fails, since the style
    /// methods used below are looked up there.
    /// </summary>
    public static Bitmap CaptureControlBitmap(System.Windows.Forms.Control ctrl)
    {
        if (ctrl == null || !EnableControlDoubleBuffer()) return null;
        
        System.Windows.Forms.Form form = ctrl.FindForm();

        // Checked before the thread test, so Invoke is never tried on a control or form that is
        // already disposed.
        if (ctrl.IsDisposed || (form != null && form.IsDisposed))
            return null;

        Bitmap fin;
        if (ctrl.InvokeRequired)
        {
            // The call runs again on the UI thread and repeats every check there. The calling
            // thread blocks until it returns.
            return ctrl.Invoke(new CaptureBitmapDelegate(CaptureControlBitmap), new object[] { ctrl }) as Bitmap;
        }
        // The priority is raised for the capture and restored when the scope is disposed, even if
        // an exception is thrown.
        using (IDisposable obj = SetThreadPriorityScope(System.Threading.ThreadPriority.Highest))
        {
            // SendMessage below needs a window handle, so one is created if the control has none
            // yet.
            if (!ctrl.IsHandleCreated)
                ctrl.CreateControl();

            // Sized to the control's outer width and height, so the non-client area requested
            // below fits. The pixel format has no alpha channel.
            fin = new Bitmap(ctrl.Width, ctrl.Height, PixelFormat.Format32bppRgb);
            using (Graphics gr = Graphics.FromImage(fin))
            {
                // The Graphics object stays locked while the HDC is held. That is why the HDC is
                // released in finally before the Graphics is disposed.
                IntPtr hdcToDraw = gr.GetHdc();
                ArrayList bufferedControls = new ArrayList();
                try
                {
                    // Switches off buffering on the control and all its descendants, recording
                    // each one that had it, so the finally block turns back on exactly those
                    // controls.
                    DisableDoubleBuffering(ctrl, bufferedControls);
                    // Requests the non-client area, the client area and child windows, drawn only
                    // if the control is visible.
                    NativeMethods.SendMessage(ctrl.Handle, WM_PRINT, hdcToDraw, (IntPtr)(PRF_CHECKVISIBLE | PRF_NONCLIENT | PRF_CLIENT | PRF_CHILDREN));

                    // The finally block runs before the bitmap reaches the caller, so styles are
                    // restored first.
                    return fin;
                }
                finally
                {
                    gr.ReleaseHdc(hdcToDraw);
                    foreach (System.Windows.Forms.Control rebuild in bufferedControls)
                    {
                        s_MI_SetStyle.Invoke(rebuild, new object[] { s_doubleBufferStyles, true });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks the control tree depth-first. The Contains test keeps a control from being recorded
    /// twice.
    /// </summary>
    private static void DisableDoubleBuffering(System.Windows.Forms.Control ctrl, ArrayList bufferedControls)
    {
        if (bufferedControls.Contains(ctrl))
            return;

        // OptimizedDoubleBuffer is queried only when the mask includes it, which means runtime 2.0
        // or later.
        if ((bool)s_MI_GetStyle.Invoke(ctrl, new object[]{ControlStyles.DoubleBuffer}) ||
            (s_doubleBufferStyles != ControlStyles.DoubleBuffer && (bool)s_MI_GetStyle.Invoke(ctrl, new object[]{ControlStyles.OptimizedDoubleBuffer})))
        {
            bufferedControls.Add(ctrl);
            s_MI_SetStyle.Invoke(ctrl, new object[] { s_doubleBufferStyles, false });
        }

        if (ctrl.HasChildren)
        {
            foreach (System.Windows.Forms.Control child in ctrl.Controls)
            {
                DisableDoubleBuffering(child, bufferedControls);
            }
        }
    }

    /// <summary>
    /// Tri-state cache: 0 means not tried, 1 means done, and -1 means the reflection lookup found
    /// no method or the call threw. A throwaway control proves that SetStyle can be invoked.
    /// </summary>
    public static bool EnableControlDoubleBuffer()
    {
        if (s_doubleBufferState == 0)
        {
            try
            {
                // A new control is used so the test call never touches a live one. If the
                // invocation throws, the catch below stores -1.
                Control ctrl = new Control();
                s_MI_GetStyle = typeof(Control).GetMethod(StringDecoder.Decode("ᒰᓎᓝᒼᓝᓢᓕᓎ"), BindingFlags.Instance | BindingFlags.NonPublic);
                s_MI_SetStyle = typeof(Control).GetMethod(StringDecoder.Decode("ᒼᓎᓝᒼᓝᓢᓕᓎ"), BindingFlags.Instance | BindingFlags.NonPublic);
                if (s_MI_GetStyle != null && s_MI_SetStyle != null)
                    s_MI_SetStyle.Invoke(ctrl, new object[] { ControlStyles.DoubleBuffer, true });

                // Stores 1 only when both methods were found.
                s_doubleBufferState = s_MI_GetStyle != null && s_MI_SetStyle != null ? 1 : -1;
            }
            catch { s_doubleBufferState = -1; }
        }
        return s_doubleBufferState == 1;
    }

    /// <summary>
    /// Accepts an optional 9-character prefix, then a 4-character hive code compared
    /// case-insensitively, then one separator character, then the subkey path. Three codes open a
    /// single hive. Two codes try one hive and, if the key is missing, the other. Returns null when
    /// the key exists in neither hive, and throws ArgumentException for a name that is too short or
    /// has an unknown code.
    /// </summary>
    public static RegistryKey OpenRegistryKey(string fullName, bool writable)
    {
        SecurityChecks.ThrowIfNull(fullName, StringDecoder.Decode("ᓌᓘᓍᓎ"));
        
        int offset = fullName.StartsWith(StringDecoder.Decode("ᓛᓎᓐᓒᓜᓝᓛᓢᒣ")) ? 9 : 0;
        // Without the prefix at least 5 characters are needed: the code plus a separator. With the
        // prefix, 14 are needed.
        if ((offset == 0 && fullName.Length < 5) ||
            (offset == 9 && fullName.Length < 14))
            throw new ArgumentException(
                LocalizedText.Format(StringDecoder.Decode("ᒮᓈᒲᓗᓟᓊᓕᓒᓍᒻᓎᓐᓒᓜᓝᓛᓢᒴᓎᓢ"), new object[] { fullName }), StringDecoder.Decode("ᓌᓘᓍᓎ"));
        RegistryKey fin = null;
        bool checkOtherHive = false;
        if (0 == String.Compare(fullName, offset, StringDecoder.Decode("ᒱᒴᒵᒶ"), 0, 4, true, CultureInfo.InvariantCulture))
        {
            fin = Registry.LocalMachine;
        }
        else if (0 == String.Compare(fullName, offset, StringDecoder.Decode("ᒱᒴᒬᒾ"), 0, 4, true, CultureInfo.InvariantCulture))
        {
            fin = Registry.CurrentUser;
        }
        else if (0 == String.Compare(fullName, offset, StringDecoder.Decode("ᒱᒴᒬᒻ"), 0, 4, true, CultureInfo.InvariantCulture))
        {
            fin = Registry.ClassesRoot;
        }
        else if (0 == String.Compare(fullName, offset, StringDecoder.Decode("ᒱᒴᒓᒾ"), 0, 4, true, CultureInfo.InvariantCulture))
        {
            fin = Registry.CurrentUser;
            checkOtherHive = true;
        }
        else if (0 == String.Compare(fullName, offset, StringDecoder.Decode("ᒱᒴᒓᒶ"), 0, 4, true, CultureInfo.InvariantCulture))
        {
            fin = Registry.LocalMachine;
            checkOtherHive = true;
        }

        if (fin == null)
            throw new ArgumentException(
                LocalizedText.Format(StringDecoder.Decode("ᒮᓈᒲᓗᓟᓊᓕᓒᓍᒻᓎᓐᓒᓜᓝᓛᓢᒴᓎᓢ"), new object[] { fullName }), StringDecoder.Decode("ᓌᓘᓍᓎ"));

        // The character after the code is skipped without being checked. A 5-character name with
        // no prefix therefore yields an empty subkey path, which opens the hive root.
        string mid = fullName.Substring(offset + 5);

        RegistryKey k = fin.OpenSubKey(mid, writable);
        
        // Falls back to the other hive only for the two codes that set checkOtherHive, and only
        // when the first lookup returned null.
        if (checkOtherHive && k == null)
        {
            if (fin == Registry.CurrentUser)
                k = Registry.LocalMachine.OpenSubKey(mid, writable);
            else
                k = Registry.CurrentUser.OpenSubKey (mid, writable);
        }
        return k;
    }

    [ComVisible(false)]
    public static string GetConfigFilePath(string path)
    {
        // Resolves the path relative to the directory of the application's configuration file.
        // Path.Combine returns the path unchanged when it is already rooted.
        return Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile), path);
    }

    /// <summary>
    /// Replaces the access list of a file, directory or registry key with a single entry. The
    /// existing list is read, every entry is deleted, one explicit entry for a fixed SID string is
    /// added, and the result is written back. A missing file or directory returns silently, and a
    /// native error becomes a Win32Exception carrying its status.
    /// </summary>
    public static void GrantFullAccessToPath(string path)
    {
        if (path == null || path.Length == 0)
            return;

        // A registry path is recognised by a fixed prefix and is not checked for existence before
        // the native calls.
        bool isRegistryKey = path.StartsWith(StringDecoder.Decode("ᓛᓎᓐᒣᒣ"));

        if (!isRegistryKey && !System.IO.File.Exists(path) && !Directory.Exists(path))
            return;

        if (isRegistryKey)
        {
            // Each branch removes a fixed-length leading part. The short hive forms also get a
            // fixed replacement name in front, and any other registry path just loses its first
            // five characters.
            if (path.StartsWith(StringDecoder.Decode("ᓛᓎᓐᒣᒣᒱᒴᒮᓂᓈᒬᒾᒻᒻᒮᒷᒽᓈᒾᒼᒮᒻ")))
            {
                path = path.Substring(10);
            }
            else if (path.StartsWith(StringDecoder.Decode("ᓛᓎᓐᒣᒣᒱᒴᒬᒾ")))
            {
                path = StringDecoder.Decode("ᒬᒾᒻᒻᒮᒷᒽᓈᒾᒼᒮᒻ") + path.Substring(9);
            }
            else if (path.StartsWith(StringDecoder.Decode("ᓛᓎᓐᒣᒣᒱᒴᒮᓂᓈᒵᒸᒬᒪᒵᓈᒶᒪᒬᒱᒲᒷᒮ")))
            {
                path = StringDecoder.Decode("ᒶᒪᒬᒱᒲᒷᒮ") + path.Substring(23);
            }
            else if (path.StartsWith(StringDecoder.Decode("ᓛᓎᓐᒣᒣᒱᒴᒵᒶ")))
            {
                path = StringDecoder.Decode("ᒶᒪᒬᒱᒲᒷᒮ") + path.Substring(9);
            }
            else if (path.StartsWith(StringDecoder.Decode("ᓛᓎᓐᒣᒣᒱᒴᒮᓂᓈᒬᒵᒪᒼᒼᒮᒼᓈᒻᒸᒸᒽ")))
            {
                path = path.Substring(10);
            }
            else if (path.StartsWith(StringDecoder.Decode("ᓛᓎᓐᒣᒣᒱᒴᒬᒻ")))
            {
                path = StringDecoder.Decode("ᒬᒵᒪᒼᒼᒮᒼᓈᒻᒸᒸᒽ") + path.Substring(9);
            }
            else if (path.StartsWith(StringDecoder.Decode("ᓛᓎᓐᒣᒣᒱᒴᒮᓂᓈᒾᒼᒮᒻᒼ")))
            {
                path = path.Substring(10);
            }
            else if (path.StartsWith(StringDecoder.Decode("ᓛᓎᓐᒣᒣᒱᒴᒾ")))
            {
                path = StringDecoder.Decode("ᒾᒼᒮᒻᒼ") + path.Substring(8);
            }
            else
            {
                path = path.Substring(5);
            }
        }

        IntPtr pAcl = IntPtr.Zero, pSecurityDescriptor = IntPtr.Zero, pNewAcl = IntPtr.Zero;

        // Applied only when the path contains a NUL character.
        if (path.IndexOf('\0') > -1)
            path = path.Replace(StringDecoder.Decode("ᑩ"), "");

        try
        {
            int status;
            // The object-type argument is 4 for registry paths and 1 otherwise. On success, pAcl
            // points into the returned security descriptor, which owns it, so only the descriptor
            // and the new list are freed in finally.
            if ((status = NativeMethods.GetNamedSecurityInfo(
                path,
                isRegistryKey ? 4 : 1,
                4,
                IntPtr.Zero,
                IntPtr.Zero,
                out pAcl,
                IntPtr.Zero,
                out pSecurityDescriptor)) == 0)
            {
                NativeMethods.ExplicitAccess access = new NativeMethods.ExplicitAccess();
                // Fixed values for the access mask, mode and inheritance of the single entry.
                access.AccessPermissions = 2097151;
                access.AccessMode = 1;
                access.Inheritance = 0;
                // Converts the fixed SID string into the trustee. If that fails, the last Win32
                // error is thrown.
                if (!NativeMethods.ConvertStringSidToSid(StringDecoder.Decode("ᒼᒖᒚᒖᒚᒖᒙ"), ref access.Trustee.Name))
                {
                    Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                }
                access.Trustee.MultipleTrustee = IntPtr.Zero;
                access.Trustee.MultipleTrusteeOperation = 0;
                access.Trustee.TrusteeType = 5;

                // remove all existing entries from the access list
                while (NativeMethods.DeleteAce(pAcl, 0))
                {
                }

                if ((status = NativeMethods.SetEntriesInAcl(1, ref access, pAcl, out pNewAcl)) == 0)
                {
                    // Writes the new list back with the fixed security-information flags
                    // 536870916.
                    if ((status = NativeMethods.SetNamedSecurityInfo(path, isRegistryKey ? 4 : 1, 536870916u, IntPtr.Zero, IntPtr.Zero, pNewAcl, IntPtr.Zero)) != 0)
                    {
                        throw new System.ComponentModel.Win32Exception(status);
                    }
                }
                else
                {
                    throw new System.ComponentModel.Win32Exception(status);
                }
            }
            else
            {
                throw new System.ComponentModel.Win32Exception(status);
            }
        }
        finally
        {
            if (pSecurityDescriptor != IntPtr.Zero)
                Marshal.FreeHGlobal(pSecurityDescriptor);

            if (pNewAcl != IntPtr.Zero)
                Marshal.FreeHGlobal(pNewAcl);
        }
    }

    #region -- ToString Extensions --
    /// <summary>
    /// The unit is chosen from time, not value, and value is divided by that unit and rounded up.
    /// With time 7200 and value 5400, hours are chosen and 5400/3600 = 1.5 becomes 2. The tests are
    /// strict, so time 3600 picks minutes. When isPlural is false, only the number is returned.
    /// </summary>
    public static string FormatDuration(long value, long time, bool isPlural)
    {
        string suffix = null;
        if (time > SecondsInDay)
        {
            suffix = StringDecoder.Decode("ᒶᓈᒭᓊᓢᓜ");
            value = (int)Math.Ceiling((double)(value / (float)SecondsInDay));
        }
        else if (time > SecondsInHour)
        {
            suffix = StringDecoder.Decode("ᒶᓈᒱᓘᓞᓛᓜ");
            value = (int)Math.Ceiling((double)(value / (float)SecondsInHour));
        }
        else if (time > SecondsInMinute)
        {
            suffix = StringDecoder.Decode("ᒶᓈᒶᓒᓗᓞᓝᓎᓜ");
            value = (int)Math.Ceiling((double)(value / (float)SecondsInMinute));
        }
        else 
        {
            suffix = StringDecoder.Decode("ᒶᓈᒼᓎᓌᓘᓗᓍᓜ");
        }

        if (isPlural)
        {
            if (value == 1)
            {
                // For a value of 1, the last character of the resource key is removed before
                // LocalizedText.Format looks it up.
                suffix = suffix.Substring(0, suffix.Length - 1);
            }
            return string.Format(StringDecoder.Decode("ᓤᒙᓦᒉᓤᒚᓦ"), value, LocalizedText.Format(suffix, new object[0]));
        }
        else return value.ToString();
    }

    /// <summary>
    /// Formats a date/time using a standard format.
    /// </summary>
    /// <param name="date">The date/time to render.</param>
    public static string FormatTimestamp(DateTime date)
    {
        // Year, month, day, hour, minute and second are passed in that order to one fixed pattern.
        return string.Format(StringDecoder.Decode("ᓤᒙᒣᒙᒙᒙᒙᓦᒖᓤᒚᒣᒙᒙᓦᒖᓤᒛᒣᒙᒙᓦᒽᓤᒜᒣᒙᒙᓦᒣᓤᒝᒣᒙᒙᓦᒣᓤᒞᒣᒙᒙᓦ"),
            date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second);
    }


    /// <summary>
    /// Unit sizes in seconds used by FormatDuration.
    /// </summary>
    private const long SecondsInMinute = 60;
    private const long SecondsInHour = 3600;
    private const long SecondsInDay = 86400;

    #endregion -- ToString Extensions--

    /// <summary>
    /// Converts a date stored in the format YYYY-MM-DD HH:mm:ss to a
    /// .Net DateTime object.
    /// </summary>
    /// <param name="xmlDate">The date to convert.</param>
    /// <returns>A .net DateTime object.</returns>
	public static DateTime ParseUtcTimestamp(string xmlDate) 
	{
		SecurityChecks.ThrowIfNull(xmlDate, StringDecoder.Decode("ᓟᓊᓕᓞᓎ")); 

        // 2005-08-04 19:07:23
        // 0123456789012345678
        if (xmlDate.Length != 19)
            throw new ArgumentException(StringDecoder.Decode("ᒲᓗᓟᓊᓕᓒᓍᒉᓍᓊᓝᓎ"), StringDecoder.Decode("ᓟᓊᓕᓞᓎ"));
        // Reads fixed offsets 0, 5, 8, 11, 14 and 17. The separator characters are never checked,
        // and an out-of-range field makes the DateTime constructor throw.
        DateTime ci = new DateTime(ParseInt32Range(xmlDate, 0, 4), 
			ParseInt32Range(xmlDate, 5, 2), 
			ParseInt32Range(xmlDate, 8, 2), 
			ParseInt32Range(xmlDate, 11, 2),
			ParseInt32Range(xmlDate, 14, 2), 
			ParseInt32Range(xmlDate, 17, 2));

        // Adding the local offset and then calling ToUniversalTime, which subtracts it again,
        // cancel out. At UTC+2, "2005-08-04 19:07:23" becomes 21:07:23 and then 19:07:23 with Kind
        // Utc, so the text's clock time comes back marked as UTC.
        TimeSpan ts = TimeZone.CurrentTimeZone.GetUtcOffset(ci);
        ci = ci.Add(ts);
        ci = ci.ToUniversalTime();
        return ci;
	}

	/// <summary>
	/// Parses a string as an integer value.
	/// </summary>
	/// <param name="value">The string with the value to parse.</param>
    /// <param name="offset">The point in the string to start the parse.</param>
    /// <param name="nLen">The number of charcters to examine.</param>
	/// <returns>The parsed value.</returns>
    public static int ParseInt32Range(string value, int offset, int nLen)
    {
        // Characters are not validated: each one adds its code minus 48, which is '0'. "2005"
        // builds up as 2, 20, 200, 2005. Digits past int range wrap silently.
        SecurityChecks.ThrowIfNull(value, StringDecoder.Decode("ᓟᓊᓕᓞᓎ"));

        int integer = 0;

        int cur = offset;
        bool flag = false;
        if (value[0] == '-')
        {
            cur++;
            flag = true;
        }
        for (int max = offset + nLen; cur < max; cur++)
        {
            integer = (integer * 10) + (value[cur] - 48);
        }
        if (!flag) return integer;
        else return -integer;
    }

	/// <summary>
	/// Parses the whole string. A leading minus is skipped and the result negated, so "-42" gives
	/// -42, while "" gives 0.
	/// </summary>
	public static int ParseInt32(string value) 
	{

        SecurityChecks.ThrowIfNull(value, StringDecoder.Decode("ᓟᓊᓕᓞᓎ"));

        return ParseInt32Range(value, 0, value.Length);
	}

    /// <summary>
    /// Converts a combined enumeration value into a delimited string.
    /// </summary>
    /// <param name="e">The enumeration instance to convert</param>
    /// <param name="sDelimiter">The delimiter to seperate the values with.</param>
    /// <returns>A string instance containing the combined enumeration.</returns>
    public static string FormatFlagsEnum(object e, string sDelimiter)
    {
        // The value is unboxed as int, so an enum whose underlying type is not int throws
        // InvalidCastException at the cast below.
        if (!(e is System.Enum))
            throw new System.InvalidCastException(StringDecoder.Decode("ᒶᓞᓜᓝᒉᓋᓎᒉᓎᓗᓞᓖᒗ"));

        if (sDelimiter == null)
            sDelimiter = StringDecoder.Decode("ᒕᒉ");

        int cur = 1;
        int cm = (int)e;
        Type t = e.GetType();
        // Zero returns the name of the zero member, or null if the enum defines none.
        if (cm == 0)
            return Enum.GetName(t, e);
        StringBuilder builder = new StringBuilder();

        // Visits bits 1, 2, 4 and so on. The shift reaches 1<<31, which is negative and ends the
        // loop, so bit 31 is never listed. A value of 5 gives the names of 1 and 4 joined by the
        // delimiter. A set bit with no named member appends nothing after its delimiter.
        for (; cur > 0; cur <<= 1)
        {
            int value = cur & cm;
            if (value != 0)
            {
                if (builder.Length > 0)
                    builder.Append(sDelimiter);
                builder.Append(Enum.GetName(t, value));
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Null and empty input are returned unchanged, with no HttpUtility call.
    /// </summary>
    public static string HtmlEncodeText(string sNomal)
    {
        if (sNomal == null || sNomal.Length == 0)
            return sNomal;

        return HttpUtility.HtmlEncode(sNomal);
    }

    public static string HtmlDecodeText(string sSanitized)
    {
        if (sSanitized == null || sSanitized.Length == 0)
            return sSanitized;

        return HttpUtility.HtmlDecode(sSanitized);
    }

    /// <summary>
    /// Builds labelled lines: UTC and local time, process id, OS and runtime versions, admin state,
    /// cultures, default encoding, hosting and the machine description. If a step throws, its
    /// message is appended and the text gathered so far is returned.
    /// </summary>
    public static string BuildSystemReport()
    {
        StringBuilder builder = new StringBuilder(256);
        try
        {
            builder.Append(LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒽᓒᓖᓎᓜᓝᓊᓖᓙ"), new object[0]));
            builder.Append(StringDecoder.Decode("ᒣᒉ"));
            builder.Append(FormatTimestamp(System.DateTime.UtcNow));
            builder.Append(StringDecoder.Decode("ᒉᒘᒉ"));
            builder.Append(FormatTimestamp(DateTime.Now));
            builder.Append(LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒹᓕᓊᓝᓏᓘᓛᓖ"), new object[0]));
            builder.Append(StringDecoder.Decode("ᒣᒉ"));
            builder.Append(ProcessIdProvider.GetCurrent().ToString());
            builder.Append(Environment.NewLine);
            builder.Append(LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒸᒼᒿᓎᓛᓜᓒᓘᓗ"), new object[0]));
            builder.Append(StringDecoder.Decode("ᒣᒉ"));
            builder.Append(Environment.OSVersion.Version);
            builder.Append(Environment.NewLine);
            builder.Append(LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒬᒵᒻᒿᓎᓛᓜᓒᓘᓗ"), new object[0]));
            builder.Append(StringDecoder.Decode("ᒣᒉ"));
            builder.Append(Environment.Version);
            builder.Append(Environment.NewLine);
            builder.Append(LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒹᓛᓘᓌᓎᓜᓜᒫᓒᓝᓗᓎᓜᓜ"), new object[0]));
            builder.Append(StringDecoder.Decode("ᒣᒉ"));
            builder.Append(NativeMethods.IsUserAdmin ? StringDecoder.Decode("ᒟᒝᒖᓋᓒᓝ") : StringDecoder.Decode("ᒜᒛᒖᓋᓒᓝ"));
            builder.Append(Environment.NewLine);
            builder.Append(LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒬᓞᓕᓝᓞᓛᓎ"), new object[0]));
            builder.Append(StringDecoder.Decode("ᒣᒉ"));
            builder.Append(CultureInfo.CurrentCulture);
            builder.Append(StringDecoder.Decode("ᒉᒘᒉ"));
            builder.Append(CultureInfo.CurrentUICulture);
            builder.Append(Environment.NewLine);
            builder.Append(LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒮᓗᓌᓘᓍᓒᓗᓐ"), new object[0]));
            builder.Append(StringDecoder.Decode("ᒣᒉ"));
            builder.Append(Encoding.Default.EncodingName);
            builder.Append(Environment.NewLine);
            builder.Append(LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒲᒲᒼᒪᓟᓊᓒᓕᓊᓋᓕᓎ"), new object[0]));
            builder.Append(StringDecoder.Decode("ᒣᒉ"));
            builder.Append(IsAspNetHosted());
            builder.Append(Environment.NewLine);
            builder.Append(LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒶᓊᓌᓑᓒᓗᓎᒬᓘᓍᓎ"), new object[0]));
            builder.Append(StringDecoder.Decode("ᒣᒉ"));
            builder.Append(LicenseInfoProvider.GetCurrent().GetDescription());
        }
        catch (Exception ex)
        {
            builder.Append(ex.Message);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Lists every assembly loaded in the current domain, in the order set by AssemblyComparer, as
    /// blocks separated by a blank line. Each block has the name, a marker unless the name starts
    /// with one of four fixed prefixes, the version line and the location. An error in one assembly
    /// appends its message and the loop goes on.
    /// </summary>
    public static string BuildAssemblyReport()
    {
        StringBuilder sbFin = new StringBuilder(512);
        Assembly[] alAssemblies = AppDomain.CurrentDomain.GetAssemblies();
        Array.Sort(alAssemblies, new AssemblyComparer());
        foreach (Assembly assem in alAssemblies)
        {
            if (sbFin.Length > 0)
            {
                sbFin.Append(Environment.NewLine);
                sbFin.Append(Environment.NewLine);
            }

            try
            {
                AssemblyName name = assem.GetName();

                sbFin.Append(name.Name);

                if (!name.Name.StartsWith(StringDecoder.Decode("ᓖᓜᓌᓘᓛᓕᓒᓋ")) && !name.Name.StartsWith(StringDecoder.Decode("ᒼᓢᓜᓝᓎᓖ")) && !name.Name.StartsWith(StringDecoder.Decode("ᒶᓒᓌᓛᓘᓜᓘᓏᓝᒗ")) && !name.Name.StartsWith(StringDecoder.Decode("ᓟᓜᓑᓘᓜᓝ")))
                    sbFin.Append(StringDecoder.Decode("ᒉᒓ"));

                sbFin.Append(Environment.NewLine);
                LicenseStatus moduleData = AssemblyNames.GetFileVersion(assem);
                sbFin.Append('\t');
                sbFin.AppendFormat(CultureInfo.InvariantCulture, StringDecoder.Decode("ᓤᒙᓦᒉᒘᒉᓤᒚᓦ"), name.Version, moduleData.GetModuleData(StringDecoder.Decode("ᓍᒉᓅᓏᓅᓘᓅᓛᒉᒗᒷᒮᒽᒉᓏᒉᓡ")));
                sbFin.Append(Environment.NewLine);
                sbFin.Append('\t');
                // Dynamic assemblies have no file, so a localized label stands in for the
                // location.
                if (!(assem is System.Reflection.Emit.AssemblyBuilder))
                {
                    // When the first seven characters of CodeBase match a fixed prefix, the
                    // Location path is shown instead.
                    if (String.Compare(StringDecoder.Decode("ᓏᓒᓕᓎᒣᒘᒘ"), 0, assem.CodeBase, 0, 7, true, CultureInfo.InvariantCulture) == 0)
                        sbFin.Append(assem.Location);
                    else
                        sbFin.Append(assem.CodeBase);
                }
                else
                {
                    sbFin.Append(LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒭᓢᓗᓊᓖᓒᓌᒪᓜᓜᓎᓖᓋᓕᓢ"), new object[0]));
                }            
            }
            catch(Exception ex)
            {
                sbFin.Append(ex.Message);
            }
        }

        return sbFin.ToString();
    }

    /// <summary>
    /// Builds a header with the UTC time and clock details, then the key name and the validation
    /// records. The system and assembly sections follow only when the context's report options ask
    /// for them, so a null context leaves out the clocks and both sections.
    /// </summary>
    public static string BuildSupportReport(string sKeyName, ValidationRecordCollection vrts, LicenseContext authn)
    {
        StringBuilder sb = new StringBuilder();

        sb.Append(LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒵᓒᓌᓎᓗᓜᓎᒯᓊᓒᓕᓞᓛᓎᒭᓎᓝᓊᓒᓕᓜ"), new object[0]));
        sb.Append(Environment.NewLine);
        sb.Append(StringDecoder.Decode("ᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖ") + Environment.NewLine);
        sb.Append(DateTime.UtcNow.ToString() + Environment.NewLine);
        if (authn != null)
        {
            // The web services clock is reported only once a connection time has been set.
            if (authn.WebServicesClock.ConnectTime != DateTime.MinValue)
            {
                sb.Append('\t');
                sb.Append(authn.WebServicesClock.ToString());
                sb.Append(Environment.NewLine);
            }
            sb.Append(authn.LocalClock.ToString());
            sb.Append(Environment.NewLine);
        }
        sb.Append(StringDecoder.Decode("ᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖ") + Environment.NewLine);
        sb.Append(Environment.NewLine);
        sb.Append(sKeyName);
        sb.Append(Environment.NewLine);
        sb.Append(Environment.NewLine);

        if (vrts != null && vrts.Count > 0)
        {
            sb.Append(LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒭᓎᓝᓊᓒᓕᓜᒱᓎᓊᓍᓎᓛ"), new object[0]));
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(vrts.ToString());
        }
        sb.Append(Environment.NewLine);
        sb.Append(Environment.NewLine);

        if (authn != null && authn.ReportOptions.IncludeSystemInfo)
        {
            sb.Append(LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒼᓢᓜᓝᓎᓖᒲᓗᓏᓘ"), new object[0]));
            sb.Append(Environment.NewLine);
            sb.Append(StringDecoder.Decode("ᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖ") + Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(BuildSystemReport());
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
        }

        if (authn != null && authn.ReportOptions.IncludeAssemblyInfo)
        {
            sb.Append(LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒪᓜᓜᓎᓖᓋᓕᓒᓎᓜ"), new object[0]));
            sb.Append(Environment.NewLine);
            sb.Append(StringDecoder.Decode("ᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖ") + Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(BuildAssemblyReport());
        }
        return sb.ToString();
    }

    /// <summary>
    /// True for a WebException reporting either of two proxy failures. Otherwise the lower-cased
    /// text from ValidationRecord.GetExceptionData is searched for three fixed fragments.
    /// </summary>
    public static bool IsNetworkFailure(Exception ex, LicenseContext authenticator)
    {
        if (ex != null)
        {
            WebException webException = ex as WebException;
            if (webException != null)
            {
                WebExceptionStatus status = webException.Status;
                if (status == WebExceptionStatus.ProxyNameResolutionFailure ||
                    status == WebExceptionStatus.RequestProhibitedByProxy)
                {
                    return true;
                }
            }

            // go to less severe measures 
            if (ex.Message != null)
            {
                string sMessage =  ValidationRecord.GetExceptionData(ex, authenticator).ToLower();
                if (sMessage.IndexOf(StringDecoder.Decode("ᓙᓛᓘᓡᓢ")) > -1 ||
                   sMessage.IndexOf(StringDecoder.Decode("ᓒᓜᓊᒉᓜᓎᓛᓟᓎᓛ")) > -1 || sMessage.IndexOf(StringDecoder.Decode("ᒝᒙᒠ")) > -1)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns a scope that must be disposed on the same thread that created it, because Dispose
    /// restores the priority of whichever thread is current.
    /// </summary>
    public static IDisposable SetThreadPriorityScope(ThreadPriority priority)
    {
        return new ThreadPriorityScope(priority);
    }

    private sealed class ThreadPriorityScope : IDisposable
    {
        /// <summary>
        /// The priority captured at construction, which is reapplied on each Dispose.
        /// </summary>
        private ThreadPriority oldPriority;
        public ThreadPriorityScope(ThreadPriority priority)
        {
            oldPriority = System.Threading.Thread.CurrentThread.Priority;
            System.Threading.Thread.CurrentThread.Priority = priority;
        }

        #region IDisposable Members

        public void Dispose()
        {
            System.Threading.Thread.CurrentThread.Priority = oldPriority;
        }

        #endregion
    }

    /// <summary>
    /// Signature used by CaptureControlBitmap to re-enter itself through Control.Invoke.
    /// </summary>
    private delegate Bitmap CaptureBitmapDelegate(System.Windows.Forms.Control ctrl);

    #region Helpers for the limits and the license forms

    /// <summary>
    /// Reads the allowed hosts of a service limit: flag names separated by commas.
    /// </summary>
    public static AccessFlags ToAccessFlags(string value)
    {
        // ignoreCase is true, and comma-separated names are OR-ed together. An unknown name makes
        // Enum.Parse throw ArgumentException.
        SecurityChecks.ThrowIfNull(value, "value");
        return (AccessFlags)Enum.Parse(typeof(AccessFlags), value, true);
    }

    /// <summary>
    /// True while a debugger is attached; the license form then skips its animations.
    /// </summary>
    public static bool IsDebugging()
    {
        return System.Diagnostics.Debugger.IsAttached;
    }

    /// <summary>
    /// The support report of a context (see BuildSupportReport); its records are left out when
    /// the form settings hide the details.
    /// </summary>
    public static string BuildReport(string sKeyName, LicenseFormSettings settings, LicenseContext context)
    {
        ValidationRecordCollection records = null;
        // A null settings object counts as showing the details. A null context yields a report
        // with neither records nor optional sections.
        if (context != null && (settings == null || settings.DetailsVisible))
            records = context.GetRecords();
        return BuildSupportReport(sKeyName, records, context);
    }

    /// <summary>
    /// True when a text is an address to show rather than text (see IsUrlLike).
    /// </summary>
    public static bool ContainsMask(string value)
    {
        // Null gives false.
        return value != null && IsUrlLike(value);
    }

    /// <summary>
    /// The address a text stands for, with the context's factors filled in (see ResolveUri).
    /// </summary>
    public static Uri GetUnmaskedString(string value, LicenseContext context)
    {
        // Passes the text straight to ResolveUri.
        return ResolveUri(value, context);
    }

    /// <summary>
    /// The errors recorded by the current request, each with its inner errors, separated by a
    /// blank line.
    /// </summary>
    public static string GetExceptionList()
    {
        // Returns an empty string when no current context is available.
        LicenseContext context = ActionDispatcher.GetCurrentContext();
        StringBuilder sb = new StringBuilder();
        if (context != null)
            AppendExceptions(sb, context.GetRecords(), context);
        return sb.ToString();
    }

    /// <summary>
    /// Depth-first: a record's own error is written before those of its child records. Records
    /// without an error are still searched for children. The blank line goes only between entries,
    /// never before the first.
    /// </summary>
    private static void AppendExceptions(StringBuilder sb, ValidationRecordCollection records, LicenseContext context)
    {
        foreach (ValidationRecord record in records)
        {
            if (record.Exception != null)
            {
                if (sb.Length > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append(Environment.NewLine);
                }
                sb.Append(ValidationRecord.GetExceptionData(record.Exception, context));
            }
            AppendExceptions(sb, record.Records, context);
        }
    }

    /// <summary>
    /// A validation record as text to copy or mail: the subject, the records and, when the form
    /// shows support details, the system report.
    /// </summary>
    public static string ConvertToText(string subject, ValidationRecordCollection records, Wizard wizard)
    {
        // Only the subject and records are included unless the wizard options make support
        // visible. In that case the system report is appended after a line break.
        StringBuilder sb = new StringBuilder();
        sb.Append(subject);
        sb.Append(Environment.NewLine);
        sb.Append(Environment.NewLine);
        if (records != null)
            sb.Append(records.ToString());
        if (wizard != null && wizard.Options != null && wizard.Options.SupportVisible)
        {
            sb.Append(Environment.NewLine);
            sb.Append(BuildSystemReport());
        }
        return sb.ToString();
    }

    #endregion
}

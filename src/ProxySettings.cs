/*
 * Reads a configuration section through ProxyConfigSectionHandler into a ProxyConfig, and
 * ProxySettings exposes its values through lazily filled static fields guarded by a lock on the
 * ProxySettings type. When the section sets no proxy, DefaultWebProxy falls back to registry
 * values from the current user key, else the local machine key, and the shared folder path
 * likewise tries registry values before the common application data folder.
 * LicensedResourceHandler maps a URI host to the current license or its license file and returns
 * the named resource bytes as a stream. CollectionChangeArgs carries writable details of a
 * collection change plus a stack of items.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Configuration;
using System.Threading;
using System.Xml;
using DeployLX.Licensing.v3;
using Microsoft.Win32;

/// <summary>
/// Has only a private constructor and no members, so it cannot be instantiated from outside.
/// </summary>
internal sealed class EmptyHelper
{
    private EmptyHelper()
    {
    }
}

/// <summary>
/// All members are static; every lazily filled field is written under a lock on
/// typeof(ProxySettings), the same lock SetDefaultProxy takes.
/// </summary>
internal sealed class ProxySettings
{
    static ProxyConfig netConfig;
    static string configFilePath;
    static IWebProxy defaultWebProxy;
    /// <summary>
    /// Tri-state cache: -1 means not read yet, then 1 or 0 from the configuration's Enabled flag.
    /// </summary>
    static int proxySettingsDefaulted = -1;

    private ProxySettings() {
    }

    /// <summary>
    /// Loads the configuration section on first use; if the section is absent or is not a
    /// ProxyConfig, a default instance is used, so this getter never returns null.
    /// </summary>
    static ProxyConfig NetConfig {
        get {
            if( netConfig == null ) {
                Type type = typeof( ProxySettings );
                Monitor.Enter( type );
                try {
                    netConfig = ConfigurationManager.GetSection( StringDecoder.a( "ᓕᓒᓌᓎᓗᓜᓒᓗᓐ" ) ) as ProxyConfig;
                    if( netConfig == null )
                        netConfig = new ProxyConfig();
                } finally {
                    Monitor.Exit( type );
                }
            }
            return netConfig;
        }
    }

    /// <summary>
    /// The user's own folder for licensing data: the cache of license files that could not be
    /// saved where they were, under the local application data folder.
    /// </summary>
    public static string GetUserSettingsPath() {
        return Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ), StringDecoder.a( "ᓁᒱᒮᒸᒉᒲᒷᒬᓅᒼᓑᓊᓛᓎᓍᒵᓒᓌᓎᓗᓜᓎᓜ" ) );
    }

    /// <summary>
    /// The folder a license file imported by the user is copied to: the shared license folder
    /// (FileConfigFilePath), which the license search probes. It is created when missing.
    /// </summary>
    public static string GetUserStore() {
        string path = FileConfigFilePath;
        if( !Directory.Exists( path ) )
            Directory.CreateDirectory( path );
        return path;
    }

    /// <summary>
    /// Resolved once per process and cached: a string value under the current user key wins, then
    /// the same value under the local machine key, then a fixed folder under the common application
    /// data folder; a value of another registry type counts as missing. The result passes through
    /// ValueConverter.GetConfigFilePath before caching, and the second null test inside the lock
    /// stops two threads from both resolving it.
    /// </summary>
    public static string FileConfigFilePath {
        get {
            if( configFilePath == null ) {
                Type type = typeof( ProxySettings );
                Monitor.Enter( type );
                try {
                    if( configFilePath == null ) {
                        string fullPath = null;

                        if( fullPath == null ) {
                            using( RegistryKey key = Registry.CurrentUser.OpenSubKey( StringDecoder.a( "ᒼᓘᓏᓝᓠᓊᓛᓎᓅᓁᒱᒮᒸᒉᒲᒷᒬᓅᒭᓎᓙᓕᓘᓢᒵᓁᓅᓟᒜᒗᒙ" ) ) ) {
                                if( key != null )
                                    fullPath = key.GetValue( StringDecoder.a( "ᒼᓑᓊᓛᓎᓍᒵᓒᓌᓎᓗᓜᓎᒯᓘᓕᓍᓎᓛ" ) ) as string;
                            }
                        }

                        if( fullPath == null ) {
                            using( RegistryKey key = Registry.LocalMachine.OpenSubKey( StringDecoder.a( "ᒼᓘᓏᓝᓠᓊᓛᓎᓅᓁᒱᒮᒸᒉᒲᒷᒬᓅᒭᓎᓙᓕᓘᓢᒵᓁᓅᓟᒜᒗᒙ" ) ) ) {
                                if( key != null )
                                    fullPath = key.GetValue( StringDecoder.a( "ᒼᓑᓊᓛᓎᓍᒵᓒᓌᓎᓗᓜᓎᒯᓘᓕᓍᓎᓛ" ) ) as string;
                            }
                        }

                        if( fullPath == null )
                            fullPath = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), StringDecoder.a( "ᓁᒱᒮᒸᒉᒲᒷᒬᓅᒼᓑᓊᓛᓎᓍᒵᓒᓌᓎᓗᓜᓎᓜ" ) );

                        fullPath = ValueConverter.GetConfigFilePath( fullPath );
                        configFilePath = fullPath;
                    }
                } finally {
                    Monitor.Exit( type );
                }
            }
            return configFilePath;
        }
    }

    /// <summary>
    /// Prefers the proxy from the configuration section. Without one it reads the registry key from
    /// the current user, and from the local machine only when the current user key is absent, not
    /// when it merely lacks values. A proxy built from registry values is returned at once without
    /// being stored in defaultWebProxy, so later calls build it again; only a configured proxy is
    /// cached.
    /// </summary>
    public static IWebProxy DefaultWebProxy {
        get {
            if( defaultWebProxy == null ) {
                Type type = typeof( ProxySettings );
                Monitor.Enter( type );
                try {
                    if( defaultWebProxy == null ) {
                        IWebProxy prx = NetConfig.Proxy;

                        if( prx == null ) {
                            RegistryKey key = null;
                            try {
                                key = Registry.CurrentUser.OpenSubKey( StringDecoder.a( "ᒼᓘᓏᓝᓠᓊᓛᓎᓅᓁᒱᒮᒸᒉᒲᒷᒬᓅᒭᓎᓙᓕᓘᓢᒵᓁᓅᓟᒜᒗᒙ" ) );
                                if( key == null )
                                    key = Registry.LocalMachine.OpenSubKey( StringDecoder.a( "ᒼᓘᓏᓝᓠᓊᓛᓎᓅᓁᒱᒮᒸᒉᒲᒷᒬᓅᒭᓎᓙᓕᓘᓢᒵᓁᓅᓟᒜᒗᒙ" ) );
                                if( key != null ) {
                                    // Each value is read with 'as string', so a missing value or
                                    // one of another registry type becomes null.
                                    string mode = key.GetValue( StringDecoder.a( "ᒹᓛᓘᓡᓢᒾᓜᓎᓛᓗᓊᓖᓎ" ) ) as string;
                                    string proxy = key.GetValue( StringDecoder.a( "ᒹᓛᓘᓡᓢᒭᓘᓖᓊᓒᓗ" ) ) as string;
                                    string autoConfigUrl = key.GetValue( StringDecoder.a( "ᒹᓛᓘᓡᓢᒹᓊᓜᓜᓠᓘᓛᓍ" ) ) as string;
                                    string ignoreAddrstr = key.GetValue( StringDecoder.a( "ᒹᓛᓘᓡᓢᒪᓍᓍᓛᓎᓜᓜ" ) ) as string;

                                    // As in the configuration section, the mode string is split
                                    // only when no proxy is given explicitly.
                                    if( proxy == null && mode != null )
                                        ValueConverter.SplitCredentials( mode, out mode, out proxy );
                                    // The inner finally closes the key and the outer finally
                                    // releases the lock even on this early return.
                                    return ValueConverter.CreateCredentialedProxy( ignoreAddrstr, mode, autoConfigUrl, proxy );
                                }
                            } finally {
                                if( key != null )
                                    key.Close();
                            }
                        }

                        defaultWebProxy = prx;
                    }
                } finally {
                    Monitor.Exit( type );
                }
            }
            return defaultWebProxy;
        }
    }

    public static bool ProxySettingsDefaulted {
        get {
            if( proxySettingsDefaulted == -1 ) {
                Type type = typeof( ProxySettings );
                Monitor.Enter( type );
                try {
                    if( proxySettingsDefaulted == -1 )
                        proxySettingsDefaulted = NetConfig.Enabled ? 1 : 0;
                } finally {
                    Monitor.Exit( type );
                }
            }
            return proxySettingsDefaulted == 1;
        }
    }

    /// <summary>
    /// Returns the configuration's timeout in milliseconds, 120000 unless the section sets it.
    /// </summary>
    public static int KeepAlivePacketInterval {
        get {
            return NetConfig.TimeoutMilliseconds;
        }
    }

    /// <summary>
    /// Replaces the cached proxy under the same lock the lazy getter uses; passing null makes the
    /// next DefaultWebProxy read resolve it again.
    /// </summary>
    internal static void SetDefaultProxy( IWebProxy proxy ) {
        Type type = typeof( ProxySettings );
        Monitor.Enter( type );
        try {
            defaultWebProxy = proxy;
        } finally {
            Monitor.Exit( type );
        }
    }

    /// <summary>
    /// A null name throws. Lookup ignores case because ProxyConfig builds ProxyAddresses with
    /// case-insensitive hashing and comparison; the result holds every value added under that key,
    /// or is null when none was.
    /// </summary>
    public static string[] GetProxyValues( string schemeName ) {
        SecurityChecks.ThrowIfNull( schemeName, StringDecoder.a( "ᓊᓙᓙᓕᓒᓌᓊᓝᓒᓘᓗᒴᓎᓢ" ) );

        if( NetConfig.ProxyAddresses == null )
            return null;
        return NetConfig.ProxyAddresses.GetValues( schemeName );
    }
}

/// <summary>
/// Builds a ProxyConfig from the XML section: known attributes on the root, then one element kind
/// for the proxy and one for address entries; any unknown attribute or element throws
/// ConfigurationErrorsException carrying the offending node.
/// </summary>
internal sealed class ProxyConfigSectionHandler : IConfigurationSectionHandler
{
    public ProxyConfigSectionHandler() {
    }

    /// <summary>
    /// The parent ProxyConfig is edited in place rather than copied, so inherited settings stay
    /// unless this section overrides them; when parent is not a ProxyConfig a fresh default is
    /// used.
    /// </summary>
    public object Create( object parent, object configContext, XmlNode section ) {
        ProxyConfig parentSettings;
        if( parent is ProxyConfig )
            parentSettings = parent as ProxyConfig;
        else
            parentSettings = new ProxyConfig();

        if( section == null )
            return parentSettings;

        // Each matching branch ends in continue; an attribute matching neither name falls through
        // to the throw below.
        foreach( XmlAttribute att in section.Attributes ) {
            if( att.LocalName == StringDecoder.a( "ᓜᓎᓛᓟᓎᓛᒬᓘᓗᓗᓎᓌᓝᒽᓒᓖᓎᓘᓞᓝ" ) ) {
                try {
                    // XmlConvert.ToInt32 accepts only a plain integer after trimming; bad text is
                    // rethrown as ConfigurationErrorsException, while a number beyond the int
                    // range raises OverflowException, which this catch does not handle.
                    parentSettings.TimeoutMilliseconds = XmlConvert.ToInt32( att.Value.Trim() );
                    continue;
                } catch( FormatException fe ) {
                    throw new ConfigurationErrorsException( LocalizedText.Format( StringDecoder.a( "ᒮᓈᒲᓗᓟᓊᓕᓒᓍᒬᓘᓗᓏᓒᓐᓞᓛᓊᓝᓒᓘᓗᒿᓊᓕᓞᓎ" ), new object[] { att.Value, StringDecoder.a( "ᓜᓎᓛᓟᓎᓛᒬᓘᓗᓗᓎᓌᓝᒽᓒᓖᓎᓘᓞᓝ" ), StringDecoder.a( "ᒽᓛᓞᓎᒕᒉᒯᓊᓕᓜᓎ" ) } ), fe, section );
                }
            }

            if( att.LocalName == StringDecoder.a( "ᓍᓒᓜᓊᓋᓕᓎᒽᓛᓒᓊᓕᓜ" ) ) {
                try {
                    // XmlConvert.ToBoolean accepts only true, false, 1 or 0.
                    parentSettings.Enabled = XmlConvert.ToBoolean( att.Value.Trim() );
                    continue;
                } catch( FormatException fe ) {
                    throw new ConfigurationErrorsException( LocalizedText.Format( StringDecoder.a( "ᒮᓈᒲᓗᓟᓊᓕᓒᓍᒬᓘᓗᓏᓒᓐᓞᓛᓊᓝᓒᓘᓗᒿᓊᓕᓞᓎ" ), new object[] { att.Value, StringDecoder.a( "ᓍᓒᓜᓊᓋᓕᓎᒽᓛᓒᓊᓕᓜ" ), StringDecoder.a( "ᒽᓛᓞᓎᒕᒉᒯᓊᓕᓜᓎ" ) } ), fe, section );
                }
            }

            throw new ConfigurationErrorsException( LocalizedText.Format( StringDecoder.a( "ᒮᓈᒾᓗᓔᓗᓘᓠᓗᒬᓘᓗᓏᓒᓐᓞᓛᓊᓝᓒᓘᓗᒪᓝᓝᓛᓒᓋᓞᓝᓎ" ), new object[] { att.LocalName, StringDecoder.a( "ᓕᓒᓌᓎᓗᓜᓒᓗᓐ" ) } ), section );
        }

        // Non-element nodes such as comments and whitespace are skipped without error.
        foreach( XmlNode section_node in section.ChildNodes ) {
            if( section_node.NodeType == XmlNodeType.Element ) {

                // This element is matched by Name and the next by LocalName, so a prefixed element
                // name can only match the second.
                if( section_node.Name == StringDecoder.a( "ᓙᓛᓘᓡᓢ" ) ) {
                    string mode = null, proxyAddr = null, scriptLoc = null, ignoreAddr = null;

                    foreach( XmlAttribute att in section_node.Attributes ) {
                        if( att.LocalName == StringDecoder.a( "ᓞᓜᓎᓛᓗᓊᓖᓎ" ) ) {
                            if( att.Value == null )
                                continue;
                            mode = att.Value.Trim();
                            continue;
                        }

                        if( att.LocalName == StringDecoder.a( "ᓙᓊᓜᓜᓠᓘᓛᓍ" ) ) {
                            if( att.Value == null )
                                continue;
                            scriptLoc = att.Value.Trim();
                            continue;
                        }

                        if( att.LocalName == StringDecoder.a( "ᓍᓘᓖᓊᓒᓗ" ) ) {
                            if( att.Value == null )
                                continue;
                            proxyAddr = att.Value.Trim();
                            continue;
                        }

                        if( att.LocalName == StringDecoder.a( "ᓊᓍᓍᓛᓎᓜᓜ" ) ) {
                            if( att.Value == null )
                                continue;
                            ignoreAddr = att.Value.Trim();
                            continue;
                        }

                        throw new ConfigurationErrorsException( LocalizedText.Format( StringDecoder.a( "ᒮᓈᒾᓗᓔᓗᓘᓠᓗᒬᓘᓗᓏᓒᓐᓞᓛᓊᓝᓒᓘᓗᒪᓝᓝᓛᓒᓋᓞᓝᓎ" ), new object[] { att.LocalName, StringDecoder.a( "ᓙᓛᓘᓡᓢ" ) } ), section );
                    }

                    if( proxyAddr == null && mode != null )
                        ValueConverter.SplitCredentials( mode, out mode, out proxyAddr );

                    // Every element of this kind overwrites Proxy, so when several appear the last
                    // one wins.
                    parentSettings.Proxy = ValueConverter.CreateCredentialedProxy( ignoreAddr, mode, scriptLoc, proxyAddr );
                    continue;
                }

                if( section_node.LocalName == StringDecoder.a( "ᓜᓎᓛᓒᓊᓕᒷᓞᓖᓋᓎᓛ" ) ) {
                    // name is trimmed, but value and keyName are kept exactly as written.
                    string name = null, value = null, keyName = null;

                    foreach( XmlAttribute att in section_node.Attributes ) {
                        if( att.LocalName == StringDecoder.a( "ᓊᓙᓙᓕᓒᓌᓊᓝᓒᓘᓗ" ) ) {
                            name = att.Value.Trim();
                            continue;
                        }

                        if( att.LocalName == StringDecoder.a( "ᓟᓊᓕᓞᓎ" ) ) {
                            // value and keyName exclude each other; the check sits on both
                            // attributes so the error fires whichever comes second.
                            if( keyName != null )
                                throw new ConfigurationErrorsException( LocalizedText.Format( StringDecoder.a( "ᒮᓈᒬᓘᓗᓏᓒᓐᓞᓛᓊᓝᓒᓘᓗᒬᓊᓗᓗᓘᓝᒾᓜᓎᒪᓗᓍ" ), new object[] { att.LocalName, StringDecoder.a( "ᓛᓎᓐᓒᓜᓝᓛᓢ" ), StringDecoder.a( "ᓜᓎᓛᓒᓊᓕᒷᓞᓖᓋᓎᓛ" ) } ), section );

                            value = att.Value;
                            continue;
                        }

                        if( att.LocalName == StringDecoder.a( "ᓛᓎᓐᓒᓜᓝᓛᓢ" ) ) {
                            if( value != null )
                                throw new ConfigurationErrorsException( LocalizedText.Format( StringDecoder.a( "ᒮᓈᒬᓘᓗᓏᓒᓐᓞᓛᓊᓝᓒᓘᓗᒬᓊᓗᓗᓘᓝᒾᓜᓎᒪᓗᓍ" ), new object[] { att.LocalName, StringDecoder.a( "ᓟᓊᓕᓞᓎ" ), StringDecoder.a( "ᓜᓎᓛᓒᓊᓕᒷᓞᓖᓋᓎᓛ" ) } ), section );

                            keyName = att.Value;
                            continue;
                        }

                        throw new ConfigurationErrorsException( LocalizedText.Format( StringDecoder.a( "ᒮᓈᒾᓗᓔᓗᓘᓠᓗᒬᓘᓗᓏᓒᓐᓞᓛᓊᓝᓒᓘᓗᒪᓝᓝᓛᓒᓋᓞᓝᓎ" ), new object[] { att.LocalName, StringDecoder.a( "ᒼᓎᓛᓒᓊᓕᒷᓞᓖᓋᓎᓛ" ) } ), section );
                    }

                    // At least name or keyName is required, and a name without keyName also needs
                    // value, so the plain value branch below always has both name and value.
                    if( name == null && keyName == null )
                        throw new ConfigurationErrorsException( LocalizedText.Format( StringDecoder.a( "ᒮᓈᒶᓒᓜᓜᓒᓗᓐᒬᓘᓗᓏᓒᓐᓞᓛᓊᓝᓒᓘᓗᒪᓝᓝᓛᓒᓋᓞᓝᓎ" ), new object[] { StringDecoder.a( "ᓊᓙᓙᓕᓒᓌᓊᓝᓒᓘᓗ" ), StringDecoder.a( "ᓜᓎᓛᓒᓊᓕᒷᓞᓖᓋᓎᓛ" ) } ), section_node );

                    if( name != null && value == null && keyName == null )
                        throw new ConfigurationErrorsException( LocalizedText.Format( StringDecoder.a( "ᒮᓈᒶᓒᓜᓜᓒᓗᓐᒬᓘᓗᓏᓒᓐᓞᓛᓊᓝᓒᓘᓗᒪᓝᓝᓛᓒᓋᓞᓝᓎ" ), new object[] { StringDecoder.a( "ᓟᓊᓕᓞᓎ" ), StringDecoder.a( "ᓜᓎᓛᓒᓊᓕᒷᓞᓖᓋᓎᓛ" ) } ), section_node );

                    try {
                        // Imports values from a registry key: with no name every string value is
                        // taken, otherwise only value names that start with name, ignoring case.
                        if( keyName != null ) {
                            RegistryKey key = ValueConverter.OpenRegistryKey( keyName, false );
                            try {
                                if( key != null ) {
                                    foreach( string prop in key.GetValueNames() ) {
                                        // The comparison covers name.Length characters, so with
                                        // name http the value names http:1 and https both match.
                                        if( name == null || string.Compare( prop, 0, name, 0, name.Length, true ) == 0 ) {
                                            string val = key.GetValue( prop ) as string;
                                            if( val == null )
                                                continue;

                                            // The key added is the value name up to its first
                                            // colon: http:1 and http:2 both land under http, and
                                            // Add appends, so both values stay under that one key.
                                            int i = prop.IndexOf( ':' );
                                            if( i == -1 )
                                                parentSettings.ProxyAddresses.Add( prop, val );
                                            else
                                                parentSettings.ProxyAddresses.Add( prop.Substring( 0, i ), val );
                                        }
                                    }
                                }
                            } finally {
                                if( key != null )
                                    key.Close();
                            }
                        } else if( value.StartsWith( StringDecoder.a( "ᓛᓎᓐᓒᓜᓝᓛᓢᒣ" ) ) ) {
                            RegistryKey key = ValueConverter.OpenRegistryKey( value, false );
                            try {
                                if( key != null )
                                    value = key.GetValue( null ) as string;
                                else
                                    value = null;
                            } finally {
                                if( key != null )
                                    key.Close();
                            }
                            if( value != null )
                                parentSettings.ProxyAddresses.Add( name, value );
                        } else {
                            parentSettings.ProxyAddresses.Add( name, value );
                        }
                    } catch( ConfigurationException ) {
                        throw;
                    } catch( Exception ex ) {
                        throw new ConfigurationErrorsException( LocalizedText.Format( StringDecoder.a( "ᒮᓈᒬᓘᓗᓏᓒᓐᓞᓛᓊᓝᓒᓘᓗᒾᓗᓎᓡᓙᓎᓌᓝᓎᓍ" ), new object[0] ), ex, section );
                    }
                    continue;
                }

                throw new ConfigurationErrorsException( LocalizedText.Format( StringDecoder.a( "ᒮᓈᒲᓗᓟᓊᓕᓒᓍᒬᓘᓗᓏᓒᓐᓞᓛᓊᓝᓒᓘᓗᒽᓊᓐ" ), new object[] { section_node.Name } ), section_node );
            }
        }

        return parentSettings;
    }
}

/// <summary>
/// Plain holder filled by the section handler and read by ProxySettings; Enabled starts false and
/// Proxy null.
/// </summary>
internal sealed class ProxyConfig
{
    public bool Enabled;
    public IWebProxy Proxy;
    public NameValueCollection ProxyAddresses;
    public int TimeoutMilliseconds;

    public ProxyConfig()
    {
        // Address keys are hashed and compared ignoring case, so http and HTTP share entries.
        ProxyAddresses = new NameValueCollection(new CaseInsensitiveHashCodeProvider(), new CaseInsensitiveComparer());
        // 120000 ms, two minutes, when the section sets no timeout.
        TimeoutMilliseconds = 120000;
    }
}

/// <summary>
/// Event data whose fields stay writable through the Set methods, so values can change after
/// construction.
/// </summary>
class CollectionChangeArgs : EventArgs 
{
    private string memberName;
    private object element;
    private object item;
    private CollectionChangeAction action;
    /// <summary>
    /// The two-argument constructor keeps this initial stack and the four-argument one replaces it
    /// with a new one; ItemStack hands out this live stack, not a copy.
    /// </summary>
    private Stack itemStack = new Stack();

    // Public constructors

    public CollectionChangeArgs(string name, object element)
    {
        memberName = name;
        this.element = element;
    }

    public CollectionChangeArgs(string name, object element, object item, CollectionChangeAction action)
    {
        itemStack = new Stack();

        memberName = name;
        this.element = element;
        this.item = item;
        this.action = action;
    }

    // Public properties

    public string MemberName
    {
        get { return memberName; }
    }

    public void SetMemberName(string name)
    {
        memberName = name;
    }

    public object Element
    {
        get { return element; }
    }

    public void SetElement(object value)
    {
        element = value;
    }

    public object Item
    {
        get { return item; }
    }

    public void SetItem(object value)
    {
        item = value;
    }

    public CollectionChangeAction Action
    {
        get { return action; }
    }

    public void SetAction(CollectionChangeAction value)
    {
        action = value;
    }

    public Stack ItemStack
    {
        get { return itemStack; }
    }
}

/// <summary>
/// Serves byte resources stored in the current license, or in its license file, for URIs whose host
/// picks the source and whose path names the resource.
/// </summary>
internal sealed class LicensedResourceHandler : ProtocolBase {

    public LicensedResourceHandler() {
    }

    public string Scheme {
        get { return StringDecoder.a( "ᓕᓒᓌᓛᓎᓜ" ); }
    }

    public bool Navigate {
        get { return true; }
    }

    public bool CanProcessUri( Uri uri ) {
        SecurityChecks.ThrowIfNull( uri, StringDecoder.a( "ᓞᓛᓒ" ) );

        return true;
    }

    /// <summary>
    /// When ctx is null the current LicenseContext is used; with no context or no license the
    /// result is null rather than an exception.
    /// </summary>
    public Stream GetLicensedStream( Uri uri, LicenseContext ctx ) {
        SecurityChecks.ThrowIfNull( uri, StringDecoder.a( "ᓞᓛᓒ" ) );

        if( ctx == null )
            ctx = LicenseContext.GetCurrent();
        if( ctx == null || ctx.GetLicense() == null )
            return null;

        SecureLicense lic = ctx.GetLicense();

        byte[] data;
        int stReal = 0;
        // LocalPath excludes the query and is unescaped; leading '/' or '\' are stripped but inner
        // separators stay, so /img/logo.png looks up img/logo.png.
        for( ; ( uri.LocalPath.Length > stReal && ( uri.LocalPath[stReal] == '/' || uri.LocalPath[stReal] == '\\' ) ); stReal++ );
        string resour = uri.LocalPath.Substring( stReal );

        // Hosts are compared ignoring case; the license-file host applies only when the license
        // has a file, and any other host gives null.
        if( String.Compare( uri.Host, StringDecoder.a( "ᓕᓒᓌᓎᓗᓜᓎ" ), true ) == 0 ) {
            data = lic.Resources.GetData( resour );
        } else if( lic.LicenseFile != null && String.Compare( uri.Host, StringDecoder.a( "ᓕᓒᓌᓎᓗᓜᓎᓏᓒᓕᓎ" ), true ) == 0 ) {
            data = lic.LicenseFile.Resources.GetData( resour );
        } else {
            return null;
        }

        // A missing resource gives null; found bytes are wrapped in a MemoryStream over the
        // returned array.
        if( data != null )
            return new MemoryStream( data );

        return null;
    }

    public Stream GetResourceStream( Uri uri ) {
        // If the dispatcher's context is null, GetLicensedStream falls back to
        // LicenseContext.GetCurrent.
        return GetLicensedStream( uri, ActionDispatcher.GetCurrentContext() );
    }
}

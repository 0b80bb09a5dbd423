using System;
using System.Collections;
using System.Reflection;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple=false)]
internal sealed class LicenseAttribute : System.Attribute
{
    /// <summary>
    /// Cache of resolved options keyed by Assembly.FullName. Entries are never removed, and a null
    /// assembly is never stored.
    /// </summary>
    private static Hashtable _options = new Hashtable();
    internal LicenseOptions settings = new LicenseOptions();

    /// <summary>
    /// Reset gives attribute usage the same defaults as an assembly with no attribute: Validate,
    /// Silent, Persistent and Strict true, and strings null.
    /// </summary>
    public LicenseAttribute()
    {
        settings.Reset();
    }

    public string Description { get { return settings.GetDescription(); } set { settings.SetDescription(value); } }
    public string Copyright { get { return settings.GetCopyright(); } set { settings.SetCopyright(value); } }
    public string Company { get { return settings.GetCompany(); } set { settings.SetCompany(value); } }
    public string Trademark { get { return settings.GetTrademark(); } set { settings.SetTrademark(value); } }
    public string Product { get { return settings.GetProduct(); } set { settings.SetProduct(value); } }
    public string Identifier { get { return settings.GetIdentifier(); } set { settings.SetIdentifier(value); } }
    public bool Validate { get { return settings.GetValidate(); } set { settings.SetValidate(value); } }
    public string Version { get { return settings.GetVersion(); } set { settings.SetVersion(value); } }
    public bool TrustRuntime { get { return settings.GetTrustRuntime(); } set { settings.SetTrustRuntime(value); } }
    public bool Persistent { get { return settings.GetPersistent(); } set { settings.SetPersistent(value); } }
    public bool Silent { get { return settings.GetSilent(); } set { settings.SetSilent(value); } }
    public bool Strict { get { return settings.GetStrict(); } set { settings.SetStrict(value); } }
    public bool Shared { get { return settings.GetShared(); } set { settings.SetShared(value); } }

    private static LicenseOptions GetOptions(System.Reflection.Assembly asm)
    {
        if (asm != null)
        {
            object result = _options[asm.FullName];
            if (result != null) return (LicenseOptions)result;
        }
        LicenseOptions retVal = new LicenseOptions();
        // A null assembly gets a fresh instance that is neither reset nor cached, so its booleans
        // stay false rather than taking the Reset defaults.
        if (asm == null) return retVal;

        try
        {
            LicenseAttribute att = System.Attribute.GetCustomAttribute(asm, typeof(LicenseAttribute), false) as LicenseAttribute;
            if (att != null)
            {
                // Adopts the attribute's own settings object, so values set through its named
                // properties carry over and the fill-ins below write into it.
                retVal = att.settings;
            }
            else
            {
                retVal.Reset();
            }

            if (retVal.GetCompany() == null)
            {
                // Is the built-in AssemblyCompany attribute defined?
                System.Reflection.AssemblyCompanyAttribute attrib = System.Attribute.GetCustomAttribute(asm, typeof(System.Reflection.AssemblyCompanyAttribute), false) as System.Reflection.AssemblyCompanyAttribute;
                if (attrib != null && attrib.Company != null && attrib.Company.Length > 0)
                {
                    retVal.SetCompany(attrib.Company);
                }
                else
                {
                    retVal.SetCompany(LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒽᓑᓎᒶᓊᓗᓞᓏᓊᓌᓝᓞᓛᓎᓛ"), new object[0]));
                }
            }
        }
        catch
        {
            // Any reflection failure discards partial values and falls back to the Reset defaults
            // plus the localized company text.
            retVal.Reset();
            retVal.SetCompany(LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒽᓑᓎᒶᓊᓗᓞᓏᓊᓌᓝᓞᓛᓎᓛ"), new object[0]));
        }

        if (retVal.GetProduct() == null)
        {
            try
            {
                // Product falls back in order: AssemblyProduct, then AssemblyTitle, then the
                // assembly's simple name. Each is used only if the previous step left Product null
                // or empty. Errors are swallowed and leave Product as it was.
                System.Reflection.AssemblyProductAttribute attrib = System.Attribute.GetCustomAttribute(asm, typeof(System.Reflection.AssemblyProductAttribute), true) as System.Reflection.AssemblyProductAttribute;
                if (attrib != null)
                {
                    retVal.SetProduct(attrib.Product);
                }
                if (retVal.GetProduct() == null || retVal.GetProduct().Length == 0)
                {
                    System.Reflection.AssemblyTitleAttribute attrib2 = System.Attribute.GetCustomAttribute(asm, typeof(System.Reflection.AssemblyTitleAttribute), true) as System.Reflection.AssemblyTitleAttribute;
                    if (attrib2 != null)
                    {
                        retVal.SetProduct(attrib2.Title);
                    }
                    if (retVal.GetProduct() == null || retVal.GetProduct().Length == 0)
                    {
                        retVal.SetProduct(asm.GetName().Name);
                    }
                }
            }
            catch
            {
            }
        }
        if (retVal.GetIdentifier() == null)
        {
            // Identifier defaults to the assembly's file version text. This runs outside any try,
            // so an exception here propagates to the Type overload.
            retVal.SetIdentifier(AssemblyNames.GetFileVersion(asm).ToString());
        }
        // Empty strings are turned into null so callers need only a null check.
        if (retVal.GetTrademark() != null && retVal.GetTrademark().Length == 0) retVal.SetTrademark(null);
        if (retVal.GetCopyright() != null && retVal.GetCopyright().Length == 0) retVal.SetCopyright(null);
        if (retVal.GetDescription() != null && retVal.GetDescription().Length == 0) retVal.SetDescription(null);

        _options[asm.FullName] = retVal;

        return retVal;
    }
    
    public static LicenseOptions GetOptions(System.Type t)
    {
        try
        {
            // A null type maps to the uncached fresh-instance path, and any exception yields a new
            // LicenseOptions that has not been reset.
            return GetOptions(t == null ? null : t.Assembly);
        }
        catch
        {
            return new LicenseOptions();
        }
    }
}

/// <summary>
/// Plain holder for licensing settings, read and written through Get/Set method pairs with no
/// validation. Reset sets the defaults: Validate, Silent, Persistent and Strict true, every string
/// except the version null, and TrustRuntime true unless ValueConverter.IsWinCE() returns true. It
/// leaves _version and _shared untouched, and an instance that is never reset keeps all fields
/// false or null. GetTrustRuntime is the only getter that does not return its field as stored: it
/// also requires ValueConverter.EnableControlDoubleBuffer() to be true, so SetTrustRuntime(true)
/// can still read back false.
/// </summary>
internal sealed class LicenseOptions
{
    private string _company;
    private string _copyright;
    private string _trademark;
    private string _description;
    private bool _validate;
    private string _version;
    private bool _trustRuntime;
    private string _product;
    private string _identifier;
    private bool _persistent;
    private bool _silent;
    private bool _strict;
    private bool _shared;

    public void Reset()
    {
        _company = null;
        _description = null;
        _trademark = null;
        _copyright = null;
        _validate = true;
        _trustRuntime = !ValueConverter.IsWinCE();
        _silent = true;
        _persistent = true;
        _strict = true;
        _product = null;
        _identifier = null;
    }

    public string GetCompany()
    {
        return _company;
    }
    public void SetCompany(string value)
    {
        _company = value;
    }
    public string GetCopyright()
    {
        return _copyright;
    }
    public void SetCopyright(string value)
    {
        _copyright = value;
    }
    public string GetTrademark()
    {
        return _trademark;
    }
    public void SetTrademark(string value)
    {
        _trademark = value;
    }
    public string GetDescription()
    {
        return _description;
    }
    public void SetDescription(string value)
    {
        _description = value;
    }
    public bool GetValidate()
    {
        return _validate;
    }
    public void SetValidate(bool value)
    {
        _validate = value;
    }
    public string GetVersion()
    {
        return _version;
    }
    public void SetVersion(string value)
    {
        _version = value;
    }
    public bool GetTrustRuntime()
    {
        return ValueConverter.EnableControlDoubleBuffer() && _trustRuntime;
    }
    public void SetTrustRuntime(bool value)
    {
        _trustRuntime = value;
    }
    public string GetProduct()
    {
        return _product;
    }
    public void SetProduct(string value)
    {
        _product = value;
    }
    public string GetIdentifier()
    {
        return _identifier;
    }
    public void SetIdentifier(string value)
    {
        _identifier = value;
    }
    public bool GetPersistent()
    {
        return _persistent;
    }
    public void SetPersistent(bool value)
    {
        _persistent = value;
    }
    public bool GetSilent()
    {
        return _silent;
    }
    public void SetSilent(bool value)
    {
        _silent = value;
    }
    public bool GetStrict()
    {
        return _strict;
    }
    public void SetStrict(bool value)
    {
        _strict = value;
    }
    public bool GetShared()
    {
        return _shared;
    }
    public void SetShared(bool value)
    {
        _shared = value;
    }
}

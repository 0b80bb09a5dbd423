/*
 * Collects the parameters of one license request, such as license file, key, activation, domains,
 * values and expiry. Seal sets a flag after which SetLicenseFile, SetOffline, SetAllowCopy and
 * SetLicenseKey throw SecureLicenseException, while the other setters and AddDomain keep working.
 * The license file and key are also write-once: after a non-null value is stored, only the same
 * reference or an equal string may be set again. Activation falls back to the attached
 * LicenseOptions until it is set explicitly.
 */
using System;
using System.ComponentModel;
using DeployLX.Licensing.v3;

internal sealed class LicenseRequest
{
    private bool _sealed;
    private LicenseOptions _options;
    /// <summary>
    /// Tri-state: 0 means unset, 1 true, -1 false.
    /// </summary>
    private int _activation;
    private DeployLX.Licensing.v3.LicenseFile _licenseFile;
    private bool _offline;
    private string[] _features;
    private bool _showNotice;
    private bool _allowCopy;
    private DeployLX.Licensing.v3.StringCollection _domains;
    private string[] _domainArray;
    private DeployLX.Licensing.v3.LicenseValuesDictionary _values;
    private bool _allowTransfer;
    private bool _allowGrace;
    private string _licenseKey;
    private bool _evaluation;
    private DateTime _expiryDate;
    private DateTime _expirySetAt;

    public LicenseRequest()
    {
        _domains = new StringCollection();
        _values = new LicenseValuesDictionary();
        _expiryDate = DateTime.MinValue;
        _expirySetAt = DateTime.MinValue;
    }

    public LicenseOptions GetOptions()
    {
        return _options;
    }
    public void SetOptions(LicenseOptions value)
    {
        _options = value;
    }
    public bool GetActivation()
    {
        // When activation is unset and no options are attached this returns true, since only -1
        // reads as false.
        if (_activation == 0 && _options != null) return _options.GetValidate();
        return (_activation == -1) ? false : true;
    }
    public void SetActivation(bool value)
    {
        _activation = value ? 1 : -1;
    }
    public DeployLX.Licensing.v3.LicenseFile GetLicenseFile()
    {
        return _licenseFile;
    }
    public void SetLicenseFile(DeployLX.Licensing.v3.LicenseFile value)
    {
        // Reference comparison: setting a second LicenseFile object, or null after one is set,
        // throws even before sealing.
        if (_sealed || (_licenseFile != null && ((object)_licenseFile != (object)value)))
        {
            throw new DeployLX.Licensing.v3.SecureLicenseException(StringDecoder.Decode("ᒮᓈᒻᓎᓊᓍᒸᓗᓕᓢᒹᓛᓘᓙᓎᓛᓝᓢ"), new object[] { StringDecoder.Decode("ᒵᓒᓌᓎᓗᓜᓎᒯᓒᓕᓎ") });
        }
        _licenseFile = value;
    }
    public bool GetOffline()
    {
        return _offline;
    }
    public void SetOffline(bool value)
    {
        if (_sealed)
        {
            throw new DeployLX.Licensing.v3.SecureLicenseException(StringDecoder.Decode("ᒮᓈᒻᓎᓊᓍᒸᓗᓕᓢᒹᓛᓘᓙᓎᓛᓝᓢ"), new object[] { StringDecoder.Decode("ᒸᓗᓕᓢᒬᓑᓎᓌᓔᒶᓊᓗᓞᓊᓕᒵᓒᓌᓎᓗᓜᓎᒯᓒᓕᓎ") });
        }
        _offline = value;
    }
    public string[] GetFeatures()
    {
        return _features;
    }
    public void SetFeatures(string[] value)
    {
        _features = value;
    }
    public bool GetShowNotice()
    {
        return _showNotice;
    }
    public void SetShowNotice(bool value)
    {
        _showNotice = value;
    }
    public bool GetAllowCopy()
    {
        return _allowCopy;
    }
    public void SetAllowCopy(bool value)
    {
        if (_sealed)
        {
            throw new DeployLX.Licensing.v3.SecureLicenseException(StringDecoder.Decode("ᒮᓈᒻᓎᓊᓍᒸᓗᓕᓢᒹᓛᓘᓙᓎᓛᓝᓢ"), new object[] { StringDecoder.Decode("ᒭᓎᓟᓎᓕᓘᓙᓎᓛᒶᓘᓍᓎ") });
        }
        _allowCopy = value;
    }

    public string[] GetDomains()
    {
        // The cached copy is handed to every caller as the same array. AddDomain clears it so the
        // next call rebuilds it from _domains.
        if (_domainArray != null) return _domainArray;
        _domainArray = new string[_domains.Count];
        _domains.CopyTo(_domainArray, 0);
        return _domainArray;
    }
    public DeployLX.Licensing.v3.LicenseValuesDictionary GetValues()
    {
        return _values;
    }
    public bool GetAllowTransfer()
    {
        return _allowTransfer;
    }
    public void SetAllowTransfer(bool value)
    {
        _allowTransfer = value;
    }
    public bool GetAllowGrace()
    {
        return _allowGrace;
    }
    public void SetAllowGrace(bool value)
    {
        _allowGrace = value;
    }
    public string GetLicenseKey()
    {
        return _licenseKey;
    }
    public void SetLicenseKey(string value)
    {
        if (_sealed || _licenseKey != null && _licenseKey != value)
        {
            throw new DeployLX.Licensing.v3.SecureLicenseException(StringDecoder.Decode("ᒮᓈᒻᓎᓊᓍᒸᓗᓕᓢᒹᓛᓘᓙᓎᓛᓝᓢ"), new object[] { StringDecoder.Decode("ᒮᓕᓎᓟᓊᓝᓒᓘᓗᒬᓘᓖᓖᓊᓗᓍ") });
        }
        _licenseKey = value;
    }
    public bool GetEvaluation()
    {
        return _evaluation;
    }
    public void SetEvaluation(bool value)
    {
        _evaluation = value;
    }

    public DateTime GetExpiryDate()
    {
        // MinValue marks no expiry and is returned unchanged.
        if (_expiryDate == DateTime.MinValue) return _expiryDate;
        // Adds the local time elapsed since SetExpiryDate. For example, a stored date read 2 hours
        // after it was set comes back as the stored date plus 2 hours.
        return _expiryDate + (DateTime.Now - _expirySetAt);
    }
    public void SetExpiryDate(DateTime value)
    {
        // ToUniversalTime treats values of unspecified kind as local time. After conversion, any
        // moment earlier than now throws, and the value is stored in UTC.
        value = value.ToUniversalTime();
        if (value < DateTime.UtcNow)
        {
            throw new DeployLX.Licensing.v3.SecureLicenseException(StringDecoder.Decode("ᒮᓈᒽᓎᓜᓝᒭᓊᓝᓎᒮᓊᓛᓕᓒᓎᓛᒽᓑᓊᓗᒼᓢᓜᓝᓎᓖ"));
        }
        _expiryDate = value;
        // The set time is recorded in local time to match DateTime.Now in GetExpiryDate.
        _expirySetAt = DateTime.Now;
    }

    public void AddDomain(string domain)
    {
        SecurityChecks.ThrowIfNull(domain, StringDecoder.Decode("ᓙᓊᓝᓑ"));
        // Clears the cached array so GetDomains includes this addition.
        _domainArray = null;
        _domains.Add(domain);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void Seal()
    {
        _sealed = true;
    }
}

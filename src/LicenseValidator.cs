/*
 * Opens a writable key under the local machine registry, reads an RSA-encrypted Base64 value from
 * it, and checks a start date against a 30-day trial. ReadLicenseKey returns null when the
 * constructor failed to open the key.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.Security.Cryptography;

internal class LicenseValidator
{
    #region <ctor>

    public LicenseValidator(string registryKeyPath)
    {
        m_RegistryKey = OpenRegistryKey(registryKeyPath);
    }
    #endregion

    #region <Public interface>
    public RegistryKey OpenRegistryKey(string registryKeyPath)
    {
        char[] sep = new char[] { '\\' };
        string[] ssubKeys = registryKeyPath.Split(sep);

        // The first path segment is skipped, so for "HKEY_LOCAL_MACHINE\Software\App" only
        // "Software" and then "App" are opened.
        m_RegistryKey = Registry.LocalMachine;

        for(int i = 1; i < ssubKeys.Length; i++)
        {
            m_RegistryKey = m_RegistryKey.OpenSubKey(ssubKeys[i], true);
            if(m_RegistryKey == null)
                break;
        }

        return m_RegistryKey;
    }

    // Returns the decrypted value stored in the registry key.
    public string ReadLicenseKey()
    {
        if(m_RegistryKey == null)
            return null;

        RSACryptoServiceProvider cryptoServiceProvider = new RSACryptoServiceProvider();
        cryptoServiceProvider.FromXmlString("RSA_KEY_XML_PLACEHOLDER");

        try
        {
            object strPublicKeyCrypt = m_RegistryKey.GetValue("GUID");
            byte[] bPublicKeyCrtypt = Convert.FromBase64String(strPublicKeyCrypt as string);
            // Decrypt with false uses PKCS#1 v1.5 padding. A missing value, bad Base64 or failed
            // decryption yields null.
            return Encoding.ASCII.GetString(cryptoServiceProvider.Decrypt(bPublicKeyCrtypt, false));
        }
        catch
        {
            return null;
        }
    }

    // Checks whether the trial is expired. Returns true if trial is expired
    public bool IsTrialExpired(string dateString , out int daysRemaining)
    {
        daysRemaining = 0;

        try 
        { 
            System.DateTime dtNew = System.DateTime.Now;
            System.DateTime dtOld = System.DateTime.Parse(dateString);

            daysRemaining = 0;
            System.TimeSpan ts = dtNew.Subtract(dtOld);
            int nDays = ts.Days;

            // Example: a date 10 days ago gives 20 days remaining and false.
            if(nDays>=30)
                return true;
            
            daysRemaining = 30-nDays;

            // Reached only by a date at least a whole day in the future, which counts as expired.
            if(daysRemaining > 30)
                return true;
        }
        catch
        {
            return true;
        }

        return false;
    }

    #endregion

    #region <Private members>
    private RegistryKey m_RegistryKey;
    #endregion
}

/*
 * Holds the serial number settings for a license or other owner: an optional prefix, the serial
 * itself, a seed range and step, a character set, up to eight flag names and an algorithm number.
 * Each setter first checks editability through Throw. It stores the value only when it differs,
 * then raises Changed with the property name. LoadFromXml resets the state and refills it from
 * attributes of the current element. MakeReadOnly locks only objects that have no license owner.
 */
using System;
using System.Xml;

namespace DeployLX.Licensing.v3 {
 [Serializable()]
 internal sealed partial class SerialNumberInfo : IChangeNotifier {

  /// <summary>
  /// Only consulted when no SecureLicense owns this object.
  /// </summary>
  private bool _isReadOnly = false;
  private ChangedEventHandler _changed;
  private object _owner;
  /// <summary>
  /// Null when the owner is not a SecureLicense; editing rules then fall back to the local
  /// read-only flag.
  /// </summary>
  private SecureLicense _license;
  private string _prefix;
  private string _serialNumber;
  private bool _serialExternal;
  private int _minSeed;
  private int _maxSeed = MaximumPossibleSeed;
  private int _step = 1;
  private string _characterSet;
  private StringCollection _flagNames;
  private void OnChanged(string eventName) {
      if (_changed != null) {
          CollectionChangeArgs e = new CollectionChangeArgs(eventName, this);
          _changed(this, e);
      }
  }

  private void OnChanged(CollectionChangeArgs e) {
      if (_changed != null) {
          _changed(this, e);
      }
  }

  public SerialNumberInfo(object owner) {
      this._algorithm = 5;
      this._flagNames = new StringCollection();
      _owner = owner;
      _license = owner as SecureLicense;
      // Every later change to the flag names goes through _FlagNames_Updated, which enforces the
      // flag limit and forwards the change.
      _flagNames.CollectionChanged += new ChangeHandler(_FlagNames_Updated);
  }
  private void _FlagNames_Updated(object sender, ItemChangedEventArgs e) {
      // A count above 8 throws; otherwise listeners get the changed element and action under the
      // name FlagNames.
      if (_flagNames.Count > 8) {
          throw new SecureLicenseException(Strings.FlagCountExceeded);
      }
      OnChanged(new CollectionChangeArgs("FlagNames", this, e.Element, e.Action));
  }
  public object GetOwner() {
   return _owner;
  }
  public SecureLicense GetLicense() {
      return _license;
  }
  public string GetPrefix() {
   return _prefix;
  }
  public void SetPrefix(string value) {
       Throw();
       if (_prefix != value) {
        _prefix = value;
        OnChanged("Prefix");
       }
  }
  public string GetSerialNumber() {
   return _serialNumber;
  }
  public void SetSerialNumber(string value) {
       // For a license that is not being created, the value is stored as given after the
       // editability check. With no license, or during creation, it is checked against the prefix
       // instead, and no editability check runs.
       if (_license != null && !_license.IsCreation) {
           Throw();
           if (_serialNumber != value) {
               _serialNumber = value;
               OnChanged("SerialNumber");
           }
       } else if (value != _serialNumber) {
        // Example: with prefix "AB", setting "AB" or an empty string clears the serial, "AB-123"
        // is kept and "XY-1" throws.
        if (value == _prefix || value == null || value.Length == 0) {
         _serialNumber = null;
        } else if (_prefix == null || value.StartsWith(_prefix)) {
         _serialNumber = value;
        } else {
            throw new SecureLicenseException(Strings.SerialDoesntMatchPrefix, _prefix);
        }
        OnChanged("SerialNumber");
        // A serial set here is no longer external; this is cleared after listeners run, so they
        // still see the previous flag.
        _serialExternal = false;
       }
  }
  public bool IsSerialExternal() {
   return _serialExternal;
  }
  public void SetSerialExternal(bool value) {
       if (_license != null && !_license.IsCreation) {
           Throw();
       }
       if (_serialExternal != value) {
           _serialExternal = value;
           OnChanged("SerialExternal");
       }
  }

  public int GetMinSeed() {
   return _minSeed;
  }
  public void SetMinSeed(int value) {
       Throw();
       if (_minSeed != value) {
           _minSeed = value;
           OnChanged("MinSeed");
       }
  }

  public int GetMaxSeed() {
      return _maxSeed;
  }
  public void SetMaxSeed(int value) {
          Throw();
          SecurityChecks.ThrowIfGreater(value, MaximumPossibleSeed, "MaxSeed");
          if (_maxSeed != value) {
              _maxSeed = value;
              OnChanged("MaxSeed");
          }
  }

  public int GetStep() {
      return _step;
  }
  public void SetStep(int value) {
          Throw();
          if (_step != value) {
              _step = value;
              OnChanged("Step");
          }
  }

  public string GetCharacterSet() {
       if (_characterSet != null) {
           return _characterSet;
       } else {
           return "BCDFGHJKLMNPQRSTVWXZ0123456789bcdfghjkmnpqrstvwxz";
       }
  }
  public void SetCharacterSet(string value) {
       Throw();
       // Empty input is treated like null, so the getter falls back to the built-in set.
       if (value != null && value.Length == 0) {
           value = null;
       }
       if (_characterSet != value) {
           // The built-in set is stored as null, so only a custom set is validated and saved.
           if (value == "BCDFGHJKLMNPQRSTVWXZ0123456789bcdfghjkmnpqrstvwxz") {
               value = null;
           }
           if (value != null) {
               // Each character must be a digit or an upper-case letter and occur once; for "ABA"
               // the inner loop finds the second A and throws.
               for (int i = 0; i < value.Length; i++) {
                   char ch = value[i];
                   if (!Char.IsDigit(ch) && !Char.IsLetter(ch)) {
                       throw new SecureLicenseException(Strings.CharacterSetMustContainValues);
                   }
                   if (Char.IsLetter(ch) && !Char.IsUpper(ch)) {
                       throw new SecureLicenseException(Strings.CharacterSetMustContainValues);
                   }
                   for (int j = 0; j < value.Length; j++) {
                       if (j != i && value[j] == ch) {
                           throw new SecureLicenseException(Strings.CharacterSetMustContainValues);
                       }
                   }
               }
           }
           _characterSet = value;
           OnChanged("CharacterSet");
       }
  }

  public StringCollection GetFlagNames() {
   return _flagNames;
  }
  void IChangeNotifier.MakeReadOnly() {
   _isReadOnly = true;
  }
  /// <summary>
  /// With a license owner the license decides editability; otherwise only MakeReadOnly blocks
  /// changes.
  /// </summary>
  private void Throw() {
   if (_license != null) {
    _license.ThrowIfNotEditable();
   } else if (_isReadOnly) {
    throw new SecureLicenseException(Strings.CannotModifyReadOnlyObject);
   }
  }
  internal bool LoadFromXml(XmlReader reader) {
   // Reset runs the editability check, so loading into a locked object throws before anything is
   // read.
   Reset();
   _serialNumber = reader.GetAttribute("Serial");
   _serialExternal = reader.GetAttribute("SerialExternal") == "True";
   _prefix = reader.GetAttribute("Prefix");
   _characterSet = reader.GetAttribute("CharacterSet");
   string val;
   // Attributes are read as Flag0 to Flag7, stopping at the first missing index, so flags after a
   // gap are not loaded.
   for (int i = 0; i < 8; i++) {
    val = reader.GetAttribute("Flag" + i.ToString());
    if (val == null) {
     break;
    }
    _flagNames.Add(val);
   }
   val = reader.GetAttribute("Step");
   if (val != null) {
    _step = ValueConverter.ParseInt32(val);
   }
   val = reader.GetAttribute("Min");
   if (val != null) {
    _minSeed = ValueConverter.ParseInt32(val);
   }
   // On a failed range check the method returns false, leaving the fields already read in place.
   if (_minSeed < 0) {
    return false;
   }
   val = reader.GetAttribute("Max");
   if (val != null) {
    _maxSeed = ValueConverter.ParseInt32(val);
   }
   if (_maxSeed > MaximumPossibleSeed) {
    return false;
   }
   val = reader.GetAttribute("Algorithm");
   if (val != null) {
    _algorithm = ValueConverter.ParseInt32(val);
   } else {
    // An element without Algorithm gets 0, not the constructor's 5.
    _algorithm = 0;
   }
   // Moves the reader past this element so the caller continues at the next node.
   reader.Skip();
   return true;
  }
  internal void Reset() {
   this.Throw();
   _serialNumber = null;
 _prefix = null;
   _flagNames.Clear();
   _step = 1;
   _minSeed = 0;
   _maxSeed = MaximumPossibleSeed;
  }
  event ChangedEventHandler IChangeNotifier.Changed {
      add {
          // Locking keeps concurrent subscribe and unsubscribe calls from losing a handler.
          lock (this) {
              _changed += value;
          }
      }
      remove {
          lock (this) {
              _changed -= value;
          }
      }
  }
  public const int MaximumPossibleSeed = 16777215;
 }
}

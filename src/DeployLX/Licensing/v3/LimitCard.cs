/*
 * Defines license limits: a trial limit that holds the settings of a trial form, an upgrade limit
 * that accepts a serial number only inside a seed range, a use limit that counts uses, and a
 * version limit that checks the licensed assembly's version against a range. Each limit's setters
 * call CheckReadOnly and raise FireChanged only when the value really changes. ReadFromXml and
 * WriteToXml store each setting as an attribute of the limit's element. UseLimit keeps its count
 * in a UsageTracker. One tracker is shared through License.Extended by every UseLimit with the
 * same Id, and it records each use as a persistent value of the limit.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml;
using DeployLX.Licensing.v3;

namespace DeployLX.Licensing.v3
{
    /// <summary>
    /// Trial rule that is also purchasable. It only stores the text, links, resources and display
    /// switches for the trial form, and supplies the built-in TrialFormPanel when no custom form is
    /// set.
    /// </summary>
    [Serializable]
    internal class TrialLimit : SuperFormLimit, IPurchasable
    {
        private string _terms;
        private string _purchaseUrl;
        private string _infoResource;
        private bool _showOnce;
        private string _bitmapResource;
        private string _logoResource;
        private bool _showRegisterIfAvailable;
        private int _continueDelay;
        private bool _hideExtendButton;
        private bool _dontShowIfFormAlreadyShown;

        /// <summary>
        /// A new trial limit always shows its form, shows it once, offers registration when
        /// available and stays hidden if another form was already shown. ReadFromXml restores these
        /// same defaults when their attributes are missing.
        /// </summary>
        public TrialLimit()
        {
            this._shouldShowForm = FormDisplayMode.Always;
            this._showOnce = true;
            this._showRegisterIfAvailable = true;
            this._dontShowIfFormAlreadyShown = true;
        }

        public string GetTerms()
        {
            return this._terms;
        }

        public void SetTerms(string value)
        {
            // CheckReadOnly runs before the compare, so a read-only limit rejects even an
            // assignment of the current value.
            base.CheckReadOnly();
            if (this._terms != value)
            {
                this._terms = value;
                base.FireChanged("Terms");
            }
        }

        public string PurchaseUrl
        {
            get
            {
                return this._purchaseUrl;
            }
            set
            {
                base.CheckReadOnly();
                if (this._purchaseUrl != value)
                {
                    // The URI is validated before it is stored, so a value that fails validation
                    // leaves the old one in place and raises no Changed event.
                    BrowserLauncher.ValidateUri(value, true);
                    this._purchaseUrl = value;
                    base.FireChanged("PurchaseUrl");
                }
            }
        }

        public string GetInfoResource()
        {
            return this._infoResource;
        }

        public void SetInfoResource(string value)
        {
            base.CheckReadOnly();
            if (this._infoResource != value)
            {
                // Resource strings are checked with the same URI validation as PurchaseUrl before
                // they are kept.
                BrowserLauncher.ValidateUri(value, true);
                this._infoResource = value;
                base.FireChanged("InfoResource");
            }
        }

        public FormDisplayMode GetShouldShowForm()
        {
            return this._shouldShowForm;
        }

        public bool GetShowOnce()
        {
            return this._showOnce;
        }

        public void SetShowOnce(bool value)
        {
            base.CheckReadOnly();
            if (this._showOnce != value)
            {
                this._showOnce = value;
                base.FireChanged("ShowOnce");
            }
        }

        public string GetBitmapResource()
        {
            return this._bitmapResource;
        }

        public void SetBitmapResource(string value)
        {
            base.CheckReadOnly();
            if (this._bitmapResource != value)
            {
                BrowserLauncher.ValidateUri(value, true);
                this._bitmapResource = value;
                base.FireChanged("BitmapResource");
            }
        }

        public string GetLogoResource()
        {
            return this._logoResource;
        }

        public void SetLogoResource(string value)
        {
            base.CheckReadOnly();
            if (this._logoResource != value)
            {
                BrowserLauncher.ValidateUri(value, true);
                this._logoResource = value;
                base.FireChanged("LogoResource");
            }
        }

        public bool GetShowRegisterIfAvailable()
        {
            return this._showRegisterIfAvailable;
        }

        public void SetShowRegisterIfAvailable(bool value)
        {
            base.CheckReadOnly();
            if (this._showRegisterIfAvailable != value)
            {
                this._showRegisterIfAvailable = value;
                base.FireChanged("ShowRegisterIfAvailable");
            }
        }

        public int GetContinueDelay()
        {
            return this._continueDelay;
        }

        public void SetContinueDelay(int value)
        {
            base.CheckReadOnly();
            // Negative delays are rejected before the compare, so -1 throws even if it matched the
            // stored value; 0 is allowed and is also what ReadFromXml uses when the attribute is
            // missing.
            SecurityChecks.ThrowIfLess(value, 0, "ContinueDelay");
            if (this._continueDelay != value)
            {
                this._continueDelay = value;
                base.FireChanged("ContinueDelay");
            }
        }

        public bool GetHideExtendButton()
        {
            return this._hideExtendButton;
        }

        public void SetHideExtendButton(bool value)
        {
            base.CheckReadOnly();
            if (this._hideExtendButton != value)
            {
                this._hideExtendButton = value;
                base.FireChanged("HideExtendButton");
            }
        }

        public override string Description
        {
            get
            {
                return LocalizedText.Format("A limit that allows for trial use of your software for a set period of time.", new object[0x0]);
            }
        }

        public override string Name
        {
            get
            {
                return "Trial";
            }
        }

        public bool GetDontShowIfFormAlreadyShown()
        {
            return this._dontShowIfFormAlreadyShown;
        }

        public void SetDontShowIfFormAlreadyShown(bool value)
        {
            base.CheckReadOnly();
            if (this._dontShowIfFormAlreadyShown != value)
            {
                this._dontShowIfFormAlreadyShown = value;
                base.FireChanged("DontShowIfFormAlreadyShown");
            }
        }

        public override bool IsGui
        {
            get
            {
                // Always true: this limit needs a user interface to show its trial form.
                return true;
            }
        }

        /// <summary>
        /// Every field is overwritten on each read, so values from an earlier load never survive.
        /// Links and resources are HTML-decoded, but Terms is read as it stands.
        /// </summary>
        protected override bool ReadFromXml(XmlReader reader)
        {
            this._terms = reader.GetAttribute("Terms");
            this._purchaseUrl = ValueConverter.HtmlDecodeText(reader.GetAttribute("PurchaseUrl"));
            this._infoResource = ValueConverter.HtmlDecodeText(reader.GetAttribute("InfoResource"));
            this._bitmapResource = ValueConverter.HtmlDecodeText(reader.GetAttribute("BitmapResource"));
            this._logoResource = ValueConverter.HtmlDecodeText(reader.GetAttribute("LogoResource"));
            string attribute = reader.GetAttribute("ShouldShowForm");
            if (attribute != null)
            {
                // The attribute holds the enum's integer value; a missing attribute falls back to
                // Always, as in the constructor.
                this._shouldShowForm = (FormDisplayMode)ValueConverter.ParseInt32(attribute);
            }
            else
            {
                this._shouldShowForm = FormDisplayMode.Always;
            }
            // Switches that default to true use != "false", so a missing attribute or any text
            // other than exactly "false" (such as "False" or "0") gives true. HideExtendButton
            // defaults to false and needs exactly "true".
            this._showOnce = reader.GetAttribute("ShowOnce") != "false";
            this._hideExtendButton = reader.GetAttribute("HideExtendButton") == "true";
            this._dontShowIfFormAlreadyShown = reader.GetAttribute("DontShowIfFormAlreadyShown") != "false";
            this._showRegisterIfAvailable = reader.GetAttribute("ShowRegisterIfAvailable") != "false";
            attribute = reader.GetAttribute("ContinueDelay");
            if (attribute != null)
            {
                this._continueDelay = ValueConverter.ParseInt32(attribute);
            }
            else
            {
                this._continueDelay = 0;
            }
            // The attributes are taken from the current element before the base class reads it.
            // ReadLimits runs only when the base read succeeds, and its result becomes this
            // method's result.
            if (!base.ReadFromXml(reader))
            {
                return false;
            }
            return this.ReadLimits(reader);
        }

        protected internal override LicensePanelBase CreatePanel(string pageId, LicenseContext context)
        {
            // The built-in panel is used only for the "Main" page when no CustomForm is set. Any
            // other page, or a custom form, goes to the base class.
            if ((this.CustomForm == null) && (pageId == "Main"))
            {
                return new TrialFormPanel(this);
            }
            return base.CreatePanel(pageId, context);
        }
    }

    /// <summary>
    /// Rule tied to an upgrade serial number. Validation decodes the serial through the context,
    /// checks it against the seed range in SerialNumberInfo and, outside design mode, stores it as
    /// a persistent value.
    /// </summary>
    [Serializable]
    internal class UpgradeLimit : Limit
    {
        private string _serialNumberMask;
        private SerialNumberInfo _serialNumberInfo;
        /// <summary>
        /// Written as an attribute only when true, and read back as true only from exactly "true".
        /// </summary>
        private bool _originalUsedExtensions;

        public UpgradeLimit()
        {
            // Changes made inside SerialNumberInfo are forwarded through BubbleChanged, so editing the serial
            // settings is reported like a change to this limit.
            this._serialNumberInfo = new SerialNumberInfo(null);
            ((IChangeNotifier)this._serialNumberInfo).Changed += new ChangedEventHandler(this.OnSerialNumberInfoChanged);
        }

        private void OnSerialNumberInfoChanged(object sender, CollectionChangeArgs e)
        {
            this.BubbleChanged(e);
        }

        public override string Description
        {
            get
            {
                return LocalizedText.Format("The upgrade limit allows for an evaluation use of the software until an upgrade is made by the customer.", new object[0x0]);
            }
        }

        public override string Name
        {
            get
            {
                return "Upgrade";
            }
        }

        public string GetSerialNumberMask()
        {
            return this._serialNumberMask;
        }

        public void SetSerialNumberMask(string value)
        {
            base.CheckReadOnly();
            if (this._serialNumberMask != value)
            {
                this._serialNumberMask = value;
                base.FireChanged("SerialNumberMask");
            }
        }

        public string GetSerialNumber()
        {
            return this._serialNumberInfo.GetSerialNumber();
        }

        public void SetSerialNumber(string value)
        {
            // Goes straight to SerialNumberInfo; the change reaches listeners of this limit
            // through OnSerialNumberInfoChanged.
            this._serialNumberInfo.SetSerialNumber(value);
        }

        public SerialNumberInfo GetSerialNumberInfo()
        {
            return this._serialNumberInfo;
        }

        public bool GetOriginalUsedExtensions()
        {
            return this._originalUsedExtensions;
        }

        public void SetOriginalUsedExtensions(bool value)
        {
            base.CheckReadOnly();
            if (this._originalUsedExtensions != value)
            {
                this._originalUsedExtensions = value;
                base.FireChanged("OriginalUsedExtensions");
            }
        }

        public override string SummaryText
        {
            get
            {
                // The summary comes wholly from SerialNumberInfo, so it reflects the mask and seed
                // settings held there.
                return this.GetSerialNumberInfo().GetSummary();
            }
        }

        private ValidationResult _GetError(LicenseContext context, string serialNumber)
        {
            int num;
            byte[] buffer;
            // DecodeSerialNumber yields the number in num; a serial that cannot be decoded fails
            // before the range check is reached.
            if (!context.DecodeSerialNumber(serialNumber, this._serialNumberInfo, out num, out buffer))
            {
                return context.ReportError("SerialNumber {0} is not a valid upgrade serial number.", this, new object[] { serialNumber });
            }
            // The decoded number must lie between GetMinSeed() and GetMaxSeed(), inclusive, and be a whole number of
            // steps of GetStep() above the minimum. With 100, 200 and step 10, 130 passes, but 135
            // and 210 are rejected with the same message.
            if (((num < this._serialNumberInfo.GetMinSeed()) || (num > this._serialNumberInfo.GetMaxSeed())) || (((num - this._serialNumberInfo.GetMinSeed()) % this._serialNumberInfo.GetStep()) != 0))
            {
                return context.ReportError("SerialNumber {0} is not a valid upgrade serial number.", this, new object[] { serialNumber });
            }
            // The serial is kept only outside design mode. Its key joins
            // "SerialNumberInfo" with the license file id, and it passes 3.
            if (!context.IsDesignMode())
            {
                this.SetPersistentValue("SerialNumberInfo" + License.LicenseFile.Id, serialNumber, 3);
            }
            return ValidationResult.Valid;
        }

        public override ValidationResult Validate(LicenseContext context)
        {
            // The serial check runs first, and the base validation runs only if it succeeds;
            // otherwise the serial error is returned unchanged.
            ValidationResult result = this._GetError(context, this.GetSerialNumber());
            return Limit.IsSuccess(result) ? base.Validate(context) : result;
        }

        protected override bool ReadFromXml(XmlReader reader)
        {
            // Reset is called before anything is read, so the nested SerialNumberInfo does not carry
            // over data from an earlier read.
            this._serialNumberInfo.Reset();
            this._serialNumberMask = reader.GetAttribute("SerialNumberMask");
            // The mask is read with no decoding, matching WriteToXml, which writes it as it
            // stands.
            this._originalUsedExtensions = reader.GetAttribute("OriginalUsedExtensions") == "true";
            if (reader.IsEmptyElement)
            {
                // A self-closing element has no children: the reader is moved past it and the
                // nested info keeps the values Reset gave it.
                reader.Read();
                return true;
            }
            reader.Read();
            // Child elements are read one at a time. A SerialNumberInfo child is handed to LoadFromXml, and
            // any other child is skipped whole. The first node that is not a start element is
            // taken as this element's end tag; it is consumed and the loop stops.
            while (!reader.EOF)
            {
                if (reader.IsStartElement())
                {
                    string strA = reader.Name;
                    if ((strA != null) && (strA == "SerialNumberInfo"))
                    {
                        if (!this._serialNumberInfo.LoadFromXml(reader))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        reader.Skip();
                    }
                    continue;
                }
                reader.Read();
                break;
            }
            return true;
        }

        protected override bool WriteToXml(XmlWriter writer, LicenseSigner signing)
        {
            // Attributes are written before SerialNumberInfo writes anything, since XmlWriter
            // accepts attributes only before any child content of the element.
            if (this._serialNumberMask != null)
            {
                writer.WriteAttributeString("SerialNumberMask", this._serialNumberMask);
            }
            if (this._originalUsedExtensions)
            {
                writer.WriteAttributeString("OriginalUsedExtensions", "true");
            }
            this._serialNumberInfo.WriteToXml(writer, signing);
            return true;
        }
    }

    /// <summary>
    /// Rule that limits how many times the product may be used. The count is held in a UsageTracker
    /// that is shared through License.Extended.
    /// </summary>
    [Serializable]
    internal class UseLimit : ExtendableLimit
    {
        /// <summary>
        /// Not serialized: after deserialization the field is null, and GetUsageTracker rebuilds it
        /// or finds it again in License.Extended.
        /// </summary>
        [NonSerialized]
        private UsageTracker _usageTracker;
        private bool _autoUseOnValidate;
        /// <summary>
        /// When true, Granted counts a use only on its first call in a session; see the GuidUse
        /// marker in Granted.
        /// </summary>
        private bool _autoUseOncePerSession;
        /// <summary>
        /// Stored and exposed through its getter and setter; it is neither read from nor written to
        /// XML here.
        /// </summary>
        private bool _allowUseRemove;
        /// <summary>
        /// Uses already counted when the license was issued, read from the UseObject child.
        /// </summary>
        private int _initialUseCount;

        public UseLimit()
        {
            // New limits count Software uses and count a use automatically on Granted; ReadFromXml
            // requires UseLimitType and overwrites these values.
            this._useLimitType = UseLimitType.Software;
            this._autoUseOnValidate = true;
        }

        public override string Description
        {
            get
            {
                return LocalizedText.Format("The use limit allows you to limit the use of your product to a certain number of uses.", new object[0]);
            }
        }

        public override string Name
        {
            get
            {
                return "Use";
            }
        }

        public UseLimitType GetUseLimitType()
        {
            return this._useLimitType;
        }

        public int GetExtendableValue()
        {
            return base.ExtendableValue;
        }

        public void SetExtendableValue(int value)
        {
            base.CheckReadOnly();
            // At least one use must be allowed. For example 0 throws ArgumentOutOfRangeException
            // under the name NumberOfAllowedUses, which is also the name passed to FireChanged.
            if (value < 1)
            {
                throw new ArgumentOutOfRangeException("NumberOfAllowedUses", value, LocalizedText.Format("{0} must be greater than zero.", new object[] { "NumberOfAllowedUses", 1 }));
            }
            if (base.ExtendableValue != value)
            {
                base.ExtendableValue = value;
                base.FireChanged("NumberOfAllowedUses");
            }
        }

        public bool GetAutoUseOnValidate()
        {
            return this._autoUseOnValidate;
        }

        public void SetAutoUseOnValidate(bool value)
        {
            base.CheckReadOnly();
            if (this._autoUseOnValidate != value)
            {
                this._autoUseOnValidate = value;
                base.FireChanged("AutoUseOnValidate");
            }
        }

        public bool GetAutoUseOncePerSession()
        {
            return this._autoUseOncePerSession;
        }

        public void SetAutoUseOncePerSession(bool value)
        {
            base.CheckReadOnly();
            if (this._autoUseOncePerSession != value)
            {
                this._autoUseOncePerSession = value;
                base.FireChanged("AutoUseOncePerSession");
            }
        }

        public bool GetAllowUseRemove()
        {
            return this._allowUseRemove;
        }

        public void SetAllowUseRemove(bool value)
        {
            base.CheckReadOnly();
            if (this._allowUseRemove != value)
            {
                this._allowUseRemove = value;
                base.FireChanged("AllowUseRemove");
            }
        }

        public override string SummaryText
        {
            get
            {
                // The enum is formatted by name; with 5 allowed Software uses this gives "5 Uses
                // for Software".
                return string.Format(CultureInfo.CurrentCulture, "{0} Uses for {1}", new object[] { this.GetExtendableValue(), this._useLimitType });
            }
        }

        /// <summary>
        /// The uses counted before this process: the larger of the count kept as a persistent
        /// value and the count the license was issued with.
        /// </summary>
        internal int GetInitialUseCount()
        {
            // Example: a license issued with 2 uses whose kept count is 5 starts at 5, and one
            // that has nothing kept starts at 2. The kept value must be a boxed int for the cast.
            object kept = this.GetPersistentValue("Uses", null, 3);
            return kept == null ? this._initialUseCount : Math.Max(this._initialUseCount, (int)kept);
        }

        /// <summary>
        /// Reads the UseObject child: its Uses attribute is the count the license was issued
        /// with. A child without it rejects the limit.
        /// </summary>
        private bool ReadUseObject(XmlReader reader)
        {
            string uses = reader.GetAttribute("Uses");
            if (uses == null)
            {
                return false;
            }
            this._initialUseCount = ValueConverter.ParseInt32(uses);
            // Skip moves past the whole UseObject element, so the read loop continues at the next
            // sibling.
            reader.Skip();
            return true;
        }

        public UsageTracker GetUsageTracker()
        {
            if (this._usageTracker == null)
            {
                // The tracker is stored in License.Extended under Id plus "useobj", so every UseLimit
                // with the same Id shares one use count.
                this._usageTracker = License.Extended[base.Id + "useobj"] as UsageTracker;
                if (this._usageTracker == null)
                {
                    this._usageTracker = new UsageTracker(this);
                    // The first UseLimit with this Id creates the tracker, and the tracker starts
                    // from that limit's initial use count.
                    License.Extended[base.Id + "useobj"] = this._usageTracker;
                }
                else
                {
                    // A tracker found in License.Extended is rebound to this instance, so
                    // IsAmountReached(-1) compares against this limit's allowed number.
                    this._usageTracker.SetLimit(this);
                }
            }
            return this._usageTracker;
        }

        protected override bool ReadFromXml(XmlReader reader)
        {
            // The base class reads its attributes first; a false result stops the read before any
            // UseLimit data is taken.
            if (!base.ReadFromXml(reader))
            {
                return false;
            }
            string attribute = reader.GetAttribute("UseLimitType");
            if (attribute == null)
            {
                // UseLimitType has no default when read: an element without it rejects the whole
                // limit.
                return false;
            }
            this._useLimitType = (UseLimitType)ValueConverter.ParseInt32(attribute);
            this._autoUseOnValidate = reader.GetAttribute("AutoUseOnValidate") != "false";
            this._autoUseOncePerSession = reader.GetAttribute("AutoUseOncePerSession") == "true";
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return true;
            }
            reader.Read();
            while (!reader.EOF)
            {
                if (reader.IsStartElement())
                {
                    string strA = reader.Name;
                    if (strA != null)
                    {
                        // Each Server child must carry a Domain attribute, which is HTML-decoded
                        // and appended to Servers; Read moves past that child's start tag.
                        if (strA == "Server")
                        {
                            attribute = reader.GetAttribute("Domain");
                            if (attribute == null)
                            {
                                return false;
                            }
                            base.Servers.Add(ValueConverter.HtmlDecodeText(attribute));
                            reader.Read();
                            continue;
                        }
                        // A UseObject child without Uses makes ReadUseObject return false, and
                        // that rejects the limit; on success the reader is already past the child.
                        if (strA == "UseObject")
                        {
                            if (this.ReadUseObject(reader))
                            {
                                continue;
                            }
                            return false;
                        }
                    }
                    // Unknown children are skipped whole, and the first node that is not a start
                    // element ends the loop as this element's end tag.
                    reader.Skip();
                    continue;
                }
                reader.Read();
                break;
            }
            return true;
        }

        protected override bool WriteToXml(XmlWriter writer, LicenseSigner signing)
        {
            if (!base.WriteToXml(writer, signing))
            {
                return false;
            }
            XmlWriter writer2 = writer;
            string localName = "UseLimitType";
            int num = (int)this._useLimitType;
            // The enum is written as its integer value, which is the form ReadFromXml parses back
            // with ParseInt32.
            writer2.WriteAttributeString(localName, num.ToString());
            // Booleans are written only when they differ from their read default, so ReadFromXml
            // gets the same value back from a missing attribute.
            if (!this._autoUseOnValidate)
            {
                writer.WriteAttributeString("AutoUseOnValidate", "false");
            }
            if (this._autoUseOncePerSession)
            {
                writer.WriteAttributeString("AutoUseOncePerSession", "true");
            }
            foreach (string str in base.Servers)
            {
                writer.WriteStartElement("Server");
                // Domains are HTML-encoded, the inverse of the decoding in ReadFromXml.
                writer.WriteAttributeString("Domain", ValueConverter.HtmlEncodeText(str));
                writer.WriteEndElement();
            }
            return true;
        }

        public override ValidationResult Validate(LicenseContext context)
        {
            SecurityChecks.ThrowIfNull(context, "context");
            // Called for its side effect of filling _usageTracker, which the next line uses
            // directly.
            this.GetUsageTracker();
            // The limit fails only when the count is reached and then either AttemptExtension returns
            // false or the count is still reached after that call. The second IsAmountReached
            // check sees any change e made to the count or the allowed number.
            if (this._usageTracker.IsAmountReached(-1) && (!this.AttemptExtension(context) || this._usageTracker.IsAmountReached(-1)))
            {
                return context.ReportError("Validation of {0} failed.", this, new object[0]);
            }
            return base.Validate(context);
        }

        public override ValidationResult Granted(LicenseContext context)
        {
            SecurityChecks.ThrowIfNull(context, "context");
            this.GetUsageTracker();
            // As in Validate, the count is checked again after AttemptExtension returns true.
            if (this._usageTracker.IsAmountReached(-1) && (!this.AttemptExtension(context) || this._usageTracker.IsAmountReached(-1)))
            {
                return context.ReportError("Validation of {0} failed.", this, new object[0]);
            }
            if (this._autoUseOnValidate)
            {
                // With AutoUseOncePerSession set, a use is recorded only the first time in a
                // session. The marker under GetStateKey() plus "GuidUse" is what tells later calls that the
                // use has already been counted.
                if (!this._autoUseOncePerSession || (License.Extended[base.GetStateKey() + "GuidUse"] == null))
                {
                    // When the count is already at the limit CountUse returns false, and the grant
                    // then fails unless AttemptExtension succeeds; in that case no use is counted
                    // on this call.
                    if (!this._usageTracker.CountUse() && !this.AttemptExtension(context))
                    {
                        return context.ReportError("Validation of {0} failed.", this, new object[0]);
                    }
                }
                // The marker is set on every auto-use grant, including calls that did not count.
                License.Extended[base.GetStateKey() + "GuidUse"] = this;
            }
            return base.Granted(context);
        }

        public override PeekResult Peek(LicenseContext context)
        {
            this.GetUsageTracker();
            if (!this._usageTracker.IsAmountReached(-1))
            {
                return PeekResult.Invalid;
            }
            if (!this.UseExtensionForm || !this.CanExtend)
            {
                return PeekResult.Granted;
            }
            return PeekResult.Warning;
        }

        protected internal override int GetCurrentValue()
        {
            // The current value is the shared tracker's count, so every UseLimit with the same Id
            // reports the same number.
            return this.GetUsageTracker().GetUseCount();
        }

        protected override bool CheckLimitReached(int maxAmount)
        {
            // maxAmount goes to IsAmountReached, where -1 means this limit's allowed number.
            if (this.GetUsageTracker().IsAmountReached(maxAmount))
            {
                return true;
            }
            return false;
        }

        public override string GetUseDescription(LicenseContext context)
        {
            this.GetCurrentValue();
            int minExtendableValue = base.MinExtendableValue;
            int extendableValue = base.ExtendableValue;
            // Example: 10 allowed, 3 counted and a minimum of 0 give "7 uses remain of 10." When
            // the count is above the allowed number, Math.Max keeps the remaining figure at 0.
            return LocalizedText.Format("{0} uses remain of {1}.", new object[] { Math.Max(0, extendableValue - this.GetUsageTracker().GetUseCount()), extendableValue - minExtendableValue });
        }
    }
}

/// <summary>
/// Holds the use count for one Id. It is created by UseLimit.GetUsageTracker and kept in
/// License.Extended, so every UseLimit with that Id shares it.
/// </summary>
internal sealed class UsageTracker
{
    private EventHandler _changed;
    private UseLimit _limit;
    private int _useCount;

    /// <summary>
    /// Synchronized locks the tracker instance, so handlers are added and removed one at a time.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddChangedHandler(EventHandler handler)
    {
        this._changed += handler;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void RemoveChangedHandler(EventHandler handler)
    {
        this._changed -= handler;
    }

    private void OnChanged(EventArgs e)
    {
        if (this._changed != null)
        {
            this._changed(this, e);
        }
    }

    /// <summary>
    /// The count starts from the limit's initial count: the larger of the kept value and the count
    /// issued in the license.
    /// </summary>
    internal UsageTracker(UseLimit limit)
    {
        this._limit = limit;
        this._useCount = limit.GetInitialUseCount();
    }

    public UseLimit GetLimit()
    {
        return this._limit;
    }

    public int GetUseCount()
    {
        return this._useCount;
    }

    public bool IsAmountReached(int amount)
    {
        // -1 stands for the limit's allowed number. Example: with 5 allowed, a count of 5 is
        // reached and 4 is not; passing 3 instead checks 4 >= 3 and reports reached.
        return (this._useCount >= ((amount == -1) ? this._limit.GetExtendableValue() : amount));
    }

    /// <summary>
    /// Counts one use, unless the allowed number is already reached; the count is kept as a
    /// persistent value of the limit. True when the use was counted.
    /// </summary>
    internal bool CountUse()
    {
        if (this.IsAmountReached(-1))
        {
            return false;
        }
        this._useCount++;
        // The count is stored before Changed is raised, so the stored value already matches
        // GetUseCount when handlers run.
        this._limit.SetPersistentValue("Uses", this._useCount, 3);
        this.OnChanged(EventArgs.Empty);
        return true;
    }

    internal void SetLimit(UseLimit limit)
    {
        // Rebinding changes which limit's allowed number and persistent store are used; the count
        // itself stays as it is.
        this._limit = limit;
    }
}

namespace DeployLX.Licensing.v3
{
    /// <summary>
    /// Rule that accepts the licensed assembly only when its version, or its file version if
    /// CheckFileVersion is set, lies inside an inclusive range.
    /// </summary>
    [Serializable]
    internal class VersionLimit : Limit
    {
        private Version _minimum;
        private Version _maximum;
        private bool _checkFileVersion;

        public VersionLimit()
        {
            // Both bounds start as new Version(), which is 0.0. ReadFromXml can set either bound
            // to null, and Validate then treats that bound as open-ended.
            this._minimum = new Version();
            this._maximum = new Version();
        }

        public Version MinimumVersion
        {
            get
            {
                return this._minimum;
            }
            set
            {
                // Version's != compares by value, and CheckReadOnly runs only after a real
                // difference, so assigning an equal version to a read-only limit does not throw.
                if (this._minimum != value)
                {
                    base.CheckReadOnly();
                    this._minimum = value;
                    base.FireChanged("MinimumVersion");
                }
            }
        }

        public Version MaximumVersion
        {
            get
            {
                return this._maximum;
            }
            set
            {
                if (this._maximum != value)
                {
                    base.CheckReadOnly();
                    this._maximum = value;
                    base.FireChanged("MaximumVersion");
                }
            }
        }

        public bool CheckFileVersion
        {
            get
            {
                return this._checkFileVersion;
            }
            set
            {
                base.CheckReadOnly();
                if (this._checkFileVersion != value)
                {
                    this._checkFileVersion = value;
                    base.FireChanged("CheckFileVersion");
                }
            }
        }

        public override string Description
        {
            get
            {
                return LocalizedText.Format("The version limit will enforce that the application is of a certain version.", new object[0]);
            }
        }

        public override string Name
        {
            get
            {
                return "Version";
            }
        }

        public override ValidationResult Validate(LicenseContext context)
        {
            SecurityChecks.ThrowIfNull(context, "context");
            Version version;
            Version version2;
            // A missing (null) bound is open-ended.
            Version minimum = this._minimum == null ? new Version() : this._minimum;
            // The open upper bound is int.MaxValue.int.MaxValue, which is at least as high as any
            // two-part version and higher than any version with a lower major or minor part.
            Version maximum = this._maximum == null ? new Version(int.MaxValue, int.MaxValue) : this._maximum;
            // Reversed bounds are swapped rather than rejected. Example: minimum 2.0 and maximum
            // 1.0 accept versions from 1.0 to 2.0.
            if (maximum < minimum)
            {
                version = maximum;
                version2 = minimum;
            }
            else
            {
                version = minimum;
                version2 = maximum;
            }
            Version version3;
            if (this._checkFileVersion)
            {
                // CheckFileVersion reads the file version of the licensed type's assembly instead
                // of its assembly-name version.
                version3 = AssemblyNames.GetFileVersion(context.GetLicensedType().Assembly).Version;
            }
            else
            {
                version3 = context.GetLicensedType().Assembly.GetName().Version;
            }
            // Both ends are inclusive; with bounds 1.0 and 2.0, both 1.0 and 2.0 pass.
            if ((version3 >= version) && (version3 <= version2))
            {
                return base.Validate(context);
            }
            // When the bounds are equal only one version is allowed, so the shorter message naming
            // that single version is used.
            if (version.CompareTo(version2) == 0)
            {
                return context.ReportError("This software requires version {0}.", null, null, ErrorSeverity.ValidationFailure, new object[] { this._maximum });
            }
            return context.ReportError("This software requires version {0} and earlier, but later than {1}.", null, null, ErrorSeverity.ValidationFailure, new object[] { this._minimum, this._maximum });
        }

        protected override bool ReadFromXml(XmlReader reader)
        {
            string attribute = reader.GetAttribute("MinimumVersion");
            string strB = reader.GetAttribute("MaximumVersion");
            this._checkFileVersion = reader.GetAttribute("CheckFileVersion") == "true";
            // At least one bound must be present; an element with neither rejects the limit.
            if ((attribute == null) && (strB == null))
            {
                return false;
            }
            if (attribute != null)
            {
                // The Version string constructor throws on malformed text such as "1.x", so a bad
                // attribute ends the read with an exception instead of a false result.
                this._minimum = new Version(attribute);
            }
            else
            {
                this._minimum = null;
            }
            if (strB != null)
            {
                this._maximum = new Version(strB);
            }
            else
            {
                this._maximum = null;
            }
            // The result of ReadLimits decides whether the read succeeds, so a failure there
            // rejects the limit after both bounds are set.
            return this.ReadLimits(reader);
        }

        protected override bool WriteToXml(XmlWriter writer, LicenseSigner signing)
        {
            if ((this._minimum == null) && (this._maximum == null))
            {
                // Returns false when both bounds are null, so WriteToXml never produces an element
                // that ReadFromXml would reject for having no bound.
                return false;
            }
            if (this._maximum != null)
            {
                writer.WriteAttributeString("MaximumVersion", this._maximum.ToString());
            }
            if (this._minimum != null)
            {
                writer.WriteAttributeString("MinimumVersion", this._minimum.ToString());
            }
            if (this._checkFileVersion)
            {
                writer.WriteAttributeString("CheckFileVersion", "true");
            }
            return true;
        }
    }
}

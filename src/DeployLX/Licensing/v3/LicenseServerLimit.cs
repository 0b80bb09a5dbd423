/*
 * Enforces a license-server check as a delayed limit: a check asks the configured server URLs in
 * turn, maps the first answer to a result, and counts runs in which no server answered. A
 * non-periodic limit runs that check synchronously from DelayedValidate. A periodic one instead
 * starts a background ValidationWorker from Granted when no validation date from today is stored,
 * and ValidatedCallback then saves the date and releases the license when the outcome is not a
 * success. Settings and servers are persisted through ReadFromXml and WriteToXml, and
 * RenewValidation stamps a cache expiry and a machine id.
 */
using System;
using System.ComponentModel;
using System.Xml;

namespace DeployLX.Licensing.v3
{
	[Serializable]
	internal class LicenseServerLimit : DelayedLimit, IServerLimit
	{
		/// <summary>
		/// Server URLs tried in order by InnerValidate; edits raise a "Servers" property change on
		/// this limit through ServersChanged.
		/// </summary>
		private UriCollection _servers;
		/// <summary>
		/// How many failed runs in a row are tolerated; with the default 0 the first run in which
		/// no server answers already refuses.
		/// </summary>
		private int _allowedFailures = 0;
		private bool _isPeriodic;
		/// <summary>
		/// Hours added to the current UTC time by RenewValidation; 24 is the default that
		/// WriteToXml omits and ReadFromXml restores.
		/// </summary>
		private int _cachePeriodLength;
		/// <summary>
		/// MinValue means no expiry has been set, and it is then not written to XML.
		/// </summary>
		private System.DateTime _cachePeriodExpires;
		private string _validatedMachine;

		public LicenseServerLimit()
		{
			_cachePeriodLength = 24;
			_cachePeriodExpires = System.DateTime.MinValue;
			
			_servers = new UriCollection();
			_servers.CollectionChanged += new ChangeHandler(this.ServersChanged);
		}

		private void ServersChanged(object sender, ItemChangedEventArgs e)
		{
			this.OnPropertyChanged(sender, "Servers", e);
		}


		public UriCollection Servers
		{
			get
			{
				return _servers;
			}
		}

		public int GetAllowedFailures()
		{
			return _allowedFailures;
		}

		/// <summary>
		/// Like the other setters, calls CheckReadOnly before changing anything, returns without an
		/// event when the value is unchanged, and otherwise fires a change tagged with the property
		/// name.
		/// </summary>
		public void SetAllowedFailures(int value)
		{
			this.CheckReadOnly();
			if(_allowedFailures == value) return;
			_allowedFailures = value;
			this.FireChanged("#LimitPropertyChanged:AllowedFailures");
		}

		public bool GetIsPeriodic()
		{
			return _isPeriodic;
		}

		public void SetIsPeriodic(bool value)
		{
			this.CheckReadOnly();
			if(_isPeriodic == value) return;
			_isPeriodic = value;
			this.FireChanged("#LimitPropertyChanged:IsPeriodic");
		}

		public int GetCachePeriodLength()
		{
			return _cachePeriodLength;
		}

		public void SetCachePeriodLength(int value)
		{
			this.CheckReadOnly();
			if(_cachePeriodLength == value) return;
			_cachePeriodLength = value;
			this.FireChanged("#LimitPropertyChanged:CachePeriodLength");
		}

		public System.DateTime GetCachePeriodExpires()
		{
			return _cachePeriodExpires;
		}

		public void SetCachePeriodExpires(System.DateTime value)
		{
			this.CheckReadOnly();
			if(_cachePeriodExpires == value) return;
			_cachePeriodExpires = value;
			this.FireChanged("#LimitPropertyChanged:CachePeriodExpires");
		}

		public string GetValidatedMachine()
		{
			return _validatedMachine;
		}

		public void SetValidatedMachine(string value)
		{
			this.CheckReadOnly();
			if(_validatedMachine == value) return;
			_validatedMachine = value;
			this.FireChanged("#LimitPropertyChanged:ValidatedMachine");
		}

		public override string Description
		{
			get
			{
				return LocalizedText.GetString("LicenseServer_Description");
			}
		}

		public override string Name
		{
			get
			{
				return "License Server";
			}
		}

		protected internal override string GetLimitName()
		{
			return "LicenseServer";
		}

		protected internal override void MakeReadOnly()
		{
			base.MakeReadOnly();
			// Freezes the server list as well, so URLs cannot be edited once the limit is
			// read-only.
			_servers.MakeReadOnly();
		}

		public override ValidationResult Granted(LicenseContext context)
		{
			// The periodic check is considered only while validation has not completed, or when
			// the license is granted during validation.
			if(this.HasCompletedValidation() == false || context.License.GrantMode == GrantMode.DuringValidation)
			{
				if(_isPeriodic)
				{
					// Any value the license holds under this key skips the periodic check
					// altogether.
					string key = this.Id + "_Validated";
					object obj = context.License[key];
					if(obj == null)
					{
						obj = this.GetPersistentValue("ValidationDate", null, 3);
						// The stored value is read as DateTime ticks and only dates are compared,
						// so a validation stored yesterday at 23:59 triggers a new one today at
						// 00:01.
						if(obj == null || new DateTime(((System.Int64)obj)).Date < System.DateTime.Now.Date)
						{
							// The global flag keyed on GrantedKey stops a second background
							// validation from starting while one is marked as running.
							if(License.Globals[this.GrantedKey + "_Validating"] == null)
							{
								License.Globals[this.GrantedKey + "_Validating"] = true;
								this.BeginValidation(context, false, new EventHandler(this.ValidatedCallback));
							}
						}
					}
				}
			}				
			// The background check does not hold up the grant; the base result is returned right
			// away.
			return base.Granted(context);
		}

		/// <summary>
		/// Runs on the worker thread after validation, whatever its outcome, so the date is saved
		/// even when no server answered; a refused validation releases the license.
		/// </summary>
		private void ValidatedCallback(object sender, EventArgs e)
		{
			this.SetPersistentValue("ValidationDate", System.DateTime.Now.Ticks, 3);
			if(!Limit.IsSuccess(((ValidationWorker)sender).GetResult())) ActionDispatcher.ReleaseLicense(this.License);
		}

		/// <summary>
		/// The check that runs after the license request: the servers (a periodic limit asks them
		/// from Granted, once a day), then the child limits.
		/// </summary>
		protected internal override ValidationResult DelayedValidate(LicenseContext context)
		{
			// Periodic limits count as valid here because their server check starts from Granted;
			// a failed server check is returned before the child limits are checked.
			ValidationResult result = _isPeriodic ? ValidationResult.Valid : this.InnerValidate(context, true, null);
			return Limit.IsSuccess(result) ? base.DelayedValidate(context) : result;
		}

		public ValidationResult ValidateAgainstServers(LicenseContext context, bool reportError)
		{
			return this.InnerValidate(context, reportError, null);
		}

		/// <summary>
		/// Tries servers in order and stops at the first that answers; an empty list counts as
		/// valid rather than as a failure. When no server answers, the failure is counted, and
		/// once more failures than allowed are counted in a row the limit refuses.
		/// </summary>
		private ValidationResult InnerValidate(LicenseContext context, bool reportError, object[] args)
		{
			using(ValidationRecord record = new ValidationRecord("Validate:" + this.GetType().Name, this))
			{
				if(_servers.Count == 0)
				{
					record.Records.AddNote("ValidateServers", this, null, ErrorSeverity.Low);
					return ValidationResult.Valid;
				}

				try
				{
					foreach(string serverUrl in _servers)
					{
						// A server that answers ends the loop, whatever it answers; only failed
						// sends move on to the next URL.
						ServerResult serverResult = context.ValidationManager.Send(Messages.FINDLICENSE, serverUrl, this, null, null, false);
						if(serverResult.Success)
						{
							// Any answer clears the stored failure count, so only failures in a
							// row count toward AllowedFailures.
							this.SetPersistentValue("Failures", null, 3);
							if(serverResult.Declined) return ValidationResult.Declined;
							if(serverResult.InnerState == null) return ValidationResult.Granted;
							
							// When the returned license holds a matching server limit, its cache
							// expiry and validated machine are copied straight into the fields,
							// bypassing the setters, so no change event fires and no read-only
							// check applies.
							LicenseServerLimit other = serverResult.InnerState.GetLimits().FindLimitByName(this.Id) as LicenseServerLimit;
							if(other != null)
							{
								lock(License.SyncRoot)
								{
									_cachePeriodExpires = other._cachePeriodExpires;
									_validatedMachine = other._validatedMachine;

									License.RefreshUID(serverResult.InnerState.License);
								}
								return ValidationResult.Granted;
							}
							else
							{
								// Otherwise the returned license is validated and its result
								// becomes this limit's result.
								return context.ValidationManager.Validate(serverResult.InnerState.License, serverResult.InnerState.Arguments);
							}
						}
						else if(reportError)
						{
							// The translated text is shown only for a SecureLicenseException
							// outside debugging; other failures attach the exception itself to the
							// note.
							SecureLicenseException ex = serverResult.Exception as SecureLicenseException;
							if(ex == null || context.ValidationManager.IsDebugging)
								record.Records.AddNote("The license server could not be contacted.", this, serverResult.Exception, ErrorSeverity.Medium, serverUrl);
							else
								record.Records.AddNote(ex.Translated, this, null, ErrorSeverity.Medium, serverUrl);
						}
					}

					// Reached only when every server failed; errors are reported and the failure
					// is counted.
					if (reportError) context.ValidationManager.Report(record);
					object failures = this.GetPersistentValue("Failures", null, 3);
					// With AllowedFailures 2, three failed runs in a row store 1, 2 and 3, and
					// only the third, 3 > 2, returns Invalid.
					int count = failures == null ? 1 : (int)failures + 1;
					this.SetPersistentValue("Failures", count, 3);
					if(count > _allowedFailures) return ValidationResult.Invalid;
				}
				catch(System.Threading.ThreadAbortException ex)
				{
					// An aborted thread is noted and falls through to Valid.
					record.Records.AddNote("Validation aborted", this, ex, ErrorSeverity.Low);
				}

				return ValidationResult.Valid;
			}
		}

		public ValidationWorker BeginValidation(LicenseContext license, bool reportError, System.EventHandler delegateInstance)
		{
			// The worker starts its thread in its constructor, so InnerValidate is already running
			// when this returns; its args are null.
			ValidationWorker result = new ValidationWorker(new ValidationMethod(this.InnerValidate), license, reportError, null, delegateInstance);
			return result;
		}

		protected override bool ReadFromXml(System.Xml.XmlReader reader)
		{
			if(base.ReadFromXml(reader) == false) return false;

			// Servers are cleared first so that reading again replaces the list rather than
			// appending to it.
			_servers.Clear();

			string val = reader.GetAttribute("AllowedFailures");
			if(val != null) _allowedFailures = System.Int32.Parse(val);
			else _allowedFailures = 0;

			_isPeriodic = reader.GetAttribute("IsPeriodic") == "true";
			// Cache attributes are read only for periodic limits; otherwise the cache fields keep
			// whatever they held.
			if(_isPeriodic)
			{
				val = reader.GetAttribute("CachePeriodLength");
				if(val != null) _cachePeriodLength = System.Int32.Parse(val);
				else _cachePeriodLength = 24;

				val = reader.GetAttribute("CachePeriodExpires");
				if(val != null) _cachePeriodExpires = DateTime.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
				else _cachePeriodExpires = System.DateTime.MinValue;

				_validatedMachine = reader.GetAttribute("ValidatedMachine");
			}

			if(reader.IsEmptyElement)
			{
				reader.Read();
				return true;
			}
			
			// Children are read until the closing tag, which is consumed: LicenseServer elements
			// add their decoded Url, a Limits element goes to ReadLimits, and other elements are
			// skipped.
			reader.Read();
			while(!reader.EOF)
			{
				if (reader.IsStartElement())
				{
					switch(reader.Name)
					{
						case "LicenseServer":
							val = reader.GetAttribute("Url");
							// A LicenseServer element without a Url fails the whole read.
							if(val == null) return false;

							_servers.AddUri(System.Xml.XmlConvert.DecodeName(val));
							reader.Read();
							continue;
						
						case "Limits":							
							if(this.ReadLimits(reader)) continue;
							return false;
					}

					reader.Skip();
				}
				else
				{
					reader.Read();
					break;
				}
			}
			return true;
		}

		protected override bool WriteToXml(System.Xml.XmlWriter writer, LicenseSigner signing)
		{
			base.WriteToXml(writer, signing);

			// Defaults (0 failures, 24 hours, null machine, MinValue expiry) are left out,
			// matching what ReadFromXml assumes when an attribute is missing.
			if(_allowedFailures != 0) writer.WriteAttributeString("AllowedFailures", _allowedFailures.ToString());

			if(_isPeriodic)
			{
				writer.WriteAttributeString("IsPeriodic", "true");

				if(_cachePeriodLength != 24)
					writer.WriteAttributeString("CachePeriodLength", _cachePeriodLength.ToString());

				if(_validatedMachine != null)
					writer.WriteAttributeString("ValidatedMachine", _validatedMachine);
				
				if(_cachePeriodExpires != System.DateTime.MinValue)
					writer.WriteAttributeString("CachePeriodExpires", ValueConverter.FormatTimestamp(_cachePeriodExpires));
			}

			foreach(string url in _servers)
			{
				writer.WriteStartElement("LicenseServer");
				// EncodeName pairs with DecodeName in ReadFromXml, so characters not valid in XML
				// names, such as ':' and '/', round-trip.
				writer.WriteAttributeString("Url", System.Xml.XmlConvert.EncodeName(url));
				writer.WriteEndElement();
			}

			return true;
		}

		public bool RenewValidation(string uid)
		{
			this.CheckReadOnly();
			if(_isPeriodic == false || uid == null) return false;
			// With CachePeriodLength 24, a renewal at 10:00 UTC sets the expiry to 10:00 UTC the
			// next day.
			this.SetCachePeriodExpires(System.DateTime.UtcNow.AddHours((double)_cachePeriodLength));
			this.SetValidatedMachine(uid);
			return true;
		}
	}
}

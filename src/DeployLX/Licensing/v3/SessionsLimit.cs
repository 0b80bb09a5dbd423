/*
 * Limits how many distinct ASP.NET sessions may use a license at the same time.
 * EnforceSessionLimit keeps a table of session IDs with time stamps taken from GetExpiryDate,
 * stored in License.Extended under this limit's Id. Validate, Granted and Peek all run it before
 * the base checks, and only Peek does not report an error when it fails. Outside a session the
 * check passes, unless the instance is a web Control or WebService. Allowed defaults to 1 and
 * Timeout to 60.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Xml;
using System.Collections;
using System.Drawing.Design;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using System.Web.Services;

namespace DeployLX.Licensing.v3
{
	[Serializable()]
	internal class SessionsLimit : Limit
	{
		private int _allowed = 1;
		private int _timeout = 60;

		public SessionsLimit()
		{
		}

		public int Allowed
		{
			get { return this._allowed; }
			set
			{
				this.CheckReadOnly();
				// Zero and negative counts are rejected before the change check.
				SecurityChecks.ThrowIfLessOrEqual(value, 0, "Allowed");
				if (this._allowed != value)
				{
					this._allowed = value;
					this.FireChanged("Allowed");
				}
			}
		}

		/// <summary>
		/// Timeout is in seconds. It is compared with the session timeout converted from minutes,
		/// and it is added to time stamps with AddSeconds.
		/// </summary>
		public int Timeout
		{
			get { return this._timeout; }
			set
			{
				this.CheckReadOnly();
				SecurityChecks.ThrowIfLessOrEqual(value, 0, "Timeout");
				if (this._timeout != value)
				{
					this._timeout = value;
					this.FireChanged("Timeout");
				}
			}
		}

		public override string Description
		{
			get { return LocalizedText.GetString("SessionsLimitDescription", new object[0]); }
		}

		public override string Name
		{
			get { return "Sessions"; }
		}

		public override ValidationResult Validate(LicenseContext context)
		{
			if (!this.EnforceSessionLimit(context, true))
			{
				return ValidationResult.None;
			}
			return base.Validate(context);
		}


		protected bool EnforceSessionLimit(LicenseContext context, bool logError)
		{
			HttpContext httpContext = context.GetHttpContext();
			HttpSessionState session = null;
			if (httpContext != null)
				session = httpContext.Session;

			if (httpContext == null || session == null)
			{
				if (context.GetInstance() is Control || context.GetInstance() is WebService)
				{
					if (logError)
					{
						context.ReportError("InvalidSessionMode", this, new object[0]);
					}
					return false;
				}
				return true;
			}

			// Example: a 20-minute session gives 1200 seconds, which fails when Timeout is 3600.
			if (session.Timeout * 60 < this.Timeout)
			{
				if (logError)
				{
					context.ReportError("ShortTimeout", this, new object[] { ValueConverter.FormatDuration((long)this.Timeout, 3600L, true) });
				}
				return false;
			}

			// The table lives on the license, keyed by this limit's Id, so every check against the
			// same license shares it.
			Hashtable table = License.Extended[this.Id] as Hashtable;
			if (table == null)
			{
				table = new Hashtable();
				License.Extended[this.Id] = table;
			}
			if (table[session.SessionID] == null)
			{
				// When the table is full, the first entry whose stamp plus Timeout seconds is
				// earlier than the context's expiry date is evicted. The loop stops right after
				// removing it, so enumeration does not go on over the changed table.
				if (table.Count >= this._allowed)
				{
					foreach(string sessionId in table.Keys)
					{
						if (((DateTime)table[sessionId]).AddSeconds(this._timeout) < context.GetExpiryDate())
						{
							table.Remove(sessionId);
							break;
						}
					}
					// Example: with Allowed 1 and one recent entry, nothing is evicted, so the new
					// session is refused.
					if (table.Count >= this._allowed)
					{
						if (logError)
						{
							context.ReportError("TooManySessions", this, new object[0]);
						}
						return false;
					}
				}
				table[session.SessionID] = context.GetExpiryDate();
				return true;
			}
			// A known session only refreshes its stamp, so it never takes a second slot.
			table[session.SessionID] = context.GetExpiryDate();
			return true;
		}

		public override ValidationResult Granted(LicenseContext context)
		{
			if (!this.EnforceSessionLimit(context, true))
			{
				return ValidationResult.None;
			}
			return base.Granted(context);
		}

		public override PeekResult Peek(LicenseContext context)
		{
			if (!this.EnforceSessionLimit(context, false))
			{
				return PeekResult.Invalid;
			}
			return base.Peek(context);
		}

		protected override bool ReadFromXml(XmlReader reader)
		{
			// Missing attributes restore the defaults, matching the values that WriteToXml leaves
			// out.
			string attribute = reader.GetAttribute("Allowed");
			if (attribute != null)
			{
				this._allowed = ValueConverter.ParseInt32(attribute);
			}
			else
			{
				this._allowed = 1;
			}
			attribute = reader.GetAttribute("Timeout");
			if (attribute != null)
			{
				this._timeout = ValueConverter.ParseInt32(attribute);
			}
			else
			{
				this._timeout = 60;
			}
			return this.ReadLimits(reader);
		}

		protected override bool WriteToXml(XmlWriter writer, LicenseSigner signing)
		{
			// Default values are omitted, and ReadFromXml's fallbacks bring them back.
			if (this._allowed != 1)
			{
				writer.WriteAttributeString("Allowed", this._allowed.ToString());
			}
			if (this._timeout != 60)
			{
				writer.WriteAttributeString("Timeout", this._timeout.ToString());
			}
			return true;
		}
	}
}

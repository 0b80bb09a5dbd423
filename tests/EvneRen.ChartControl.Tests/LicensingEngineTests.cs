using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Xml;
using DeployLX.Licensing.v3;
using Xunit;

namespace EvneRen.ChartControl.Tests
{
	/// <summary>
	/// The licensing engine through its own classes. No test makes a key, a bundle or a license
	/// file that passes the check, and none sends anything over the network: the license request
	/// ends without a license, and the limits are exercised one by one against a context that
	/// holds no product keys.
	/// </summary>
	public class LicensingEngineTests
	{
		/// <summary>
		/// The element a single limit is read from in these tests. Limit.ReadLimit reads the
		/// element it is on whatever its name; the engine's own element names stay hidden.
		/// </summary>
		private const string LimitElement = "Limit";

		/// <summary>
		/// Reads one limit from the XML of its element and adds it to the license, if any.
		/// </summary>
		private static Limit ReadLimit(string xml, SecureLicense license)
		{
			XmlTextReader reader = new XmlTextReader(xml, XmlNodeType.Element, null);
			reader.MoveToContent();
			Limit limit = Limit.ReadLimit(reader, license);
			if (limit != null && license != null) license.Limits.AddLimit(limit);
			return limit;
		}

		private static string UseLimitXml(int allowed, int usedBefore, bool canExtendByCode)
		{
			return "<" + LimitElement + " Type='Use' Id='" + Guid.NewGuid().ToString("N") + "' Value='" + allowed + "' UseLimitType='0'"
				+ (canExtendByCode ? " CanExtendByCode='true'" : "") + "><UseObject Uses='" + usedBefore + "'/></" + LimitElement + ">";
		}

		/// <summary>
		/// A new license in a license file that has a location (records about a license name its
		/// file).
		/// </summary>
		private static SecureLicense NewLicense()
		{
			LicenseFile file = new LicenseFile();
			file._location = Path.Combine(Path.GetTempPath(), "licensing-engine-test.lic");
			SecureLicense license = new SecureLicense();
			file.Licenses.Add(license);
			return license;
		}

		/// <summary>
		/// A context with no product keys and no licensed type, as the license forms get.
		/// </summary>
		private static LicenseContext NewContext()
		{
			return new LicenseContext((SecureLicense)null, null);
		}

		/// <summary>
		/// A context for this test assembly's type whose request is an evaluation, so it shows no
		/// form (CanRun is false). A context gets its licensed type and request from a license
		/// request, which needs the bundle, so they are set here.
		/// </summary>
		private static LicenseContext NewFormlessContext()
		{
			LicenseContext context = NewContext();
			LicenseRequest request = new LicenseRequest();
			request.SetEvaluation(true);
			typeof(LicenseContext).GetField("request", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(context, request);
			typeof(LicenseContext).GetField("licensedType", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(context, typeof(LicensingEngineTests));
			return context;
		}

		[Fact]
		public void ChartControl_license_request_ends_without_a_license()
		{
			// The chart asks for its license as ChartControl's constructor does (instance and
			// type); without the product bundle on the assembly the request throws before any
			// license is looked for, and ChartControl keeps no license and paints nothing.
			SecureLicenseException error = Assert.Throws<SecureLicenseException>(delegate { ActionDispatcher.RequestLicense(null, typeof(global::EvneRen.Controls.ChartControl), null); });
			Assert.StartsWith("003-", error.Key);
			Assert.Equal(ErrorSeverity.Critical, error.AlertType);
			// Nor is an embedded license file found for it: no resource has the file's name.
			Assert.Null(ActionDispatcher.LoadLicenseFile(typeof(global::EvneRen.Controls.ChartControl)));
		}

		[Fact]
		public void License_file_writes_its_licenses_and_limits()
		{
			LicenseFile file = new LicenseFile();
			SecureLicense license = new SecureLicense();
			XmlTextReader reader = new XmlTextReader("<License Id='x' Signature='AAAAsigned'/>", XmlNodeType.Element, null);
			reader.MoveToContent();
			license.ReadNativeXmlDeserialized(reader, null);
			file.Licenses.Add(license);
			OrLimit or = new OrLimit();
			license.Limits.AddLimit(or);
			UseLimit use = new UseLimit();
			use.SetExtendableValue(7);
			or.ChildLimits.AddLimit(use);

			MemoryStream stream = new MemoryStream();
			file.WriteTo(stream, true);
			string text = System.Text.Encoding.UTF8.GetString(stream.ToArray());
			Assert.Contains("Id=\"x\"", text);
			Assert.Contains("Signature=\"AAAAsigned\"", text);
			Assert.Contains("Type=\"Or\"", text);
			Assert.Contains("Type=\"Use\"", text);
			Assert.Contains("Value=\"7\"", text);
		}

		[Fact]
		public void Use_limit_counts_uses_up_to_its_cap()
		{
			SecureLicense license = NewLicense();
			Limit limit = ReadLimit(UseLimitXml(3, 0, false), license);
			LicenseContext context = NewContext();

			Assert.Equal(ValidationResult.Valid, limit.Granted(context));
			Assert.Equal(ValidationResult.Valid, limit.Granted(context));
			Assert.Equal(ValidationResult.Valid, limit.Granted(context));
			Assert.Equal(3, ((UseLimit)limit).GetUsageTracker().GetUseCount());
			Assert.Equal(ValidationResult.Invalid, limit.Granted(context));
			Assert.Equal(ValidationResult.Invalid, limit.Validate(context));
			Assert.Equal(3, ((UseLimit)limit).GetUsageTracker().GetUseCount());

			// The count is kept between runs (in the user's isolated storage); this test's count
			// is removed again.
			Assert.Equal(3, limit.GetPersistentValue("Uses", null, 2));
			limit.SetPersistentValue("Uses", null, 3);
			Assert.Null(limit.GetPersistentValue("Uses", null, 2));
		}

		[Fact]
		public void Or_limit_grants_when_one_child_grants()
		{
			SecureLicense license = NewLicense();
			OrLimit or = new OrLimit();
			license.Limits.AddLimit(or);
			or.ChildLimits.AddLimit(ReadLimit(UseLimitXml(1, 1, false), null));
			Limit open = ReadLimit(UseLimitXml(5, 0, false), null);
			or.ChildLimits.AddLimit(open);
			Assert.Equal(ValidationResult.Valid, or.Granted(NewContext()));
			Assert.Equal(1, ((UseLimit)open).GetUsageTracker().GetUseCount());
			open.SetPersistentValue("Uses", null, 3);

			SecureLicense spent = NewLicense();
			OrLimit none = new OrLimit();
			spent.Limits.AddLimit(none);
			none.ChildLimits.AddLimit(ReadLimit(UseLimitXml(1, 1, false), null));
			none.ChildLimits.AddLimit(ReadLimit(UseLimitXml(2, 2, false), null));
			Assert.Equal(ValidationResult.Invalid, none.Granted(NewContext()));
		}

		[Fact]
		public void Html_branded_limit_grants_its_children()
		{
			// Outside a web host the branded limit only grants its children: a use limit under it
			// counts its use and refuses once spent.
			SecureLicense license = NewLicense();
			HtmlBrandedLimit branded = new HtmlBrandedLimit();
			license.Limits.AddLimit(branded);
			Limit use = ReadLimit(UseLimitXml(1, 0, false), null);
			branded.ChildLimits.AddLimit(use);
			Assert.Equal(ValidationResult.Valid, branded.Granted(NewContext()));
			Assert.Equal(1, ((UseLimit)use).GetUsageTracker().GetUseCount());
			Assert.Equal(ValidationResult.Invalid, branded.Granted(NewContext()));
			use.SetPersistentValue("Uses", null, 3);
		}

		[Fact]
		public void Version_limit_accepts_only_its_range()
		{
			// A version limit compares the licensed type's assembly version. A context gets its
			// licensed type from a license request, which needs the bundle, so it is set here.
			LicenseContext context = NewContext();
			typeof(LicenseContext).GetField("licensedType", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(context, typeof(LicensingEngineTests));
			Version current = typeof(LicensingEngineTests).Assembly.GetName().Version;

			VersionLimit within = new VersionLimit();
			within.MinimumVersion = new Version(current.Major + 1, 0);
			within.MaximumVersion = current;
			Assert.Equal(ValidationResult.Valid, within.Validate(context));

			VersionLimit above = new VersionLimit();
			above.MinimumVersion = new Version(current.Major + 1, 0);
			above.MaximumVersion = new Version(current.Major + 2, 0);
			Assert.Equal(ValidationResult.Invalid, above.Validate(context));
			Assert.Equal(ErrorSeverity.ValidationFailure, context.GetLastRecord().Severity);

			// A missing bound is open-ended.
			Assert.Equal(ValidationResult.Valid, ReadLimit("<Limit Type='Version' MinimumVersion='" + current + "'/>", null).Validate(context));
			Assert.Equal(ValidationResult.Invalid, ReadLimit("<Limit Type='Version' MaximumVersion='0.1'/>", null).Validate(context));
		}

		[Fact]
		public void Upgrade_limit_refuses_without_a_valid_serial_number()
		{
			Assert.Equal(ValidationResult.Invalid, new UpgradeLimit().Validate(NewContext()));
		}

		[Fact]
		public void Activation_limit_passes_only_on_the_machine_it_was_activated_on()
		{
			// Where no form can be shown, an activation stored for another machine, or none,
			// refuses; the profile of this machine passes.
			LicenseContext context = NewFormlessContext();
			string id = Guid.NewGuid().ToString("N");
			Limit other = ReadLimit("<Limit Type='Activation' Id='" + id + "' Profile='other'/>", NewLicense());
			Assert.Equal(ValidationResult.Invalid, other.Validate(context));
			Assert.Equal(ValidationResult.Invalid, other.Granted(context));
			Limit here = ReadLimit("<Limit Type='Activation' Id='" + id + "' Profile='" + ((ActivationLimit)other).MachineProfile + "'/>", NewLicense());
			Assert.Equal(ValidationResult.Valid, here.Validate(context));
			Assert.Equal(ValidationResult.Valid, here.Granted(context));
			here.SetPersistentValue("FirstUse", null, 3);
		}

		[Fact]
		public void License_server_limit_refuses_once_its_allowed_failures_are_spent()
		{
			SecureLicense license = NewLicense();
			string xml = "<" + LimitElement + " Type='LicenseServer' Id='" + Guid.NewGuid().ToString("N") + "' AllowedFailures='1'><LicenseServer Url='" + XmlConvert.EncodeName("http://license.invalid/") + "'/></" + LimitElement + ">";
			LicenseServerLimit limit = (LicenseServerLimit)ReadLimit(xml, license);
			LicenseContext context = NewContext();

			// The delayed check asks the servers; no server answers here.
			Assert.Equal(ValidationResult.Valid, limit.DelayedValidate(context));
			Assert.Equal(ValidationResult.Invalid, limit.DelayedValidate(context));
			limit.SetPersistentValue("Failures", null, 3);
		}

		[Fact]
		public void Floating_client_counts_a_garbage_reply_as_invalid()
		{
			// A stand-in server on the loopback answers the client's query with a byte.
			using(UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			{
				FloatingLicenseClient client = new FloatingLicenseClient(new FloatingLimit());
				typeof(FloatingLicenseClient).GetField("_server", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(client, server.Client.LocalEndPoint);
				ThreadPool.QueueUserWorkItem(delegate { try { IPEndPoint from = null; server.Receive(ref from); server.Send(new byte[] { 1 }, 1, from); } catch(Exception) { } });
				Assert.Equal(aJ.NotValidated, client.Query(5000));
			}
		}

		[Fact]
		public void Failing_limit_of_a_license_in_no_file_is_reported()
		{
			Limit spent = ReadLimit(UseLimitXml(1, 1, false), new SecureLicense());
			Assert.Equal(ValidationResult.Invalid, spent.Validate(NewFormlessContext()));
		}

		[Fact]
		public void License_file_applied_from_the_form_is_validated()
		{
			Assert.Equal(ValidationResult.Invalid, NewContext().ApplyLicenseFile(NewLicense().LicenseFile, null));
		}

		[Fact]
		public void Read_only_objects_refuse_changes()
		{
			SecureLicense license = new SecureLicense();
			OrLimit or = new OrLimit();
			license.Limits.AddLimit(or);
			license.MakeReadOnly();
			Assert.Throws<SecureLicenseException>(delegate { or.Id = "other"; });
			Assert.Throws<SecureLicenseException>(delegate { or.SetCheckLastValidFirst(false); });
			Assert.Throws<SecureLicenseException>(delegate { license.Limits.AddLimit(new OrLimit()); });

			LicenseFile file = new LicenseFile();
			file.MakeReadOnly();
			Assert.Throws<SecureLicenseException>(delegate { file.ReleaseVersion = 2; });
		}

		[Fact]
		public void Malformed_license_xml_is_refused()
		{
			// Limits missing what they need are rejected: a use limit without its type, a
			// version limit without bounds, a license server without an address.
			Assert.Null(ReadLimit("<Limit Type='Use' Value='3'/>", null));
			Assert.Null(ReadLimit("<Limit Type='Version'/>", null));
			Assert.Null(ReadLimit("<Limit Type='LicenseServer'><LicenseServer/></Limit>", null));
			Assert.Null(ReadLimit("<Limit Type='NoSuchLimit'/>", null));

			SecureLicense license = new SecureLicense();
			XmlTextReader truncated = new XmlTextReader("<License Id='x'><Purposes><Purpose>a</Purpose>", XmlNodeType.Element, null);
			truncated.MoveToContent();
			Assert.Throws<XmlException>(delegate { license.ReadNativeXmlDeserialized(truncated, null); });
		}
	}
}

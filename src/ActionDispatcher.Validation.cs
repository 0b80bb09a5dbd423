using System;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using DeployLX.Licensing.v3;

/// <summary>
/// The part of ActionDispatcher that picks a valid license out of a set and completes its
/// validation: reading and checking the license, validating then granting its limits, binding
/// it to the context and caching it.
/// </summary>
internal sealed partial class ActionDispatcher
{
	/// <summary>
	/// Returns the first license of the set that validates (see IsLicenseValid). In the first
	/// pass (secondPass false), licenses with a limit that shows a form are not validated but
	/// put into deferred (their limits unsealed first to be seen), so a license that needs no
	/// form wins; the second pass validates the deferred ones. Template and rejected licenses
	/// are skipped.
	/// </summary>
	private static SecureLicense FindValidLicense(LicenseContext context, ICollection licenses, bool secondPass, ArrayList deferred)
	{
		if (licenses == null) return null;
		foreach (SecureLicense license in licenses) {
			if (license == null || license.IsTemplate) continue;
			if (license.IsRejected) {
				context.ReportError("The license {0} was rejected.", license, null, ErrorSeverity.Normal, new object[] {license.LicenseId});
				continue;
			}
			if (!secondPass && deferred != null && context.LoadLicenseData(license) && HasGuiLimit(license)) {
				if (!deferred.Contains(license)) deferred.Add(license);
				continue;
			}
			if (IsLicenseValid(context, license)) return license;
		}
		return null;
	}

	/// <summary>
	/// True when a limit of the license, at any depth, shows a form.
	/// </summary>
	private static bool HasGuiLimit(SecureLicense license)
	{
		foreach (Limit limit in license.Limits.FindLimits(typeof(Limit), true)) {
			if (limit.IsGui) return true;
		}
		return false;
	}

	/// <summary>
	/// True when the license can be read with the product's keys (its limits unsealed), carries
	/// the product's signature, and every one of its limits validates. Each failure is noted in
	/// the context.
	/// </summary>
	private static bool IsLicenseValid(LicenseContext context, SecureLicense license)
	{
		if (!context.LoadLicenseData(license)) {
			context.ReportError("The license {0} could not be read with the product's key.", license, null, ErrorSeverity.Normal, new object[] {license.LicenseId});
			return false;
		}
		aX status = context.ComputeStatus(license);
		if (status != aX.Valid) {
			context.ReportError("The signature of license {0} is not valid ({1}).", license, null, ErrorSeverity.High, new object[] {license.LicenseId, status});
			return false;
		}
		foreach (Limit limit in license.Limits) {
			if (!Limit.IsSuccess(limit.Validate(context))) return false;
		}
		return true;
	}

	/// <summary>
	/// Completes the validation of the license FindValidLicense picked: binds it to the context
	/// and grants its limits. A license whose limits are all granted starts its delayed limits,
	/// is cached for the licensed type and returned; otherwise the context is unbound and null
	/// is returned. The validating and validated events are raised around it.
	/// </summary>
	private static SecureLicense CompleteValidation(LicenseContext context, SecureLicense license)
	{
		if (license == null) return null;
		ValidationEventArgs args = new ValidationEventArgs(license, context.GetInstance(), context.GetLicensedType());
		RaiseValidating(context, args);
		context.BindLicense(license);
		if (context.GetLicense() != license) return null;
		foreach (Limit limit in license.Limits) {
			if (!Limit.IsSuccess(limit.Granted(context))) {
				context.ReportError("The license {0} was not granted.", license, null, ErrorSeverity.Normal, new object[] {license.LicenseId});
				context.BindLicense(null);
				return null;
			}
		}
		context.StartDelayedLimits();
		context.TrackLicense(license);
		if (!license._isCached) {
			string cacheAssemblyName = context.GetInstance() != null ? AssemblyNames.StripVersion(context.GetInstance().GetType().Assembly) : null;
			if (license.Source == null) {
				if (license.LicenseFile != null && license.LicenseFile.Location != null) license.Source = license.LicenseFile.Location;
				else license.Source = context.GetLicensedType();
			}
			lock (SyncRoot) {
				_licenses[string.Concat(cacheAssemblyName, context.GetLicensedType().FullName)] = license;
				license._isCached = true;
			}
		}
		RaiseValidated(context, args);
		return license;
	}

	/// <summary>
	/// Looks for a valid license of the type in the license file embedded for it, first without
	/// the licenses that show a form, then with them.
	/// </summary>
	private static SecureLicense ValidateForType(Type type, LicenseContext context)
	{
		LicenseFile file = LoadLicenseFile(type);
		if (file == null) {
			context.ReportError("No license file was found for {0}.", type, null, ErrorSeverity.Normal, new object[] {type});
			return null;
		}
		context.TrackLicenseFile(file);
		ArrayList deferred = new ArrayList();
		SecureLicense license = FindValidLicense(context, file.Licenses, false, deferred);
		if (license == null && deferred.Count > 0) license = FindValidLicense(context, deferred, true, null);
		return license;
	}

	/// <summary>
	/// Validates the license bound to the context, whatever limits it has.
	/// </summary>
	private static SecureLicense ValidateBound(SecureLicense license, LicenseContext context)
	{
		ArrayList licenses = new ArrayList();
		licenses.Add(license);
		return FindValidLicense(context, licenses, true, null);
	}

	/// <summary>
	/// Validates a license already found for another instance, for this instance and type: the
	/// license is bound to a new context and validated and granted again. On a thread that is
	/// not a single-threaded apartment in an interactive desktop process, the check runs on a
	/// worker that is, like RequestLicense. True when the license is still valid.
	/// </summary>
	public static bool RevalidateLicense(SecureLicense license, object instance, Type type, LicenseRequest requestInfo)
	{
		SecurityChecks.ThrowIfNull(license, "license");
		if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA && !ValueConverter.IsNonInteractiveProcess() && !ValueConverter.IsWebHostingEnvironment()) {
			InstanceValidationWorker worker = new InstanceValidationWorker(license, instance, type, requestInfo);
			worker.Run();
			if (worker.GetError() != null) throw worker.GetError();
			return worker.GetResult();
		}
		return ValidateInstance(license, instance, type, requestInfo);
	}

	/// <summary>
	/// The check RevalidateLicense runs: a new context for the instance with the license bound.
	/// </summary>
	private static bool ValidateInstance(SecureLicense license, object instance, Type type, LicenseRequest requestInfo)
	{
		if (type == null && instance != null) type = instance.GetType();
		lock (SyncRoot) {
			LicenseContext context = new LicenseContext(LicenseManager.CurrentContext, type, instance, requestInfo);
			try {
				context.boundLicense = license;
				return ValidateLicense(context) != null;
			}
			finally {
				context.ReleaseIfIdle();
			}
		}
	}
}

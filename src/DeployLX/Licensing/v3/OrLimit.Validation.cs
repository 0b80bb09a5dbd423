using System;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// The validation of OrLimit: it passes when any one of its child limits passes.
	/// </summary>
	internal partial class OrLimit
	{
		/// <summary>
		/// Validates (or, when granted, grants) the child limits in order until one passes, and
		/// returns that result. With CheckLastValidFirst, the child that passed last time is
		/// tried first. No children passes; when none passes, the failure is reported.
		/// </summary>
		private ValidationResult InnerValidate(LicenseContext context, bool granted)
		{
			if(!this.HasChildLimits) return ValidationResult.Valid;
			string lastValidKey = string.Concat(this.GetStateKey(), ".LastValid");
			Limit lastValid = null;
			if(_checkLastValidFirst && this.License != null)
			{
				lastValid = this.License.Extended[lastValidKey] as Limit;
				if(lastValid != null && this.ChildLimits.ContainsLimit(lastValid))
				{
					ValidationResult result = granted ? lastValid.Granted(context) : lastValid.Validate(context);
					if(Limit.IsSuccess(result)) return result;
				}
			}
			foreach(Limit child in this.ChildLimits)
			{
				if(child == lastValid) continue;
				ValidationResult result = granted ? child.Granted(context) : child.Validate(context);
				if(Limit.IsSuccess(result))
				{
					if(this.License != null) this.License.Extended[lastValidKey] = child;
					return result;
				}
			}
			return context.ReportError("None of the limits of {0} passed.", this, new object[] { this.Name });
		}
	}
}

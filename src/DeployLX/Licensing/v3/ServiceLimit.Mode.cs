using System;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// The part of ServiceLimit that checks the kind of host against the allowed ones.
	/// </summary>
	internal partial class ServiceLimit
	{
		/// <summary>
		/// The kinds of host the license may run in.
		/// </summary>
		private AccessFlags _allowed;

		/// <summary>
		/// True when the kind of host (GetAccessLevel) is one of the allowed ones. Otherwise, with
		/// report, the refusal is noted in the context.
		/// </summary>
		protected bool AssertServiceMode(LicenseContext context, bool report)
		{
			AccessFlags level = GetAccessLevel(context);
			if((_allowed & level) == level) return true;
			if(report)
				context.ReportError("ServiceLimit_NotAllowed", this, new object[] { level, _allowed });
			return false;
		}
	}
}

using System;
using System.Collections;

namespace DeployLX.Licensing.v3
{
	#region DelayedLimit
	/// <summary>
	/// A limit whose check runs after the license request has returned, on a thread of its own
	/// that the context starts. Validate only registers the limit with the context.
	/// </summary>
	[Serializable]
	internal abstract class DelayedLimit : Limit
	{
		/// <summary>
		/// Registers the limit with the context, which runs DelayedValidate later; passes at once.
		/// </summary>
		public override ValidationResult Validate(LicenseContext context)
		{
			context.RegisterDelayedLimit(this);
			return ValidationResult.Valid;
		}

		/// <summary>
		/// The check that runs on the delayed thread: the child limits by default.
		/// </summary>
		protected internal virtual ValidationResult DelayedValidate(LicenseContext context)
		{
			return base.Validate(context);
		}
	}
	#endregion

	#region LimitSource and SuperFormLimit
	/// <summary>
	/// A limit that shows its own form. CreatePanel makes the panel for a page of that form;
	/// Granted shows the main page when the display mode asks for it.
	/// </summary>
	[Serializable]
	internal abstract class LimitSource : Limit
	{
		/// <summary>
		/// When the form is shown.
		/// </summary>
		protected FormDisplayMode _shouldShowForm;
		private object _customForm;

		/// <summary>
		/// A panel, or the type of a panel taking this limit, that replaces the built-in form.
		/// </summary>
		public object CustomForm
		{
			get { return _customForm; }
			set
			{
				CheckReadOnly();
				if(_customForm != value)
				{
					_customForm = value;
					FireChanged("CustomForm");
				}
			}
		}

		/// <summary>
		/// Makes the panel for a page: the custom form when one is set, otherwise null (no such
		/// page).
		/// </summary>
		protected internal virtual LicensePanelBase CreatePanel(string pageId, LicenseContext context)
		{
			LicensePanelBase panel = _customForm as LicensePanelBase;
			if(panel != null) return panel;
			Type panelType = _customForm as Type;
			if(panelType != null) return (LicensePanelBase)Activator.CreateInstance(panelType, new object[] { this });
			return null;
		}

		/// <summary>
		/// Shows the main page when the form is always shown and the process can show one, then
		/// grants the child limits. A cancelled form refuses.
		/// </summary>
		public override ValidationResult Granted(LicenseContext context)
		{
			if(_shouldShowForm == FormDisplayMode.Always && context.CanRun())
			{
				PanelCommand result = context.ShowLimitDialog(this, "Main");
				if((result & PanelCommand.Cancel) == PanelCommand.Cancel && result != PanelCommand.Back)
					return context.ReportError("The form of {0} was cancelled.", this, new object[] { this.Name });
			}
			return base.Granted(context);
		}
	}

	/// <summary>
	/// The name TrialLimit and ScriptLimit derive from; the same class as LimitSource.
	/// </summary>
	[Serializable]
	internal abstract class SuperFormLimit : LimitSource
	{
	}
	#endregion

	#region Interfaces
	/// <summary>
	/// Marks a limit that is checked against a server.
	/// </summary>
	internal interface IServerLimit
	{
	}

	/// <summary>
	/// A limit that tells where the product can be bought.
	/// </summary>
	internal interface IPurchasable
	{
		/// <summary>
		/// The address of the purchase page.
		/// </summary>
		string PurchaseUrl { get; }
	}
	#endregion

	#region LimitProfile
	/// <summary>
	/// Looks up the limits of one license by type.
	/// </summary>
	internal sealed class LimitProfile
	{
		private readonly LimitCollection _limits;

		/// <summary>
		/// Creates the profile over a license's limits.
		/// </summary>
		public LimitProfile(LimitCollection limits)
		{
			_limits = limits;
		}

		/// <summary>
		/// The limits of the given type, with its subclasses when includeSubclasses is true.
		/// </summary>
		public Limit[] GetLimits(Type limitType, bool includeSubclasses)
		{
			return _limits.FindLimits(limitType, includeSubclasses);
		}

		/// <summary>
		/// The limits that can be extended.
		/// </summary>
		public ExtendableLimit2[] GetExtendableLimits()
		{
			return _limits.GetValidatableLimits();
		}
	}
	#endregion
}

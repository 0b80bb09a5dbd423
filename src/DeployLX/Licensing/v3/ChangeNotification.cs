using System;
using System.ComponentModel;

namespace DeployLX.Licensing.v3
{
	#region IChangeNotifier
	/// <summary>
	/// An object that reports changes to itself and to what it holds, and can be made read-only.
	/// </summary>
	internal interface IChangeNotifier
	{
		/// <summary>
		/// Raised after the object or something it holds changed.
		/// </summary>
		event ChangedEventHandler Changed;

		/// <summary>
		/// Makes the object read-only; any later change throws.
		/// </summary>
		void MakeReadOnly();
	}
	#endregion

	/// <summary>
	/// Handles a change bubbled up from an IChangeNotifier.
	/// </summary>
	internal delegate void ChangedEventHandler(object sender, CollectionChangeArgs e);

	/// <summary>
	/// Runs one validation step for a ValidationWorker.
	/// </summary>
	internal delegate ValidationResult ValidationMethod(LicenseContext context, bool reportError, object[] args);

	/// <summary>
	/// Handles the validating, validated and status events of ActionDispatcher.
	/// </summary>
	internal delegate void ValidationEventHandler(object sender, ValidationEventArgs e);

	/// <summary>
	/// Handles the diagnostics event of ActionDispatcher.
	/// </summary>
	internal delegate void DiagnosticsEventHandler(object sender, PanelAction action);

	#region ValidationEventArgs
	/// <summary>
	/// Tells a handler which license was validated, for which instance and type.
	/// </summary>
	internal sealed class ValidationEventArgs : EventArgs
	{
		private readonly SecureLicense _license;
		private readonly object _instance;
		private readonly Type _type;

		/// <summary>
		/// Creates the arguments for a license, the licensed instance and the licensed type.
		/// </summary>
		public ValidationEventArgs(SecureLicense license, object instance, Type type)
		{
			_license = license;
			_instance = instance;
			_type = type;
		}

		/// <summary>
		/// The license, or null when none was found.
		/// </summary>
		public SecureLicense License
		{
			get { return _license; }
		}

		/// <summary>
		/// The licensed instance, if any.
		/// </summary>
		public object Instance
		{
			get { return _instance; }
		}

		/// <summary>
		/// The licensed type, if any.
		/// </summary>
		public Type LicensedType
		{
			get { return _type; }
		}
	}
	#endregion
}

/// <summary>
/// Handles a change to a WithEventsCollection, a string collection or a dictionary.
/// </summary>
internal delegate void ChangeHandler(object sender, ItemChangedEventArgs e);

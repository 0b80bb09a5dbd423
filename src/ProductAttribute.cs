using System;

/// <summary>
/// Carries a product's licensing bundle (its keys) on the licensed assembly; LicenseContext reads
/// it. This library applies none: without it, every license request ends without a license.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
internal sealed class ProductAttribute : Attribute
{
	/// <summary>
	/// The scrambled bundle text (see BrowserLauncher.Unscramble).
	/// </summary>
	public readonly string a;

	/// <summary>
	/// Creates the attribute for a bundle.
	/// </summary>
	public ProductAttribute(string bundle)
	{
		a = bundle;
	}
}

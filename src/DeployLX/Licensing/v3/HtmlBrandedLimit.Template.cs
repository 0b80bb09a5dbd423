using System;
using System.Text;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// The part of HtmlBrandedLimit that places the HTML and fills its template.
	/// </summary>
	internal partial class HtmlBrandedLimit
	{
		/// <summary>
		/// Where on the page the HTML goes.
		/// </summary>
		private PanelPlacement _htmlLocation;

		/// <summary>
		/// Replaces each [name] in the HTML with the value at the same position; a null value
		/// gives an empty string.
		/// </summary>
		private static string FillTemplate(string html, string[] names, string[] values)
		{
			if(html == null) return null;
			StringBuilder sb = new StringBuilder(html);
			for(int index = 0; index < names.Length && index < values.Length; index++)
				sb.Replace(string.Concat("[", names[index], "]"), values[index] == null ? string.Empty : values[index]);
			return sb.ToString();
		}
	}
}

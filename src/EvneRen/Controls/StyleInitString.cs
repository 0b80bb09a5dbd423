using System.Drawing;
using System.Globalization;
using System.Xml;

namespace EvneRen.Controls
{
	/// <summary>
	/// Reads the init strings of <see cref="FillStyle"/> and <see cref="LineStyle"/> and turns
	/// their colors into text and back.
	/// </summary>
	internal static class StyleInitString
	{
		/// <summary>
		/// Sets one property of the style being read from its init-string text.
		/// </summary>
		public delegate void PropertySetter(string name, string value);

		/// <summary>
		/// Hands each name and value the init string holds to setProperty (see the style
		/// constructors for the forms it takes). Text that is not XML throws XmlException.
		/// </summary>
		public static void Load(string initString, PropertySetter setProperty)
		{
			XmlDocument xmlDocument = new XmlDocument();
			// No resolver, so the string cannot make the parser load external entities.
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(initString);

			XmlElement root = xmlDocument.DocumentElement;
			foreach (XmlAttribute attribute in root.Attributes)
			{
				setProperty(attribute.Name, attribute.Value);
			}
			foreach (XmlNode node in root.ChildNodes)
			{
				LoadItem(node as XmlElement, setProperty);
			}
		}

		// An element with a key attribute names the property, its first child holds the value
		// (in Name for enum values, else in Value); an element with Name and Value is one
		// property; an element without Name is a container whose children are read.
		private static void LoadItem(XmlElement element, PropertySetter setProperty)
		{
			if (element == null)
				return;
			string key = element.GetAttribute("key");
			if (key.Length > 0)
			{
				XmlElement valueElement = element.FirstChild as XmlElement;
				if (valueElement == null)
					return;
				string name = valueElement.GetAttribute("Name");
				if (name.Length > 0 && name != key)
					setProperty(key, name);
				else
					setProperty(key, valueElement.GetAttribute("Value"));
				return;
			}
			if (element.HasAttribute("Name"))
			{
				if (element.HasAttribute("Value"))
					setProperty(element.GetAttribute("Name"), element.GetAttribute("Value"));
				return;
			}
			foreach (XmlNode node in element.ChildNodes)
			{
				LoadItem(node as XmlElement, setProperty);
			}
		}

		/// <summary>
		/// Reads a color written by <see cref="FormatColor"/> in the same culture.
		/// </summary>
		public static Color ParseColor(string value, CultureInfo culture)
		{
			return (Color)new ColorConverter().ConvertFrom(null, culture, value);
		}

		/// <summary>
		/// Writes a color as the ColorConverter does in the given culture.
		/// </summary>
		public static string FormatColor(Color color, CultureInfo culture)
		{
			return (string)new ColorConverter().ConvertTo(null, culture, color, typeof(string));
		}
	}
}

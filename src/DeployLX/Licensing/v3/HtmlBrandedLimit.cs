/*
 * Defines a license limit that, when the check runs in a web-hosting environment, injects
 * vendor-branded HTML into the page of the control being licensed before granting its child
 * limits. Granted decides whether to render. RenderHtml builds a callback URL, asks
 * BuildTemplateValues for support details, theme colors and ids, fills the stored HTML template
 * with them and registers the result with the context's page handlers. ReadFromXml restores the
 * HTML and its panel placement from the license file.
 */
using System;
using System.Xml;
using System.Resources;

namespace DeployLX.Licensing.v3
{
	[Serializable]
	internal partial class HtmlBrandedLimit : Limit
	{
        /// <summary>
        /// Names of the template placeholders. In RenderHtml this array and the array from
        /// BuildTemplateValues are both passed to FillTemplate, so edits to one should be checked
        /// against the other.
        /// </summary>
        public static readonly string[] TemplateVariables = new string[] { 
            StringDecoder.a("ᒵᓒᓖᓒᓝᒲᓍ"), StringDecoder.a("ᒵᓒᓌᓎᓗᓜᓎᒲᓍ"), StringDecoder.a("ᒼᓎᓛᓒᓊᓕᒷᓞᓖᓋᓎᓛ"), StringDecoder.a("ᒾᓛᓕ"),
            StringDecoder.a("ᒶᓊᓌᓑᓒᓗᓎᒬᓘᓍᓎ"), StringDecoder.a("ᒼᓞᓙᓙᓘᓛᓝᒹᓑᓘᓗᓎ"), StringDecoder.a("ᒼᓞᓙᓙᓘᓛᓝᒮᓖᓊᓒᓕ"),
            StringDecoder.a("ᒼᓞᓙᓙᓘᓛᓝᓀᓎᓋᓜᓒᓝᓎ"), StringDecoder.a("ᓀᓎᓋᒹᓊᓗᓎᓕᒬᓘᓕᓘᓛ"), StringDecoder.a("ᓀᓎᓋᒽᓎᓡᓝᒬᓘᓕᓘᓛ"),
            StringDecoder.a("ᓀᓎᓋᒵᓒᓗᓔᒽᓎᓡᓝᒬᓘᓕᓘᓛ"), StringDecoder.a("ᓀᓎᓋᒼᓒᓍᓎᒬᓘᓕᓘᓛ"), StringDecoder.a("ᓀᓎᓋᒼᓒᓍᓎᒽᓎᓡᓝᒬᓘᓕᓘᓛ"),
            StringDecoder.a("ᓀᓎᓋᒼᓒᓍᓎᒵᓒᓗᓔᒽᓎᓡᓝᒬᓘᓕᓘᓛ"), StringDecoder.a("ᓀᓎᓋᒼᓒᓍᓎᒼᓙᓕᓒᓝᓝᓎᓛᒯᓊᓍᓎᒬᓘᓕᓘᓛ"),
            StringDecoder.a("ᓀᓎᓋᒼᓞᓙᓙᓘᓛᓝᒽᓒᓝᓕᓎᒽᓎᓡᓝᒬᓘᓕᓘᓛ"), StringDecoder.a("ᓀᓎᓋᒱᓎᓊᓍᓎᓛᒬᓘᓕᓘᓛ"),
            StringDecoder.a("ᓀᓎᓋᒱᓎᓊᓍᓎᓛᒽᓎᓡᓝᒬᓘᓕᓘᓛ"), StringDecoder.a("ᒲᓗᓜᓝᓊᓗᓌᓎᒲᓍ")};

        private string _html;
        public HtmlBrandedLimit()
		{
            // Top is also the placement ReadFromXml falls back to when the location attribute is
            // missing.
            _htmlLocation = PanelPlacement.Top;
		}

        public string GetHtml()
        {
            return _html;
        }

        public void SetHtml(string value)
        {
            // The read-only check runs before any comparison, so a locked limit throws even when
            // the value is unchanged.
            CheckReadOnly();

            // Change notification fires only on a real change; setting the same string again
            // raises nothing.
            if (_html != value)
            {
                _html = value;

                base.FireChanged(StringDecoder.a("ᒱᓝᓖᓕ"));
            }
        }

        public override string Description { get { return LocalizedText.Format(StringDecoder.a("ᒶᓈᒱᓝᓖᓕᒫᓛᓊᓗᓍᓎᓍᒵᓒᓖᓒᓝᒭᓎᓜᓌᓛᓒᓙᓝᓒᓘᓗ"), new object[0]); } }
        public override string Name { get { return StringDecoder.a("ᒱᒽᒶᒵᒉᒫᓛᓊᓗᓍᓎᓍ"); } }

		#region Validation
        public PanelPlacement GetHtmlLocation() { return _htmlLocation; }
        protected internal override string GetLimitName()
        {
            return StringDecoder.a("ᒱᓝᓖᓕᒫᓛᓊᓗᓍᓎᓍ");
        }

		public override ValidationResult Granted(LicenseContext context)
		{
            // Outside a web host this limit adds nothing and only the child limits decide.
            if (ValueConverter.IsWebHostingEnvironment())
            {
                System.Web.UI.Control c = context.GetControl();

                // With no control there is no page to brand, which counts as an error unless the
                // call comes from a web service; a web service with no control falls through to
                // the child limits.
                if (c == null)
                {
                    if (!context.IsWebService())
                        return context.ReportError(StringDecoder.a("ᒮᓈᒬᓘᓞᓕᓍᒷᓘᓝᒰᓎᓝᒹᓊᓐᓎ"), this, null, ErrorSeverity.Low, new object[0]);
                }
                else if (!RenderHtml(context))
                    return ValidationResult.Denied;
            }

			// The child limits are granted (a use counted), not only validated.
			return base.Granted(context);
		}

		protected bool RenderHtml(LicenseContext context)
		{
            System.Web.UI.Control control = context.GetControl();

            string html = _html;

            System.Web.HttpContext hc = context.GetHttpContext();

            string url = hc == null ? null : hc.Request.Url.ToString();
            // Removes any earlier copy of the marker parameter from the request URL so it is not
            // repeated, along with the '&' or '?' just before it. For example, with the marker at
            // index 10 after an '&' and the next '&' at index 18, index becomes 9 and characters 9
            // to 17 are removed; with no later '&', everything from index 9 on is cut.
            int index = url.IndexOf(StringDecoder.a("ᓈᓈᓊᓌᓝᓒᓟᓊᓝᓎ"));
            if (index > -1)
            {
                int end = url.IndexOf('&', index);
                if (url[index - 1] == '&' || url[index - 1] == '?')
                    index--;
                if (end == -1)
                    url = url.Substring(0, index);
                else
                    url = url.Remove(index, end - index);
            }

            // The parameter goes back on with one of two prefixes depending on whether the URL
            // already has a '?' query part, followed by this limit's Id.
            if (url.IndexOf('?') == -1)
                url += StringDecoder.a("ᒨᓈᓈᓊᓌᓝᓒᓟᓊᓝᓎᒦ") + Id;
            else
                url += StringDecoder.a("ᒏᓈᓈᓊᓌᓝᓒᓟᓊᓝᓎᒦ") + Id;


            string[] templateVariableValues = BuildTemplateValues(context,url,false);

			html = FillTemplate(html, HtmlBrandedLimit.TemplateVariables, templateVariableValues);
			
			// Whether the page accepted the handlers is what Granted uses to deny or continue.
			return context.RegisterPageHandlers(html, Id, control, _htmlLocation, false);
		}

        /// <summary>
        /// When all is true, fixed literal values replace the license's support URL, phone and
        /// email, so the result does not depend on the context's license.
        /// </summary>
        public string[] BuildTemplateValues(LicenseContext context, string transferData, bool all)
        {
            string redirect = all ? StringDecoder.a("ᓑᓝᓝᓙᒣᒘᒘᓠᓠᓠᒗᓌᓘᓖᓙᓊᓗᓢᒗᓌᓘᓖ") : context.GetLicense()["SupportUrl"] as string;
            string html = null;

            if (redirect != null)
            {
                // A redirect without the separator string gets a prefix prepended before it is
                // resolved against the context.
                int pos = redirect.IndexOf(StringDecoder.a("ᒣᒘᒘ"));

                if (pos == -1)
                    redirect = StringDecoder.a("ᓑᓝᓝᓙᒣᒘᒘ") + redirect;

                html = ValueConverter.ResolveUri(redirect, context).ToString();
            }

            // A license file without a theme falls back to a default theme built from the default
            // base color.
            SuperFormTheme theme = License.LicenseFile.Theme;

            if (theme == null)
                theme = new SuperFormTheme(SuperFormTheme.DefaultBaseColor);

            // Each color comes from FindColor with a list of names and a fallback, then is turned
            // into a string by ColorCodec. The values follow the order of TemplateVariables,
            // starting with Id, LicenseId and transferData and ending with the context's id.
            string[] rv = new string[] {
                Id, License.LicenseId, transferData, LicenseInfoProvider.GetCurrent().GetDescription(),
                all ? StringDecoder.a("ᒑᒚᒛᒜᒒᒉᒝᒞᒟᒖᒠᒡᒢᒙ") : context.GetLicense()["SupportPhone"] as string,
                all ? StringDecoder.a("ᓜᓞᓙᓙᓘᓛᓝᒩᓌᓘᓖᓙᓊᓗᓢᒗᓌᓘᓖ") : context.GetLicense()["SupportEmail"] as string, html,
                ColorCodec.ColorToString(theme.GetColors().FindColor(StringDecoder.a("ᓋᓞᓝᓝᓘᓗᓏᓊᓌᓎ"), new string[] { StringDecoder.a("ᓀᓎᓋᒹᓊᓗᓎᓕ"), StringDecoder.a("ᓀᓎᓋᒫᓊᓜᓎ"), StringDecoder.a("ᒹᓊᓗᓎᓕ"), StringDecoder.a("ᒫᓊᓌᓔ"), StringDecoder.a("ᒫᓊᓜᓎ") })),
                ColorCodec.ColorToString(theme.GetColors().FindColor(StringDecoder.a("ᓋᓞᓝᓝᓘᓗ"), new string[] { StringDecoder.a("ᓀᓎᓋᒽᓎᓡᓝ"), StringDecoder.a("ᒽᓎᓡᓝ") })),
                ColorCodec.ColorToString(theme.GetColors().FindColor(StringDecoder.a("ᓋᓕᓞᓎ"), new string[] { StringDecoder.a("ᓀᓎᓋᒵᓒᓗᓔᒽᓎᓡᓝ"), StringDecoder.a("ᓀᓎᓋᒽᓎᓡᓝ"), StringDecoder.a("ᒵᓒᓗᓔᒽᓎᓡᓝ"), StringDecoder.a("ᒽᓎᓡᓝ") })),
                ColorCodec.ColorToString(theme.GetColors().FindColor(StringDecoder.a("ᓋᓞᓝᓝᓘᓗᓏᓊᓌᓎ"), new string[] { StringDecoder.a("ᓀᓎᓋᒼᓒᓍᓎ"), StringDecoder.a("ᓀᓎᓋᒹᓊᓗᓎᓕ"), StringDecoder.a("ᓀᓎᓋᒫᓊᓜᓎ"), StringDecoder.a("ᒹᓊᓗᓎᓕ"), StringDecoder.a("ᒫᓊᓌᓔ"), StringDecoder.a("ᒫᓊᓜᓎ") })),
                ColorCodec.ColorToString(theme.GetColors().FindColor(StringDecoder.a("ᓋᓞᓝᓝᓘᓗᓏᓊᓌᓎ"), new string[] { StringDecoder.a("ᓀᓎᓋᒼᓒᓍᓎᒽᓎᓡᓝ"), StringDecoder.a("ᓀᓎᓋᒽᓎᓡᓝ"), StringDecoder.a("ᒽᓎᓡᓝ") })),
                ColorCodec.ColorToString(theme.GetColors().FindColor(StringDecoder.a("ᓋᓞᓝᓝᓘᓗᓏᓊᓌᓎ"), new string[] { StringDecoder.a("ᓀᓎᓋᒼᓒᓍᓎᒵᓒᓗᓔᒽᓎᓡᓝ"), StringDecoder.a("ᓀᓎᓋᒵᓒᓗᓔᒽᓎᓡᓝ"), StringDecoder.a("ᒵᓒᓗᓔᒽᓎᓡᓝ"), StringDecoder.a("ᒽᓎᓡᓝ") })),
                ColorCodec.ColorToString(theme.GetColors().FindColor(StringDecoder.a("ᓠᓑᓒᓝᓎ"), new string[] { StringDecoder.a("ᓀᓎᓋᒼᓒᓍᓎᒼᓙᓕᓒᓝᓝᓎᓛᒯᓊᓍᓎ"), StringDecoder.a("ᒼᓒᓍᓎᒼᓙᓕᓒᓝᓝᓎᓛᒯᓊᓍᓎ"), StringDecoder.a("ᒫᓊᓜᓎᒱᓒᓐᓑᓕᓒᓐᓑᓝ") })),
                ColorCodec.ColorToString(theme.GetColors().FindColor(StringDecoder.a("ᓋᓞᓝᓝᓘᓗ"), new string[] { StringDecoder.a("ᓀᓎᓋᒼᓞᓙᓙᓘᓛᓝᒽᓒᓝᓕᓎᒽᓎᓡᓝ"), StringDecoder.a("ᒼᓞᓙᓙᓘᓛᓝᒽᓒᓝᓕᓎᒽᓎᓡᓝ"), StringDecoder.a("ᒱᓎᓊᓍᓎᓛᒽᓎᓡᓝ"), StringDecoder.a("ᒽᓎᓡᓝ") })),
                ColorCodec.ColorToString(theme.GetColors().FindColor(StringDecoder.a("ᓋᓞᓝᓝᓘᓗ"), new string[] { StringDecoder.a("ᓀᓎᓋᒱᓎᓊᓍᓎᓛᒬᓘᓕᓘᓛ"), StringDecoder.a("ᓀᓎᓋᒹᓊᓗᓎᓕ"), StringDecoder.a("ᓀᓎᓋᒫᓊᓜᓎ"), StringDecoder.a("ᒹᓊᓗᓎᓕ"), StringDecoder.a("ᒫᓊᓌᓔ"), StringDecoder.a("ᒫᓊᓜᓎ") })),
                ColorCodec.ColorToString(theme.GetColors().FindColor(StringDecoder.a("ᓋᓞᓝᓝᓘᓗ"), new string[] { StringDecoder.a("ᓀᓎᓋᒱᓎᓊᓍᓎᓛᒽᓎᓡᓝᒬᓘᓕᓘᓛ"), StringDecoder.a("ᓀᓎᓋᒽᓎᓡᓝ"), StringDecoder.a("ᒽᓎᓡᓝ") })),
                context.GetId() };

			return rv;
        }

		#endregion

        #region Serialization

        protected override bool ReadFromXml(XmlReader reader)
        {
            // Clearing the HTML first keeps a previous value from surviving when the element has
            // no HTML child.
            _html = null;

            string location = reader.GetAttribute(StringDecoder.a("ᓕᓘᓌᓊᓝᓒᓘᓗ"));

            if (location != null)
                _htmlLocation = (PanelPlacement)ValueConverter.ParseInt32(location);
            else
                _htmlLocation = PanelPlacement.Top;

            // An empty element has no children or end tag, so one Read moves past it and loading
            // succeeds.
            if (reader.IsEmptyElement)
            {
                reader.Read();

                return true;
            }

            reader.Read();

            // Reads child elements until the first node that is not a start element, normally this
            // element's end tag. That node is consumed before leaving.
            while (!reader.EOF)
            {
                if (reader.IsStartElement())
                {
                    string name = reader.Name;

                    if (name == StringDecoder.a("ᒱᓝᓖᓕ"))
                    {
                        // Steps into the element, reads its text content as the HTML and moves on,
                        // then continues without Skip because the reader has already advanced.
                        reader.Read();
                        _html = reader.ReadString();
                        reader.Read();
                        continue;
                    }

                    if (name == StringDecoder.a("ᒵᓒᓖᓒᓝ"))
                    {
                        // The nested limit element is handed to ReadExtendedSettings; if it fails,
                        // the whole read fails.
                        if (ReadExtendedSettings(reader))
                            continue;
                        return false;
                    }

                    // Any unknown child element is skipped whole.
                    reader.Skip();
                }
                else
                {
                    reader.Read();
                    break;
                }
            }

            return true;
        }
        #endregion
    }
}

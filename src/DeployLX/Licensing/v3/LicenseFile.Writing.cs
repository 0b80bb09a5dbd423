using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// The part of LicenseFile that writes the document, prepares a file read from a resource or a
	/// string, and marks a file as used by a validation.
	/// </summary>
	internal sealed partial class LicenseFile
	{
		/// <summary>
		/// Where the file is saved; read from the file.
		/// </summary>
		private SaveTarget _saveTo;

		/// <summary>
		/// Whether the file is where it was saved, or a copy, or moved; found when it is read.
		/// </summary>
		private LocationKind _locationState;

		/// <summary>
		/// What has happened to the file since it was loaded.
		/// </summary>
		private DisposalMode _disposition;

		/// <summary>
		/// Readies a file that was read from a resource or from text rather than from its own
		/// file: it counts as being at its original location (no file id applies), and each
		/// license points at it.
		/// </summary>
		public void Prepare()
		{
			_locationState = LocationKind.Original;
			foreach(SecureLicense license in _licenses)
				license._licenseFile = this;
		}

		/// <summary>
		/// Marks the file as used by a validation in the context, which then keeps it until it is
		/// released. With save, the file is written back to its location, so a copied or moved
		/// file records where it is now; a failure to save is noted in the context.
		/// </summary>
		public void MarkUsed(LicenseContext context, bool save)
		{
			_disposition = DisposalMode.Used;
			context.TrackLicenseFile(this);
			if(save && _location != null && _locationState != LocationKind.Original)
			{
				try
				{
					this.SaveInPlace(true);
					_locationState = LocationKind.Original;
				}
				catch(Exception ex)
				{
					context.ReportError("The license file {0} could not be saved.", this, ex, ErrorSeverity.Low, new object[] { _location });
				}
			}
		}

		/// <summary>
		/// The document as XML text: the file's attributes, its licenses, values, resources, theme
		/// and template license. Complete also writes the editor state.
		/// </summary>
		public string ToString(LicenseSigner signing)
		{
			StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
			XmlTextWriter writer = new XmlTextWriter(text);
			writer.Formatting = Formatting.Indented;
			writer.WriteStartElement(StringDecoder.Decode("ᒵᓒᓌᓎᓗᓜᓎᓜ"));
			if(_id != null)
				writer.WriteAttributeString(StringDecoder.Decode("ᓒᓍ"), _id);
			if(_saveTo != SaveTarget.Default)
				writer.WriteAttributeString(StringDecoder.Decode("ᓜᓊᓟᓎᒽᓘ"), ((int)_saveTo).ToString(CultureInfo.InvariantCulture));
			if(_fileId != 0)
			{
				byte[] id = new byte[9];
				Buffer.BlockCopy(BitConverter.GetBytes(_fileId), 0, id, 0, 8);
				writer.WriteAttributeString(StringDecoder.Decode("ᓏᓒᓕᓎᒲᓍ"), BrowserLauncher.EncodeBytes(id, null));
			}
			if(_releaseVersion != 0)
				writer.WriteAttributeString(StringDecoder.Decode("ᓛᓎᓕᓎᓊᓜᓎ"), _releaseVersion.ToString(CultureInfo.InvariantCulture));
			if(!_autoIncrementReleaseVersion)
				writer.WriteAttributeString(StringDecoder.Decode("ᓊᓞᓝᓘᒲᓗᓌᓛᓎᓖᓎᓗᓝᒻᓎᓕᓎᓊᓜᓎᒿᓎᓛᓜᓒᓘᓗ"), StringDecoder.Decode("ᓏᓊᓕᓜᓎ"));
			if(_originalLocation != null)
				writer.WriteAttributeString(StringDecoder.Decode("ᓘᓛᓒᓐᓒᓗᓊᓕᒵᓘᓌᓊᓝᓒᓘᓗ"), _originalLocation);
			if(_suggestedSaveLocation != null)
				writer.WriteAttributeString(StringDecoder.Decode("ᓜᓞᓐᓐᓎᓜᓝᓎᓍᒼᓊᓟᓎᒵᓘᓌᓊᓝᓒᓘᓗ"), _suggestedSaveLocation);

			foreach(SecureLicense license in _licenses)
				license.WriteToXml(writer, signing, null);
			_metaValues.WriteToXml(writer, StringDecoder.Decode("ᒶᓎᓝᓊᒿᓊᓕᓞᓎᓜ"));
			if(signing == LicenseSigner.Complete)
				_editorState.WriteToXml(writer, StringDecoder.Decode("ᒮᓍᓒᓝᓘᓛᒼᓝᓊᓝᓎ"));
			_resources.WriteToXml(writer, StringDecoder.Decode("ᒻᓎᓜᓘᓞᓛᓌᓎᓜ"));
			if(_superFormTheme != null && _superFormTheme.NeedsSerialization())
				_superFormTheme.SaveToXml(writer, signing);
			if(_templateLicense != null)
			{
				writer.WriteStartElement(StringDecoder.Decode("ᒽᓎᓖᓙᓕᓊᓝᓎ"));
				_templateLicense.WriteToXml(writer, signing, new byte[32]);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.Flush();
			return text.ToString();
		}
	}
}

/*
 * Combines its child limits as an Or limit: Granted and Validate both go to InnerValidate, passing
 * true when granting and false when validating. The CheckLastValidFirst flag defaults to true.
 * WriteToXml stores it only when it is false, and ReadFromXml treats any value but "false",
 * including a missing attribute, as true before reading the child limits with ReadLimits.
 */
using System;
using System.Xml;
using System.ComponentModel;

namespace DeployLX.Licensing.v3
{
	[Serializable]
	internal partial class OrLimit : Limit
	{
		private bool _checkLastValidFirst = true;

		public OrLimit()
		{
		}

		public override string Description
		{
			get
			{
				return LocalizedText.GetString("OrLimit_Description");
			}
		}

		public override string Name
		{
			get
			{
				return "Or";
			}
		}

		public bool GetCheckLastValidFirst()
		{
			return _checkLastValidFirst;
		}

		public void SetCheckLastValidFirst(bool value)
		{
			this.CheckReadOnly();
			if(_checkLastValidFirst == value) return;
			_checkLastValidFirst = value;
			this.FireChanged("#LimitPropertyChanged:CheckLastValidFirst");
		}

		public override ValidationResult Granted(LicenseContext context)
		{
			return this.InnerValidate(context, true);
		}

		public override ValidationResult Validate(LicenseContext context)
		{
			return this.InnerValidate(context, false);
		}

		protected override bool ReadFromXml(XmlReader reader)
		{
			_checkLastValidFirst = (reader.GetAttribute("CheckLastValidFirst") != "false");
			return this.ReadLimits(reader);
		}
		
		protected override bool WriteToXml(XmlWriter writer, LicenseSigner signing)
		{
			if(!_checkLastValidFirst) writer.WriteAttributeString("CheckLastValidFirst", "false");
			return true;
		}
	}
}

/*
 * A masked edit box in which the mask character 'C' accepts only characters from CharacterSet,
 * while every other mask character is parsed by the base class. Under upper casing the set is
 * matched in uppercase and the typed character is replaced by its uppercase form.
 */
namespace DeployLX.Licensing.v3
{
	using System;
	using System.Windows.Forms;
	using DeployLX.Licensing.v3;
	
	[Serializable]
	internal class LicenseCodeTextBox : PromptMaskedEdit
	{
		private string _characterSet;
		private string _characterSetUpper;
        
		public LicenseCodeTextBox() : base()
		{
		}

		public string CharacterSet
		{
			get
			{
				return _characterSet;
			}
			set
			{
				_characterSet = value;
				// Drops the cached uppercase set so that the next upper-cased check rebuilds it
				// from the new value.
				_characterSetUpper = null;
			}
		}

		internal override PromptMaskedEdit.MaskCharValidator ParseMaskCharacter(char c, int position)
		{
			if (c == 'C')
				return new PromptMaskedEdit.MaskCharValidator(ParseCharacter);
			else
				return base.ParseMaskCharacter(c, position);
		}
		
		private bool ParseCharacter(ref char c, CharacterCasing casing)
		{
			if (_characterSet == null)
				return false;
			
			if (casing == CharacterCasing.Upper)
			{
				char upper = char.ToUpper(c);
				if (_characterSetUpper == null)
				{
					_characterSetUpper = _characterSet.ToUpper();
				}
				// Both the typed character and its uppercase form are tried, so typing 'a' is
				// accepted and stored as 'A' when the set holds "a" or "A".
				if (_characterSetUpper.IndexOf(c) != -1 || _characterSetUpper.IndexOf(upper) != -1)
				{
					c = upper;
					return true;
				}
				return false;
			}
			else
			{
				return _characterSet.IndexOf(c) != -1;
			}
		}
	}
}

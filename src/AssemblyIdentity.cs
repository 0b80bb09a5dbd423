/*
 * Parses a comma-separated assembly display name into its simple name, version, culture and public
 * key token. The parts can then be edited and turned back into an AssemblyName or a display
 * string.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text;

	internal sealed class AssemblyIdentity {
		private string name, culture, publicKeyToken;
		private Version version;

		public AssemblyIdentity( string name) {
			SecurityChecks.ThrowIfNull(name, "name");
			string[] parts = name.Split( new char[]{ ','});
			foreach( string part in parts)
			{
				int separator = part.IndexOf( '=');
				if( separator == -1)
				{
					this.name = part.Trim();
				}
				else
				{
					// Keys are trimmed and matched without regard to case; any key other than the
					// three below throws NotSupportedException.
					string key = part.Substring( 0, separator).ToLower( CultureInfo.InvariantCulture).Trim();
					switch( key)
					{
						case "version":
							version = new Version( part.Substring( separator + 1).Trim());
							break;
						case "culture":
							culture = part.Substring( separator + 1).Trim();
							break;
						case "publickeytoken":
							publicKeyToken = part.Substring( separator + 1).Trim();
							break;
						default:
							throw new NotSupportedException();
					}
				}
			}
		}

		public string Name {
			get { return name; }
			set { name = value; }
		}

		public Version Version {
			get { return version; }
			set { version = value; }
		}

		public string Culture {
			get { return culture; }
			set { culture = value; }
		}

		public string PublicKeyToken {
			get { return publicKeyToken; }
			set { publicKeyToken = value; }
		}

		public AssemblyName ToAssemblyName() {
			AssemblyName assemblyName = new AssemblyName();
			assemblyName.Name = this.Name;
			assemblyName.Version = this.Version;
			// A culture of "Neutral" in any letter case leaves CultureInfo unset, just as a
			// missing culture does.
			if( this.Culture != null && !string.Equals( this.Culture, "Neutral", StringComparison.OrdinalIgnoreCase))
			{
				assemblyName.CultureInfo = new CultureInfo( this.Culture);
			}
			// A token of "null" in any case is treated like no token.
			if( this.PublicKeyToken != null && !string.Equals( this.PublicKeyToken, "null", StringComparison.OrdinalIgnoreCase))
			{
				// Hex digits are read in pairs, and index >> 1 maps the character position to the
				// byte position, so "0a0b" puts 10 in byte 0 and 11 in byte 1.
				byte[] token = new byte[8];
				for( int index = 0; index < this.PublicKeyToken.Length; index += 2)
				{
					byte value = Convert.ToByte( this.PublicKeyToken.Substring( index, 2), 16);
					token[index >> 1] = value;
				}   
				assemblyName.SetPublicKeyToken( token);
			}
			return assemblyName;
		}

		public string DisplayName() {
			StringBuilder builder = new StringBuilder();
			if( name != null)
			{
				builder.Append( name);
				
				// The version, culture and token are appended only when all three are set;
				// otherwise the result is just the name.
				if( version != null && culture != null && publicKeyToken != null)
				{
					builder.Append( ", ");
					if( version != null){
						builder.Append( "Version=");
						builder.Append(version.ToString());
					}
					builder.Append( ", ");
					if( culture != null){
						builder.Append( "Culture=");
						builder.Append(culture);
					}
					builder.Append( ", ");
					if( publicKeyToken != null){
						builder.Append( "PublicKeyToken=");
						builder.Append(publicKeyToken);
					}
				}
			}
			return builder.ToString();
		}
	}

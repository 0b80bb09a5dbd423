/*
 * Helpers for assembly and type names: cutting the version out of a display name, resolving a type
 * name through several fallbacks, and reading an assembly's file version. The resolver swallows
 * load failures while it tries fallbacks and lets an error surface only at the end, when
 * throwOnError is set.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;

	internal sealed class AssemblyNames {

		private AssemblyNames() {
		}

		/// <summary>
		/// Gets the full name of the assembly without its version part.
		/// </summary>
		/// <param name="assembly">The assembly in question.</param>
		/// <returns>The full name without the version.</returns>
		public static string StripVersion( Assembly assembly) {
			return StripVersion( assembly.FullName);
		}

		/// <summary>
		/// Removes the version part from a type or assembly name.
		/// </summary>
		/// <param name="name">The name in question.</param>
		/// <returns>The name without the version.</returns>
		public static string StripVersion( string name) {
			int start = name.IndexOf( "Version=");
			if( start == -1)
			{
				return name;
			}

			start = name.LastIndexOf( ',', start);
			if( start == -1)
			{
				return null;
			}
			int end = name.IndexOf( ',', start + 1);
			if( end == -1)
			{
				return name.Substring( 0, start);
			}
			else
			{
				return name.Substring( 0, start) + name.Substring( end);
			}
		}

		public static Type ResolveType( string typeName, bool throwOnError, string defaultNamespace) {
			Type type = null;
			
			try
			{
				// A case-insensitive lookup that does not throw; any exception is ignored so that
				// the fallbacks below still run.
				type = Type.GetType( typeName, false, true);
			}catch( Exception){
			}
			
			if( type == null)
			{
				// A trailing dot is added so the namespace can be prefixed directly, as in
				// "My.Types" plus "Widget" giving "My.Types.Widget".
				if( defaultNamespace != null && defaultNamespace[defaultNamespace.Length - 1] != '.')
				{
					defaultNamespace += '.';
				}
				int comma = typeName.IndexOf( ",");
				if( comma > -1)
				{
					string shortTypeName = typeName.Substring( 0, comma);
					string assemblyName = typeName.Substring( comma + 1).Trim();
					Assembly assembly = null;
					try
					{
						assembly = Assembly.Load( assemblyName);
					}catch{
					}
					if( assembly == null)
					{
						try
						{
							assembly = Assembly.Load( assemblyName);
						}catch{
						}
					}
					if( assembly == null)
					{
						try
						{
							// Drops the public key token and everything after it, then retries the
							// load.
							assemblyName = Regex.Replace( assemblyName, @", PublicKeyToken=.*$", "");
							assembly = Assembly.Load( assemblyName);
						}catch{
						}
					}
					// Only a bare simple name, with no further comma, is matched against loaded
					// assemblies, ignoring case.
					if( assembly == null && assemblyName.IndexOf( ',') < 0)
					{
						foreach( Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
						{
							if( string.Compare( loaded.GetName().Name, assemblyName, true) == 0)
							{
								assembly = loaded;
								break;
							}
						}
					}
					
					if( assembly != null)
					{
						type = assembly.GetType( shortTypeName, throwOnError, true);
						if( type == null && defaultNamespace != null)
						{
							type = assembly.GetType( defaultNamespace + shortTypeName, throwOnError, true);
						}
					}
				}
				else
				{
					// With no assembly part, each loaded assembly is searched for the name as
					// given and then with the default namespace, and the search stops at the first
					// match.
					foreach( Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
					{
						type = loaded.GetType( typeName, false, true);
						if( type != null)
						{
							break;
						}
						if( defaultNamespace != null)
						{
							type = loaded.GetType( defaultNamespace + typeName, false, true);
						}
						if( type != null)
						{
							break;
						}
					}
				}
			}
			if( type == null)
			{
				if( throwOnError)
				{
					// Repeats the first lookup with throwing enabled, so the caller gets the
					// exception that Type.GetType raises for the original name.
					type = Type.GetType( typeName, true, true);
				}
			}
			return type;
		}

		public static Type ResolveType( string typeName, bool throwOnError) {
			return ResolveType( typeName, throwOnError, null);
		}

		

		/// <summary>
		/// Get the FileVersion attribute or the file or the version of the assembly.
		/// </summary>
		/// <param name="assembly"></param>
		/// <returns></returns>
		public static LicenseStatus GetFileVersion( Assembly assembly) {
			SecurityChecks.ThrowIfNull(assembly, "assembly");
			AssemblyFileVersionAttribute attribute = 
				Attribute.GetCustomAttribute( assembly, typeof(AssemblyFileVersionAttribute ), 
				true) as AssemblyFileVersionAttribute;
			// The AssemblyFileVersion attribute is used first, then the file's version resource;
			// if reading the file throws, a default Version() is wrapped instead.
			if( attribute == null)
			{
				try
				{
					return AssemblyNames.GetVersionFromFile( assembly);
				}catch
				{
				}
			}
			else
			{
				return new LicenseStatus( attribute.Version);
			}
			return new LicenseStatus( new Version());
		}

		private static LicenseStatus GetVersionFromFile( Assembly assembly) {
			System.Diagnostics.FileVersionInfo versionInfo = null;
			// Only assemblies that are not dynamic and whose code base is a file URI have a file
			// to read; any other assembly falls back to the version in its name.
			if( !(assembly is System.Reflection.Emit.AssemblyBuilder) 
				&& (string.Compare( "file", 0, assembly.CodeBase, 0, 4, true, CultureInfo.InvariantCulture) == 0))
			{
				versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo( new Uri( assembly.CodeBase).LocalPath);
				if( versionInfo != null)
				{
					return new LicenseStatus( versionInfo.FileVersion); 
				}
			}	
			return new LicenseStatus( assembly.GetName().Version.ToString());

		}
	}

/*
 * Lets a license limit run custom code when the license is validated and when it is granted. Each
 * script is either C# or Visual Basic source text or an "Assembly" definition that names a public
 * static method in an existing assembly. CreateUnit wraps source text into static ValidateScript
 * and GrantedScript methods of a generated type, and AssertCompiledScript compiles that type
 * through CodeDom or loads a precompiled copy. GetInvokeMethod resolves external definitions
 * instead. RunScript joins these for Validate and Granted, and the base limit's checks run only
 * after the script succeeds. Changing either script discards the cached compiled type.
 */
using System;
using System.Reflection;
using System.CodeDom.Compiler;
using System.CodeDom;
using System.Xml;
using System.ComponentModel;
using System.IO;

namespace DeployLX.Licensing.v3
{
	[Serializable()]
	internal sealed class ScriptLimit : SuperFormLimit
	{
		/// <summary>
		/// Cached generated type that holds the script methods. typeof(Object) marks that neither
		/// script needs compiling, and null makes AssertCompiledScript rebuild it.
		/// </summary>
		private Type _compiledScript;
		/// <summary>
		/// Base64 text of a prebuilt assembly, read from the Compiled element and used only when
		/// ShouldPreCompile is set and debug is off.
		/// </summary>
		private string _precompiledSource;
		private MethodInfo _validateInvoke;
		private MethodInfo _grantedInvoke;
		private string _language;
		private string _validateScript;
		private string _grantedScript;
		private bool _shouldPreCompile;
		private LicenseValuesDictionary _properties;

		public ScriptLimit()
		{
			this._properties = new LicenseValuesDictionary();
			this._properties.Changed += new ChangeHandler(OnPropertiesChanged);
		}

		private void OnPropertiesChanged(object sender, ItemChangedEventArgs e)
		{
			this.OnPropertyChanged(sender, "PropertiesChanged", e);
		}

		public string Language
		{
			get { return this._language; }
			set
			{
				this.CheckReadOnly();
				if (this._language != value)
				{
					if (value != null)
					{
						// Names are compared upper-cased, so "cSharp" passes. These are the same
						// names CreateUnit maps to a provider, and null is allowed and later means
						// C#.
						switch (value.ToUpper())
						{
							case "C#":
							case "CS":
							case "CSHARP":
							case "VB":
							case "VBASIC":
							case "VISUAL BASIC":
								break;
							default:
								throw new SecureLicenseException("BadLanguage");
						}
					}
					this._language = value;
					this.FireChanged("Language");
				}
			}
		}

		public string ValidateScript
		{
			get { return this._validateScript; }
			set
			{
				this.CheckReadOnly();
				if (this._validateScript != value)
				{
					// Malformed "Assembly: " definitions are rejected on assignment, so
					// GetInvokeMethod can rely on finding a comma with a dot before it.
					this.AssertValidDefinition(value);
					this._validateScript = value;
					this.FireChanged("ValidateScriptChanged");
					// Clearing both caches makes the next AssertCompiledScript compile the new
					// text instead of reusing code built from the old text.
					this._precompiledSource = null;
					this._compiledScript = null;
				}
			}
		}

		/// <summary>
		/// Checks only the shape of an external definition: there must be a comma, and a '.'
		/// somewhere before it. Plain source text passes without checks.
		/// </summary>
		private void AssertValidDefinition(string definition)
		{
			if (definition != null && definition.StartsWith("Assembly: "))
			{
				int startType = definition.IndexOf(',');
				if (startType == -1)
				{
					throw new SecureLicenseException("BadScriptLocate");
				}
				// Searches backwards from the comma, so the last dot before it separates the type
				// from the method name.
				int startMethod = definition.LastIndexOf('.', startType);
				if (startMethod == -1)
				{
					throw new SecureLicenseException("BadScriptLocate");
				}
			}
		}

		public string GrantedScript
		{
			get { return this._grantedScript; }
			set
			{
				this.CheckReadOnly();
				if (this._grantedScript != value)
				{
					this.AssertValidDefinition(value);
					this._grantedScript = value;
					this.FireChanged("GrantedScriptChanged");
					this._precompiledSource = null;
					this._compiledScript = null;
				}
			}
		}

		public bool ShouldPreCompile
		{
			get { return this._shouldPreCompile; }
			set 
			{
				this.CheckReadOnly();
				if (this._shouldPreCompile != value)
				{
					this._shouldPreCompile = value;
					this.FireChanged("PreCompileChanged"); 
				}
			}
		}

		public LicenseValuesDictionary Properties
		{
			get { return this._properties; }
		}

		public override string Description
		{
			get { return LocalizedText.GetString("ScriptLimitDescription", new object[0]); }
		}

		public override string Name
		{
			get { return "Script"; }
		}

		/// <summary>
		/// Sets _compiledScript, trying three steps in order: nothing to compile, then the
		/// precompiled assembly, then a fresh CodeDom compile. With debug set, the precompiled path
		/// is skipped and the generated type name ends in 0.
		/// </summary>
		private void AssertCompiledScript(bool debug)
		{
			if (this._compiledScript == null)
			{
				// When both scripts are absent or external, no generated type is needed.
				// typeof(Object) is cached as a non-null marker, and RunScript resolves external
				// methods itself.
				if ((this._validateScript == null || this._validateScript.StartsWith("Assembly")) && (this._grantedScript == null || this._grantedScript.StartsWith("Assembly")))
				{
					this._compiledScript = typeof(Object);
					return;
				}
				if ((!debug) && this._precompiledSource != null && this._shouldPreCompile)
				{
					try
					{
						byte[] sourceCode = Convert.FromBase64String(this._precompiledSource);
						string sourcePath = null;
						// Tries four locations in turn: a temp file, the app domain's dynamic
						// directory (skipped when null), common application data, then the system
						// folder. It stops at the first location that can be written, and a failed
						// write moves on to the next.
						for (int k = 0; k < 4; k++)
						{
							try
							{
								switch (k)
								{
									case 0: 
										sourcePath = Path.GetTempFileName(); 
										break;
									case 1:
										if (AppDomain.CurrentDomain.DynamicDirectory == null)
										{
											continue;
										}
										sourcePath = Path.Combine(AppDomain.CurrentDomain.DynamicDirectory, string.Format("{0}.dll", this.GetLimitTypeName()));
										break;
									case 2: 
										sourcePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), string.Format("{0}.dll", this.GetLimitTypeName())); 
										break;
									case 3: 
										sourcePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), string.Format("{0}.dll", this.GetLimitTypeName())); 
										break;
								}
								using (FileStream fs = new FileStream(sourcePath, FileMode.Create, FileAccess.Write, FileShare.None))
								{
									fs.Write(sourceCode, 0, sourceCode.Length);
									fs.Flush();
									fs.Close();
								}
								break;
							}
							catch { }
						}
						Assembly assembly = Assembly.LoadFile(sourcePath);
						// The type is looked up by this namespace plus the limit type name,
						// ignoring case. If it is missing, the written file is deleted and a
						// normal compile follows.
						this._compiledScript = assembly.GetType(string.Format("{0}.{1}", typeof(ScriptLimit).Namespace, this.GetLimitTypeName()), false, true);
						if (this._compiledScript != null)
						{
							return;
						}
						File.Delete(sourcePath);
					}
					catch { }
				}
				// With debug the name ends in _0. Otherwise it ends in the current tick count, so
				// each compile gets a distinct type name.
				string name = string.Format("Limit_{0}_{1}", this.GetLimitTypeName(), debug ? 0 : DateTime.Now.Ticks);
				CodeCompileUnit unit = new CodeCompileUnit();
				CodeDomProvider provider = this.CreateUnit(unit, name);
				ICodeCompiler compiler = provider.CreateCompiler();
				// References this assembly so the generated methods can take LicenseContext,
				// ScriptLimit and SecureLicense parameters.
				CompilerParameters comparams = new CompilerParameters(new string[] { "System.dll", "System.Design.dll", typeof(ScriptLimit).Assembly.Location});
				// The assembly is kept in memory unless both precompile and debug are set, in
				// which case it is written to disk.
				comparams.GenerateInMemory = !this._shouldPreCompile || !debug;
				comparams.IncludeDebugInformation = false;
				CompilerResults results = compiler.CompileAssemblyFromDom(comparams, unit);
				// Every compiler error text is joined, one per line, into the thrown exception.
				if (results.Errors.HasErrors)
				{
					SecureLicenseException ex = new SecureLicenseException("BadScript");
					System.Text.StringBuilder message = new System.Text.StringBuilder();
					foreach (System.CodeDom.Compiler.CompilerError error in results.Errors)
					{
						message.Append(error.ErrorText);
						message.Append(Environment.NewLine);
					}
					ex.SetError(message.ToString());
					throw ex;
				}
				// throwOnError is true, so a missing generated type throws instead of leaving the
				// cache null.
				this._compiledScript = results.CompiledAssembly.GetType(string.Concat(typeof(ScriptLimit).Namespace, '.', name), true, true);
			}
		}

		public override ValidationResult Validate(LicenseContext context)
		{
			// When the script fails, its result is returned as it is and the base checks do not
			// run.
			ValidationResult result = this.RunScript(context, this._validateScript, "ValidateScript");
			return Limit.IsSuccess(result) ? base.Validate(context) : result;
		}

		public override ValidationResult Granted(LicenseContext context)
		{
			ValidationResult result = this.RunScript(context, this._grantedScript, "GrantedScript");
			return Limit.IsSuccess(result) ? base.Granted(context) : result;
		}

		/// <summary>
		/// Runs a script: the method an "Assembly" definition names, otherwise the compiled one.
		/// No script passes; a script that refuses, or cannot be run, refuses.
		/// </summary>
		private ValidationResult RunScript(LicenseContext context, string script, string name)
		{
			if (script == null)
			{
				return ValidationResult.Valid;
			}
			try
			{
				this.AssertCompiledScript(false);
				// External definitions are resolved on each call. Compiled scripts are found by
				// the method name CreateUnit gave them, which is the name argument.
				MethodInfo invoke = script.StartsWith("Assembly") ? GetInvokeMethod(script) : this._compiledScript.GetMethod(name);
				// Static call with (context, this limit, license), matching the generated
				// parameter list. A non-success result is turned into a refusal error.
				ValidationResult result = (ValidationResult)invoke.Invoke(null, new object[] { context, this, this.License });
				return Limit.IsSuccess(result) ? result : context.ReportError("The script of {0} refused.", this, new object[] { this.Name });
			}
			catch (Exception ex)
			{
				// Any failure while compiling, resolving or invoking, including compile errors, is
				// reported with high severity instead of being thrown.
				return context.ReportError("The script of {0} could not be run.", this, ex, ErrorSeverity.High, new object[] { this.Name });
			}
		}

		/// <summary>
		/// Builds one type named name in this class's namespace, with a public static method for
		/// each script that is present. The script text is inserted verbatim as the method body, so
		/// it must return a ValidationResult itself. A null or empty language means C#.
		/// </summary>
		private CodeDomProvider CreateUnit(CodeCompileUnit unit, string name)
		{
			CodeDomProvider provider = null;
			string language = this._language;
			if (language == null || language.Length == 0)
			{
				language = "CSHARP";
			}
			switch (language.ToUpper())
			{
				case "VB":
				case "VBASIC":
				case "VISUAL BASIC":
					provider = new Microsoft.VisualBasic.VBCodeProvider();
					break;
				case "C#":
				case "CS":
				case "CSHARP":
					provider = new Microsoft.CSharp.CSharpCodeProvider();
					break;
				default:
					throw new SecureLicenseException("BadLanguage");
			}
			CodeNamespace space = new CodeNamespace(typeof(ScriptLimit).Namespace);
			unit.Namespaces.Add(space);
			CodeTypeDeclaration type = new CodeTypeDeclaration(name);
			space.Types.Add(type);
			CodeMemberMethod method = null;
			if (this._validateScript != null)
			{
				method = new CodeMemberMethod();
				method.Name = "ValidateScript";
				method.Attributes = MemberAttributes.Static | MemberAttributes.Public;
				method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(LicenseContext), "context"));
				method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(ScriptLimit), "limit"));
				method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(SecureLicense), "license"));
				method.Statements.Add(new CodeSnippetStatement(this._validateScript));
				method.ReturnType = new CodeTypeReference(typeof(ValidationResult));
				type.Members.Add(method);
			}
			if (this._grantedScript != null)
			{
				method = new CodeMemberMethod();
				method.Name = "GrantedScript";
				method.Attributes = MemberAttributes.Static | MemberAttributes.Public;
				method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(LicenseContext), "context"));
				method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(ScriptLimit), "limit"));
				method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(SecureLicense), "license"));
				method.Statements.Add(new CodeSnippetStatement(this._grantedScript));
				method.ReturnType = new CodeTypeReference(typeof(ValidationResult));
				type.Members.Add(method);
			}
			return provider;
		}


		/// <summary>
		/// Example: "Assembly: Lib.Checks.Run, X" has its comma at 24 and its last dot before it at
		/// 20, so the method name is Substring(21, 3), "Run". The type text is the characters from
		/// index 8 up to that dot, then ".dll", then everything after the comma.
		/// </summary>
		private static MethodInfo GetInvokeMethod(string definition)
		{
			int startType = definition.IndexOf(',');
			int startMethod = definition.LastIndexOf('.', startType);
			Type type = AssemblyNames.ResolveType(definition.Substring(8, startMethod - 8) + ".dll" + definition.Substring(startType + 1), true);
			string method = definition.Substring(startMethod + 1, startType - startMethod - 1);
			// The lookup ignores case and finds only public static methods. If no method is found,
			// it throws.
			MethodInfo invoke = type.GetMethod(method, BindingFlags.IgnoreCase | BindingFlags.Static | BindingFlags.Public);
			if (invoke == null)
			{
				throw new SecureLicenseException("BadScriptLocate");
			}
			return invoke;
		}

		/// <summary>
		/// Clears the scripts, properties and cached type, then reads the PreCompile flag (only the
		/// exact text "True" sets it) and Language from attributes, then the child elements.
		/// </summary>
		protected override bool ReadFromXml(XmlReader reader)
		{
			this._validateScript = null;
			this._grantedScript = null;
			this._properties.Clear();
			this._compiledScript = null;
			this._shouldPreCompile = reader.GetAttribute("PreCompile") == "True";
			this._language = reader.GetAttribute("Language");
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return true;
			}
			reader.Read();
			while (!reader.EOF)
			{
				if (reader.IsStartElement())
				{
					switch (reader.Name)
					{
						case "ValidateScript":
							reader.Read();
							// The first Read moves into the element, ReadString takes its text,
							// and the second Read moves past the end tag.
							this._validateScript = reader.ReadString();
							reader.Read();
							break;
						case "GrantedScript":
							reader.Read();
							this._grantedScript = reader.ReadString();
							reader.Read();
							break;
						case "Properties":
							this._properties.ReadFromXml(reader);
							break;
						case "Limits":
							if (!this.ReadLimits(reader))
							{
								return false;
							}
							break;
						case "Compiled":
							reader.Read();
							this._precompiledSource = reader.ReadString();
							reader.Read();
							break;
						default:
							// An unknown element is passed over with a single Read, one node at a
							// time.
							reader.Read();
							break;
					}
				}
				else
				{
					// The first node that is not a start element is taken as this limit's closing
					// tag. Reading past it leaves the reader after the limit.
					reader.Read();
					break;
				}
			}
			return true;
		}

		protected internal override LicensePanelBase CreatePanel(string pageId, LicenseContext context)
		{
			// Panels for this limit need a custom form, so without one this throws instead of
			// building the base panel.
			if (this.CustomForm == null)
			{
				throw new SecureLicenseException("MissingAddinDownload");
			}
			return base.CreatePanel(pageId, context);
		}
	}
}

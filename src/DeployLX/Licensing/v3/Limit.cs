using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Text;
using System.Xml;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// The base of every limit a license holds. A limit reads and writes itself as one XML element,
	/// reports its changes, can be made read-only, keeps values that outlive the process, and takes
	/// part in validation through Validate, Granted and Peek. Child limits are held in ChildLimits
	/// and, by default, must all pass.
	/// </summary>
	[Serializable]
	internal abstract class Limit : IDisposable, IChangeNotifier
	{
#region Fields
		private string _id;
		private SecureLicense _license;
		/// <summary>
		/// The collection this limit was first added to; set and cleared by LimitCollection.
		/// </summary>
		internal LimitCollection _parentCollection;
		private LimitCollection _childLimits;
		private bool _isReadOnly;
		private bool _completedValidation;
		[NonSerialized]
		private ChangedEventHandler _changed;
		[NonSerialized]
		private ChangeHandler _childHandler;
		private static Type[] _limitTypes;
#endregion

		/// <summary>
		/// Creates a limit with a new unique id.
		/// </summary>
		protected Limit()
		{
			_id = Guid.NewGuid().ToString("N");
		}

#region Properties
		/// <summary>
		/// A sentence telling what the limit does.
		/// </summary>
		public abstract string Description { get; }

		/// <summary>
		/// The display name of the limit.
		/// </summary>
		public abstract string Name { get; }

		/// <summary>
		/// A short summary of the limit's settings; null when the limit has none to show.
		/// </summary>
		public virtual string SummaryText
		{
			get { return null; }
		}

		/// <summary>
		/// True when the limit shows a form of its own.
		/// </summary>
		public virtual bool IsGui
		{
			get { return false; }
		}

		/// <summary>
		/// The id of the limit, unique within its license.
		/// </summary>
		public string Id
		{
			get { return _id; }
			set
			{
				CheckReadOnly();
				if(_id != value)
				{
					_id = value;
					FireChanged("Id");
				}
			}
		}

		/// <summary>
		/// The license that holds the limit. Setting it also moves the child limits.
		/// </summary>
		public SecureLicense License
		{
			get { return _license; }
			set
			{
				_license = value;
				if(_childLimits != null)
				{
					_childLimits.SetLicense(value);
					foreach(Limit child in _childLimits)
					{
						if(child.License != value) child.License = value;
					}
				}
			}
		}

		/// <summary>
		/// The limits that this limit holds; created on first use.
		/// </summary>
		public LimitCollection ChildLimits
		{
			get
			{
				if(_childLimits == null)
				{
					_childLimits = new LimitCollection(_license, this);
					_childHandler = new ChangeHandler(ChildLimits_Changed);
					_childLimits.CollectionChanged += _childHandler;
					if(_isReadOnly) _childLimits.MakeReadOnly();
				}
				return _childLimits;
			}
		}

		/// <summary>
		/// True when the limit holds child limits.
		/// </summary>
		public bool HasChildLimits
		{
			get { return _childLimits != null && _childLimits.Count > 0; }
		}

		/// <summary>
		/// The profile of the license that holds the limit, or null without a license.
		/// </summary>
		public LimitProfile Profile
		{
			get { return _license == null ? null : _license.Profile; }
		}

		/// <summary>
		/// The key under which the limit keeps its granted state.
		/// </summary>
		public string GrantedKey
		{
			get { return GetStateKey(); }
		}

#endregion

#region Change notification
		event ChangedEventHandler IChangeNotifier.Changed
		{
			add
			{
				lock(this)
				{
					_changed += value;
				}
			}
			remove
			{
				lock(this)
				{
					_changed -= value;
				}
			}
		}

		void IChangeNotifier.MakeReadOnly()
		{
			MakeReadOnly();
		}

		/// <summary>
		/// Makes the limit and its child limits read-only.
		/// </summary>
		protected internal virtual void MakeReadOnly()
		{
			_isReadOnly = true;
			if(_childLimits != null)
			{
				foreach(Limit child in _childLimits)
				{
					child.MakeReadOnly();
				}
				_childLimits.MakeReadOnly();
			}
		}

		/// <summary>
		/// Throws when the limit, or the license that holds it, is read-only.
		/// </summary>
		protected void CheckReadOnly()
		{
			if(_isReadOnly)
				throw new SecureLicenseException(Strings.CannotModifyReadOnlyObject);
			if(_license != null)
				_license.ThrowIfNotEditable();
		}

		/// <summary>
		/// Reports that a property of the limit changed.
		/// </summary>
		protected void FireChanged(string propertyName)
		{
			if(_changed != null)
			{
				CollectionChangeArgs e = new CollectionChangeArgs(propertyName, this);
				e.ItemStack.Push(this);
				_changed(this, e);
			}
		}

		/// <summary>
		/// Reports a change in a collection the limit holds, under the given property name.
		/// </summary>
		protected void OnPropertyChanged(object sender, string propertyName, ItemChangedEventArgs e)
		{
			if(_changed != null)
			{
				CollectionChangeArgs args = new CollectionChangeArgs(propertyName, this, e.Element, e.Action);
				args.ItemStack.Push(sender);
				_changed(this, args);
			}
		}

		/// <summary>
		/// Passes a change reported by an object the limit holds on to the limit's listeners.
		/// </summary>
		protected void BubbleChanged(CollectionChangeArgs e)
		{
			if(_changed != null)
			{
				e.ItemStack.Push(this);
				_changed(this, e);
			}
		}

		private void ChildLimits_Changed(object sender, ItemChangedEventArgs e)
		{
			OnPropertyChanged(sender, "ChildLimits", e);
		}
#endregion

#region Validation
		/// <summary>
		/// Validates the child limits; every one must pass (Valid or Granted).
		/// </summary>
		public virtual ValidationResult Validate(LicenseContext context)
		{
			if(_childLimits != null)
			{
				foreach(Limit child in _childLimits)
				{
					ValidationResult result = child.Validate(context);
					if(!IsSuccess(result)) return result;
				}
			}
			return ValidationResult.Valid;
		}

		/// <summary>
		/// Grants the child limits once the license has been validated; every one must pass.
		/// </summary>
		public virtual ValidationResult Granted(LicenseContext context)
		{
			if(_childLimits != null)
			{
				foreach(Limit child in _childLimits)
				{
					ValidationResult result = child.Granted(context);
					if(!IsSuccess(result)) return result;
				}
			}
			_completedValidation = true;
			return ValidationResult.Valid;
		}

		/// <summary>
		/// Tells what validation would answer without changing any state: the first child result
		/// that is not Ok, otherwise Ok.
		/// </summary>
		public virtual PeekResult Peek(LicenseContext context)
		{
			if(_childLimits != null)
			{
				foreach(Limit child in _childLimits)
				{
					PeekResult result = child.Peek(context);
					if(result != PeekResult.Ok) return result;
				}
			}
			return PeekResult.Ok;
		}

		/// <summary>
		/// True once the limit has been granted in this process.
		/// </summary>
		public bool HasCompletedValidation()
		{
			return _completedValidation;
		}

		/// <summary>
		/// True for the results that let validation go on: Valid and Granted. None is what a
		/// limit returns when its check could not be passed (see ServiceLimit, SessionsLimit).
		/// </summary>
		internal static bool IsSuccess(ValidationResult result)
		{
			return result == ValidationResult.Valid || result == ValidationResult.Granted;
		}
#endregion

#region Keys and persistent values
		/// <summary>
		/// The name the limit is stored under in XML; the display name by default.
		/// </summary>
		protected internal virtual string GetLimitName()
		{
			return this.Name;
		}

		/// <summary>
		/// A key unique to this limit in this license, for state kept on the license.
		/// </summary>
		public string GetStateKey()
		{
			return string.Concat(_license == null ? null : _license.LicenseId, ".", _id);
		}

		/// <summary>
		/// A key unique to the limit's type and id, for state shared by copies of the limit.
		/// </summary>
		public string GetTypeKey()
		{
			return string.Concat(GetLimitName(), ".", _id);
		}

		/// <summary>
		/// A name made of letters, digits and underscores, usable as a type name for this limit.
		/// </summary>
		public string GetLimitTypeName()
		{
			StringBuilder sb = new StringBuilder(GetType().Name);
			sb.Append('_');
			foreach(char ch in _id)
			{
				sb.Append(char.IsLetterOrDigit(ch) ? ch : '_');
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reads a value kept for this limit. Scope bit 1 looks in the license's shared state,
		/// scope bit 2 in the user's isolated storage. Returns defaultValue when nothing is kept.
		/// </summary>
		public object GetPersistentValue(string key, object defaultValue, int scope)
		{
			string fullKey = string.Concat(GetStateKey(), ".", key);
			if((scope & 1) != 0 && _license != null)
			{
				object value = _license.Extended[fullKey];
				if(value != null) return value;
			}
			if((scope & 2) != 0)
			{
				try
				{
					using(IsolatedStorageFile store = LicenseFile.GetUserStore())
					{
						string name = GetPersistentFileName(fullKey);
						if(store.GetFileNames(name).Length == 0) return defaultValue;
						using(IsolatedStorageFileStream stream = new IsolatedStorageFileStream(name, FileMode.Open, FileAccess.Read, store))
						using(StreamReader reader = new StreamReader(stream, Encoding.UTF8))
						{
							Type type = Type.GetType(reader.ReadLine(), false);
							string text = reader.ReadLine();
							if(type == null || text == null) return defaultValue;
							object value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
							if((scope & 1) != 0 && _license != null)
								_license.Extended[fullKey] = value;
							return value;
						}
					}
				}
				catch(IsolatedStorageException)
				{
				}
				catch(IOException)
				{
				}
				catch(FormatException)
				{
				}
			}
			return defaultValue;
		}

		/// <summary>
		/// Keeps a value for this limit, in the places the scope bits name (see GetPersistentValue).
		/// A null value removes it.
		/// </summary>
		public void SetPersistentValue(string key, object value, int scope)
		{
			string fullKey = string.Concat(GetStateKey(), ".", key);
			if((scope & 1) != 0 && _license != null)
			{
				if(value == null) _license.Extended.Remove(fullKey);
				else _license.Extended[fullKey] = value;
			}
			if((scope & 2) != 0)
			{
				try
				{
					using(IsolatedStorageFile store = LicenseFile.GetUserStore())
					{
						string name = GetPersistentFileName(fullKey);
						if(value == null)
						{
							if(store.GetFileNames(name).Length > 0) store.DeleteFile(name);
							return;
						}
						using(IsolatedStorageFileStream stream = new IsolatedStorageFileStream(name, FileMode.Create, FileAccess.Write, store))
						using(StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)))
						{
							writer.WriteLine(value.GetType().FullName);
							writer.WriteLine(Convert.ToString(value, CultureInfo.InvariantCulture));
						}
					}
				}
				catch(IsolatedStorageException)
				{
				}
				catch(IOException)
				{
				}
			}
		}

		private static string GetPersistentFileName(string fullKey)
		{
			return BrowserLauncher.ComputeHash(fullKey).ToString("X", CultureInfo.InvariantCulture) + ".lmt";
		}
#endregion

#region XML
		/// <summary>
		/// Reads the limit's own attributes and content. The base reads nothing and leaves the
		/// reader where it is.
		/// </summary>
		protected virtual bool ReadFromXml(XmlReader reader)
		{
			return true;
		}

		/// <summary>
		/// Writes the limit's own attributes and content. The base writes nothing; child limits
		/// are written after it by WriteLimit.
		/// </summary>
		protected virtual bool WriteToXml(XmlWriter writer, LicenseSigner signing)
		{
			return true;
		}

		/// <summary>
		/// Reads the rest of the current element. When the reader is on a Limits element, the
		/// limits in it are read into ChildLimits; when it is on the limit's own element, its
		/// Limits and Limit children are read and anything else is skipped. The element is consumed.
		/// </summary>
		protected bool ReadLimits(XmlReader reader)
		{
			bool onList = reader.Name == "Limits";
			if(!XmlChildReader.Enter(reader)) return true;
			while(XmlChildReader.MoveToNextChild(reader))
			{
				if(reader.Name == LimitElementName)
				{
					if(!ReadExtendedSettings(reader)) return false;
					continue;
				}
				if(!onList && reader.Name == "Limits")
				{
					if(!ReadLimits(reader)) return false;
					continue;
				}
				reader.Skip();
			}
			return true;
		}

		/// <summary>
		/// Reads one child limit element and adds the limit to ChildLimits.
		/// </summary>
		protected bool ReadExtendedSettings(XmlReader reader)
		{
			Limit child = ReadLimit(reader, _license);
			if(child == null) return false;
			ChildLimits.AddLimit(child);
			return true;
		}

		/// <summary>
		/// The name of the element that holds one limit.
		/// </summary>
		internal static string LimitElementName
		{
			get { return StringDecoder.Decode("ᒵᓒᓖᓒᓝ"); }
		}

		/// <summary>
		/// Creates the limit named by the Type attribute of the current element and reads it.
		/// Returns null when the type is unknown or the limit rejects its XML.
		/// </summary>
		internal static Limit ReadLimit(XmlReader reader, SecureLicense license)
		{
			Limit limit = GetLimit(reader.GetAttribute("Type"));
			if(limit == null) return null;
			limit._license = license;
			string id = reader.GetAttribute("Id");
			if(id != null) limit._id = id;
			if(!limit.ReadFromXml(reader)) return null;
			return limit;
		}

		/// <summary>
		/// Writes the limit as one element: its type and id, its own attributes and content, and
		/// its child limits.
		/// </summary>
		internal bool WriteLimit(XmlWriter writer, LicenseSigner signing)
		{
			writer.WriteStartElement(LimitElementName);
			writer.WriteAttributeString("Type", GetLimitName());
			writer.WriteAttributeString("Id", _id);
			if(!WriteToXml(writer, signing)) return false;
			if(HasChildLimits)
			{
				writer.WriteStartElement("Limits");
				foreach(Limit child in _childLimits)
				{
					if(!child.WriteLimit(writer, signing)) return false;
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			return true;
		}

		/// <summary>
		/// Creates a new limit whose stored name (GetLimitName) or class name is typeName, looking
		/// through the limit classes of this library. Returns null for an unknown name.
		/// </summary>
		public static Limit GetLimit(string typeName)
		{
			if(typeName == null || typeName.Length == 0) return null;
			if(_limitTypes == null)
			{
				ArrayList types = new ArrayList();
				foreach(Type type in typeof(Limit).Assembly.GetTypes())
				{
					if(!type.IsAbstract && typeof(Limit).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
						types.Add(type);
				}
				_limitTypes = (Type[])types.ToArray(typeof(Type));
			}
			foreach(Type type in _limitTypes)
			{
				Limit limit;
				try
				{
					limit = (Limit)Activator.CreateInstance(type);
				}
				catch(TargetInvocationException)
				{
					// A limit class that cannot be created here cannot be the one named.
					continue;
				}
				catch(TypeInitializationException)
				{
					continue;
				}
				if(string.Compare(limit.GetLimitName(), typeName, true, CultureInfo.InvariantCulture) == 0 || string.Compare(type.Name, typeName, true, CultureInfo.InvariantCulture) == 0)
					return limit;
				limit.Dispose();
			}
			return null;
		}
#endregion

#region IDisposable
		/// <summary>
		/// Releases the limit and its child limits.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the child limits when disposing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(disposing && _childLimits != null)
			{
				foreach(Limit child in _childLimits)
				{
					child.Dispose();
				}
			}
		}
#endregion
	}
}

using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Web;

namespace DeployLX.Licensing.v3
{
	#region -- LicenseFile --
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(true)]
	internal sealed partial class LicenseFile : IDisposable, ICloneable, IChangeNotifier
	{

		#region Fields

		/// <summary>
		/// Whether the LicenseFile is make ready only
		/// </summary>
		private	bool	_isReadOnly = false;

		/// <summary>
		/// Holds event delegates for objects that are contained by this License File.</summary>
		private ChangedEventHandler _changed;

		/// <summary>
		/// Holds our hidden changed event delegate
		/// </summary>
		private	ChangedEventHandler	_bubbleHandler;

		/// <summary>
		/// Holds a value indicating whether we are disposing.
		/// </summary>
		private bool	_disposing;

		#endregion

		#region Dispatching and Bubbling of License Changed Events

		event ChangedEventHandler IChangeNotifier.Changed
		{
			add
			{
				// Subscriptions are serialized on this instance.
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

		/// <summary>
		/// Raises the Changed event.
		/// </summary>
		/// <param name="e">A CollectionChangeArgs that contains the event data.</param>
		private void OnChanged( CollectionChangeArgs e )
		{
			if(_changed != null)
				_changed( this, e );
		}


		/// <summary>
		/// Raises the Changed event.
		/// </summary>
		/// <param name="propertyName">Name of the property that changed the license.</param>
		/// <param name="previousValue">The previous value.</param>
		/// <param name="action">The action that triggered this event.</param>
		private void OnChanged( object sender, string propertyName, object previousValue, CollectionChangeAction action )
		{
			if(_changed != null)
			{
				CollectionChangeArgs e;
				e = new CollectionChangeArgs( propertyName, this, previousValue, action );
				e.ItemStack.Push( sender );
				_changed( this, e );
			}
		}

		/// <summary>
		/// Raises the Changed event.
		/// </summary>
		/// <param name="propertyName">Name of the property that changed the license.</param>
		private void OnChanged( string propertyName )
		{
			if(_changed != null)
			{
				CollectionChangeArgs e;
				e = new CollectionChangeArgs( propertyName, this );
				e.ItemStack.Push( this );
				_changed( this, e );
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="DeployLX.Licensing.v3.LicenseFile"/> class.
		/// </summary>
		public LicenseFile()
		{
			_editorState = new LicenseValuesDictionary();
			_autoIncrementReleaseVersion = true;

			_licenses = new SecureLicenseCollection( this );
			_licenses.CollectionChanged += new ChangeHandler( Licenses_Changed );

			_metaValues = new LicenseValuesDictionary();
			_metaValues.Changed += new ChangeHandler( MetaValues_Changed );

			_resources = new LicenseResourceCollection();
			_resources.Changed += new ChangeHandler( Resources_Changed );
		}
		/// <summary>
		/// Handles the Changed event of the Resources collection.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The event data.</param>
		private void Resources_Changed(object sender, ItemChangedEventArgs e)
		{
			OnChanged( sender, StringDecoder.Decode("ᒻᓎᓜᓘᓞᓛᓌᓎᓜ"), e.Element, e.Action );
			UpdateBubbleForAction( e );
		}

		/// <summary>
		/// Handles the Changed event of the Licenses collection.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The event data.</param>
		private void Licenses_Changed(object sender, ItemChangedEventArgs e)
		{
			this.OnChanged( sender, StringDecoder.Decode("ᒵᓒᓌᓎᓗᓜᓎᓜ"), e.Element, e.Action );
			UpdateBubbleForAction( e );
		}

		/// <summary>
		/// Updates the bubble for action.
		/// </summary>
		/// <param name="e">The event data.</param>
		private void UpdateBubbleForAction( ItemChangedEventArgs e )
		{
			// Every element added or removed must implement IChangeNotifier, because child is
			// dereferenced without a null check.
			IChangeNotifier child = e.Element as IChangeNotifier;
			if(e.Action == CollectionChangeAction.Add)
			{
				// One handler instance is created and reused, so the -= on Remove detaches the
				// same delegate that Add attached.
				if(_bubbleHandler == null)
					_bubbleHandler = new ChangedEventHandler( BubbleChanged );

				child.Changed += _bubbleHandler;
			} 
			else if(e.Action == CollectionChangeAction.Remove)
			{
				child.Changed -= _bubbleHandler;
			}
		}

		private void BubbleChanged( object sender, CollectionChangeArgs e )
		{
			// Each level pushes its sender, so ItemStack records the chain of objects from the
			// changed item up to this file.
			e.ItemStack.Push( sender );
			OnChanged( e );
		}

		/// <summary>
		/// Handles the Changed event of the MetaValues dictionary.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The event data.</param>
		private void MetaValues_Changed(object sender, ItemChangedEventArgs e)
		{
			OnChanged( sender, StringDecoder.Decode("ᒶᓎᓝᓊᒿᓊᓕᓞᓎᓜ"), e.Element, e.Action );
		}
		#endregion

		#region DocumentFile Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="DeployLX.Licensing.v3.LicenseFile"/> class.
		/// </summary>
		public LicenseFile( string fileName ) : this()
		{
			this.LoadFile( fileName );
		}

		/// <summary>
		/// Opens the license file with the specified file name. If 'tryShared' is true and the file is a full
		/// path, then the first attempt to look for the document is as an isolated storage object, and then
		/// as a full path.
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="tryShared"></param>
		public LicenseFile(string fileName, bool tryShared ) : this()
		{
			this.LoadFromPath( fileName, tryShared );
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Disposes the licenses held by this file.
		/// </summary>
		public void Dispose()
		{
			// Guards against re-entry while the licenses are being disposed. The flag is cleared
			// again at the end.
			if(_disposing)
				return;

			_disposing = true;

			foreach(SecureLicense license in _licenses)
			{
				license.Dispose();
			}
			_licenses.Clear();

			GC.SuppressFinalize( this );
			_disposing = false;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Holds an internally generated unique identifier
		/// </summary>
		private string				_id;
		/// <summary>
		/// Returns or sets the identifier of the license file.
		/// </summary>
		public string Id
		{
			get{ return _id; }
			set 
			{ 
				CheckWritable();
				if(_id != value)
				{
					_id = value;
					OnChanged( StringDecoder.Decode("ᒲᓍ") );
				}
			}
		}


		/// <summary>
		/// Holds any user defined values
		/// </summary>
		private LicenseValuesDictionary				_metaValues;
		/// <summary>
		/// Used to set and get license meta data that is part of the LicenseFile.
		/// </summary>
		public LicenseValuesDictionary MetaValues
		{ 
			get{ return _metaValues; }
		}

		
		/// <summary>
		/// Holds our EditorState dictionary
		/// </summary>
		private LicenseValuesDictionary				_editorState;
		public LicenseValuesDictionary EditorState
		{
			get { return _editorState; }
		}//EditorState


		/// <summary>
		/// Holds our File Location
		/// </summary>
		internal string				_location;
		/// <summary>
		/// Returns the path of the file used to open or save the license document,
		/// or null if the document has not been loaded from or saved to a file.
		/// </summary>
		public string Location
		{
			get{ return _location; }
		}

		/// <summary>
		/// For shared files, keeps track of the core path of the shared file.
		/// </summary>
		private	string		_isfLocation;

		private	ulong		_fileId;

		private string	_originalLocation;

		private string	_suggestedSaveLocation;

		/// <summary>
		/// Returns or sets the path to the original location of the license file.
		/// </summary>
		public string OriginalLocation
		{
			get{ return _originalLocation; }
			set
			{ 
				if(_originalLocation != value)
				{
					_originalLocation = value;
					OnChanged( StringDecoder.Decode("ᒸᓛᓒᓐᓒᓗᓊᓕᒵᓘᓌᓊᓝᓒᓘᓗ") );
				}
			}
		}

		/// <summary>
		/// Returns or sets the suggested save location of the license file.
		/// </summary>
		public string SuggestedSaveLocation
		{
			get{ return _suggestedSaveLocation; }
			set
			{ 
				if(_suggestedSaveLocation != value)
				{
					_suggestedSaveLocation = value;
					OnChanged( StringDecoder.Decode("ᒼᓞᓐᓐᓎᓜᓝᓎᓍᒼᓊᓟᓎᒵᓘᓌᓊᓝᓒᓘᓗ") );
				}
			}
		}


		/// <summary>
		/// Returns the save target of the license file.
		/// </summary>
		public SaveTarget SaveTo
		{ 
			get{ return _saveTo; }
		}



		/// <summary>
		/// Holds our licenses
		/// </summary>
		private SecureLicenseCollection				_licenses;
		/// <summary>
		/// Returns the collection of licenses in this document
		/// </summary>
		public SecureLicenseCollection Licenses
		{
			get{ return _licenses; }
		}

		/// <summary>
		/// Returns whether the file is at its original location, or has been copied or moved.
		/// </summary>
		public LocationKind LocationState
		{
			get{ return _locationState; }
		}//LocationState


		/// <summary>
		/// Holds our ReleaseVersion
		/// </summary>
		private	int			_releaseVersion;
		/// <summary>
		/// Returns the version number of this document
		/// </summary>
		public int ReleaseVersion
		{
			get{ return _releaseVersion; }
			set
			{ 
				CheckWritable();
				if(_releaseVersion != value)
				{
					_releaseVersion = value;
					OnChanged( StringDecoder.Decode("ᒻᓎᓕᓎᓊᓜᓎᒿᓎᓛᓜᓒᓘᓗ") );
				}
			}
		}//ReleaseVersion

		/// <summary>
		/// Specifies whether to automatically increment the release version whenever licenses are added
		/// to the license file.
		/// </summary>
		private bool _autoIncrementReleaseVersion;
		/// <summary>
		/// Returns or sets whether to automatically increment the release version whenever the licenses in this
		/// license file are modified.
		/// </summary>
		public bool AutoIncrementReleaseVersion
		{
			get{ return _autoIncrementReleaseVersion; }
			set
			{ 
				CheckWritable();
				if(_autoIncrementReleaseVersion != value)
				{
					_autoIncrementReleaseVersion = value;
					OnChanged( StringDecoder.Decode("ᒪᓞᓝᓘᒲᓗᓌᓛᓎᓖᓎᓗᓝᒻᓎᓕᓎᓊᓜᓎᒿᓎᓛᓜᓒᓘᓗ") );
				}
			}
		}//AutoIncrementReleaseVersion



		/// <summary>
		/// Holds the resources of the license file.
		/// </summary>
		private LicenseResourceCollection	_resources;
		public LicenseResourceCollection Resources
		{
			get{ return _resources; }
		}

		/// <summary>
		/// The state of the license file - used internally.
		/// </summary>
		public DisposalMode Disposition
		{
			get{ return _disposition; }
		}//Disposition

		/// <summary>
		/// Holds our theme
		/// </summary>
		private	SuperFormTheme	_superFormTheme;
		/// <summary>
		/// Returns or sets the theme of this document
		/// </summary>
		public SuperFormTheme Theme
		{
			get
			{
				// The getter never returns null. A default theme is created and hooked on first
				// access.
				if(_superFormTheme == null)
					this.SetSuperThemeField( null );
				return _superFormTheme;
			}
			set
			{ 
				CheckWritable();
				if(_superFormTheme != value)
				{
					SetSuperThemeField( value );
					OnChanged( StringDecoder.Decode("ᒼᓞᓙᓎᓛᒯᓘᓛᓖᒽᓑᓎᓖᓎ") );
				}
			}
		}//Theme

		/// <summary>
		/// Internal method used for setting the superForm field.
		/// </summary>
		/// <param name="theme">The theme.</param>
		private void SetSuperThemeField( SuperFormTheme theme )
		{
			if(theme == null)
				theme = new SuperFormTheme( SuperFormTheme.DefaultBaseColor );

			// Detach from the old theme so its later changes no longer bubble through this file.
			if(_superFormTheme != null)
				_superFormTheme.Changed -= new ChangedEventHandler( SuperFormTheme_Changed );

			_superFormTheme = theme;
			_superFormTheme.Changed += new ChangedEventHandler( SuperFormTheme_Changed );
		}

		/// <summary>
		/// Handles the Changed event of the theme.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The event data.</param>
		private void SuperFormTheme_Changed(object sender, CollectionChangeArgs e)
		{
			e.ItemStack.Push( sender );
			if(e.MemberName == null)
				e.SetMemberName( StringDecoder.Decode("ᒼᓞᓙᓎᓛᒯᓘᓛᓖᒽᓑᓎᓖᓎ") );
			this.OnChanged( e );
		}


		/// <summary>
		/// Holds our template license
		/// </summary>
		private SecureLicense _templateLicense;
		/// <summary>
		/// Template values to copy initial new license values from.
		/// </summary>
		public SecureLicense TemplateLicense
		{ 
			get{ return _templateLicense; }
			set
			{ 
				CheckWritable();
				if(_templateLicense != value)
				{
					if(_templateLicense != null)
						((IChangeNotifier)_templateLicense).Changed -= new ChangedEventHandler( TemplateLicense_Changed );
				
					_templateLicense = value;
					// The template is flagged and owned by this file, and its changes bubble up
					// through TemplateLicense_Changed.
					if(value != null)
						value.IsTemplate = true;

					if(_templateLicense != null)
					{
						_templateLicense._licenseFile = this;
						((IChangeNotifier)_templateLicense).Changed += new ChangedEventHandler( TemplateLicense_Changed );
					}

					OnChanged( StringDecoder.Decode("ᒽᓎᓖᓙᓕᓊᓝᓎᒵᓒᓌᓎᓗᓜᓎ") );
				}
			}
		}

		/// <summary>
		/// Handles the Changed event of the template license.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The event data.</param>
		private void TemplateLicense_Changed(object sender, CollectionChangeArgs e)
		{
			e.ItemStack.Push( sender );
			OnChanged( e );
		}

		#endregion Public Properties

		#region Public Methods

		public void MakeReadOnly()
		{
			_isReadOnly = true;
		}

		private void CheckWritable()
		{
			if(_isReadOnly)
				throw new SecureLicenseException( StringDecoder.Decode("ᒮᓈᒻᓎᓊᓍᒸᓗᓕᓢᒸᓋᓓᓎᓌᓝ"), new object[] { StringDecoder.Decode("ᒵᓒᓌᓎᓗᓜᓎᒯᓒᓕᓎ") } );
		}

		/// <summary>
		/// Returns the licenses that apply to the given purpose.
		/// </summary>
		/// <param name="purpose"></param>
		/// <returns></returns>
		[EditorBrowsable( EditorBrowsableState.Advanced )]
		public ICollection FindLicenses( string purpose )
		{
			ArrayList foundList = new ArrayList();
			foreach(SecureLicense nLicense in _licenses)
			{
				// A license with no purposes matches every purpose, as does one that lists the
				// decoded constant.
				if(nLicense.Purposes.Count == 0 || nLicense.Purposes.Contains( StringDecoder.Decode("ᒓ") ) || nLicense.Purposes.Contains( purpose ) )
					foundList.Add( nLicense );
			}
			return foundList;
		}

		
		/// <summary>
		/// Resets this License File
		/// </summary>
		public void Reset()
		{
			_metaValues.Clear();
			_licenses.Clear();
			_location = null;
			_saveTo = SaveTarget.Default;
			_releaseVersion = 0;
			// Resources, theme, template and id are left as they are.
			_disposition = DisposalMode.Untouched;
		}

		/// <summary>
		/// Opens the license file with the specified file name. If 'tryShared' is true and the file is a full
		/// path, then the first attempt to look for the document is as an isolated storage object, and then
		/// as a full path.
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="tryShared"></param>
		public void LoadFromPath(string fileName, bool tryShared )
		{
			if(fileName == null) throw new ArgumentNullException( StringDecoder.Decode("ᓏᓒᓕᓎᒷᓊᓖᓎ"));

			// Lookup order is the isolated-storage key, then the user cache copy, then the plain
			// path. A failed load at an earlier step falls through silently to the next one.
			if(tryShared && !fileName.StartsWith(StringDecoder.Decode("ᓒᓜᓘᓕᓊᓝᓎᓍᒣ")))
			{
				// Expand to a full path so the hashed keys match the ones computed when the file
				// was saved.
				fileName = System.IO.Path.GetFullPath( fileName );

				if(IsStoredFile(fileName))
				{
					try
					{
						LoadFile( StringDecoder.Decode("ᓒᓜᓘᓕᓊᓝᓎᓍᒣ") + fileName);
						return;
					}
					catch
					{}
				}

				if(!IsPathUnderIsolatedStorage( fileName ))
				{
					string isfFileName = GetCachePath( fileName );
					if(System.IO.File.Exists( isfFileName ))
					{
						try
						{
							LoadFile( isfFileName );
							return;
						}
						catch
						{}
					}
				}
			}
			
			LoadFile( fileName );
		}

		/// <summary>
		/// Opens the license file with the specified file name, either from isolated storage
		/// when the name carries the isolated storage prefix, or from the file system.
		/// </summary>
		/// <param name="fileName"></param>
		public void LoadFile(string fileName )
		{
			if(fileName == null) throw new ArgumentNullException( StringDecoder.Decode("ᓏᓒᓕᓎᒷᓊᓖᓎ"));

			try
			{
				if(fileName.StartsWith(StringDecoder.Decode("ᓒᓜᓘᓕᓊᓝᓎᓍᒣ")))
				{
					FileStream isfStream = null;

					try
					{
						// The offset 9 must equal the length of the isolated-storage prefix tested
						// above. SaveInternal and Delete use the same offset.
						string name = ToFileKey( fileName.Substring(9) );
						IsolatedStorageFile isf = GetUserStore();
						isfStream = new IsolatedStorageFileStream( name, System.IO.FileMode.Open, FileAccess.Read, isf );

						ReadFrom( (Stream) isfStream );
						_location = fileName;
						_isfLocation = null;
						try
						{
							// Reads a private field of the stream to learn the physical path
							// behind the store. If this fails, _isfLocation stays null and Delete
							// falls back to deleting through the store.
							string retVal = isfStream.GetType().InvokeMember( StringDecoder.Decode("ᓖᓈᒯᓞᓕᓕᒹᓊᓝᓑ"), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField, null, isfStream, new object[0] ) as string;
							if(retVal != null)
								_isfLocation = retVal;
						}
						catch
						{}
					}
					finally
					{
						if(isfStream != null)
							isfStream.Close();
					}
					
				}
				else
				{

					// Otherwise assume that the file is a file system one and open it up
					FileStream nStream  = new FileStream( fileName, System.IO.FileMode.Open, FileAccess.Read );
					try
					{
						ReadFrom( nStream );
					}
					finally
					{
						nStream.Close();
					}

					_location = System.IO.Path.GetFullPath( fileName );
				}
			}
			catch(Exception exc)
			{
				// Every failure is rewrapped. An inner SecureLicenseException keeps its AlertType.
				SecureLicenseException le = exc as SecureLicenseException;
				if(le != null)
					throw new SecureLicenseException( StringDecoder.Decode("ᒮᓈᒬᓘᓞᓕᓍᒷᓘᓝᒵᓘᓊᓍᒵᓒᓌᓎᓗᓜᓎᒯᓒᓕᓎ"), exc, le.AlertType, new object[0] );
				else
					throw new SecureLicenseException( StringDecoder.Decode("ᒮᓈᒬᓘᓞᓕᓍᒷᓘᓝᒵᓘᓊᓍᒵᓒᓌᓎᓗᓜᓎᒯᓒᓕᓎ"), exc );
			}//catch
		}//LoadFile
		
		/// <summary>
		/// Opens the license file from the specified stream
		/// </summary>
		/// <param name="stream"></param>
		public void ReadFrom(Stream stream)
		{
			Reset();

			XmlTextReader xmlReader;

			int firstByte = stream.ReadByte();
			// Encrypted layout: one marker byte, a 4-byte length in BitConverter byte order, then
			// that many bytes of ciphertext. Save writes the same layout, so both sides must
			// change together.
			if(firstByte == 88)
			{
				byte[] reInt = new byte[4];
				
				stream.Read(reInt, 0, reInt.Length);
				int length = BitConverter.ToInt32(reInt, 0);
				// Rejects negative lengths, and on seekable streams lengths past the end, before
				// the buffer is allocated.
				if(length < 0 || (stream.CanSeek && length > stream.Length - stream.Position))
					throw new InvalidDataException();
				byte[] rawData = new byte[length];
				stream.Read( rawData, 0, rawData.Length );
				Rijndael rijndael = new RijndaelManaged();
				try
				{
					rijndael.IV = new byte[16];
					rijndael.Key = new byte[32];
					// The IV is the first 16 bytes of Picture12Bytes and the key is the next 32,
					// so that array must hold at least 48 bytes. Save reads the same offsets.
					Buffer.BlockCopy( ImageResources.Picture12Bytes, 0, rijndael.IV, 0, rijndael.IV.Length );
					Buffer.BlockCopy( ImageResources.Picture12Bytes, rijndael.IV.Length, rijndael.Key, 0, rijndael.Key.Length );
					rawData = rijndael.CreateDecryptor().TransformFinalBlock( rawData, 0, rawData.Length );
				}
				finally
				{
					if(rijndael != null)
						((IDisposable)rijndael).Dispose();
				}

				xmlReader = new XmlTextReader( new MemoryStream( rawData, 0, rawData.Length, false, false ) );
			}
			else
			{
				// Locate the first bit of starting XML
				while(firstByte != '<' && firstByte != -1)
					firstByte = stream.ReadByte();
				// Step back one byte so the XML reader starts on the '<' that ended the scan. This
				// needs a seekable stream.
				stream.Seek( -1, SeekOrigin.Current );

				// Create the reader
				xmlReader = new XmlTextReader( stream );
			}
			// With no resolver, the reader never fetches external DTDs or entities that the
			// document references.
			xmlReader.XmlResolver = null;

			// Read all the values, first looking for a LicenseFile element
			ReadXmlNative( xmlReader );

			// On a stream with no underlying file this is 0. A stored id that differs from the
			// current one marks the file Copied, and an equal one marks it Moved. Only a document
			// with no stored id counts as Original.
			ulong nullableFileId = GetStreamFileId( stream );
			if(_fileId != 0)
			{
				_locationState = (_fileId != nullableFileId) ? LocationKind.Copied : LocationKind.Moved;
			}
			else
			{
				_locationState = LocationKind.Original;
			}
		}
		/// <summary>
		/// Saves the license file to the specified path. Optionally falls back to the user cache if saving fails.
		/// </summary>
		/// <param name="fileName"></param>
		internal void SaveInternal( string fileName, bool replace, LicenseSigner saveTo ,bool hidden )
		{
			bool fileNameChanged = false;

			// With no name given, the last load or save location is used. If there is none, the
			// call throws.
			if(fileName == null)
			{
				if(_location != null && _location.Length > 0)
				{
					fileName = _location;
					fileNameChanged = true;
				}
				else
				{
					throw new ArgumentNullException( StringDecoder.Decode("ᓏᓒᓕᓎᒷᓊᓖᓎ"));
				}
			}
			else
			{
				fileNameChanged = string.Compare( fileName, _location, true ) == 0;
			}

			// The check looks at the whole path, so a dot in a directory name also stops the
			// extension from being added.
			if(fileName.IndexOf('.') == -1)
				fileName = Path.ChangeExtension(fileName, StringDecoder.Decode("ᒗᓕᓒᓌ"));

			// Check to see if this is an isolated storage file name
			if(fileName.StartsWith(StringDecoder.Decode("ᓒᓜᓘᓕᓊᓝᓎᓍᒣ")))
			{
				FileStream isfStream = null;
				try
				{
					string name = ToFileKey( fileName.Substring(9) );
					using(IsolatedStorageFile storeForAssembly = GetUserStore())
					{
						if(fileNameChanged && _isfLocation != null)
						{
							// Clear the attributes set by a previous hidden save, which would
							// otherwise block opening the file for write.
							if(hidden)
								File.SetAttributes( _isfLocation, FileAttributes.Normal );
						}

						storeForAssembly.CreateDirectory(ToDirectoryKey(Path.GetDirectoryName(fileName.Substring(9))));
						isfStream = new IsolatedStorageFileStream( name, System.IO.FileMode.OpenOrCreate, FileAccess.Write, storeForAssembly );
						Save( isfStream, false, hidden, saveTo );
						_isfLocation = null;
						try
						{
							string retVal = isfStream.GetType().InvokeMember( StringDecoder.Decode("ᓖᓈᒯᓞᓕᓕᒹᓊᓝᓑ"), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField, null, isfStream, new object[0] ) as string;
							if(retVal != null)
							{
								_isfLocation = retVal;
								if(hidden)
								{
									File.SetAttributes( retVal, FileAttributes.ReadOnly | FileAttributes.System );
								}
							}
						}
						catch
						{}
					}

					_location = fileName;
				}
				finally
				{
					if(isfStream != null) 
						isfStream.Close();
				}

			}
			else
			{
				try
				{
					fileName = System.IO.Path.GetFullPath(fileName);
					// A read-only, hidden or system file from an earlier hidden save must be reset
					// before it can be reopened for write.
					if(File.Exists( fileName ))
						File.SetAttributes( fileName, FileAttributes.Normal );

					string directoryPath = Path.GetDirectoryName( fileName );
					if(!Directory.Exists( directoryPath ))
					{
						Directory.CreateDirectory( directoryPath );
						ValueConverter.GrantFullAccessToPath( directoryPath );
					}
					FileStream fStream  = new FileStream( fileName, System.IO.FileMode.OpenOrCreate, FileAccess.Write );
					try
					{
						Save( fStream, false, hidden, saveTo );
						if(hidden)
						{
							try
							{
								// Fix folder permissions to allow anyone to read/write
								ValueConverter.GrantFullAccessToPath(fileName);
								File.SetAttributes( fileName, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System );
							}
							catch(Exception)
							{}
						}
					}
					finally
					{
						fStream.Close();
					}

					_location = System.IO.Path.GetFullPath( fileName );
				}
				catch
				{
					// Without replace, the original exception propagates. With it, the save is
					// retried in the user cache folder, and if that fails, in isolated storage.
					// Each retry passes replace as false, so the fallback never nests more than
					// one level.
					if(replace)
					{
						try
						{
							// Try saving in local settings directory instead
							if(!IsPathUnderIsolatedStorage( fileName ))
							{
								// Remember the path that could not be written so Delete can reach
								// it later.
								if(File.Exists( fileName ))
									_originalLocation = fileName;
								StoreLocalFile();
								this.SaveInternal( GetCachePath(fileName), false, saveTo, hidden );
								return;
							}
						}
						catch
						{}

						if(fileName != null && fileName.Length > 0 && !fileName.StartsWith( StringDecoder.Decode("ᓒᓜᓘᓕᓊᓝᓎᓍᒣ") ) )
						{
							if(File.Exists( fileName ))
								_originalLocation = fileName;

						}

						SaveInternal( StringDecoder.Decode("ᓒᓜᓘᓕᓊᓝᓎᓍᒣ") + fileName, false, saveTo, hidden );
					}
					else
					{
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Saves the license file to the specified path, optionally falling back to the user cache.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Advanced )]
		public void SaveWithOptions( string fileName, bool convertToIsoPathIfNeeded, LicenseSigner saveTo )
		{
			this.SaveInternal( fileName, convertToIsoPathIfNeeded, saveTo, false );
		}

		/// <summary>
		/// Saves the license file to the specified stream.
		/// </summary>
		/// <param name="stream"></param>
		public void WriteTo(Stream stream, bool asTransport )
		{
			this.Save( stream,asTransport , false, LicenseSigner.Default );
		}

		/// <summary>
		/// Saves the license file to the specified stream.
		/// </summary>
		/// <param name="stream"></param>
		private void Save(Stream stream, bool asTransport, bool isHidden, LicenseSigner saveTo )
		{
			// The id is captured before the document string is built, so the string sees the value
			// for this stream.
			if(isHidden)
				_fileId = GetStreamFileId( stream );

			string documentString = this.ToString( saveTo );
			if(asTransport)
			{
				StreamWriter writer = new StreamWriter( stream, new UTF8Encoding( false ) );
				writer.Write( documentString );
				writer.Flush();
				// If the target already held a longer file, the old tail is cut off. Where
				// SetLength fails, the tail is overwritten with zeros instead.
				if(stream.Length - stream.Position > 0)
				{
					try
					{
						stream.SetLength( stream.Position );
					}
					catch
					{
						byte[] trail = new byte[stream.Length - stream.Position];
						stream.Write( trail, 0, trail.Length );
						writer.Close();
					}
				}
			}
			else
			{
				stream.WriteByte( 88 );
				byte[] plainData = System.Text.Encoding.UTF8.GetBytes( documentString );
				byte[] rawData;
				using(Rijndael rijndael = new RijndaelManaged())
				{
					rijndael.IV = new byte[16];
					rijndael.Key = new byte[32];
					Buffer.BlockCopy( ImageResources.Picture12Bytes, 0, rijndael.IV, 0, rijndael.IV.Length );
					Buffer.BlockCopy( ImageResources.Picture12Bytes, rijndael.IV.Length, rijndael.Key, 0, rijndael.Key.Length );
					rawData = rijndael.CreateEncryptor().TransformFinalBlock( plainData, 0, plainData.Length );
				}

				// The plaintext buffer is zeroed once the ciphertext exists.
				Array.Clear( plainData, 0, plainData.Length );
				{
					byte[] inte = System.BitConverter.GetBytes( rawData.Length );
					stream.Write( inte, 0, inte.Length );
					stream.Write( rawData, 0, rawData.Length );
					// Bytes left past the stated length are never read by ReadFrom. When
					// truncation fails they are overwritten with random data.
					if(stream.Length - stream.Position > 0)
					{
						try
						{
							stream.SetLength( stream.Position );
						}
						catch
						{
							byte[] trail = new byte[stream.Length - stream.Position];
							Random random = new Random();
							random.NextBytes( trail );
							stream.Write( trail, 0, trail.Length );
						}
					}
				}
			}
		}

		/// <summary>
		/// Saves the license file to a stream.
		/// </summary>
		/// <param name="stream"></param>
		public void Export(Stream stream)
		{
			this.WriteTo( stream, false );
		}

		/// <summary>
		/// Returns an identifier for the file underlying the stream, or 0 if it cannot be determined.
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		private static ulong GetStreamFileId(Stream stream)
		{
			try
			{
				FileStream fStream = stream as FileStream;
				if(fStream != null)
				{
					// Attempts to include enough of the file in the data to always provide a unique Id.
					for(int i = 0; i < 2; i++)
					{
						// The second pass runs only when the first query returned status
						// 3221225489; any other status ends the method. It first pads the file
						// with random bytes up to 1024 bytes. For example, a 300-byte file gets
						// 724 bytes appended. The position is then restored so the caller's write
						// point is unchanged.
						if(i == 1)
						{
							long pos = stream.Position;
							long completedPadding = 1024 - stream.Length;
							if(completedPadding > 0 && stream.CanWrite)
							{
								byte[] padding = new byte[completedPadding];
								Random prng = new Random();
								prng.NextBytes( padding );
								fStream.Seek( 0, SeekOrigin.End );
								fStream.Write( padding, 0, padding.Length );
								fStream.Seek( pos, SeekOrigin.Begin );
							}
						}
						// Flush so buffered writes reach the file before its handle is queried.
						fStream.Flush();

						byte[] context = new byte[16];
						byte[] data = new byte[8];
						ulong[] result = new ulong[16];
						uint returnStatus = 0;
						IntPtr handle = IntPtr.Zero;
						IsolatedStorageFileStream isfStream = fStream as IsolatedStorageFileStream;
						if(isfStream != null)
						{
							// The wrapper's own handle is not used. The wrapped FileStream is read
							// through a private field; if that field is absent, the handle stays
							// zero and the id is 0.
							FieldInfo fi = isfStream.GetType().GetField( StringDecoder.Decode("ᓖᓈᓏᓜ"), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField );
							if(fi != null)
							{
								FileStream inStream = fi.GetValue( isfStream ) as FileStream;
								if(inStream != null)
									handle = inStream.Handle;
							}

						}
						else
						{
							handle = fStream.Handle;
						}
						if(handle != IntPtr.Zero)
							returnStatus = NativeMethods.NtFsControlFile(handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, context, 589939u, data, (uint)data.Length, result, (uint)(result.Length * sizeof(ulong)) );
						if(returnStatus != 3221225489)
						{
							// A zero status means success, and element 3 of the output buffer is
							// taken as the id.
							if(returnStatus == 0)
								return result[3];
							else
								return 0;
						}

					}
				}
			}
			catch
			{}
			return 0;
		}

		/// <summary>
		/// Saves the document to the new location.
		/// </summary>
		public void SaveAs(string fileName)
		{
			this.SaveWithOptions( fileName, false, LicenseSigner.Default );
		}

		/// <summary>
		/// Saves the license file to the previously recorded path.
		/// </summary>
		public void Save()
		{
			SaveAs( null );
		}

		/// <summary>
		/// Saves the license file to the previously recorded path.
		/// </summary>
		public void SaveInPlace( bool replace )
		{
			SaveWithOptions( null, replace, LicenseSigner.Default );
		}

		/// <summary>
		/// Deletes the license file from its recorded location, optionally also deleting the file at the original location.
		/// </summary>
		public void Delete( bool includeOriginal, bool resetLicenses )
		{
			string location = _location;
			if(location == null)
				return;

			// Attributes are reset first, because read-only, hidden or system attributes left by a
			// hidden save block deletion.
			if(!location.StartsWith(StringDecoder.Decode("ᓒᓜᓘᓕᓊᓝᓎᓍᒣ")))
			{
				if(File.Exists( location ))
				{
					// Fix folder permissions to allow anyone to read/write
					ValueConverter.GrantFullAccessToPath( location );
					File.SetAttributes( location, FileAttributes.Normal );
				}
				File.Delete( location );
			}
			else
			{
				// Prefer the physical path recorded at load or save. Otherwise delete through the
				// store using the same hashed keys.
				if(_isfLocation != null && File.Exists( _isfLocation ))
				{
					// Fix folder permissions to allow anyone to read/write
					ValueConverter.GrantFullAccessToPath( _isfLocation );

					File.SetAttributes( _isfLocation, FileAttributes.Normal );
					File.Delete( _isfLocation );
				}
				else
				{
					string name = ToFileKey( location.Substring(9) );
					using(IsolatedStorageFile storeForAssembly = GetUserStore())
					{
						storeForAssembly.DeleteFile( Path.Combine( ToDirectoryKey(Path.GetDirectoryName( location.Substring(9) )), name ) );
					}
				}
			}

			if(resetLicenses)
			{
				foreach(SecureLicense child in _licenses)
				{
					child.SetHasUnsavedNonBinding( false );
				}
			}

			if(includeOriginal && _originalLocation != null)
			{
				try
				{
					// The original is opened with the same shared lookup as loading and is deleted
					// recursively, including its own original.
					LicenseFile nFile = new LicenseFile( _originalLocation, true );
					if(nFile != null)
						nFile.Delete( true, resetLicenses );
				}
				catch(Exception)
				{ throw; }
			}
		}

		/// <summary>
		/// Returns this object as a string
		/// </summary>
		/// <returns></returns>
		public string GetContent()
		{
			return this.ToString( LicenseSigner.Complete );
		}

		/// <summary>
		/// Initializes this document from the string provided
		/// </summary>
		/// <param name="docString"></param>
		public void LoadXml(string docString)
		{
			XmlTextReader xmlReader = new XmlTextReader( docString, XmlNodeType.Element, null);
			xmlReader.XmlResolver = null;
			ReadXmlNative( xmlReader );
			xmlReader.Close();
		}

		private void ReadXmlNative( XmlReader reader )
		{
			// Content is cleared before the writable check, so a read-only file throws with its
			// collections already emptied.
			_licenses.Clear();
			_metaValues.Clear();
			_resources.Clear();
			if(_superFormTheme != null)
			{
				_superFormTheme.Changed -= new ChangedEventHandler( BubbleChanged );
				_superFormTheme = null;
			}

			// A read-only file rejects loading.
			this.CheckWritable();

			reader.MoveToContent();
			// An empty document leaves the file with no licenses.
			if(reader.EOF) return;
			
			
			if(reader.Name == StringDecoder.Decode("ᒵᓒᓌᓎᓗᓜᓎᓜ"))
			{
				_id = reader.GetAttribute( StringDecoder.Decode("ᓒᓍ"));
				// A document without an id attribute gets a new GUID each time it is read.
				if(_id == null)
					_id = Guid.NewGuid().ToString( StringDecoder.Decode("ᒷ"));

				string stringScratch = reader.GetAttribute( StringDecoder.Decode("ᓜᓊᓟᓎᒽᓘ") );

				if(stringScratch != null)
					_saveTo = (SaveTarget) ValueConverter.ParseInt32( stringScratch );
				else
					_saveTo = SaveTarget.Default;

				stringScratch = reader.GetAttribute( StringDecoder.Decode("ᓏᓒᓕᓎᒲᓍ") );
				if(stringScratch != null)
					_fileId = System.BitConverter.ToUInt64( BrowserLauncher.DecodeBytes( stringScratch, null, 9 ), 0 );
				else
					_fileId = 0;

				stringScratch = reader.GetAttribute( StringDecoder.Decode("ᓛᓎᓕᓎᓊᓜᓎ") );
				if(stringScratch != null)
					_releaseVersion = ValueConverter.ParseInt32( stringScratch );
				else
					_releaseVersion = 0;

				// Only the exact decoded constant turns auto-increment off. A missing or other
				// value leaves it on.
				_autoIncrementReleaseVersion = reader.GetAttribute( StringDecoder.Decode("ᓊᓞᓝᓘᒲᓗᓌᓛᓎᓖᓎᓗᓝᒻᓎᓕᓎᓊᓜᓎᒿᓎᓛᓜᓒᓘᓗ") ) != StringDecoder.Decode("ᓏᓊᓕᓜᓎ");

				_originalLocation = reader.GetAttribute( StringDecoder.Decode("ᓘᓛᓒᓐᓒᓗᓊᓕᒵᓘᓌᓊᓝᓒᓘᓗ") );
				_suggestedSaveLocation = reader.GetAttribute( StringDecoder.Decode("ᓜᓞᓐᓐᓎᓜᓝᓎᓍᒼᓊᓟᓎᒵᓘᓌᓊᓝᓒᓘᓗ") );

		
				// Each handler below consumes its own element, so the loop continues without
				// reading. Unknown elements are skipped, and the first non-start node ends the
				// loop.
				reader.Read();
				while(!reader.EOF)
				{
					reader.MoveToContent();
					if(reader.IsStartElement())
					{
						string elementName = reader.Name;
						if(elementName == StringDecoder.Decode("ᒵᓒᓌᓎᓗᓜᓎ"))
						{
							SecureLicense nLicense = new SecureLicense();
							nLicense._licenseFile = this;
							nLicense.ReadNativeXmlDeserialized( reader, null );
							_licenses.Add( nLicense );
							continue;
						}
						if(elementName == StringDecoder.Decode("ᒶᓎᓝᓊᒿᓊᓕᓞᓎᓜ"))
						{
							_metaValues.ReadFromXml( reader );
							continue;
						}
						if(elementName == StringDecoder.Decode("ᒮᓍᓒᓝᓘᓛᒼᓝᓊᓝᓎ"))
						{
							_editorState.ReadFromXml( reader );
							continue;
						}
						if(elementName == StringDecoder.Decode("ᒻᓎᓜᓘᓞᓛᓌᓎᓜ"))
						{
							_resources.ReadFromXml( reader );
							continue;
						}
						if(elementName == StringDecoder.Decode("ᒽᓑᓎᓖᓎ"))
						{
							SuperFormTheme theme = new SuperFormTheme();
							theme.LoadFromXml( reader );
							// A theme that reports nothing to serialize is dropped, and the Theme
							// getter later supplies a default.
							if(theme.NeedsSerialization())
							{
								_superFormTheme = theme;
								_superFormTheme.Changed += new ChangedEventHandler( BubbleChanged );
							}
							continue;
						}
						if(elementName == StringDecoder.Decode("ᒽᓎᓖᓙᓕᓊᓝᓎ"))
						{
							// Step inside the wrapper element. If its first child is not a
							// license, the loop continues from there.
							reader.Read(); // Skip to the element
							if(!reader.IsStartElement(StringDecoder.Decode("ᒵᓒᓌᓎᓗᓜᓎ")))
								continue;

							SecureLicense nLicense = new SecureLicense();
							nLicense._licenseFile = this;
							nLicense.ReadNativeXmlDeserialized( reader, new byte[32] );
							_templateLicense = nLicense;
							_templateLicense._licenseFile = this;
							continue;
						}
						reader.Skip();
					}
					else // skip EndElement
					{
						reader.Read();
						break;
					}
				}
			}
			else if(reader.Name == StringDecoder.Decode("ᒵᓒᓌᓎᓗᓜᓎ"))
			{
				SecureLicense nLicense = new SecureLicense();
				nLicense.ReadNativeXmlDeserialized( reader, null );
				_licenses.Add( nLicense );
			}
		}

		public void SendToBrowser( string title, bool removePaths )
		{
			// The response is cleared and rewritten below, so output must still be buffered.
			if(!HttpContext.Current.Response.BufferOutput)
				throw new SecureLicenseException( StringDecoder.Decode("ᒮᓈᒻᓎᓜᓙᓘᓗᓜᓎᒶᓞᓜᓝᒫᓎᒫᓞᓏᓏᓎᓛᓎᓍ"));

			HttpContext.Current.Response.Clear();
			if(HttpContext.Current.Request.Browser.Browser.IndexOf( StringDecoder.Decode("ᒶᒼᒲᒮ") ) > -1)
				HttpContext.Current.Response.ContentType = StringDecoder.Decode("ᓊᓙᓙᓕᓒᓌᓊᓝᓒᓘᓗᒘᓖᓜᒖᓍᓘᓠᓗᓕᓘᓊᓍ");
			else
				HttpContext.Current.Response.ContentType = StringDecoder.Decode("ᓊᓙᓙᓕᓒᓌᓊᓝᓒᓘᓗᒘᓘᓌᓝᓎᓝᒖᓜᓝᓛᓎᓊᓖ");

			// With removePaths set, no attachment header and so no file name is sent.
			if(!removePaths)
			{
				HttpContext.Current.Response.AppendHeader( StringDecoder.Decode("ᒬᓘᓗᓝᓎᓗᓝᒖᓍᓒᓜᓙᓘᓜᓒᓝᓒᓘᓗ")
					, String.Format( CultureInfo.InvariantCulture, StringDecoder.Decode("ᓊᓝᓝᓊᓌᓑᓖᓎᓗᓝᒤᓏᓒᓕᓎᒷᓊᓖᓎᒦᒋᓤᒙᓦᒋ"), title ) );
			}
			HttpContext.Current.Response.Write( GetContent() );
		}
		public void SendToBrowser( string title )
		{
			this.SendToBrowser( title, false );
		}
		public void SendCurrentToBrowser()
		{
			this.SendToBrowser( this.Location == null || this.Location.Length == 0 ? StringDecoder.Decode("ᒵᓒᓌᓎᓗᓜᓎᒗᓕᓒᓌ") : Path.GetFileName( this.Location ), false );
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Converts a full path name to a safe folder name -- to be used for finding path from the ISF store.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		internal static string ToDirectoryKey( string path )
		{
			return BrowserLauncher.ComputeHash( Path.GetFullPath(path) ).ToString( StringDecoder.Decode("ᓁ"), CultureInfo.InvariantCulture );
		}


		/// <summary>
		/// Converts a full path name to a safe file name -- to be used for finding path from the ISF store.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		internal static string ToFileKey( string path )
		{
			// Null or empty input maps to one fixed key instead of reaching GetFullPath, which
			// throws on such input.
			if(path == null || path.Length == 0)
			{
				int hash = BrowserLauncher.ComputeHash( StringDecoder.Decode("") );
				return hash.ToString( StringDecoder.Decode("ᓁ"), CultureInfo.InvariantCulture ) ;
			}

			// The file key is lowercased before hashing, so it ignores case. ToDirectoryKey does
			// not lowercase, so directory keys stay case-sensitive.
			return BrowserLauncher.ComputeHash( Path.GetFullPath(path.ToLower(CultureInfo.InvariantCulture)) ).ToString( StringDecoder.Decode("ᓁ"), CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Tests if the the specified license file exists in isolated storage
		/// </summary>
		internal static bool IsStoredFile( string fullPath )
		{
			try
			{
				if(!IsStoredDirectory(Path.GetDirectoryName( fullPath ) ))
					return false;

				using(IsolatedStorageFile isf = GetUserStore())
				{
					return isf.GetFileNames( ToFileKey( fullPath ) ).Length > 0;
				}
			}
			catch
			{}

			return false;
		}

		/// <summary>
		/// Indicates whether the folder is stored in the user's isolated storage
		/// </summary>
		/// <returns></returns>
		internal static bool IsStoredDirectory( string fullPath )
		{
			try
			{
				using(IsolatedStorageFile isf = GetUserStore())
				{
					return isf.GetDirectoryNames( ToDirectoryKey( fullPath ) ).Length > 0;
				}
			}
			catch
			{}
			return false;
		}

		/// <summary>
		/// Returns the isolated storage file that is being used.
		/// </summary>
		/// <returns></returns>
		internal static IsolatedStorageFile GetUserStore()
		{
			IsolatedStorageFile isf = null;

			try
			{
				isf = IsolatedStorageFile.GetUserStoreForAssembly();
				// Probe the assembly store. If it cannot be used, the domain store is returned
				// instead. Callers own and dispose the result.
				isf.GetDirectoryNames( StringDecoder.Decode("ᒓᒗᓝᓎᓜᓝ"));
				return isf;
			}
			catch
			{}

			return IsolatedStorageFile.GetUserStoreForDomain();
		}

		/// <summary>
		/// Returns the user cache path for a particular file name.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		internal static string GetCachePath( string fileName )
		{
			// The cache name joins the short file name with a hash of the lowercased full name, so
			// files with the same name in different folders do not collide.
			string shortName = System.IO.Path.GetFileNameWithoutExtension( fileName );
			return Path.Combine(
				ProxySettings.GetUserSettingsPath(), 
				string.Format( StringDecoder.Decode("ᒶᓒᓛᓛᓘᓛᓅᓤᒙᓦᒗᓤᒚᒣᓁᓦᒗᓕᓒᓌ") , shortName, fileName.ToLower().GetHashCode() ) );
		}

		/// <summary>
		/// Returns an indication of whether the specified path is inside of the user cache
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		private static bool IsPathUnderIsolatedStorage( string path )
		{
			string UserSettings = Path.Combine( ProxySettings.GetUserSettingsPath(), StringDecoder.Decode("ᒶᓒᓛᓛᓘᓛ"));
			// This compares a prefix without regard to case against the user settings subfolder,
			// not against isolated storage itself.
			return string.Compare(path, 0, UserSettings, 0, UserSettings.Length, true ) == 0;
		}

		/// <summary>
		/// Creates the local settings directory if needed
		/// </summary>
		private static void StoreLocalFile()
		{
			string userSettings = Path.Combine( ProxySettings.GetUserSettingsPath(), StringDecoder.Decode("ᒶᓒᓛᓛᓘᓛ"));
			if(!Directory.Exists( userSettings ))
			{
				Directory.CreateDirectory( userSettings );
			}
		}
		#endregion

		#region ICloneable Members

		/// <summary>
		/// Called to create a clone of this object.  Does not clone whole collection, but does create a new license file.
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			LicenseFile clone = new LicenseFile();
			// Only disposition, location, save target, meta values and licenses are carried over.
			// Resources, theme, template, id and release version start fresh.
			clone._disposition = _disposition;
			clone._location = _location;
			clone._metaValues = new LicenseValuesDictionary();
			clone._saveTo = _saveTo;

			foreach(DictionaryEntry entry in _metaValues)
			{ clone._metaValues.Add( entry.Key as string, entry.Value as string ); }

			foreach(SecureLicense nLicense in _licenses)
			{
				SecureLicense cLicense = new SecureLicense();
				// Each license is rebuilt from its Out data, not shared with the source.
				cLicense.CloneFrom( nLicense.Out );
				clone.Licenses.Add( cLicense );
			}

			return clone;
		}
		#endregion


	}
	#endregion
}

using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace DeployLX.Licensing.v3
{
	#region SuperFormTheme
	/// <summary>
	/// Defines the colors, images, button skin, and properties of a theme.
	/// </summary>
	[Serializable]
	internal sealed class SuperFormTheme : IChangeNotifier
	{
		private readonly ImageBag _images;
		private readonly ColorBag _colors;
		private Skin _buttonSkin;
		private PropertyBag _properties;
        private int _updateCount;
        private bool _isReadOnly;

		/// <summary>
		/// Raised when the theme changes while updates are not suspended.
		/// </summary>
		public event ChangedEventHandler Changed;
		private void OnChanged(CollectionChangeArgs e)
		{
            // Changes raised while BeginUpdate calls are outstanding are dropped, not queued; the
            // final EndUpdate raises a single Refresh in their place.
            if (Changed != null && _updateCount == 0)
                Changed(this, e);
        }

		#region Constructors
		/// <summary>
		/// Creates an empty instance of a SuperFormTheme.
		/// </summary>
		public SuperFormTheme()
		{
			_images = new ImageBag();
			_colors = new ColorBag();
			_properties = new PropertyBag();

			// Each bag's change is forwarded as a theme change, so one Changed subscription on the
			// theme covers colors, images and properties.
			_images.Changed += new ChangedEventHandler(OnImageChanged);
			_colors.Changed += new ChangedEventHandler(OnColorChanged);
			_properties.Changed += new ChangedEventHandler(OnPropertyChanged);
		}

		private void OnPropertyChanged(object sender, CollectionChangeArgs e)
		{
			// The bag is pushed onto the args' stack and the member name is set before forwarding,
			// so a listener can tell which collection of the theme changed.
			e.ItemStack.Push(sender);
			e.SetMemberName("Properties");
			OnChanged(e);
		}
		private void OnColorChanged(object sender, CollectionChangeArgs e)
		{
			e.ItemStack.Push(sender);
			e.SetMemberName("Colors");
			OnChanged(e);
		}
		private void OnImageChanged(object sender, CollectionChangeArgs e)
		{
			e.ItemStack.Push(sender);
			e.SetMemberName("Images");
			OnChanged(e);
		}

		/// <summary>
		/// Creates a new SuperFormTheme where all colors are derived from the
		/// supplied base color.
		/// </summary>
		public SuperFormTheme(Color baseColor) : this()
		{
			ApplyBaseColor(baseColor, true);
		}

		/// <summary>
		/// Creates a new SuperFormTheme that looks identical to the supplied SuperFormTheme, with an optional
		/// new base color.
		/// <param name="theme">The theme to copy</param>
		/// <param name="newBase">Optional color that the new theme will be based on</param>
		/// </summary>
		public SuperFormTheme(SuperFormTheme theme, Color newBase) : this()
		{
			// The entries are added straight into the dictionaries, so no change events fire while
			// the copy is built. The values themselves are shared with the source theme, not
			// cloned.
			foreach (DictionaryEntry entry in theme._colors.GetItems())
				_colors.GetItems().Add(entry.Key, entry.Value);

			foreach (DictionaryEntry entry in theme._images.GetItems())
				_images.GetItems().Add(entry.Key, entry.Value);

			foreach (DictionaryEntry entry in theme._properties.GetItems())
				_properties.GetItems().Add(entry.Key, entry.Value);

			// The skin is copied rather than shared so edits to the copy leave the source
			// untouched. No Changed handler is attached here, so edits to this skin raise no theme
			// events until SetButtonSkin is called.
			if (theme._buttonSkin != null)
				_buttonSkin = new Skin(theme._buttonSkin);

			// Passing Color.Empty keeps the copied colors exactly as they were; any other color
			// regenerates all derived colors and overwrites the copied ones.
			if (newBase != Color.Empty)
				this.ApplyBaseColor(newBase, true);
		}
		#endregion

		/// <summary>
		/// The collection of named image resources provided by this theme.
		/// </summary>
		public ImageBag GetImages()
		{
			return _images;
		}

		/// <summary>
		/// The collection of named color resources provided by this theme.
		/// <seealso cref="ColorBag"/>
		/// </summary>
		public ColorBag GetColors()
		{
			return _colors;
		}

		/// <summary>
		/// The skin used for any buttons.
		/// </summary>
        public Skin GetButtonSkin()
        {
            return _buttonSkin;
        }

		/// <summary>
		/// Sets the skin used for any buttons.
		/// </summary>
        public void SetButtonSkin(Skin value)
        {
            if (_isReadOnly)
                throw new InvalidOperationException(LocalizedText.Format("InvalidObjectStateReadOnly", new object[] { "Theme" }));
			// Detaching from the old skin first stops it from raising theme changes after it has
			// been replaced.
			if (_buttonSkin != null)
				_buttonSkin.Changed -= new EventHandler(OnSkinChanged);
            _buttonSkin = value;
			if (value != null)
				_buttonSkin.Changed += new EventHandler(OnSkinChanged);
        }

		private void OnSkinChanged(object sender, EventArgs e)
		{
			OnChanged(new CollectionChangeArgs("SkinChanged", this));
		}

		/// <summary>
		/// The collection of named properties provided by this theme.
		/// </summary>
		public PropertyBag GetProperties()
		{
			return _properties;
		}

		/// <summary>
		/// Suspends event generation for the theme.
		/// </summary>
		public void BeginUpdate()
		{
			Interlocked.Increment(ref _updateCount);
		}

		/// <summary>
		/// Resumes event generation for the theme.
		/// </summary>
		public void EndUpdate()
		{
            int newValue = Interlocked.Decrement(ref _updateCount);

            // A negative count means EndUpdate was called more often than BeginUpdate.
            if (newValue < 0)
                throw new InvalidOperationException(LocalizedText.Format("CallPairMismatch", new object[0]));
            else if (newValue == 0)
                OnChanged(new CollectionChangeArgs("Theme", this, DefaultBaseColor.Name, CollectionChangeAction.Refresh));
		}

		/// <summary>
		/// Updates the theme with new colors based on a base color.
		/// </summary>
		public void ApplyBaseColor(Color baseColor, bool overwrite)
		{
			_colors.GenerateFromBase(baseColor, overwrite);
		}

		/// <summary>
		/// Sets the entire theme - colors, images, skin, and properties to read-only state.  Any
		/// attempt to modify the theme after this method will result in an InvalidOperationException.
		/// </summary>
		public void MakeReadOnly()
		{
			// The skin and each bag are locked as well as the theme flag, because the bags are
			// handed out by the getters and could otherwise still be edited directly.
			_images.MakeReadOnly();
			_colors.MakeReadOnly();
			_properties.MakeReadOnly();

			if (_buttonSkin != null)
				_buttonSkin.MakeReadOnly();

            _isReadOnly = true;
		}

		#region Xml serialization

		/// <summary>
		/// Writes the contents of the theme to an XmlWriter
		/// </summary>
		public bool SaveToXml(XmlWriter writer, LicenseSigner signing)
		{
			SecurityChecks.ThrowIfNull(writer, "writer");

			// Nothing is written for a theme still in its default state, and that still counts as
			// success, so the saved XML can omit the Theme element entirely.
			if (!NeedsSerialization())
				return true;
			
			writer.WriteStartElement("Theme");

			_colors.WriteToXml(writer, signing);
			_images.WriteToXml(writer, signing);
			_properties.WriteToXml(writer, signing);

			if (_buttonSkin != null)
				_buttonSkin.WriteTo(writer, signing);

			writer.WriteEndElement();
			return true;
		}

		/// <summary>
		/// Returns true if the theme has been changed from its default state.
		/// </summary>
		public bool NeedsSerialization()
		{
			// ColorBag.ShouldSerialize adds BaseColor when it is missing, so this check can change
			// the bag and raise a change event.
			if (_colors.ShouldSerialize() || _images.ShouldSerialize() || _properties.ShouldSerialize() 
				|| (_buttonSkin != null && _buttonSkin.ShouldSerialize(true)))
				return true;
			else
				return false;
		}

		/// <summary>
		/// Sets the state of the theme from an XmlReader.  A return value of false indicates the
		/// data was malformed.
		/// </summary>
		public bool LoadFromXml(XmlReader reader)
		{
			Color baseColor;

            if (_isReadOnly)
                throw new InvalidOperationException(LocalizedText.Format("InvalidObjectStateReadOnly", new object[] { "Theme" }));

			// Loading replaces the whole theme, so the old skin is unhooked and every bag is
			// emptied before reading.
			if (_buttonSkin != null)
				_buttonSkin.Changed -= new EventHandler(OnSkinChanged);
			_buttonSkin = null;

            _colors.GetItems().Clear();
            _images.GetItems().Clear();
            _properties.GetItems().Clear();

            reader.MoveToContent();
            // An empty or non-Theme element is consumed in one Read and leaves the theme empty.
            // BaseColor is then filled in from the default below.
            if (reader.Name == "Theme" && !reader.IsEmptyElement)
            {
                reader.Read();

                // Known child elements are handed to their own readers, and unknown ones are
                // skipped. The first non-start node (the end tag) is consumed and ends the loop.
                while (!reader.EOF)
                {
                    reader.MoveToContent();
                    if (reader.IsStartElement())
                    {
                        switch (reader.Name)
                        {
                            case "Colors":
                                if (!_colors.ReadFromXml(reader))
                                    return false;
                                break;
                            case "Images":
                                if (!_images.ReadFromXml(reader))
                                    return false;
                                break;
                            case "Properties":
                                if (!_properties.ReadFromXml(reader))
                                    return false;
                                break;
							case "ButtonSkin":
								_buttonSkin = new Skin();
								if (!_buttonSkin.ReadFrom(reader))
									return false;
								// The handler is attached only after a successful read, so reading
								// the skin raises no theme events.
								_buttonSkin.Changed += new EventHandler(OnSkinChanged);
								break;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                    else
                    {
                        reader.Read();
                        break;
                    }
                }
            }
            else
                reader.Read();

			// Missing derived colors are regenerated without overwriting the loaded ones. The file
			// stores only the colors that differ from the generated set, so this rebuilds the
			// rest.
			baseColor = _colors.GetColor("BaseColor");
			if (baseColor == Color.Empty)
				_colors.GenerateFromBase(DefaultBaseColor, false);
			else
				_colors.GenerateFromBase(baseColor, false);

			return true;
		}
		#endregion

        /// <summary>
        /// The default base color (0, 102, 204) for a new theme.
        /// </summary>
        public static readonly Color DefaultBaseColor = Color.FromArgb(0, 102, 204);
    }
	#endregion
}

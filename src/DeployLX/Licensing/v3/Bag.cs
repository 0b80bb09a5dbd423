/*
 * Stores named theme resources (colors, strings and images) in case-insensitive tables and moves
 * them to and from XML. Bag holds the shared table, the read-only flag and a suspend counter that
 * silences Changed. SetValue is the checked, notifying way in, while GetItems hands out the live
 * table, which the XML readers and other callers fill directly without checks or events. ColorBag
 * derives a full palette from one base color and writes only the entries that differ from that
 * derivation. ImageBag keeps either bitmaps or path strings and loads paths lazily through a
 * cache. Each reader expects to be positioned on its own element and leaves the reader past it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Xml;

namespace DeployLX.Licensing.v3
{
	#region Bag
	[Serializable]
	internal abstract class Bag : IChangeNotifier
	{
		/// <summary>
		/// Keys compare case-insensitively, so "Blue" and "blue" name one entry; values are Color,
		/// string, or Bitmap or path string, depending on the subclass.
		/// </summary>
		private Hashtable _items;
        private bool _isReadOnly;
        private string _name;
        /// <summary>
        /// Nesting depth of SuspendUpdates; Changed is raised only while this is zero.
        /// </summary>
        private int _suspendUpdates;

        internal abstract bool ReadFromXml(XmlReader reader);

        internal abstract bool WriteToXml(XmlWriter writer, LicenseSigner signing);

		/// <summary>
		/// Raised when an item changes while updates are not suspended.
		/// </summary>
		public event ChangedEventHandler Changed;
		private void OnChanged(CollectionChangeArgs e)
		{
            if (_suspendUpdates > 0) return;

			if (this.Changed != null)
				this.Changed(this, e);
		}

		protected Bag(string name)
		{
			_items = new Hashtable(new CaseInsensitiveHashCodeProvider(), new CaseInsensitiveComparer());
            _name = name;
        }

		/// <summary>
		/// Returns the dictionary holding all items.
		/// </summary>
		public IDictionary GetItems()
		{
			// Hands out the live table, not a copy, so writes through it skip EnsureWritable and
			// raise no Changed event.
			return _items;
		}

        //Return an indexed object
		protected virtual object GetValue(string name, params string[] inherit)
		{
			// Tries name first, then each inherit name in order; for example
			// GetValue("Button-Outline", "Window") falls back to "Window" only when
			// "Button-Outline" is absent, and returns null when nothing matches.
			object resource = _items[name];
			if (resource != null)
				return resource;
            else if (inherit != null)
            {
                foreach (string inh in inherit)
                {
                    resource = _items[inh];
                    if (resource != null)
                        return resource;
                }
            }

            return resource;
        }

		//Set an indexed object
		protected void SetValue(string name, object resource)
		{
            EnsureWritable();

            // A null value deletes the key; in both cases Changed reports the action as Add.
            if (resource == null)
				_items.Remove(name);
			else
				_items[name] = resource;

			OnChanged(new CollectionChangeArgs(null, this, name, CollectionChangeAction.Add));
		}
        public void ClearItems()
        {
            EnsureWritable();
            // Unlike SetValue, clearing raises no Changed event.
            _items.Clear();
        }

		protected void EnsureWritable()
		{
            if (_isReadOnly)
                throw new InvalidOperationException(LocalizedText.Format("InvalidObjectStateReadOnly", new object[] { _name + " Bag" }));
		}

        public void MakeReadOnly()
        {
            // There is no way back to writable; later SetValue, ClearItems and ReadFromXml calls
            // throw.
            _isReadOnly = true;
        }

        /// <summary>
        /// Returns true if the bag contains any items.
        /// </summary>
        internal virtual bool ShouldSerialize()
        {
            return this.GetItems().Count > 0;
        }

        public void SuspendUpdates()
        {
            // Calls nest: two SuspendUpdates need two ResumeUpdates before events flow again.
            System.Threading.Interlocked.Increment(ref _suspendUpdates);
        }

        public void ResumeUpdates()
        {
            int newValue = System.Threading.Interlocked.Decrement(ref _suspendUpdates);

            // Going below zero means more resumes than suspends; reaching zero raises one Refresh,
            // with DefaultBaseColor.Name as its third argument, in place of the changes silenced
            // meanwhile.
            if (newValue < 0)
                throw new InvalidOperationException(LocalizedText.Format("CallPairMismatch", new object[0]));
            else if (newValue == 0)
                OnChanged(new CollectionChangeArgs(null, this, SuperFormTheme.DefaultBaseColor.Name, CollectionChangeAction.Refresh));
        }
	}

	#endregion

	#region ColorBag
	/// <summary>
	/// ColorBag contains named color resources provided by a SuperFormTheme.
	/// </summary>
	[Serializable]
	[DefaultMember("Item")]
	internal sealed class ColorBag : Bag
	{
		public ColorBag() : base("Colors")
		{ }

		/// <summary>
		/// Returns the named color, or Color.Empty if the name is not found.
		/// </summary>
		public Color GetColor(string name)
		{
            // A missing name yields Color.Empty, which SetColor also treats as removal, so an
            // empty color is never stored as a value.
            object value = GetValue(name);
            if (value == null)
                return Color.Empty;
            else
                return (Color)value;
		}

		/// <summary>
		/// Sets the named color. Setting Color.Empty removes it.
		/// </summary>
		public void SetColor(string name, Color value)
		{
			// Setting BaseColor first re-derives the palette without overwriting, dropping colors
			// that still match the old derivation so they follow the new base, then stores the
			// base itself.
			if (string.Compare(name, "BaseColor", true) == 0)
			{
				GenerateFromBase(value, false);
				base.SetValue(name, value);
				return;
			}

			if (value == Color.Empty)
				SetValue(name, null);
			else
				SetValue(name, value);
		}

		public Color FindColor(string name, params string[] inherit)
		{
			object value = GetValue(name, inherit);
			if (value == null)
				return Color.Empty;
			else
				return (Color)value;
        }

		internal override bool WriteToXml(XmlWriter writer, LicenseSigner signing)
		{
			SecurityChecks.ThrowIfNull(writer, "writer");

			if (!ShouldSerialize())
				return true;

			// Reference palette derived from this bag's own base; only entries that differ from it
			// are written. BaseColor always matches it, so the base appears only through the
			// attribute below.
			ColorBag defaultTheme = new ColorBag();
			defaultTheme.GenerateFromBase(GetColor("BaseColor"), true);

			writer.WriteStartElement("Colors");
			// Omitted for the default base, which SuperFormTheme.LoadFromXml restores when
			// BaseColor is absent.
			if (GetColor("BaseColor") != SuperFormTheme.DefaultBaseColor)
				writer.WriteAttributeString("BaseColor", ColorCodec.ColorToString(GetColor("BaseColor")));

			foreach (DictionaryEntry entry in GetItems())
			{
				Color serializedColor = (Color)entry.Value;
				string name = entry.Key as string;

				if (defaultTheme.GetColor(name) != serializedColor)
				{
					writer.WriteAttributeString(name, ColorCodec.ColorToString(serializedColor));
				}

			}

			writer.WriteEndElement();

			return true;
		}

		/// <summary>
		/// Returns true if the ColorBag has been changed from its default state.
		/// </summary>
		internal override bool ShouldSerialize()
		{
			// This has a side effect: an empty bag gets the default base and, through SetColor, a
			// full derived palette, so the bag must be writable here.
			if (GetColor("BaseColor") == Color.Empty)
				this.SetColor("BaseColor", SuperFormTheme.DefaultBaseColor);

			//If the base color is "custom", we certainly want to serialize the colorbag
			if (GetColor("BaseColor") != SuperFormTheme.DefaultBaseColor)
				return true;

			// Uses the same comparison as WriteToXml, so this returns true exactly when WriteToXml
			// would emit a base or color attribute.
			ColorBag defaultTheme = new ColorBag();
            defaultTheme.GenerateFromBase(GetColor("BaseColor"), true);

			foreach (DictionaryEntry entry in GetItems())
			{
				Color serializedColor = (Color)entry.Value;
				string name = entry.Key as string;

				if (defaultTheme.GetColor(name) != serializedColor)
					return true;
			}

			return false;
		}

		internal override bool ReadFromXml(XmlReader reader)
		{
			SecurityChecks.ThrowIfNull(reader, "reader");

			// Items are cleared directly, so neither this clearing nor the attribute loading below
			// raises Changed.
			EnsureWritable();
			this.GetItems().Clear();

			if (reader.Name != "Colors")
				return false;

			// Each attribute becomes one color keyed by its attribute name; names differing only
			// in case end up as one entry, the later one winning.
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					this.GetItems()[reader.Name] = ColorCodec.ParseColor(reader.Value);
				}
				while(reader.MoveToNextAttribute());
			}

			// Colors is written with attributes only, so one Read moves past the element. Names
			// not present stay missing until GenerateFromBase fills them.
			reader.Read();

			return true;
		}

		/// <summary>
		/// Updates the theme with new colors based on a base color.
		/// </summary>
		public void GenerateFromBase(Color baseColor, bool overwrite)
		{
			// Without overwrite, customized colors survive a base change. Entries still equal to
			// the palette derived from the current base are removed, so the fill-ins below
			// recompute them from the new base: an untouched Grey follows the new base, while a
			// hand-set Grey stays.
			if (!overwrite)
			{
				//Remove any items that would be equal to the computed values for the current base color
				ColorBag defaultTheme = new ColorBag();
				// Overwrite true keeps this nested call from recursing again.
				defaultTheme.GenerateFromBase(GetColor("BaseColor"), true);

				// Removals are batched into a single Refresh raised by ResumeUpdates.
				SuspendUpdates();

				foreach (DictionaryEntry entry in defaultTheme.GetItems())
				{
					// BaseColor is skipped because SetColor on it would re-enter GenerateFromBase.
					if (string.Compare(entry.Key as string, "BaseColor", true) != 0 && GetColor(entry.Key as string) == defaultTheme.GetColor(entry.Key as string))
						SetColor(entry.Key as string, Color.Empty);
				}

				ResumeUpdates();
			}

			// Stored with SetValue, not SetColor, so the BaseColor branch of SetColor does not
			// re-enter this method.
			SetValue("BaseColor", baseColor);

			// Each name is written when overwrite is set or the name is missing; otherwise
			// explicit values are kept.
			if (overwrite || GetColor("Blue") == Color.Empty)
				SetColor("Blue", ColorCodec.BrightenColor(baseColor, 32));
			
			if (overwrite || GetColor("Blue-Light") == Color.Empty)
				SetColor("Blue-Light", ColorCodec.BrightenColor(baseColor, 64));
			
			if (overwrite || GetColor("Blue-Dark") == Color.Empty)
				SetColor("Blue-Dark", ColorCodec.DarkenColor(baseColor, 32));
			
			if (overwrite || GetColor("Blue-Darker") == Color.Empty)
				SetColor("Blue-Darker", ColorCodec.DarkenColor(baseColor, 64));
			
			if (overwrite || GetColor("Blue-Darkest") == Color.Empty)
				SetColor("Blue-Darkest", ColorCodec.DarkenColor(baseColor, 160));

			if (overwrite || GetColor("Grey") == Color.Empty)
				SetColor("Grey", System.Windows.Forms.ControlPaint.Dark(baseColor, .05f));

			if (overwrite || GetColor("Grey-Light") == Color.Empty)
				SetColor("Grey-Light", System.Windows.Forms.ControlPaint.Dark(baseColor, .3f));

			if (overwrite || GetColor("Blue-Light-High") == Color.Empty)
				SetColor("Blue-Light-High", ColorCodec.BrightenColor(baseColor, 192));

			if (overwrite || GetColor("Window") == Color.Empty)
				SetColor("Window", Color.White);

			if (overwrite || GetColor("WindowText") == Color.Empty)
				SetColor("WindowText", Color.Black);
			
			if (overwrite || GetColor("WindowText-Disabled") == Color.Empty)
				SetColor("WindowText-Disabled", baseColor);

			if (overwrite || GetColor("ButtonText") == Color.Empty)
				SetColor("ButtonText", Color.Black);
			
			if (overwrite || GetColor("Button") == Color.Empty)
				SetColor("Button", Color.FromArgb(204, 204, 220));
			
            if (overwrite || GetColor("Button-Outline") == Color.Empty)
				SetColor("Button-Outline", Color.White);

			if (overwrite || GetColor("Control") == Color.Empty)
				SetColor("Control", Color.FromArgb(240, 240, 240));

			if (overwrite || GetColor("Control-Disabled") == Color.Empty)
				SetColor("Control-Disabled", baseColor);

			if (overwrite || GetColor("Control-Disabled-Text") == Color.Empty)
				SetColor("Control-Disabled-Text", Color.Black);
				
			// Derived from Window, so this must come after Window is filled.
			if (overwrite || GetColor("Control-Disabled-Window") == Color.Empty)
				SetColor("Control-Disabled-Window", GetColor("Window"));

			// Highlight is never generated here; its outline is derived only when a Highlight has
			// been set.
			if (GetColor("Highlight") != Color.Empty)
			{
				if (overwrite || GetColor("Highlight-Outline") == Color.Empty)
					SetColor("Highlight-Outline", ColorCodec.BrightenColor(GetColor("Highlight"), 32));
			}
		}
	}
	#endregion

	#region PropertyBag
	/// <summary>
	/// PropertyBag contains named string resources provided by a SuperFormTheme.
	/// </summary>
	[Serializable]
	[DefaultMember("Item")]
	internal sealed class PropertyBag : Bag
	{
		public PropertyBag() : base("Property")
		{
		}

		/// <summary>
		/// Returns the named property, or null if the name is not found.
		/// </summary>
		public string GetProperty(string name)
		{
			// A missing name, or a stored value that is not a string, yields null.
			return GetValue(name) as string;
		}

		public void SetProperty(string name, string value)
		{
			SetValue(name, value);
		}

		public string FindProperty(string name, params string[] inherit)
		{
			return GetValue(name, inherit) as string;
		}

		internal override bool WriteToXml(XmlWriter writer, LicenseSigner signing)
		{
			SecurityChecks.ThrowIfNull(writer, "writer");

			if (!ShouldSerialize())
				return true;

			writer.WriteStartElement("Properties");
			foreach (DictionaryEntry itm in GetItems())
			{
				// SetValue never stores null, so this guards only entries placed through GetItems.
				if (itm.Value == null)
					continue;
				writer.WriteStartElement("Property");
				writer.WriteAttributeString("Name", itm.Key as string);
				writer.WriteAttributeString("Value", itm.Value as string);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			return true;
		}

		internal override bool ReadFromXml(XmlReader reader)
		{
			SecurityChecks.ThrowIfNull(reader, "reader");

			EnsureWritable();
			this.GetItems().Clear();

			if (reader.Name != "Properties")
				return false;

			// An empty Properties element has no end tag, so one Read finishes it.
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return true;
			}

			reader.Read();

			// Reads Property children until the closing tag, which is consumed before breaking;
			// other elements are skipped whole.
			while (!reader.EOF)
			{
				reader.MoveToContent();
				if (reader.IsStartElement())
				{
					switch (reader.Name)
					{
						case "Property":
							string namedResource = reader.GetAttribute("Name");
							string val = reader.GetAttribute("Value");

							// A Property lacking Name or Value marks the data malformed; entries
							// read so far stay in the bag.
							if (namedResource == null || val == null)
								return false;

							// A later Property with the same name, in any case, replaces the
							// earlier one.
							GetItems()[namedResource] = val;
							reader.Read();
							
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

			return true;
		}
	}
	#endregion

	#region ImageBag
	/// <summary>
	/// ImageBag contains named image resources provided by a SuperFormTheme.
	/// </summary>
	[Serializable]
	[DefaultMember("Item")]
	internal sealed class ImageBag : Bag
	{
		/// <summary>
		/// Cache of images loaded from paths, keyed by path; a failed load is kept as a plain
		/// object placeholder.
		/// </summary>
		private Hashtable _externalImages = new Hashtable();

		public ImageBag() : base("Image")
		{
		}

		public Bitmap GetImage(string name)
		{
			return GetValue(name) as Bitmap;
		}

		public void SetImage(string name, Bitmap value)
		{
			// If the name held a path, its cached load is discarded before the name is pointed at
			// the bitmap.
			string src = FindImagePath(name);
			if (src != null)
				_externalImages.Remove(src);

			SetValue(name, value);
		}

		public Bitmap FindImage(string name, params string[] inherit)
		{
            return GetValue(name, inherit) as Bitmap;
        }

		internal override bool WriteToXml(XmlWriter writer, LicenseSigner signing)
		{
            SecurityChecks.ThrowIfNull(writer, "writer");

            if (!ShouldSerialize())
				return true;

            writer.WriteStartElement("Images");

            foreach (DictionaryEntry entry in this.GetItems())
            {
				Image image = entry.Value as Image;
				string src = entry.Value as string;
				string key = entry.Key as string;

				// Entries are either bitmaps or path strings; anything else is left out.
				if (image != null || src != null)
				{
					writer.WriteStartElement("Image");
					writer.WriteAttributeString("Name", key);

					// A path is written as a Src reference and never embedded.
					if (src != null)
					{
						writer.WriteAttributeString("Src", src);
					}
					else
					{
						// Width*Height is only an initial capacity; the stream grows as the PNG
						// needs.
						using (MemoryStream imageData = new MemoryStream(image.Width*image.Height))  //estimate the # bytes we'll use
						{
							// Embedded images are re-encoded as PNG and stored as base64 text in a
							// CDATA section.
							image.Save(imageData, ImageFormat.Png);
							imageData.Flush();
							string base64Image = Convert.ToBase64String(imageData.ToArray());
							writer.WriteCData(base64Image);
						}
					}
					writer.WriteEndElement();
				}
            }

            writer.WriteEndElement();

			return true;
		}

		/// <summary>
		/// Loads the images from an XmlReader.  A return value of false indicates the
		/// data was malformed.
		/// </summary>
		internal override bool ReadFromXml(XmlReader reader)
		{
			SecurityChecks.ThrowIfNull(reader, "reader");

            EnsureWritable();
            this.GetItems().Clear();

			if (reader.Name != "Images")
				return false;

			if (reader.IsEmptyElement)
			{
				reader.Read();
				return true;
			}

			reader.Read();

			while (!reader.EOF)
			{
				reader.MoveToContent();
				if (reader.IsStartElement())
				{
					switch (reader.Name)
					{
						case "Image":
							string key = reader.GetAttribute("Name");
							if (key == null)
								return false;

							// Names are trimmed on load only.
							key = key.Trim();

							string src = reader.GetAttribute("Src");
							if (src != null)
							{
								// Path entries stay unloaded until first requested. Hashtable.Add
								// throws on a name already read, compared case-insensitively.
								this.GetItems().Add(key, src);
								reader.Read();
								break;
							}

							// Without Src, the element must carry base64 content.
							if (reader.IsEmptyElement)
								return false;
							
							reader.Read();
							// ReadString takes the text content, and the following Read moves past
							// the end tag.
							byte [] imageData = Convert.FromBase64String(reader.ReadString());
							reader.Read();

							using (MemoryStream stream = new MemoryStream(imageData))
							using (Image loaded = Image.FromStream(stream))
							{
								// Copies into a new Bitmap so the kept image no longer depends on
								// the stream that is disposed next.
								Image image = new Bitmap(loaded);
								this.GetItems().Add(key, image);
							}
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

			return true;
		}

		public void SetImagePath(string key, string src)
		{
			base.SetValue(key, src);
		}

        protected override object GetValue(string name, params string[] inherit)
		{
			// Stored paths become bitmaps through GetResource. A name holding a path that fails to
			// load falls through to the inherit names, unlike in the base version.
			object val = GetResource(this.GetItems()[name]);
			if (val != null)
					return val;

			if (inherit != null && inherit.Length > 0)
			{
				foreach (string inh in inherit)
				{
					val = GetResource(this.GetItems()[inh]);
					if (val != null)
						return val;
				}
			}

			return null;
		}

		private object GetResource(object resource)
		{
			string src = resource as string;
			if (src != null)
			{
				// A cached placeholder is not a Bitmap, so the final cast returns null without
				// retrying the load.
				resource = _externalImages[src];
				if (resource == null)
				{
                    resource = ValueConverter.LoadImageFromPath(src);

					//A placeholder is stored when loading fails so a bad source is not retried
					if (!src.StartsWith("http://resources.deploylx.com"))
					{
						if (resource == null)
							_externalImages[src] = new object();
						else
							_externalImages[src] = resource;
					}
				}
			}

			return resource as Bitmap;
		}
		
		public string FindImagePath(string name, params string[] inherit)
		{
			// Returns a path only if the first name found holds one; a name holding a bitmap ends
			// the search with null rather than trying the inherit names.
			object resource = GetItems()[name];
			if (resource != null)
				return resource as string;

			if (inherit != null && inherit.Length > 0)
			{
				foreach (string inh in inherit)
				{
					resource = GetItems()[inh];
					if (resource != null)
						return resource as string;
				}
			}

			return null;
		}
	}
	#endregion
}

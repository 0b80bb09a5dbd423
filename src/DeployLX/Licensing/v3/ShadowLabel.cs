/*
 * A label drawn by ColorCodec with a drop shadow, and shown as an underlined, hand-cursor link
 * that raises LinkClicked when a Url is set. The text rectangle is shrunk to leave room for the
 * shadow, and GetPreferredSize adds that room back so the measured size fits text, shadow and
 * image. Changes to the DropShadow object repaint the label through its Changed event.
 */
namespace DeployLX.Licensing.v3
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
    using System.Windows.Forms;

	[Serializable]  
	internal sealed class ShadowLabel : System.Windows.Forms.Label
	{
		private string[] _themeColor;
		private DropShadow _dropShadow;
        private bool _useMediumFont;
        private string _url;

		public event EventHandler LinkClicked;
        
		/// <summary>
		/// LinkClicked is raised only while Url holds a non-empty string.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			if (_url != null)
				OnLinkClicked(e);
		}

		private void OnLinkClicked(EventArgs e)
		{
			if (LinkClicked != null)
				LinkClicked(this, e);
		}
		
		public ShadowLabel() : base()
		{
			// Double-buffered user painting with transparent back colors; every resize repaints
			// the label.
			SetStyle(ControlStyles.AllPaintingInWmPaint|ControlStyles.CacheText|ControlStyles.OptimizedDoubleBuffer|ControlStyles.ResizeRedraw|ControlStyles.SupportsTransparentBackColor|ControlStyles.UserPaint, true);
			this.BackColor = Color.Empty;
			// Passing null makes the setter install a default DropShadow, so _dropShadow is never
			// null afterwards, which GetTextRect and the serialization helpers rely on.
			DropShadow = null;
		}
		
		/// <summary>
		/// Matches the EventHandler signature so that DropShadow.Changed can trigger a repaint.
		/// </summary>
		private void Invalidate(object sender, EventArgs e)
		{
			Invalidate();
		}

		public string[] ThemeColor
		{
			get
			{
				return _themeColor;
			}
			set
			{
				_themeColor = value;
			}
		}

        public bool UseMediumFont
		{
			get
			{
				return _useMediumFont;
			}
			set
			{
				_useMediumFont = value;
			}
		}

		public DropShadow DropShadow
		{
			get
			{
				return _dropShadow;
			}
			set
			{
				// The handler is unhooked from the old shadow so that its later changes no longer
				// repaint this label.
				if (_dropShadow != null)
					_dropShadow.Changed -= new EventHandler(Invalidate);
				
				if (value == null)
				{
					value = new DropShadow();
				}
				_dropShadow = value;
				_dropShadow.Changed += new EventHandler(Invalidate);
				Invalidate();
			}
		}
		
		/// <summary>
		/// Found by name by the designer's ShouldSerialize and Reset convention for the DropShadow
		/// property.
		/// </summary>
		private bool ShouldSerializeDropShadow()
		{
			return _dropShadow.ShouldSerialize();
		}
		
		private void ResetDropShadow()
		{
			_dropShadow.Reset();
		}

		public string Url
		{
			get
			{
				return _url;
			}
			set
			{
				// An empty string is treated like null, so it neither underlines the text nor
				// raises LinkClicked.
				if (value != null && value.Length == 0)
					value = null;
				_url = value;
				Cursor = value == null ? Cursors.Default : Cursors.Hand;
			}
		}

		protected override CreateParams CreateParams
		{
			[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
			get
			{
				CreateParams parms = base.CreateParams;
				parms.ClassName = null;
				return parms;
			}
		}
		
		protected override void OnPaint(PaintEventArgs e)
		{
			OnPaintBackground(e);

			Rectangle rect = GetTextRect(this.Size);
			using(StringFormat format = GetFormat())
			{
				if (_url == null)
				{
					using(SolidBrush foreColor = new SolidBrush(this.ForeColor))
					{
						ColorCodec.DrawAlignedText(e.Graphics, this.Text, this.ForeColor, this.Font, this.TextAlign, 0, 0, this.Image, false, _dropShadow, rect, this.AutoSize);
					}
				}
				else
				{
					// The underlined copy keeps the label's own style bits and is disposed once
					// the text is drawn.
					using (Font underlinedFont = new Font(this.Font, this.Font.Style | FontStyle.Underline))
					{
						using(SolidBrush foreColor = new SolidBrush(this.ForeColor))
						{
							ColorCodec.DrawAlignedText(e.Graphics, this.Text, this.ForeColor, underlinedFont, this.TextAlign, 0, 0, this.Image, false, _dropShadow, rect, this.AutoSize);
						}
					}
				}
			}
		}

		private Rectangle GetTextRect(Size size)
		{
			Rectangle rect = new Rectangle(0, 0, size.Width, size.Height);
			// For bottom alignments the height shrinks by the ceiling of the cell ascent over em
			// height; with an ascent of 1854 and an em height of 2048 the ratio is 0.905, so one
			// pixel comes off.
			if (this.TextAlign == ContentAlignment.BottomCenter || this.TextAlign == ContentAlignment.BottomLeft || this.TextAlign == ContentAlignment.BottomRight)
			{
				int descent = this.Font.FontFamily.GetCellAscent(this.Font.Style);
				int emHeight = this.Font.FontFamily.GetEmHeight(this.Font.Style);
				float percentBelow = (float)descent / (float)emHeight;
				rect.Height -= (int)Math.Ceiling(percentBelow);
			}
			// ContentAlignment values are bit flags: vertical is set for the middle row and
			// horizontal for the center column, and shadow padding is applied only on axes where
			// the text is not centered.
			bool vertical = (this.TextAlign & (ContentAlignment.MiddleLeft | ContentAlignment.MiddleCenter | ContentAlignment.MiddleRight)) != 0;
			bool horizontal = (this.TextAlign & (ContentAlignment.TopCenter | ContentAlignment.MiddleCenter | ContentAlignment.BottomCenter)) != 0;
			if (_dropShadow.Enabled)
			{
				if (!horizontal)
				{
					if (_dropShadow.OffsetX < 0)
						rect.X -= _dropShadow.OffsetX;
					// With a shadow Size of 4 and an OffsetX of 2, X stays 0 and Width loses 4 on
					// the right; with an OffsetX of -3, X becomes 3 + 5 = 8 and Width loses 8 on
					// the left only.
					rect.X += Math.Max(0, _dropShadow.Size / 2 - _dropShadow.OffsetX);
					rect.Width -= rect.X;
					rect.Width -= Math.Max(0, _dropShadow.Size / 2 + _dropShadow.OffsetX);
				}
				if (!vertical)
				{
					if (_dropShadow.OffsetY < 0)
						rect.Y -= _dropShadow.OffsetY;
					rect.Y += Math.Max(0, _dropShadow.Size / 2 - _dropShadow.OffsetY);
					rect.Height -= rect.Y;
					rect.Height -= Math.Max(0, _dropShadow.Size / 2 + _dropShadow.OffsetY);            
				}
			}
			return rect;
		}

		public override System.Drawing.Size GetPreferredSize(System.Drawing.Size proposedSize)
		{
			if (Text == null || Text.Length == 0)
				return base.GetPreferredSize(proposedSize);
			base.GetPreferredSize(proposedSize);
			// The width is half of int.MaxValue so that only the shadow padding, not the label's
			// width, limits the rectangle.
			Rectangle rect = GetTextRect(new Size(int.MaxValue / 2, proposedSize.Height));
			using(StringFormat format = GetFormat())
			{
				using(Graphics g = this.CreateGraphics())
				{
					SizeF ptText = g.MeasureString(this.Text, this.Font, int.MaxValue, format);
					// Adds back the width and height that GetTextRect took for the shadow, then
					// the left offset, so the result covers text plus shadow.
					ptText.Width += Math.Max(0, int.MaxValue / 2 - rect.Width);
					ptText.Height += Math.Max(0, proposedSize.Height - rect.Height);
                    ptText.Width += rect.X;
					rect.Height += rect.Y;
					
					// An image sits beside the text: its width is added, and the height becomes
					// the larger of the two.
					if (Image != null)
					{
						ptText.Width += Image.Width;
						ptText.Height = Math.Max(ptText.Height, Image.Height);
					}
					
					return new System.Drawing.Size((int)Math.Ceiling(ptText.Width), (int)Math.Ceiling(ptText.Height));
				}
			}
		}

		private StringFormat GetFormat()
		{
			StringFormat format = ColorCodec.ApplyAlignment(StringFormat.GenericTypographic, this.TextAlign);
			format.HotkeyPrefix = UseMnemonic ? System.Drawing.Text.HotkeyPrefix.Show : System.Drawing.Text.HotkeyPrefix.None;
			
			// Text may wrap and draw past its bounds, and trailing spaces count toward the
			// measured width.
			format.FormatFlags &= ~(StringFormatFlags.NoWrap | StringFormatFlags.LineLimit);
			format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip;
			format.Trimming = StringTrimming.None;
			// AutoSize keeps the text on one top-aligned line; otherwise AutoEllipsis restores
			// clipping and trims with an ellipsis.
			if (this.AutoSize)
			{
				format.LineAlignment = StringAlignment.Near;
				format.FormatFlags |= StringFormatFlags.NoWrap;
			}
			else if (this.AutoEllipsis)
			{
				format.FormatFlags &= ~StringFormatFlags.NoClip;
				format.Trimming = StringTrimming.EllipsisCharacter;
			}
			
			return format;
		}

		private string _localizationId;

		/// <summary>
		/// The key the label's text is localized by, or null when the text is used as it is.
		/// </summary>
		public string LocalizationID
		{
			get { return _localizationId; }
			set { _localizationId = value; }
		}

		/// <summary>
		/// Replaces the label's font family with the first of the given families that is
		/// installed, keeping size and style. With neither installed the font stays as it is.
		/// </summary>
		public void SetSubstituteFonts(string primary, string secondary)
		{
			string[] families = new string[] { primary, secondary };
			// The primary name is tried before the secondary; names compare without regard to
			// case, and a null name is skipped.
			foreach (string name in families)
			{
				if (name == null)
					continue;
				foreach (FontFamily family in FontFamily.Families)
				{
					if (string.Compare(family.Name, name, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
					{
						this.Font = new Font(family, this.Font.Size, this.Font.Style);
						return;
					}
				}
			}
		}
	}
}

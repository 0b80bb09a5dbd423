/*
 * Implements a Windows Forms control that hosts an inner TextBox, limits its text to a character
 * mask, and paints a prompt or the unfilled part of the mask behind the text. The outer control
 * paints its background, an optional gradient and the prompt or remaining display mask into a
 * cached bitmap. It turns that bitmap into a GDI brush and hands the brush to the inner edit when
 * the edit asks for its colors, so the typed text shows over the picture. ParseMask turns the mask
 * string into one MaskElement per position plus a display string of the same length. Keystrokes,
 * deletes, pastes and the Text setter copy the text into the shared _output buffer, run it through
 * Check, DeleteText, Set and SetChar against those elements, and write the result back. The inner
 * box keeps one saved text and selection as its undo point.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace DeployLX.Licensing.v3
{
	[
	Serializable
	]
	internal partial class PromptMaskedEdit : Control
	{
		#region Fields

		/// <summary>
		/// Windows and edit-control message numbers handled by the two WndProc overrides;
		/// TRANSPARENT is the background mode passed to SetBkMode so text is drawn without filling
		/// its cell.
		/// </summary>
		private const int WM_SETFOCUS = 0x0007;
		private const int WM_CTLCOLOREDIT = 0x0133;
		private const int WM_CUT = 0x0300;
		private const int WM_COPY = 0x0301;
		private const int WM_PASTE = 0x0302;
		private const int WM_CLEAR = 0x0303;
		private const int WM_UNDO = 0x0304;
		private const int EM_SCROLLCARET = 0x00B7;
		private const int EM_LIMITTEXT = 0x00C5;
		private const int EM_CANUNDO = 0x00C6;
		private const int EM_UNDO = 0x00C7;
		private const int TRANSPARENT = 1;

		/// <summary>
		/// Background picture cached at the control's size; OnResize discards it and
		/// OnPaintBackground creates it again on the next paint.
		/// </summary>
		private Bitmap _back;
		/// <summary>
		/// GDI brush handle built from _back on each background paint and returned for
		/// WM_CTLCOLOREDIT; zero means no brush has been built since the last resize.
		/// </summary>
		private IntPtr _backBrush;
		/// <summary>
		/// Scratch buffer shared by the Text setter and the inner text box; it is allocated the
		/// first time a mask parses, so the masked code paths depend on SetMask having run.
		/// </summary>
		private StringBuilder _output;
		private MaskedEditTextBox _textBox;
		private Color _backFadeColor;
		private string _prompt;
		private Font _promptFont;
		private Color _promptColor;
		private string _mask;
		/// <summary>
		/// One character per parsed mask element, either the literal itself or the prompt character
		/// in effect for an editable position, so its length equals the length of _parsedMask.
		/// </summary>
		private string _displayMask;
		/// <summary>
		/// Parsed mask, one element per text position; null whenever no mask is set.
		/// </summary>
		private MaskElement[] _parsedMask;
		/// <summary>
		/// Prompt character used for editable positions until a '&amp;' in the mask replaces it for
		/// the positions that follow.
		/// </summary>
		private char _defaultPromptChar;
		private Color _maskColor;
		private bool _hideMaskOnleave;
		private bool _allowSpace;
		private bool _beepOnError;
		/// <summary>
		/// Validators shared by every instance and created once in the static constructor.
		/// </summary>
		private static MaskCharValidator AnyLetterOrDigitDelegate;
		private static MaskCharValidator AnyCharacterDelegate;
		private static MaskCharValidator AnyDigitDelegate;
		private static MaskCharValidator AnyDigitOrNumberCharacterDelegate;

		#endregion

		#region Constructors

		public PromptMaskedEdit()
			: base()
		{
			_defaultPromptChar = 'X';
			_beepOnError = true;
			// The inner box fills the control, and the control's height comes from the box's
			// preferred height; the resize handler attached in InitializeComponent then keeps the
			// outer size in step with the box.
			_textBox = new MaskedEditTextBox(this);
			_textBox.Dock = DockStyle.Fill;
			this.Height = _textBox.PreferredHeight;
			InitializeComponent();
			base.Controls.Add(_textBox);
			this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint, true);
			this.BackColor = SystemColors.Window;
		}

		#endregion

		#region Destructors

		/// <summary>
		/// The brush is a raw GDI handle, so it is deleted here explicitly along with the cached
		/// bitmap.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if(_back != null)
				_back.Dispose();
			if(_backBrush != IntPtr.Zero)
				NativeMethods.DeleteObject(_backBrush);
		}
		#endregion

		#region Properties

		public override Color BackColor {
			get {
				return base.BackColor;
			}
			set {
				// Color.Empty is mapped to the window color, so the background used for painting
				// and for the default mask color is never empty.
				if (value == Color.Empty)
					value = SystemColors.Window;
				base.BackColor = value;
			}
		}

		private void ResetBackColor()
		{
			this.BackColor = SystemColors.Window;
			_textBox.BackColor = Color.Empty;
		}

		private bool ShouldSerializeBackColor()
		{
			return this.BackColor != SystemColors.Window;
		}

		public override Color ForeColor {
			get {
				return base.ForeColor;
			}
			set {
				if (value == Color.Empty)
					value = SystemColors.ControlText;
				// The color is also pushed to the inner box, while the outer control keeps it for
				// the default prompt and mask colors.
				base.ForeColor = value;
				_textBox.ForeColor = value;
			}
		}

		private void ResetForeColor()
		{
			this.ForeColor = SystemColors.ControlText;
			_textBox.ForeColor = Color.Empty;
		}

		private bool ShouldSerializeForeColor()
		{
			return this.ForeColor != SystemColors.ControlText;
		}

		/// <summary>
		/// Second color of the background gradient; Empty or Transparent turns the gradient off in
		/// OnPaintBackground.
		/// </summary>
		public Color GetBackFadeColor()
		{
			return _backFadeColor;
		}

		public void SetBackFadeColor(Color value)
		{
			_backFadeColor = value;
			OnAppearanceChanged();
		}

		private bool ShouldSerializeBackFadeColor()
		{
			return _backFadeColor != Color.Empty;
		}

		private void ResetBackFadeColor()
		{
			_backFadeColor = Color.Empty;
			OnAppearanceChanged();
		}

		public BorderStyle GetBorderStyle()
		{
			return _textBox.BorderStyle;
		}

		/// <summary>
		/// The border lives on the inner box; a repaint follows because the prompt and mask drawing
		/// offsets depend on the border style.
		/// </summary>
		public void SetBorderStyle(BorderStyle value)
		{
			_textBox.BorderStyle = value;
			OnAppearanceChanged();
		}

		private bool ShouldSerializeBorderStyle()
		{
			return _textBox.BorderStyle != BorderStyle.Fixed3D;
		}

		private void ResetBorderStyle()
		{
			_textBox.BorderStyle = BorderStyle.Fixed3D;
			OnAppearanceChanged();
		}

		protected override CreateParams CreateParams {
			[
			SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)
			]
			get {
				CreateParams cp = base.CreateParams;
				cp.ClassName = null;
				return cp;
			}
		}

		public override Font Font {
			get {
				return base.Font;
			}
			set {
				base.Font = value;
				_textBox.Font = value;
			}
		}

		public override string Text {
			get {
				return _textBox.Text;
			}
			set {
				if (value == null)
					value = "";
				// Without a mask the value goes straight to the box and no validation happens.
				if (_mask == null || _mask.Length == 0) {
					_textBox.Text = value;
					return;
				}
				// _output is non-null here because a non-empty _mask means SetMask has allocated
				// it.
				_output.Length = 0;
				_output.Append(value);
				int pos;
				// The whole value is checked from position 0, and any character that fits no
				// position rejects the value with ArgumentOutOfRangeException before the box
				// changes.
				if(!TryValidateText(_output, value, 0, out pos))
					throw new ArgumentOutOfRangeException("value", value, null);
				Set(_output, value, 0);
				_textBox.Text = _output.ToString();
				_textBox.SelectionLength = 0;
				// After the text is set the caret goes to the end, and the saved undo text is
				// cleared so an undo cannot bring back text from before this assignment.
				_textBox.SelectionStart = _textBox.Text.Length;
				OnAppearanceChanged();
				_textBox.ClearSavedText();
			}
		}

		public string GetPrompt()
		{
			return _prompt;
		}

		public void SetPrompt(string value)
		{
			_prompt = value;
			OnAppearanceChanged();
		}

		public Font GetPromptFont()
		{
			// Fallback order: the explicit prompt font, then the parent's font, then the site's
			// ambient font, then this control's own font.
			Font font = _promptFont;
			if(font != null)
				return font;
			font = this.Parent != null ? this.Parent.Font : null;
			if(font != null)
				return font;
			if(this.Site != null){
				AmbientProperties ambient = this.Site.GetService(typeof(AmbientProperties)) as AmbientProperties;
				if(ambient != null && ambient.Font != null)
					return ambient.Font;
			}
			return this.Font;
		}

		public void SetPromptFont(Font value)
		{
			_promptFont = value;
			OnAppearanceChanged();
		}

		private void ResetPromptFont()
		{
			_promptFont = null;
			OnAppearanceChanged();
		}

		private bool ShouldSerializePromptFont()
		{
			return _promptFont != null;
		}

		public Color GetPromptColor()
		{
			return _promptColor;
		}

		public void SetPromptColor(Color value)
		{
			_promptColor = value;
			OnAppearanceChanged();
		}


		private bool ShouldSerializePromptColor()
		{
			return _promptColor != Color.Empty;
		}

		private void ResetPromptColor()
		{
			_promptColor = Color.Empty;
			OnAppearanceChanged();
		}

		public string GetMask()
		{
			return _mask;
		}

		public void SetMask(string value)
		{
			// A mask made only of whitespace counts as no mask.
			if(value != null && value.Trim().Length == 0)
				value = null;
			_mask = value;
			// When parsing fails or the value is null, the mask, parsed elements and display mask
			// are cleared together so painting and editing see one consistent unmasked state; the
			// buffer is created once and reused for later masks.
			if(value != null && ParseMask(value)){
				if(_output == null)
					_output = new StringBuilder(_parsedMask.Length);
			} else {
				_parsedMask = null;
				_displayMask = null;
				_mask = null;
			}
			OnAppearanceChanged();
		}

		public int GetMaskLength()
		{
			// No mask means no length limit, reported as int.MaxValue.
			if(_parsedMask != null)
				return _parsedMask.Length;
			else
				return int.MaxValue;
		}

		public char GetPromptChar()
		{
			return _defaultPromptChar;
		}

		public void SetPromptChar(char value)
		{
			_defaultPromptChar = value;
			// The display mask embeds the prompt character, so an existing mask is parsed again to
			// pick up the new one.
			if(_mask != null)
				ParseMask(_mask);
			OnAppearanceChanged();
		}

		public Color GetMaskColor()
		{
			return _maskColor;
		}

		public void SetMaskColor(Color value)
		{
			_maskColor = value;
			OnAppearanceChanged();
		}

		private bool ShouldSerializeMaskColor()
		{
			return _maskColor != Color.Empty;
		}

		private void ResetMaskColor()
		{
			_maskColor = Color.Empty;
			OnAppearanceChanged();
		}

		public bool GetHideMaskOnLeave()
		{
			return _hideMaskOnleave;
		}

		public void SetHideMaskOnLeave(bool value)
		{
			_hideMaskOnleave = value;
			OnAppearanceChanged();
		}

		public int GetSelectionStart()
		{
			return _textBox.SelectionStart;
		}

		public void SetSelectionStart(int value)
		{
			_textBox.SelectionStart = value;
		}

		private bool ShouldSerializeSelectionStart()
		{
			return false;
		}

		public int GetSelectionLength()
		{
			return _textBox.SelectionLength;
		}

		public void SetSelectionLength(int value)
		{
			_textBox.SelectionLength = value;
		}

		private bool ShouldSerializeSelectionLength()
		{
			return false;
		}

		public string GetSelectedText()
		{
			return _textBox.SelectedText;
		}

		public void SetSelectedText(string value)
		{
			// With a mask, the text goes through the same validating path as a clipboard paste. In
			// both cases the box's own undo buffer and the saved undo text are cleared afterwards.
			if(_mask == null || _mask.Length == 0)
				_textBox.SelectedText = value;
			else
				_textBox.TryPasteText(value);
			_textBox.ClearUndo();
			_textBox.ClearSavedText();
		}

		private bool ShouldSerializeSelectedText()
		{
			return false;
		}

		public bool GetReadOnly()
		{
			return _textBox.ReadOnly;
		}

		public void SetReadOnly(bool value)
		{
			_textBox.ReadOnly = value;
			OnAppearanceChanged();
		}

		public bool GetAllowSpace()
		{
			return _allowSpace;
		}

		public void SetAllowSpace(bool value)
		{
			// When set, IsCharAllowedAt accepts a space at any editable position before its
			// validator runs.
			_allowSpace = value;
		}

		public bool GetBeepOnError()
		{
			return _beepOnError;
		}

		public void SetBeepOnError(bool value)
		{
			_beepOnError = value;
		}

		public char GetPasswordChar()
		{
			return _textBox.PasswordChar;
		}

		public void SetPasswordChar(char value)
		{
			_textBox.PasswordChar = value;
			OnAppearanceChanged();
		}

		private void ResetPasswordChar()
		{
			_textBox.PasswordChar = '\0';
			OnAppearanceChanged();
		}

		private bool ShouldSerializePasswordChar()
		{
			return _textBox.PasswordChar != '\0';
		}

		public bool GetUseSystemPasswordChar()
		{
			return _textBox.UseSystemPasswordChar;
		}

		public void SetUseSystemPasswordChar(bool value)
		{
			_textBox.UseSystemPasswordChar = value;
		}

		public CharacterCasing GetCharacterCasing()
		{
			return _textBox.CharacterCasing;
		}

		public void SetCharacterCasing(CharacterCasing value)
		{
			_textBox.CharacterCasing = value;
		}

		#endregion

		#region Event Processing

		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		protected override void WndProc(ref Message m)
		{
			// Focus given to the outer window goes straight to the inner box. WM_CTLCOLOREDIT
			// comes from the child edit with its device context in WParam; once a brush exists it
			// is selected into that context, text is set to draw transparently, and the brush is
			// returned so the edit fills its background with the painted picture. Before the first
			// paint builds a brush, the default handling runs.
			switch(m.Msg){
				case WM_SETFOCUS:
					_textBox.Focus();
					m.Result = new IntPtr(1);
					return;
				case WM_CTLCOLOREDIT:
					if (_backBrush != IntPtr.Zero) {
						NativeMethods.SelectObject(m.WParam, _backBrush);
						NativeMethods.SetBkMode(m.WParam, TRANSPARENT);
						m.Result = _backBrush;
						return;
					}
					break;
			}
			base.WndProc(ref m);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// A size change makes the cached picture and brush the wrong size; both are built
			// again on the next background paint.
			if(_back != null) {
				_back.Dispose();
				_back = null;
			}
			NativeMethods.DeleteObject(_backBrush);
			_backBrush = IntPtr.Zero;
		}

		protected override void OnGotFocus(EventArgs e)
		{
			_textBox.Focus();
		}

		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			// The height always follows the inner box's preferred height, whatever the caller asks
			// for; position and width pass through.
			height = _textBox.PreferredHeight;
			base.SetBoundsCore(x, y, width, height, specified);
		}

		public override string ToString()
		{
			return _textBox.ToString();
		}
		#endregion

		#region Drawing
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			// Everything is painted into the cached bitmap rather than the screen. That covers the
			// base background, the optional gradient, and then either the prompt or the unfilled
			// part of the display mask. The finished bitmap is copied to the screen and also
			// turned into the brush the inner edit paints with.
			if(Width <= 0 || Height <= 0)
				return;

			if(_back == null)
				_back = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

			// The margin shifts the prompt by one pixel only for a single-line border.
			int margin = 0;
			if (_textBox.BorderStyle == BorderStyle.Fixed3D)
				margin = 0;
			else if (_textBox.BorderStyle == BorderStyle.FixedSingle)
				margin = 1;
			
			string text = _textBox.Text;

			using (Graphics dummy_g = Graphics.FromImage(_back)) {
				PaintEventArgs new_pevent = new PaintEventArgs(dummy_g, this.ClientRectangle);
				base.OnPaintBackground(new_pevent);

				if (GetBackFadeColor() != Color.Transparent && GetBackFadeColor() != Color.Empty) {
					using(LinearGradientBrush fillBrush = new LinearGradientBrush(ClientRectangle, Color.Transparent, GetBackFadeColor(), -90.0f, true)) {
						dummy_g.FillRectangle(fillBrush, ClientRectangle);
					}
				}
				
				// The prompt appears only while the box is empty and unfocused; without an
				// explicit color it uses the foreground color at alpha 128, about half opacity.
				if (_prompt != null && _prompt.Length > 0 && text.Length == 0 && !_textBox.Focused) {
					Color forecolor = _promptColor;
					if(forecolor == Color.Empty)
						forecolor = Color.FromArgb(128, this.ForeColor);
					using(Brush foreground = new SolidBrush(forecolor))
						dummy_g.DrawString(_prompt, this.GetPromptFont(), foreground, margin - 1, margin + 1);
				} else if (_mask != null && this.GetPasswordChar() == '\0') {
					if (_textBox.Focused || !_hideMaskOnleave) {
						// Since the display mask has one character per mask position, text.Length
						// is also the index of the first unfilled position; once the text is as
						// long as the mask, nothing is drawn.
						if (text.Length < _displayMask.Length) {
							IntPtr font = this.Font.ToHfont();
							IntPtr hDC = dummy_g.GetHdc();
							if(font != new IntPtr(-1) && hDC != new IntPtr(-1)) {
								// Text offsets by border: 1 and 1 for Fixed3D, 2 and 2 for
								// FixedSingle, 0 and 0 for None.
								int padding = 1;
								int topMargin = 1;
								switch(this.GetBorderStyle()) {
									case BorderStyle.FixedSingle:
										topMargin++;
										padding++;
										break;
									case BorderStyle.None:
										padding = 0;
										topMargin = 0;
										break;
								}

								// The bitmap as painted so far is converted and blended onto the
								// device context. The 16-byte buffer holds four 32-bit integers:
								// the first two stay zero and the last two are Width and Height.
								IntPtr w32back = NativeMethods.ConvertHBitmapTo32Bit(_back.GetHbitmap());
								if (w32back != new IntPtr(-1)) {
									byte[] srcBounds = new byte[16];
									Array.Copy(System.BitConverter.GetBytes(Width), 0, srcBounds, 8, 4);
									Array.Copy(System.BitConverter.GetBytes(Height), 0, srcBounds, 12, 4);
									NativeMethods.AlphaBlend(hDC, srcBounds, w32back);
									NativeMethods.DeleteObject(w32back);
								}

								// The default mask color mixes four parts background with one part
								// foreground. For a white background and black text, each channel
								// is (255 * 4 + 0) / 5 = 204, a light gray.
								Color maskColor = _maskColor;
								if (maskColor == Color.Empty)
								{
									Color backcolor = this.BackColor;
									Color forecolor = this.ForeColor;
									maskColor = Color.FromArgb((backcolor.R * 4 + forecolor.R) / 5, (backcolor.G * 4 + forecolor.G) / 5, (backcolor.B * 4 + forecolor.B) / 5);
								}

								// GDI colors are packed with red in the low byte, green next and
								// blue above them.
								NativeMethods.SetTextColor(hDC, (maskColor.B << 16) | (maskColor.G << 8) | maskColor.R);
								NativeMethods.SelectObject(hDC, font);
								NativeMethods.SetBkMode(hDC, TRANSPARENT);

								// The extent buffer receives the width and height of the typed
								// text; its first four bytes are the width, which places the mask
								// right after the text.
								byte[] bounds = new byte[8];
								NativeMethods.GetTextExtentPoint32(hDC, text, text.Length, bounds);
								int maskX = System.BitConverter.ToInt32(bounds, 0);
								// Example: with display mask XXX-XX and text 12, the remaining
								// X-XX is drawn starting just past the width of 12.
								NativeMethods.TextOut(hDC, maskX + padding, topMargin, _displayMask.Substring(text.Length), _displayMask.Length - text.Length);

								// The font handle from ToHfont has to be deleted, and the device
								// context has to be released before the Graphics is disposed.
								NativeMethods.DeleteObject(font);
								dummy_g.ReleaseHdc(hDC);
							}
						}
					}
				}
			}

			// The previous brush is deleted before the new one replaces it, so one handle is held
			// at a time.
			if (_backBrush != IntPtr.Zero)
				NativeMethods.DeleteObject(_backBrush);
			_backBrush = NativeMethods.ConvertHBitmapTo32Bit(_back.GetHbitmap());

			pevent.Graphics.DrawImage(_back, 0, 0);

		}
		#endregion

		#region Masking
		/// <summary>
		/// Types input at startPosition while keeping the characters already there. After
		/// TryValidateText accepts the input, if FindAssignedMaskPosition reports an assigned
		/// character between startPosition and the last position the input fills, the characters
		/// from there to the last assigned one move to the positions after the input. testPosition
		/// returns the last position written, or where the move failed. A start outside the mask
		/// fails, and empty input succeeds with no change.
		/// </summary>
		private bool Check(StringBuilder output, string input, int startPosition, out int testPosition)
		{
			if (input == null)
				throw new ArgumentNullException("input");
			testPosition = startPosition;
			if (startPosition < 0 || startPosition >= _parsedMask.Length)
				return false;
			if (input.Length == 0)
				return true;
			if(!TryValidateText(output, input, startPosition, out testPosition))
				return false;
			
			int start = this.FindNextEditablePosition(output, startPosition, true);
			bool hasOutput = this.FindAssignedMaskPosition(output, start, testPosition, true, 3) != -1;
			int end = this.FindAssignedMaskPosition(output, 0, output.Length, false, 3);
			
			// When the input ends on the final mask position and existing characters would need to
			// move, they have no room, so the call fails with testPosition at the mask length.
			if(hasOutput && testPosition == _parsedMask.Length - 1) {
				testPosition = _parsedMask.Length;
				return false;
			}

			int inpos = this.FindNextEditablePosition(output, testPosition + 1, true);
			if(hasOutput) {
				// This first pass only checks. Each moving character is tested against the
				// position it would land on, so a refusal leaves output untouched. Running out of
				// target positions fails with testPosition at the mask length.
				while(true) {
					if(inpos == -1) {
						testPosition = _parsedMask.Length;
						return false;
					}

					if(output.Length > inpos) {
						char c = output[start];
						if(!IsCharAllowedAt(ref c, inpos)) {
							testPosition = inpos;
							return false;
						}
					}
					if(start == end)
						break;
					start = this.FindNextEditablePosition(output, start + 1, true);
					inpos = this.FindNextEditablePosition(output, inpos + 1, true);
				}
			}

			if(hasOutput) {
				// Swap in the source chars only if the target location has a mask
				while(start >= startPosition) {
					if(!_parsedMask[start].IsLiteral)
						if(output.Length > start)
							this.SetChar(output, output[start], inpos);
					inpos = this.FindAssignedMaskPosition(output, 0, inpos - 1, false, 1);
					start = this.FindAssignedMaskPosition(output, 0, start - 1, false, 1);
				}
			}
			// The input itself is written last, over the positions freed by the move.
			this.Set(output, input, startPosition);

			return true;
		}

		/// <summary>
		/// Replaces a selected range with input. deleteLength is the last selected position, which
		/// callers compute as start + length - 1. A value of -1 means no selection, and then the
		/// input simply writes over the following positions. Empty input just deletes the range.
		/// Input shorter than the selection deletes the rest of the selection after it; longer
		/// input moves the characters after the selection to the right, checked first and then
		/// copied back to front.
		/// </summary>
		private bool Check(StringBuilder output, string input, int startPosition, int deleteLength, out int testPosition)
		{
			if (output == null)
				throw new ArgumentNullException("output");
			if (input == null)
				throw new ArgumentNullException("input");
			if (deleteLength == -1) {
				if(!TryValidateText(output, input, startPosition, out testPosition))
					return false;
				this.Set(output, input, startPosition);
				return true;
			}

			testPosition = startPosition;
			if(deleteLength > _parsedMask.Length) {
				testPosition = deleteLength;
				return false;
			}
			if (startPosition < 0 || startPosition > deleteLength)
				return false;
			
			if(input.Length == 0) {
				return DeleteText(output, startPosition, deleteLength, out testPosition, false);
			}
			
			if(!TryValidateText(output, input, startPosition, out testPosition))
				return false;

			// Example with mask #####: replacing positions 1 to 4 with 7 leaves testPosition at 1,
			// so DeleteText removes positions 2 to 4.
			if(testPosition < deleteLength) {
				int testPos2 = 0;
				if(!this.DeleteText(output, testPosition + 1, deleteLength, out testPos2, false)){
					testPosition = testPos2;
					return false;
				}
			} else if(testPosition > deleteLength) {
				// end is the last assigned position; characters from just past the selection up to
				// it move to the positions after the input.
				int end = this.FindAssignedMaskPosition(output, 0, output.Length, false, 3);
				int inpos = testPosition + 1;
				int start = deleteLength + 1;
				while(end > -1 && output.Length > start){
					start = this.FindNextEditablePosition(output, start, true);
					inpos = this.FindNextEditablePosition(output, inpos, true);
					if(inpos == -1)
						break;
					char c = output[start];
					if(!IsCharAllowedAt(ref c, inpos)) {
						testPosition = inpos;
						return false;
					}
					if(start == end)
						break;
				}
				while (end > -1 && inpos > testPosition){
					if(output.Length > start)
						this.SetChar(output, output[start], inpos);
					start = this.FindAssignedMaskPosition(output, 0, start - 1, false, 1);
					inpos = this.FindAssignedMaskPosition(output, 0, inpos - 1, false, 1);
				}

			}
			this.Set(output, input, startPosition);
			return true;
		}
		
		/// <summary>Deletes the text between the specified start and end positions, adjusting the end position to include any mask characters that aren't part of the setting (literals, promt characters, etc).</summary>
		/// <param name="startPosition">The initial position where deletion should begin</param>
		/// <param name="deleteLength">The position where deletion should end (assumed to be greater than startPosition)</param>
		/// <returns>True if the selection is deleted successfully and false otherwise</returns>
		private bool DeleteText(StringBuilder output, int startPosition, int deleteLength, out int testPosition, bool validateOnly)
		{
			if (output == null)
				throw new ArgumentNullException("output");
			
			// testPosition becomes the caller's caret hint: the start on simple success,
			// deleteLength when the range runs past the mask, or the position where a moved
			// character was refused.
			testPosition = startPosition;
			if(deleteLength > _parsedMask.Length) {
				testPosition = deleteLength;
				return false;
			}
			if (startPosition < 0 || startPosition > deleteLength)
				return false;
			
			// Find the last assigned character
			int prevAssigned = this.FindAssignedMaskPosition(output, 0, output.Length, false, 3);
			// maskIndex is the first position in the range that FindAssignedMaskPosition reports
			// with 1 as its last argument; moved characters start landing there.
			int maskIndex = this.FindAssignedMaskPosition(output, startPosition, deleteLength, true, 1);
			if(maskIndex == -1 || maskIndex >= prevAssigned) {
				// No assigned chars beyond this point
				if(output.Length > startPosition) {
					// Nothing assigned lies after the range, so the tail is cut and whatever
					// remains past startPosition goes through Set again to match the mask
					// positions it now occupies.
					output.Remove(startPosition, Math.Min(deleteLength, output.Length - startPosition));
					this.Set(output, output.ToString(startPosition, output.Length - startPosition), startPosition);
					testPosition = this.FindNextEditablePosition(output, deleteLength, true);
				}
				return true;
			}
			if(deleteLength <= prevAssigned){
				// Need to shift remaining assigned chars to the left
				
				// The first position should be the first char after the deleted range
				int start = this.FindNextEditablePosition(output, deleteLength + 1, true);
				int start2 = start;
				startPosition = maskIndex;
				while(start != -1){
					if(output.Length > start) {
						// Ensure that the char is legal
						char c = output[start];
						if(!IsCharAllowedAt(ref c, maskIndex)) {
							testPosition = maskIndex;
							return false;
						}
					}
					// End loop as soon as we've found the last assigned mask position (since we were checking it first)
					if(start == prevAssigned)
						break;
					start = this.FindNextEditablePosition(output, start + 1, true);
					maskIndex = this.FindNextEditablePosition(output, maskIndex + 1, true);
				}
				if(validateOnly)
					return true;
				// The saved starting points are restored because the validation pass advanced both
				// indexes.
				start = start2;
				maskIndex = startPosition;
				while(start >= 0 && output.Length > start){
					this.SetChar(output, output[start], maskIndex);
					if(start == prevAssigned)
						break;
					start = this.FindNextEditablePosition(output, start + 1, true);
					maskIndex = this.FindNextEditablePosition(output, maskIndex + 1, true);
				}
				if(deleteLength != prevAssigned)
					startPosition = maskIndex + 1;

				// The buffer is cut after the last moved character, or at the old last assigned
				// position if that comes first, so no leftover copies remain at the end.
				output.Length = Math.Min(prevAssigned, startPosition);
				testPosition = output.Length;
			}
			if(startPosition <= deleteLength) {
				// Truncate output to the end of the remaining valid text unless the selection
				//  is being deleted from the middle of the control
				output.Length = Math.Min(output.Length, startPosition);
			}
			return true;
		}
		
		/// <summary>
		/// Writes input into output from maskIndex on, overwriting or appending one position per
		/// character. When a character does not fit its position, the positions up to the one
		/// FindNextEditablePosition reports are filled with their mask characters, and the
		/// character goes there instead. The second IsCharAllowedAt call only applies that
		/// position's casing, so its result is ignored.
		/// </summary>
		private void Set(StringBuilder output, string input, int maskIndex)
		{
			foreach (char c in input) {
				char c2 = c;
				if(!IsCharAllowedAt(ref c2, maskIndex)) {
					// Validation error
					// Set rest of current position's mask
					int maskEnd = this.FindNextEditablePosition(output, maskIndex, true);
					while(maskIndex < maskEnd) {
						if(output.Length > maskIndex)
							output[maskIndex] = _parsedMask[maskIndex++].Character;
						else
							output.Append(_parsedMask[maskIndex++].Character);
					}
					this.IsCharAllowedAt(ref c2, maskIndex);
				}

				// Set output
				if(output.Length > maskIndex)
					output[maskIndex] = c2;
				else
					output.Append(c2);
				maskIndex++;
			}
		}

		/// <summary>
		/// Places one character at maskIndex. When the buffer is shorter, it is padded first with
		/// each literal or a space. Example with mask ###-##: output 12 and '7' at 4 give "12 -7".
		/// The IsCharAllowedAt result is ignored, so the call only applies casing.
		/// </summary>
		private void SetChar(StringBuilder output, char c, int maskIndex)
		{
			if(output.Length <= maskIndex) {
				// The output needs to be extended
				while(output.Length < maskIndex) {
					if(_parsedMask[output.Length].IsLiteral)
						output.Append(_parsedMask[output.Length].Character);
					else
						output.Append(' ');
				}
				this.IsCharAllowedAt(ref c, maskIndex);
				output.Append(c);
			} else {
				this.IsCharAllowedAt(ref c, maskIndex);
				output[maskIndex] = c;
			}
		}
		
		/// <summary>
		/// Searches from maskPosition to the mask length through FindAssignedMaskPosition with 1 as
		/// its last argument; callers treat -1 as no further position.
		/// </summary>
		public int FindNextEditablePosition(StringBuilder output, int maskPosition, bool forward)
		{
			return FindAssignedMaskPosition(output, maskPosition, _parsedMask.Length, forward, 1);
		}

		/// <summary>
		/// Builds one element per mask position. A '&amp;' changes the prompt for later positions
		/// and adds nothing. A backslash makes the next character a literal. X, x, ?, *, # and .
		/// are editable, and any other character becomes a literal unless ParseMaskCharacter
		/// supplies a validator. Example: the mask &amp;_##-\# yields four elements, digit, digit,
		/// '-' and '#', with the display mask __-#.
		/// </summary>
		private bool ParseMask(string mask)
		{
			if(mask == null || mask.Length == 0)
				return false;
			ArrayList mask2 = new ArrayList();
			StringBuilder display = new StringBuilder(mask.Length);
			char prompt = _defaultPromptChar;
			for(int i = 0; i < mask.Length; i++) {
				char c = mask[i];
				bool addPrompt = true;
				switch(c){
					case '&':
						i++;
						if(i < mask.Length)
							prompt = mask[i];
						addPrompt = false;
						break;
					case '\\':
						i++;
						if(i < mask.Length){
							mask2.Add(new MaskElement(mask[i], true, CharacterCasing.Normal));
							display.Append(mask[i]);
						}
						addPrompt = false;
						break;
					case 'X':
						mask2.Add(new MaskElement(c, false, CharacterCasing.Upper, AnyLetterOrDigitDelegate));
						break;
					case 'x':
						mask2.Add(new MaskElement(c, false, CharacterCasing.Normal, AnyLetterOrDigitDelegate));
						break;
					case '?':
						mask2.Add(new MaskElement(c, false, CharacterCasing.Upper, AnyCharacterDelegate));
						break;
					case '*':
						mask2.Add(new MaskElement(c, false, CharacterCasing.Normal, AnyCharacterDelegate));
						break;
					case '#':
						mask2.Add(new MaskElement(c, false, CharacterCasing.Normal, AnyDigitDelegate));
						break;
					case '.':
						mask2.Add(new MaskElement(c, false, CharacterCasing.Normal, AnyDigitOrNumberCharacterDelegate));
						break;
					default:
						MaskCharValidator method = ParseMaskCharacter(c, i);
						if(method != null)
							mask2.Add(new MaskElement(c, false, char.IsUpper(c) ? CharacterCasing.Upper : CharacterCasing.Normal, method));
						else {
							mask2.Add(new MaskElement(c, true, CharacterCasing.Normal));
							display.Append(c);
							addPrompt = false;
						}
						break;
				}
				if(addPrompt)
					display.Append(prompt);
			}
			_parsedMask = mask2.ToArray(typeof(MaskElement)) as MaskElement[];
			_displayMask = display.ToString();
			return true;
		}
		/// <summary>
		/// Casing is applied only after the character passes; Normal leaves it as typed.
		/// </summary>
		private static bool AnyLetterOrDigit(ref char c, CharacterCasing casing)
		{
			if(!char.IsLetterOrDigit(c))
				return false;
			switch(casing) {
				case CharacterCasing.Upper:
					c = char.ToUpper(c);
					break;
				case CharacterCasing.Lower:
					c = char.ToLower(c);
					break;
			}
			return true;
		}

		private static bool AnyCharacter(ref char c, CharacterCasing casing)
		{
			switch(casing) {
				case CharacterCasing.Upper:
					c = char.ToUpper(c);
					break;
				case CharacterCasing.Lower:
					c = char.ToLower(c);
					break;
			}
			return true;
		}
		/// <summary>
		/// Casing is ignored, since digits have none.
		/// </summary>
		private static bool AnyDigit(ref char c, CharacterCasing casing)
		{
			return char.IsDigit(c);
		}
		
		/// <summary>
		/// Accepts digits plus '+', '-' and '.'; casing is ignored.
		/// </summary>
		private static bool AnyDigitOrNumberCharacter(ref char c, CharacterCasing casing)
		{
			if (char.IsDigit(c))
				return true;
			switch(c) {
				case '+':
				case '-':
				case '.':
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Literal positions match without regard to case in the direction of the literal: for an
		/// upper-case literal 'A', a typed 'a' becomes 'A' and passes. Non-letters like '-' match
		/// only themselves. Positions past the mask always fail. Editable positions use their
		/// validator, which may rewrite c to the required case.
		/// </summary>
		protected bool IsCharAllowedAt(ref char c, int position)
		{
			if (position >= _parsedMask.Length)
				return false;
			MaskElement maskChar = _parsedMask[position];
			if (maskChar.IsLiteral) {
				if (char.IsUpper(maskChar.Character)) {
					char c2 = char.ToUpper(c);
					if(c2 == maskChar.Character) {
						c = c2;
						return true;
					}
				} else {
					char c2 = char.ToLower(c);
					if(c2 == maskChar.Character) {
						c = c2;
						return true;
					}
				}
				return false;
			}
			// This check comes before the validator, so with AllowSpace set even a digit position
			// accepts a space.
			if (_allowSpace && c == ' ')
				return true;
			if (maskChar.CheckMethod != null)
				return maskChar.CheckMethod(ref c, maskChar.Casing);
			else
				return maskChar.Character == c;
		}

		protected bool IsLiteralAt(int position)
		{
			if (position >= _parsedMask.Length)
				return false;
			return _parsedMask[position].IsLiteral;

		}

		/// <summary>
		/// Checks, without changing text, that input can be placed from startPosition. A character
		/// at a literal position that does not match that literal is moved to the next position
		/// FindNextEditablePosition reports; -1 from that search fails with testPosition at the
		/// mask length. Any character that still does not fit fails the whole input.
		/// </summary>
		public bool TryValidateText(StringBuilder output, string input, int startPosition, out int testPosition)
		{
			testPosition = startPosition;
			if (input != null && input.Length > 0) {
				foreach(char c in input) {
					if(testPosition >= _parsedMask.Length)
						return false;
					char c2 = c;
					if(this.IsLiteralAt(testPosition))
						if (!this.IsCharAllowedAt(ref c2, testPosition)) {
							if(output == null){
								// Expand the constraint of the input so we can replace whatever's there
								output = new StringBuilder(startPosition);
								output.Append(' ', startPosition);
								output.Append(input);
							}
							testPosition = FindNextEditablePosition(output, testPosition, true);
							if(testPosition == -1) {
								testPosition = _parsedMask.Length;
								return false;
							}
						}
					if(!this.IsCharAllowedAt(ref c2, testPosition))
						return false;
					testPosition++;
				}
				// On success testPosition is the last position consumed, not the one after it.
				// Example with mask ##### and input 12 at 0: the count reaches 2 and then drops to
				// 1. Empty or null input leaves it at startPosition.
				testPosition--;
			}
			return true;
		}
		
		/// <summary>
		/// Extension point for other mask characters: a non-null validator makes the character
		/// editable, with upper case when the character is upper case; null makes it a literal.
		/// </summary>
		internal virtual MaskCharValidator ParseMaskCharacter(char c, int position)
		{
			return null;
		}
		#endregion

		#region Internal Methods and Events

		private void InitializeComponent()
		{
			this._textBox.Resize += new EventHandler(OnTextBoxResize);
		}

		private void OnTextBoxResize(object sender, EventArgs e)
		{
			// The outer control takes the box's size, so the box decides the height.
			this.Size = _textBox.Size;
			OnAppearanceChanged();
		}

		private void OnAppearanceChanged()
		{
			// Both are repainted because the inner edit's background comes from the brush the
			// outer control builds while painting.
			this.Invalidate();
			_textBox.Invalidate();
		}
		#endregion

		#region Class Constructor

		static PromptMaskedEdit()
		{
			// The validators hold no state, so one set of delegates serves every instance.
			AnyLetterOrDigitDelegate = new MaskCharValidator(AnyLetterOrDigit);
			AnyCharacterDelegate = new MaskCharValidator(AnyCharacter);
			AnyDigitDelegate = new MaskCharValidator(AnyDigit);
			AnyDigitOrNumberCharacterDelegate = new MaskCharValidator(AnyDigitOrNumberCharacter);
		}

		#endregion

		#region Class MaskElement
		/// <summary>
		/// One mask position: the mask character, whether it is a literal, the casing applied when
		/// accepted, and the validator for editable positions, which is null for literals.
		/// </summary>
		private struct MaskElement
		{
			public char Character;
			public bool IsLiteral;
			public CharacterCasing Casing;
			public MaskCharValidator CheckMethod;

			public MaskElement(char c, bool isLiteral, CharacterCasing casing)
			{
				this.Character = c;
				this.IsLiteral = isLiteral;
				this.Casing = casing;
				this.CheckMethod = null;
			}

			public MaskElement(char c, bool isLiteral, CharacterCasing casing, MaskCharValidator checkMethod)
				: this(c, isLiteral, casing)
			{
				this.CheckMethod = checkMethod;
			}
		}
		#endregion
		
		#region Class MaskedEditTextBox
		/// <summary>
		/// Inner edit that routes typing, deletion, clipboard and undo through the owner's masking
		/// routines when a mask is set, and behaves as a plain TextBox otherwise. It keeps a single
		/// saved text and selection for undo.
		/// </summary>
		private sealed class MaskedEditTextBox : TextBox
		{
			public MaskedEditTextBox(PromptMaskedEdit edit)
				: base()
			{
				_maskedEdit = edit;
			}
			
			/// <summary>
			/// m_Insert is toggled by the Insert key, m_validateKeyPress skips the next KeyPress
			/// after Return, Escape or a Ctrl+letter, and commitUndo controls when an edit first
			/// saves the text for undo.
			/// </summary>
			private bool m_Insert;
			private bool m_validateKeyPress = true;
			private bool commitUndo = true;
			private PromptMaskedEdit _maskedEdit;
			/// <summary>
			/// Last position written by an edit; the caller uses it to place the caret.
			/// </summary>
			private int _autoTab;
			/// <summary>
			/// Text and selection saved as the single undo point; undo swaps them with the current
			/// ones.
			/// </summary>
			private string _state;
			private int _selectionStart;
			private int _selectionLength;
			
			private bool HandleKeyPress(char c, int oldStart, int oldLength, bool useInsert)
			{
				// Typing past the end of the mask is refused. A selection is replaced through the
				// range overload of Check. With m_Insert set, the -1 overload writes over the
				// following positions; otherwise the four-argument Check runs, which first moves
				// the existing characters to the right.
				_autoTab = oldStart;
				if(oldStart < _maskedEdit._parsedMask.Length) {
					_maskedEdit._output.Length = 0;
					_maskedEdit._output.Append(this.Text);
					if (oldLength > 0) {
						// Setting specific section
						int oldEnd = oldStart + oldLength - 1;
						if(!_maskedEdit.Check(_maskedEdit._output, c.ToString(), oldStart, oldEnd, out _autoTab))
							return false;
					} else if(useInsert) {
						// Insert
						if(!_maskedEdit.Check(_maskedEdit._output, c.ToString(), oldStart, -1, out _autoTab))
							return false;
					} else {
						// Overwrite
						if(!_maskedEdit.Check(_maskedEdit._output, c.ToString(), oldStart, out _autoTab))
							return false;
					}
					// When the write reached the end of the text, trailing literals are appended.
					// Example with mask ###-##: if Check leaves output 123 and _autoTab at 2, the
					// '-' is appended and _autoTab ends at 4.
					if(_autoTab + 1 == _maskedEdit._output.Length) {
						// Add any trailing literals
						++_autoTab;
						while(_autoTab < _maskedEdit._parsedMask.Length && _maskedEdit._parsedMask[_autoTab].IsLiteral)
							_maskedEdit._output.Append(_maskedEdit._parsedMask[_autoTab++].Character);
					}
					// After a deletion has cleared commitUndo, the first keypress saves the text
					// for undo; later keypresses set Text directly until the next deletion.
					if(!commitUndo) {
						this.OverwriteState(_maskedEdit._output.ToString(), false);
					} else {
						this.Text = _maskedEdit._output.ToString();
					}
					commitUndo = true;
					return true;
				}
				return false;
			}
			
			private bool HandleOldKey(Keys key, int oldStart, int oldLength, bool useInsert)
			{
				// Deletes the selection, or one position for Back or Delete with no selection. It
				// then places the caret on the next position FindNextEditablePosition reports from
				// _autoTab.
				_autoTab = oldStart;
				_maskedEdit._output.Length = 0;
				_maskedEdit._output.Append(this.Text);

				int prevMaskIndex;

				if(oldLength == 0){
					// Auto adjust the selection for Back and noninitial Del
					if(key == Keys.Back)
					{
						if(oldStart == 0)
							return true; // Nothing to delete
						// Back with no selection moves the start to the previous position
						// FindAssignedMaskPosition reports before the caret.
						prevMaskIndex = _maskedEdit.FindAssignedMaskPosition(_maskedEdit._output, 0, oldStart - 1, false, 1);
						if(prevMaskIndex == -1)
						{
							// No previous mask characters
							oldLength += oldStart + 1;
							oldStart = 0;

						}
						else
						{
							oldStart = prevMaskIndex;
							if(oldStart == 0){
								// The first character should be deleted as well
								// since we won't be able to enter a text
								// by placing the cursor to the left of the first character
								// and typing.  Make sure we select the first char of the text
								// in addition to what we planned to select already
								oldLength = 2;
							}
						}
					}
					else // Delete
						if(oldStart + oldLength == _maskedEdit._parsedMask.Length){
						// We're at the end
						return true;
					}
				}
				// end is the last position to remove, the form DeleteText expects.
				int end = oldLength > 0 ? (oldStart + oldLength - 1) : oldStart;
				if(_maskedEdit.DeleteText(_maskedEdit._output, oldStart, end, out prevMaskIndex, false)) {
					if(_maskedEdit._output.ToString() != this.Text){
						// The first deletion in a run saves the prior text for undo and clears
						// commitUndo, so later deletions are undone together.
						if(commitUndo || useInsert){
							this.OverwriteState(_maskedEdit._output.ToString(), false);
							commitUndo = false;
						} else
							this.Text = _maskedEdit._output.ToString();
						_autoTab = oldStart;
					} else if(oldLength > 0) {
						_autoTab = prevMaskIndex;
					} else if(key == Keys.Delete) {
						_autoTab = _maskedEdit.FindNextEditablePosition(_maskedEdit._output, oldStart, true);
					} else if(key == Keys.Back) {
						_autoTab = _maskedEdit.FindAssignedMaskPosition(_maskedEdit._output, 0, oldStart, false, 1);
					}
					if(_autoTab == -1)
						_autoTab = _maskedEdit.FindNextEditablePosition(_maskedEdit._output, oldStart, true);
				} else
					return false;
				if(_autoTab != -1) {
					int nextMaskPosition = _maskedEdit.FindNextEditablePosition(_maskedEdit._output, _autoTab, true);
					if(nextMaskPosition == -1)
						this.Select(_autoTab, 0);
					else {
						this.Select(nextMaskPosition, 0);
					}
				}
				_maskedEdit.OnAppearanceChanged();
				return true;
			}

			internal bool TryPasteText(string value)
			{
				// Pasted text is trimmed, and empty text deletes the selection instead. commitUndo
				// is reset in the finally block even when validation fails.
				int currentStart = this.SelectionStart;
				int currentLength = this.SelectionLength;
				try {
					if(value != null)
						value = value.Trim();
					if(value == null || value.Length == 0) {
						// Delete selected text
						if(!this.HandleOldKey(Keys.Delete, currentStart, currentLength, true))
							return false;
					} else {
						// Check if the value is legal
						int testPos;
						_maskedEdit._output.Length = 0;
						_maskedEdit._output.Append(this.Text);
						// The end is passed as the last selected position, as in HandleKeyPress.
						if(!_maskedEdit.Check(_maskedEdit._output, value, currentStart, currentLength > 0 ? (currentStart + currentLength - 1) : currentStart, out testPos))
							return false;
						this.OverwriteState(_maskedEdit._output.ToString(), false);
						this.Text = _maskedEdit._output.ToString();
						// The caret goes to the position after the last pasted one, or 0 when no
						// such position is found.
						this.SelectionStart = Math.Max(0, _maskedEdit.FindNextEditablePosition(_maskedEdit._output, testPos + 1, true));
						this.SelectionLength = 0;
					}
					_maskedEdit.OnAppearanceChanged();
				} finally {
					commitUndo = true;
				}
				return true;
			}
			
			protected override void OnKeyDown(KeyEventArgs e)
			{
				// Only masked boxes take this path. Deletion keys are handled here and the
				// KeyPress that would follow is suppressed, so the TextBox's own deletion never
				// runs.
				base.OnKeyDown(e);
				if (_maskedEdit._mask == null || _maskedEdit._mask.Length == 0)
					return;
				Keys key = e.KeyCode;
				// Return and Escape produce a KeyPress character that must not be typed into the
				// mask.
				if(key == Keys.Return || key == Keys.Escape)
					m_validateKeyPress = false;
				if(key == Keys.Insert && e.Modifiers == Keys.None) {
					// toggle insert
					m_Insert = !m_Insert;
					return;
				} else if(e.Control && char.IsLetter((char)key)) {
					if(key == Keys.H) {
						key = Keys.Back;
					} else {
						m_validateKeyPress = false;
						return;
					}
				}
				if (key == Keys.Delete || key == Keys.Back) {
					if (!this.ReadOnly){
						int oldStart = this.SelectionStart;
						int oldLength = this.SelectionLength;
						switch(e.Modifiers) {
							case Keys.Shift:
								if(key == Keys.Delete) {
									// Shift+Del equivalent to cut, treat it like backspace
									key = Keys.Back;
								} break;
							// Ctrl extends an empty selection. Example with mask length 6 and
							// caret at 3: Ctrl+Del removes positions 3 to 5, and Ctrl+Back removes
							// positions 0 to 3.
							case Keys.Control:
								if(oldLength == 0) {
									if(key == Keys.Delete) {
										oldLength = _maskedEdit._parsedMask.Length - oldStart;
									} else {
										oldLength = oldStart == _maskedEdit._parsedMask.Length ? oldStart : (oldStart + 1);
										oldStart = 0;
									}
								}
								break;
						}
						if(!m_validateKeyPress)
							m_validateKeyPress = true;
						if(!this.HandleOldKey(key, oldStart, oldLength, false))
							this.RaiseError();
						e.SuppressKeyPress = true;
					}
				}
			}
			
			protected override void OnKeyPress(KeyPressEventArgs e)
			{
				base.OnKeyPress(e);
				if (_maskedEdit._mask == null || _maskedEdit._mask.Length == 0)
					return;
				// A KeyPress flagged by OnKeyDown is swallowed once and the flag is reset.
				if(!m_validateKeyPress) {
					m_validateKeyPress = true;
					return;
				}
				if (!this.ReadOnly){
					int oldStart = this.SelectionStart;
					int oldLength = this.SelectionLength;
					// On success the caret moves after _autoTab and any selection collapses; a
					// refused character beeps. The key is always marked handled so the TextBox
					// never inserts it.
					if (this.HandleKeyPress(e.KeyChar, oldStart, oldLength, m_Insert)) {
						this.SelectionStart = _autoTab + 1;
						if(oldLength > 0)
							this.SelectionLength = 0;
					} else
						this.RaiseError();
					e.Handled = true;
					_maskedEdit.OnAppearanceChanged();
				}
			}

			protected override bool IsInputKey(Keys keyData)
			{
				// Return is not an input key, so it reaches the form, for example for a default
				// button.
				if((keyData & Keys.KeyCode) == Keys.Return){
					return false;
				}
				else
					return base.IsInputKey(keyData);
			}
			
			protected override void OnTextChanged(EventArgs e)
			{
				base.OnTextChanged(e);
				_maskedEdit.OnTextChanged(e);
			}

			protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
			{
				bool result = base.ProcessCmdKey(ref msg, keyData);
				// Ctrl+A selects all when no other handler took the key.
				if(result == false && keyData == (Keys.A | Keys.Control) ) {
					this.SelectAll();
					result = true;
				}
				return result;
			}

			protected override void OnGotFocus(EventArgs e)
			{
				base.OnGotFocus(e);
				// Gaining focus saves the current text and selection as the undo point.
				OverwriteState();
				_maskedEdit.OnAppearanceChanged();
			}

			protected override void OnLostFocus(EventArgs e)
			{
				base.OnLostFocus(e);
				_maskedEdit.OnAppearanceChanged();
			}

			protected override void WndProc(ref Message m)
			{
				// With a mask, edit messages are replaced: caret scrolling and text-limit requests
				// are dropped, undo swaps in the saved text, and cut, copy, paste and clear go
				// through the mask-aware handlers. Without a mask everything reaches the TextBox.
				if (_maskedEdit._mask != null) {
					switch (m.Msg) {
						case EM_CANUNDO:
							break;
						case EM_SCROLLCARET:
						case EM_LIMITTEXT:
							return;
						case EM_UNDO:
						case WM_UNDO: // restore the saved text
							// Swapping saves the current text first, so a second undo brings it
							// back.
							OverwriteState(_state, true);
							return;
						case WM_CUT:
							// Cut copies first and then deletes the selection as Delete does;
							// read-only boxes only beep.
							if (!this.ReadOnly && Copy()) {
								if(!HandleCut())
									RaiseError();
								return;
							}
							RaiseError();
							return;
						case WM_COPY:
							Copy();
							return;
						case WM_PASTE:
							if (!Paste())
								RaiseError();
							return;
						case WM_CLEAR:
							if (!HandleCut())
								RaiseError();
							return;
					}
				}
				base.WndProc(ref m);
			}
			
			// Mask-aware replacements for WM_CUT and WM_CLEAR
			private bool HandleCut() {
				if(!this.ReadOnly) {
					int oldStart = this.SelectionStart;
					int oldLength = this.SelectionLength;
					return this.HandleOldKey(Keys.Delete, oldStart, oldLength, false);
				}
				return false;
			}

			private bool Copy() {
				string text = this.SelectedText;
				// An empty selection clears the clipboard text instead of copying nothing.
				if(text.Length == 0)
					BrowserLauncher.SetClipboardData(DataFormats.Text, null);
				else
					BrowserLauncher.SetClipboardData(DataFormats.Text, text);
				return true;
			}
			
			private bool Paste(){
				if(!this.ReadOnly) {
					string input = BrowserLauncher.GetClipboardData(DataFormats.Text) as string;
					if(input != null && this.TryPasteText(input)){
						// The saved selection length becomes the length of the clipboard text, so
						// a later undo restores a selection of that length from the start saved
						// before the paste.
						_selectionLength = input.Length;
						return true;
					}
				}
				return false;
			}

			private void RaiseError()
			{
				// The beep runs only when BeepOnError is set.
				if(_maskedEdit._beepOnError)
					NativeMethods.MessageBeep(-1);
			}

			internal void ClearSavedText()
			{
				_state = null;
			}
			
			private void OverwriteState(string value, bool keepSelection)
			{
				// The old selection is read before OverwriteState() replaces it, because restoring
				// the selection needs the values saved earlier, not the current ones.
				int oldStart = _selectionStart;
				int oldLength = _selectionLength;
				this.OverwriteState();
				this.Text = value;
				if(keepSelection) {
					this.SelectionStart = oldStart;
					this.SelectionLength = oldLength;
				}
				_maskedEdit.OnAppearanceChanged();
			}
			
			private void OverwriteState()
			{
				_state = this.Text;
				_selectionStart = this.SelectionStart;
				_selectionLength = this.SelectionLength;
			}
		}
		#endregion

		#region Masking Methods
		/// <summary>
		/// Tests whether a character fits a position and may rewrite it to the required casing;
		/// returning false refuses it.
		/// </summary>
		internal delegate bool MaskCharValidator(ref char c, CharacterCasing casing);
		#endregion
	}
}

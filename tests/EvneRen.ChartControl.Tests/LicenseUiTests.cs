/*
 * Drives the licence form and its panels directly, using reflection wherever a needed member is
 * not public. Private fields are read by name, protected mouse and key handlers are invoked with
 * synthetic event arguments, and controls are painted into a bitmap so their layout is computed.
 * The form tests build a form over a context that holds no license, show one or more panels, act
 * on them, check the form's result, and dispose the form in a finally block. The remaining tests
 * round-trip the masked code box, the theme XML and the colour strings without a form.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DeployLX.Licensing.v3;
using Xunit;

namespace EvneRen.ChartControl.Tests
{
	/// <summary>
	/// The licence UI under Mono and Xvfb, through the real classes: the validation dialog's
	/// record tree, the masked code box, and the PanelCommand protocol between panels and the
	/// licence form.
	/// </summary>
	public class LicenseUiTests
	{
		/// <summary>
		/// Set by OnReturned when a panel's return callback fires.
		/// PanelCommandReturnsToThePreviousPanel reads it.
		/// </summary>
		private PanelCommand returned;

		private void OnReturned(PanelCommand command)
		{
			returned = command;
		}

		/// <summary>
		/// A licence form over an empty context, shown without transitions.
		/// </summary>
		private static LicenseForm ShowForm()
		{
			// Transitions are turned off before the form is built, so panel changes run without
			// one. DefaultSettingsShowThePanelWithoutATransitionWhereNoCaptureIsMade covers the
			// default setting instead.
			LicenseContext context = new LicenseContext((SecureLicense)null, null);
			context.LicenseSettings.ShowTransitions = false;
			LicenseForm form = new LicenseForm(context);
			form.Show();
			return form;
		}

		private static object GetField(Type type, object target, string name)
		{
			// Type.GetField returns null for an unknown name, so a misspelled field fails here
			// with a NullReferenceException rather than an assertion.
			return type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
		}

		private static void Paint(Control control)
		{
			// Bitmap throws for a zero width or height, hence the minimum of 1. Painting is what
			// makes the record panel lay out its node bounds, which the tests read afterwards.
			using (Bitmap bitmap = new Bitmap(Math.Max(1, control.Width), Math.Max(1, control.Height)))
				control.DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
		}

		private static void Click(Control control, Point point)
		{
			// OnMouseDown is protected, so a left click at the point is delivered by invoking it
			// rather than by real input.
			MethodInfo onMouseDown = typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
			onMouseDown.Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0) });
		}

		private static void Type(PromptMaskedEdit box, int position, char c)
		{
			// Keystrokes go to the inner TextBox held in _textBox. The caret is placed at the
			// position with an empty selection, so the character is inserted there and replaces
			// nothing.
			TextBox inner = (TextBox)GetField(typeof(PromptMaskedEdit), box, "_textBox");
			inner.SelectionStart = position;
			inner.SelectionLength = 0;
			MethodInfo onKeyPress = typeof(TextBox).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic);
			onKeyPress.Invoke(inner, new object[] { new KeyPressEventArgs(c) });
		}

		[Fact]
		public void ValidationDialogListsRecordsAndExpandsChildren()
		{
			ValidationRecord failure = new ValidationRecord("The license has expired.", null, null, ErrorSeverity.High, null);
			ValidationRecord detail = new ValidationRecord("Time limit ended.", null);
			detail.Records.Add(new ValidationRecord("Checked against the system clock.", null));
			failure.Records.Add(detail);
			ValidationRecord note = new ValidationRecord("Looked in the user store.", null, null, ErrorSeverity.Low, null);
			ValidationRecordCollection records = new ValidationRecordCollection(new ValidationRecord[] { failure, note });

			LicenseForm form = ShowForm();
			try
			{
				LicenseValidationDialog dialog = new LicenseValidationDialog("Title", null, "Validation failed", records, true);
				form.ShowPanel(dialog);
				// The record tree panel lives in the dialog's private field m_RecordDetails.
				RecordPanel panel = (RecordPanel)GetField(typeof(LicenseValidationDialog), dialog, "m_RecordDetails");

				// One node a top-level record; only the one that is not Low starts expanded.
				Assert.Equal(2, panel.Content.Count);
				TextNode first = panel.Content[0];
				TextNode second = panel.Content[1];
				Assert.Equal("The license has expired.", first.Text);
				Assert.True(first.Enabled);
				Assert.Equal("Looked in the user store.", second.Text);
				Assert.False(second.Enabled);

				// The nested record is a collapsed child, and its own child is not on screen.
				TextNode child = first.Children[0];
				TextNode grandchild = child.Children[0];
				Assert.Equal("Time limit ended.", child.Text);
				Assert.False(child.Enabled);
				Paint(panel);
				// Once painted, the collapsed child has bounds, but its own child is not laid out
				// and keeps Rectangle.Empty.
				Assert.NotEqual(Rectangle.Empty, child.Bounds);
				Assert.Equal(Rectangle.Empty, grandchild.Bounds);

				// A click on the child expands it and its child is laid out under it.
				Click(panel, new Point(child.Bounds.X + 2, child.Bounds.Y + 2));
				Paint(panel);
				Assert.True(child.Enabled);
				// After expansion the grandchild is laid out below its parent.
				Assert.True(grandchild.Bounds.Y > child.Bounds.Y);

				// A node without children does not toggle.
				Click(panel, new Point(second.Bounds.X + 2, second.Bounds.Y + 2));
				Assert.False(second.Enabled);
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void MaskedEditPlacesTypedCharactersByMask()
		{
			using (LicenseCodeTextBox box = new LicenseCodeTextBox())
			{
				box.SetBeepOnError(false);
				// # takes a digit and '-' is a literal. Typing 1 at 0 and 2 at 1 gives "12", the
				// literal follows, and 3 typed at position 3 gives "12-3".
				box.SetMask("##-##");

				// The literal is filled in after the second digit.
				Type(box, 0, '1');
				Type(box, 1, '2');
				Type(box, 3, '3');
				Assert.Equal("12-3", box.Text);

				// Typing at an assigned position moves the typed digits right, across the literal.
				Type(box, 0, '9');
				// 9 at position 0 pushes 1, 2, 3 one digit slot right, skipping the literal:
				// "91-23".
				Assert.Equal("91-23", box.Text);

				// A paste replaces the selection only, and the digit after it stays.
				TextBox inner = (TextBox)GetField(typeof(PromptMaskedEdit), box, "_textBox");
				inner.SelectionStart = 1;
				inner.SelectionLength = 3;
				// Positions 1..3 of "91-23" hold "1-2". Pasting "5" over them through the
				// non-public TryPasteText leaves "95-3".
				inner.GetType().GetMethod("TryPasteText", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(inner, new object[] { "5" });
				Assert.Equal("95-3", box.Text);
			}
		}

		[Fact]
		public void MaskedEditRejectsCharacterThatDoesNotFit()
		{
			using (LicenseCodeTextBox box = new LicenseCodeTextBox())
			{
				box.SetBeepOnError(false);
				box.SetMask("##-##");
				Type(box, 0, '4');
				// 'a' does not fit the digit slot, so the text stays "4". Beeping was switched off
				// above, so the rejection is silent.
				Type(box, 1, 'a');
				Assert.Equal("4", box.Text);

				// The full mask takes no fifth digit.
				box.Text = "1234";
				Assert.Equal("12-34", box.Text);
				Type(box, 5, '5');
				Assert.Equal("12-34", box.Text);
				// Setting Text to a value the mask can't take throws, unlike typing, which
				// silently drops the character.
				Assert.Throws<ArgumentOutOfRangeException>(delegate { box.Text = "12x"; });
			}
		}

		[Fact]
		public void PanelCommandReachesTheFormThatShowsThePanel()
		{
			LicenseForm form = ShowForm();
			try
			{
				form.ShowPanel(new LicenseValidationDialog("Title", null, "Validation failed", new ValidationRecordCollection(), false));
				((Button)form.CancelButton).PerformClick();
				// Clicking the cancel button of this dialog gives Success, not Cancel.
				Assert.Equal(PanelCommand.Success, form.CurrentResult);
				// Closing a form shown without ShowDialog disposes it.
				Assert.True(form.IsDisposed);
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void DefaultSettingsShowThePanelWithoutATransitionWhereNoCaptureIsMade()
		{
			LicenseForm form = new LicenseForm(new LicenseContext((SecureLicense)null, null));
			try
			{
				// A fresh context has transitions on, unlike the contexts from ShowForm.
				Assert.True(form.Context.LicenseSettings.ShowTransitions);
				form.Show();
				LicenseValidationDialog dialog = new LicenseValidationDialog("Title", null, "Validation failed", new ValidationRecordCollection(), false);
				form.ShowPanel(dialog);
				Assert.Same(form, dialog.FindForm());
				// Showing controls and the dialog backdrop leave no blank overlay over the panel.
				form.SetControlsVisible(TriBool.True(true), dialog);
				form.ShowBlurredBackdrop();
				// The private transitionPicture overlay must stay hidden after the controls and
				// backdrop are shown.
				Assert.False(((Control)GetField(typeof(LicenseForm), form, "transitionPicture")).Visible);
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void PanelCommandReturnsToThePreviousPanel()
		{
			LicenseForm form = ShowForm();
			try
			{
				LicenseValidationDialog first = new LicenseValidationDialog("First", null, "First", new ValidationRecordCollection(), false);
				LicenseValidationDialog second = new LicenseValidationDialog("Second", null, "Second", new ValidationRecordCollection(), false);
				form.ShowPanel(first);
				form.ShowPanelWithPush(second, true);
				// The callback is set after second is pushed over first. Cancelling second runs it
				// once, clears it, removes second and shows first again.
				first.ReturnCallback = new PanelCallback(OnReturned);

				((Button)form.CancelButton).PerformClick();

				// The command went back to the first panel, which is shown again; the form stays open
				// with no result.
				Assert.Equal(PanelCommand.Success, returned);
				Assert.Null(first.ReturnCallback);
				Assert.NotNull(first.Parent);
				Assert.Null(second.Parent);
				Assert.True(form.Visible);
				Assert.Equal(PanelCommand.None, form.CurrentResult);
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void ActivationLimitShowsItsPanelAndItsCloseButtonCancels()
		{
			LicenseForm form = ShowForm();
			try
			{
				SecureLicense license = new SecureLicense();
				ActivationLimit limit = new ActivationLimit();
				license.Limits.AddLimit(limit);
				// The form is shown while the license is bound to the context.
				LicenseContext context = (LicenseContext)GetField(typeof(LicenseForm), form, "context");
				// The context was built without a license, so the private license field is set to
				// the one holding the limit. ShowPanelById then finds the panel for that limit
				// under the id "Main".
				typeof(LicenseContext).GetField("license", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(context, license);
				form.ShowPanelById(limit, "Main");
				Assert.IsType<ActivationLimitPanel>(GetField(typeof(LicenseForm), form, "m_panel"));
				((Button)form.CancelButton).PerformClick();
				// The Closing flag may be combined with the result, so it is masked off before
				// comparing with Cancel.
				Assert.Equal(PanelCommand.Cancel, form.CurrentResult & ~PanelCommand.Closing);
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void AgreementCarriedAsTextIsShownByTheAgreementLink()
		{
			LicenseForm form = ShowForm();
			try
			{
				SecureLicense license = new SecureLicense();
				// The agreement text is placed in the license's private _licenseAgreement field.
				typeof(SecureLicense).GetField("_licenseAgreement", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(license, "The terms.");
				ActivationLimit limit = new ActivationLimit();
				license.Limits.AddLimit(limit);
				LicenseContext context = (LicenseContext)GetField(typeof(LicenseForm), form, "context");
				typeof(LicenseContext).GetField("license", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(context, license);
				form.ShowPanelById(limit, "Main");
				object panel = GetField(typeof(LicenseForm), form, "m_panel");
				// Invoking the non-public HandleEula on the current panel replaces m_panel with an
				// agreement panel showing the text.
				typeof(LicensePanelBase).GetMethod("HandleEula", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, null);
				EulaPanel eula = Assert.IsType<EulaPanel>(GetField(typeof(LicenseForm), form, "m_panel"));
				Assert.Equal("The terms.", ((TextBox)GetField(typeof(EulaPanel), eula, "agreementText")).Text);
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void ExtensionPanelShownAgainKeepsOneRowALimit()
		{
			LicenseForm form = ShowForm();
			try
			{
				SecureLicense license = new SecureLicense();
				UseLimit limit = new UseLimit();
				license.Limits.AddLimit(limit);
				LicenseContext context = (LicenseContext)GetField(typeof(LicenseForm), form, "context");
				typeof(LicenseContext).GetField("license", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(context, license);
				LicenseExtensionPanel panel = new LicenseExtensionPanel(false, limit);
				Control codes = (Control)GetField(typeof(LicenseExtensionPanel), panel, "codesPanel");
				form.ShowPanel(panel);
				// Rows in codesPanel are counted after the first show. Showing another panel and
				// then this one again must not add rows.
				int count = codes.Controls.Count;
				form.ShowPanel(new LicenseValidationDialog("Title", null, "Validation failed", new ValidationRecordCollection(), false));
				form.ShowPanel(panel);
				Assert.Equal(count, codes.Controls.Count);
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void ClosingTheWindowGivesCancel()
		{
			LicenseForm form = ShowForm();
			try
			{
				form.ShowPanel(new LicenseValidationDialog("Title", null, "Validation failed", new ValidationRecordCollection(), false));
				// Closing the window without any panel command leaves Cancel as the result.
				form.Close();
				Assert.Equal(PanelCommand.Cancel, form.CurrentResult);
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void ThemeReadsTheButtonSkinItWrites()
		{
			SuperFormTheme theme = new SuperFormTheme(SuperFormTheme.DefaultBaseColor);
			Skin skin = new Skin();
			// Only the left edge is set. The right edge was never assigned and reads back as 1.
			skin.EdgeLeftWidth = 5;
			skin.EdgeScalingCenter = EdgeScaleMode.Tile;
			skin.Shadow.Enabled = false;
			skin.Shadow.OffsetX = 3;
			// A 1×1 image gives the written XML image data. The last check in this test shows that
			// an image element without data fails the whole load.
			skin.Image = new Bitmap(1, 1);
			theme.SetButtonSkin(skin);

			System.IO.StringWriter text = new System.IO.StringWriter();
			using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(text))
				Assert.True(theme.SaveToXml(writer, LicenseSigner.Default));

			SuperFormTheme read = new SuperFormTheme(SuperFormTheme.DefaultBaseColor);
			using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new System.IO.StringReader(text.ToString())))
				Assert.True(read.LoadFromXml(reader));
			Skin readSkin = read.GetButtonSkin();
			Assert.Equal(5, readSkin.EdgeLeftWidth);
			Assert.Equal(1, readSkin.EdgeRightWidth);
			Assert.Equal(EdgeScaleMode.Tile, readSkin.EdgeScalingCenter);
			Assert.False(readSkin.Shadow.Enabled);
			Assert.Equal(3, readSkin.Shadow.OffsetX);

			// An image element without data makes the whole theme unreadable.
			using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new System.IO.StringReader("<Theme><ButtonSkin><skin><dropShadow/><image/></skin></ButtonSkin></Theme>")))
				Assert.False(new SuperFormTheme(SuperFormTheme.DefaultBaseColor).LoadFromXml(reader));
		}

		[Fact]
		public void ColorCodecReadsTheColoursItWrites()
		{
			Color opaque = Color.FromArgb(255, 1, 102, 204);
			Color translucent = Color.FromArgb(64, 10, 20, 30);
			// Opaque colours are written as # plus red, green and blue in hex, without alpha: 1,
			// 102, 204 become 01, 66, CC.
			Assert.Equal("#0166CC", ColorCodec.ColorToString(opaque));
			Assert.Equal(opaque.ToArgb(), ColorCodec.ParseColor(ColorCodec.ColorToString(opaque)).ToArgb());
			// A translucent colour must also round-trip, including its alpha of 64.
			Assert.Equal(translucent.ToArgb(), ColorCodec.ParseColor(ColorCodec.ColorToString(translucent)).ToArgb());
		}
	}
}

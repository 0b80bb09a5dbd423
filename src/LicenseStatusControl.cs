/*
 * Shows license status text either in a label or, when the text carries a mask, in an embedded
 * browser navigated to the unmasked string. The Text setter picks the child and creates it on
 * first use. It also sets _useTransparency so the getter knows whether to report the browser URL
 * or the label text. WndProc flags WM_PRINT requests, and the next OnPaint forwards WM_PRINT with
 * its device context to the browser so the browser's content renders into this control. In design
 * mode the control draws the text itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal class LicenseStatusControl : Control
{
    WebBrowserHost browser = null;
    Label textLabel = null;
    bool _useTransparency = false;
    bool requiresRedraw = false;

    public LicenseStatusControl()
    {
        this.SetStyle( ControlStyles.SupportsTransparentBackColor, true );
    }

    protected override void Dispose( bool disposing )
    {
        // The children are released after the base disposal. Exceptions from disposing the browser
        // are ignored, and both fields are nulled so the null checks elsewhere treat them as gone.
        base.Dispose( disposing );
        if( this.browser != null )
        {
            try
            {
                browser.Dispose();
                browser = null;
            }
            catch
            {
            }
        }
        if( textLabel != null )
        {
            textLabel.Dispose();
            textLabel = null;
        }
    }

    public override string Text
    {
        get 
        {
            if (this.DesignMode)
            {
                return base.Text;
            }
            else if (this._useTransparency && this.browser != null)
            {
                return this.browser.GetUrl();
            }

            else if (this.textLabel != null)
            {
                return this.textLabel.Text;
            }
            return null;
        }
        set
        {
            if (this.DesignMode)
            {
                base.Text = value;
                this.Invalidate();
                return;
            }

            // The child switch runs under a lock on this instance. A masked value reuses an
            // existing browser. The browser is never removed when switching to the label, so
            // BringToFront decides which child is visible.
            lock( this )
            {
                if (ValueConverter.ContainsMask(value))
                {
                    if (!this._useTransparency && this.browser == null)
                    {
                        this.browser = new WebBrowserHost();
                        this.browser.Dock = DockStyle.Fill;
                        this.Controls.Add(this.browser);
                    }
                    this._useTransparency = true;
                    this.browser.BringToFront();
                    this.browser.Navigate(ValueConverter.GetUnmaskedString(value, LicenseContext.GetCurrent()).ToString());
                }
                else
                {
                    this.CreateLabel();
                    this._useTransparency = false;
                    this.textLabel.BringToFront();
                    this.textLabel.Text = value;
                }
            }
        }
    }

    private void CreateLabel()
    {
        if( textLabel == null )
        {
            textLabel = new DeployLX.Licensing.v3.ShadowLabel();
            // Colors and font are copied at creation. Later ForeColor and Font changes reach the
            // label through the overrides below, but BackColor is only copied here.
            textLabel.BackColor = this.BackColor;
            textLabel.ForeColor = this.ForeColor;
            textLabel.Font = this.Font;
            textLabel.Dock = DockStyle.Fill;
            Controls.Add( textLabel );
        }
    }

    private int WM_PRINT = 791;
    private const int PRF_NONCLIENT = 0x02;
    private const int PRF_CLIENT = 0x04;
    private const int PRF_CHILDREN = 0x10;
    protected override void WndProc( ref Message m )
    {
        if (m.Msg == WM_PRINT)
        {
            requiresRedraw = true;
        }
        base.WndProc( ref m );
    }

    protected override void OnPaint( PaintEventArgs e )
    {
        base.OnPaint( e );
        if( requiresRedraw )
        {
            if (_useTransparency)
            {
                // The browser is asked to paint itself, including its non-client area and
                // children, into this paint's device context. That context must be released before
                // the Graphics is used again.
                IntPtr dc = e.Graphics.GetHdc();
                NativeMethods.SendMessage(this.browser.Handle, (uint)WM_PRINT, dc, (IntPtr)( PRF_NONCLIENT | PRF_CLIENT | PRF_CHILDREN ));
                e.Graphics.ReleaseHdc( dc );
            }
            requiresRedraw = false;
        }

        if(this.DesignMode)
        {
            // In design mode masked text is not resolved; a fixed decoded string is drawn in its
            // place.
            if (ValueConverter.ContainsMask(base.Text))
            {
                using (SolidBrush b = new SolidBrush(this.ForeColor))
                {
                    e.Graphics.DrawString(StringDecoder.Decode("ᒓᓀᓒᓕᓕᒉᓍᓒᓜᓙᓕᓊᓢᒉᒾᒻᒵᒉᓒᓗᒉᓋᓛᓘᓠᓜᓎᓛᒗᒓ"), this.Font, b, 0, 0, StringFormat.GenericDefault);
                }
            }
            else
            {
                using (SolidBrush b = new SolidBrush(this.ForeColor))
                {
                    e.Graphics.DrawString(base.Text, this.Font, b, new RectangleF(0, 0, (float)this.Width, (float)this.Height), StringFormat.GenericDefault);
                }
            }
        }
    }

    protected override void OnForeColorChanged( EventArgs e )
    {
        if (this.textLabel != null)
        {
            textLabel.ForeColor = this.ForeColor;
        }
        base.OnForeColorChanged( e );
    }

    protected override void OnFontChanged( EventArgs e )
    {
        if(this.textLabel != null)
        {
            textLabel.Font = this.Font;
        }
        base.OnFontChanged( e );
    }
}

/*
 * Draws a clickable image button whose picture is picked from four bitmaps by state: disabled,
 * pressed, hovered or normal. The mouse handlers update two flags and force an immediate repaint.
 * OnPaint reads those flags and Enabled to choose the bitmap and the caption color. When the
 * static GoodTransparency flag is set, the window is created with an extra style bit and the base
 * background pass is skipped, so OnPaint alone paints the back color and background image. Setting
 * Caption marks a font shrink that the next paint carries out once.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Zenlefen.Launcher.Controls
{
    public class ImageButton : UserControl
    {
        Bitmap _DisabledBitmap = null;
        Bitmap _HighlightBitmap = null;
        Bitmap _NormalBitmap = null;
        Bitmap _PressedBitmap = null;
        Color _HighlightColor = Color.White;

        /// <summary>
        /// Set by the Caption setter and cleared by OnPaint, so the font shrink loop runs once per
        /// caption change rather than on every repaint.
        /// </summary>
        bool _NeedsAutoSize = false;

        [Description("The bitmap to show when the button is disabled")]
        [DefaultValue("")]
        [Category("Appearance")]
        public Bitmap BitmapDisabled
        {
            get
            {
                return this._DisabledBitmap;
            }
            set
            {
                this._DisabledBitmap = value;
            }
        }

        [Category("Appearance")]
        [Description("The bitmap to show when the button is moused over")]
        [DefaultValue("")]
        public Bitmap BitmapHighlight
        {
            get
            {
                return this._HighlightBitmap;
            }
            set
            {
                this._HighlightBitmap = value;
            }
        }

        [Category("Appearance")]
        [DefaultValue("")]
        [Description("The bitmap to show when the button is normal")]
        public Bitmap BitmapNormal
        {
            get
            {
                return this._NormalBitmap;
            }
            set
            {
                this._NormalBitmap = value;
            }
        }

        [Description("The bitmap to show when the button is pressed")]
        [Category("Appearance")]
        [DefaultValue("")]
        public Bitmap BitmapPressed
        {
            get
            {
                return this._PressedBitmap;
            }
            set
            {
                this._PressedBitmap = value;
            }
        }

        [DefaultValue("")]
        [Category("Appearance")]
        [Description("Font color to use for highlighted and pushed")]
        public Color HighlightColor
        {
            get
            {
                return this._HighlightColor;
            }
            set
            {
                this._HighlightColor = value;
            }
        }

        string _Caption;
        [Description("Text for button")]
        [Category("Appearance")]
        [DefaultValue("")]
        public string Caption
        {
            get
            {
                return this._Caption;
            }
            set
            {
                if (_Caption != value)
                {
                    this._Caption = value;
                    _NeedsAutoSize = true;
                    this.Invalidate();
                }
            }
        }

        bool _BlackIsTransparent = true;

        [Description("If set, black on the bitmap will be transparent")]
        [Category("Appearance")]
        [DefaultValue("True")]
        public bool BlackIsTransparent
        {
            get
            {
                return _BlackIsTransparent;
            }
            set
            {
                _BlackIsTransparent = value;
            }
        }

        public ImageButton()
        {
            // Enabling, disabling or showing the button changes which bitmap OnPaint picks, so
            // these events repaint at once.
            this.EnabledChanged += new EventHandler(RedrawEvent);
            this.VisibleChanged += new EventHandler(RedrawEvent);
            this.MouseEnter += new EventHandler(ImageButton_MouseEnter);
            this.MouseLeave += new EventHandler(ImageButton_MouseLeave);
            this.MouseDown += new MouseEventHandler(ImageButton_MouseDown);
            this.MouseUp += new MouseEventHandler(ImageButton_MouseUp);
        }

        void ImageButton_MouseUp(object sender, MouseEventArgs e)
        {
            // Clears only the pressed flag and leaves the hover flag set, so a release inside the
            // button falls back to the highlight bitmap.
            IsMousePressed = false;
            this.Cursor = Cursors.Default;
            // Invalidate marks the whole control dirty and Refresh paints it synchronously, so the
            // new state shows before the handler returns.
            this.Invalidate();
            this.Refresh();
        }

        void ImageButton_MouseDown(object sender, MouseEventArgs e)
        {
            // Sets hover as well as pressed, so the caption switches to HighlightColor even if no
            // MouseEnter was seen first.
            IsMouseOverUs = true;
            this.Cursor = Cursors.Hand;
            IsMousePressed = true;
            this.Invalidate();
            this.Refresh();
        }

        void ImageButton_MouseLeave(object sender, EventArgs e)
        {
            // Leaving also clears the pressed flag, so dragging out while the button is held shows
            // the normal bitmap rather than the pressed one.
            IsMouseOverUs = false;
            this.Cursor = Cursors.Default;
            IsMousePressed = false;
            this.Invalidate();
            this.Refresh();
        }

        void ImageButton_MouseEnter(object sender, EventArgs e)
        {
            IsMouseOverUs = true;
            this.Cursor = Cursors.Hand;
            this.Invalidate();
            this.Refresh();
        }

        bool IsMouseOverUs = false;
        bool IsMousePressed = false;

        void RedrawEvent(object sender, EventArgs args)
        {
            this.Invalidate();
            this.Refresh();
        }

        /// <summary>
        /// Shared by every ImageButton. CreateParams is read when a window handle is created, so
        /// changing this later affects only buttons whose handles are created afterwards, while
        /// OnPaintBackground reads it on every paint.
        /// </summary>
        public static bool GoodTransparency = true;

        protected override CreateParams CreateParams
        {
            get
            {
                if (GoodTransparency)
                {
                    CreateParams cp = base.CreateParams;
                    // Adds extended style bit 0x20 to the window; OnPaintBackground pairs with
                    // this by skipping the base background pass.
                    cp.ExStyle = cp.ExStyle | 0x20;
                    return cp;
                }
                else
                {
                    return base.CreateParams;
                }
            }
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            if (!GoodTransparency)
                base.OnPaintBackground(pevent);
            else
                pevent.Dispose();
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            if (!this.Visible) return;
            // Color.Transparent skips the fill so whatever lies behind the control shows through
            // under the bitmap.
            if (this.BackColor != Color.Transparent)
            {
                Brush br = new SolidBrush(BackColor);
                pevent.Graphics.FillRectangle(br, 0, 0, this.Width, this.Height);
                br.Dispose();
            }
            if (this.BackgroundImage != null)
            {
                pevent.Graphics.DrawImage(this.BackgroundImage, 0, 0, this.Width, this.Height);
            }

            // Priority runs disabled, then pressed, then hovered, then normal. A null bitmap for
            // the chosen state is not replaced by the normal one: an enabled, pressed button with
            // no pressed bitmap paints purple.
            Bitmap bmp = _NormalBitmap;
            if (!this.Enabled) bmp = _DisabledBitmap;
            else if (IsMousePressed) bmp = _PressedBitmap;
            else if (IsMouseOverUs) bmp = _HighlightBitmap;

            if (bmp != null)
            {
                // MakeTransparent alters the assigned Bitmap object itself, so the change stays in
                // that bitmap after this paint.
                if (_BlackIsTransparent)
                    bmp.MakeTransparent(Color.Black);
                pevent.Graphics.DrawImage(bmp, 0, 0, this.Width, this.Height);
            }
            else
            {
                pevent.Graphics.FillRectangle(Brushes.Purple, 0, 0, this.Width, this.Height);
            }

            if (string.IsNullOrEmpty(_Caption))
                return;

            Color captionColor = (IsMouseOverUs || IsMousePressed) ? HighlightColor : this.ForeColor;
            Brush captionBrush = new SolidBrush(captionColor);
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;

            if (_NeedsAutoSize)
            {
                _NeedsAutoSize = false;
                // Shrinks the font by 1 pt until the caption width divided by Width falls below
                // 1.2 for controls taller than 40 px, otherwise 0.95. Example: Width 100 and
                // Height 30 shrink until the caption is under 95 px. This runs only after a
                // Caption change, not on resize. It stops at 1 pt, however wide the caption.
                float widthRatio = (this.Height > 40) ? 1.2f : 0.95f;
                // Tracks the last font this loop created so each earlier replacement is disposed;
                // the font the control had before the loop is not disposed here.
                Font shrunk = null;
                while (true)
                {
                    SizeF sz = pevent.Graphics.MeasureString(_Caption, this.Font);
                    // Stops once the measured width fits the ratio or the font reaches 1 pt; each
                    // pass re-measures with the font just assigned.
                    if ((sz.Width / this.Width) < widthRatio || this.Font.Size <= 1.0f) break;
                    this.Font = new Font(this.Font.FontFamily, this.Font.Size - 1.0f, this.Font.Style);
                    if (shrunk != null)
                        shrunk.Dispose();
                    shrunk = this.Font;
                }
            }

            // The caption box starts at offset 2 and the shadow box at offset 3, with the same
            // size and both centered, so the shadow shows one pixel right and down. The shadow is
            // drawn first so the caption covers it.
            Rectangle captionRect = new Rectangle(3 - 1, 3 - 1, this.Width - 4, this.Height - 4);
            Rectangle shadowRect = new Rectangle(3, 3, this.Width - 4, this.Height - 4);

            pevent.Graphics.DrawString(_Caption, this.Font, Brushes.Black, shadowRect, sf);
            pevent.Graphics.DrawString(_Caption, this.Font, captionBrush, captionRect, sf);
            captionBrush.Dispose();
            sf.Dispose();
            pevent.Dispose();
        }
    }
}

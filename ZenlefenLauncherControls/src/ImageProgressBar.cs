/*
 * Shows progress by drawing an off bitmap across the whole control, then an on bitmap squeezed
 * into a left strip whose width is proportional to Value, read as a percentage.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Zenlefen.Launcher.Controls
{
    public class ImageProgressBar : UserControl
    {
        Bitmap _BitmapOff = null;
        Bitmap _BitmapOn = null;
        double _Value = 0;

        [DefaultValue("")]
        [Category("Appearance")]
        [Description("The bitmap to show for off (no progress)")]
        public Bitmap BitmapOff
        {
            get
            {
                return _BitmapOff;
            }
            set
            {
                _BitmapOff = value;
            }
        }

        [Description("The bitmap to show for on (progress)")]
        [Category("Appearance")]
        [DefaultValue("")]
        public Bitmap BitmapOn
        {
            get
            {
                return _BitmapOn;
            }
            set
            {
                _BitmapOn = value;
            }
        }

        [Category("Appearance")]
        [DefaultValue("")]
        [Description("Value between 0..100")]
        public double Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // Repaints synchronously only when the value actually changes; Value is not
                // clamped to 0..100.
                if (value != _Value)
                {
                    _Value = value;
                    this.Refresh();
                }
            }
        }

        public ImageProgressBar()
        {

        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            if (!this.Visible) return;
            // Without both bitmaps, the whole control is filled light gray instead.
            if (_BitmapOff == null || _BitmapOn == null)
            {
                pevent.Graphics.FillRectangle(Brushes.LightGray, 0, 0, Width, Height);
                return;
            }
            pevent.Graphics.DrawImage(_BitmapOff, 0, 0, Width, Height);
            // Example: Width 200 and Value 37.5 give x = 75. The whole on bitmap is scaled into
            // that 75 pixel strip rather than cropped.
            int x = (int)(Width * _Value / 100.0);
            pevent.Graphics.DrawImage(_BitmapOn, 0, 0, x, Height);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
        }
    }
}

/*
 * Opens a dark 420 by 260 window holding an image button, a progress bar at 65 and a news panel,
 * then runs the message loop until the window closes. The news panel's lines use bold, colour and
 * link tags, and its last line is long enough to wrap.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zenlefen.Launcher.Controls;

// A form with one of each launcher control; their bitmaps are plain coloured fills.
public static class ControlsExample
{
    /// <summary>
    /// Returns a new bitmap cleared to one colour. Only the Graphics is disposed here; the bitmap
    /// itself stays with the control property it is assigned to.
    /// </summary>
    static Bitmap Fill(Color c, int width, int height)
    {
        Bitmap bmp = new Bitmap(width, height);
        using (Graphics g = Graphics.FromImage(bmp))
            g.Clear(c);
        return bmp;
    }

    /// <summary>
    /// Windows Forms needs its UI thread to run in a single-threaded apartment.
    /// </summary>
    [STAThread]
    public static void Main()
    {
        Form form = new Form { Text = "Zenlefen launcher controls", ClientSize = new Size(420, 260), BackColor = Color.FromArgb(30, 30, 40) };

        ImageButton play = new ImageButton
        {
            Location = new Point(20, 20), Size = new Size(160, 44), Caption = "PLAY", ForeColor = Color.White,
            HighlightColor = Color.Gold, Font = new Font(FontFamily.GenericSansSerif, 16, FontStyle.Bold),
            BitmapNormal = Fill(Color.SeaGreen, 16, 16), BitmapHighlight = Fill(Color.MediumSeaGreen, 16, 16),
            BitmapPressed = Fill(Color.DarkGreen, 16, 16), BitmapDisabled = Fill(Color.Gray, 16, 16)
        };

        ImageProgressBar progress = new ImageProgressBar
        {
            Location = new Point(200, 32), Size = new Size(200, 20),
            BitmapOff = Fill(Color.DimGray, 8, 8), BitmapOn = Fill(Color.DodgerBlue, 8, 8), Value = 65
        };

        // The four lines test bold, a colour change, a link, and wrapping within the 380-pixel
        // width.
        TransparentRichTextPanel news = new TransparentRichTextPanel
        {
            Location = new Point(20, 84), Size = new Size(380, 160), ForeColor = Color.White,
            BulletBitmap = Fill(Color.Orange, 8, 8), BulletBitmapMouseOver = Fill(Color.Yellow, 8, 8),
            Lines = new[]
            {
                "Patch <b>1.0.2478</b> is live for all clients",
                "Servers in <color=255,80,80>Europe<color=255,255,255> restart at 04:00",
                "Read the <a href=\"http://example.test/notes\">release notes</a> before you play",
                "A longer line that wraps onto a second row when it no longer fits in the panel"
            }
        };

        form.Controls.Add(play);
        form.Controls.Add(progress);
        form.Controls.Add(news);
        // Blocks until the form is closed.
        Application.Run(form);
    }
}

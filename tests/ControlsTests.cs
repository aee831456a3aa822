/*
 * Checks the launcher controls by the pixels they paint. Subclasses make the protected mouse,
 * click and paint handlers callable, PaintControl renders into a bitmap of the control's size, and
 * small helpers search that bitmap for colours. Each test sets a state, draws, and asserts either
 * the colour at chosen points or the number of coloured runs in bullet column 5.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using Zenlefen.Launcher.Controls;

/// <summary>
/// Paints each control through its own OnPaint onto a white bitmap and raises its events.
/// </summary>
public class ControlsTests
{
    /// <summary>
    /// Exposes the protected handlers so a test can drive hover, press and leave without a window
    /// or a real mouse.
    /// </summary>
    class TestButton : ImageButton
    {
        public void Hover() { OnMouseEnter(EventArgs.Empty); }
        public void Press() { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)); }
        public void Exit() { OnMouseLeave(EventArgs.Empty); }
        public Bitmap Draw() { return PaintControl(this, OnPaint); }
    }

    class TestBar : ImageProgressBar
    {
        public Bitmap Draw() { return PaintControl(this, OnPaint); }
    }

    class TestPanel : TransparentRichTextPanel
    {
        public void MouseTo(Point p) { OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0)); }
        public void ClickHere() { OnClick(EventArgs.Empty); }
        public Bitmap Draw() { return PaintControl(this, OnPaint); }
    }

    /// <summary>
    /// Calls OnPaint directly with the whole control as the clip, so no handle or message loop is
    /// needed. The white clear is what lets Ink tell painted pixels from background.
    /// </summary>
    static Bitmap PaintControl(Control c, Action<PaintEventArgs> onPaint)
    {
        Bitmap bmp = new Bitmap(c.Width, c.Height);
        using (Graphics g = Graphics.FromImage(bmp))
        {
            g.Clear(Color.White);
            onPaint(new PaintEventArgs(g, new Rectangle(0, 0, c.Width, c.Height)));
        }
        return bmp;
    }

    static Bitmap Fill(Color c)
    {
        Bitmap bmp = new Bitmap(8, 8);
        using (Graphics g = Graphics.FromImage(bmp))
            g.Clear(c);
        return bmp;
    }

    /// <summary>
    /// Compares ARGB values, because Color equality also compares names, and GetPixel returns
    /// unnamed colours that would never equal Color.Red.
    /// </summary>
    static int Argb(Bitmap bmp, int x, int y) { return bmp.GetPixel(x, y).ToArgb(); }

    /// <summary>Rows of column x in the given colour, as the number of separate runs.</summary>
    static int Runs(Bitmap bmp, int x, Color c)
    {
        // A pixel starts a run when it has the colour and the pixel above does not. Two separate
        // bullets in a column therefore count 2, while one solid bullet counts 1.
        int runs = 0;
        for (int y = 0; y < bmp.Height; y++)
            if (Argb(bmp, x, y) == c.ToArgb() && (y == 0 || Argb(bmp, x, y - 1) != c.ToArgb()))
                runs++;
        return runs;
    }

    [Fact]
    public void ImageButtonDrawsTheBitmapOfItsState()
    {
        // The centre point 20,10 is sampled after each step: red when normal, lime on hover, blue
        // when pressed, yellow when disabled whatever the mouse state, and red again after
        // leaving.
        TestButton b = new TestButton { Width = 40, Height = 20, BitmapNormal = Fill(Color.Red), BitmapHighlight = Fill(Color.Lime),
            BitmapPressed = Fill(Color.Blue), BitmapDisabled = Fill(Color.Yellow) };
        Assert.Equal(Color.Red.ToArgb(), Argb(b.Draw(), 20, 10));
        b.Hover();
        Assert.Equal(Color.Lime.ToArgb(), Argb(b.Draw(), 20, 10));
        b.Press();
        Assert.Equal(Color.Blue.ToArgb(), Argb(b.Draw(), 20, 10));
        b.Enabled = false;
        Assert.Equal(Color.Yellow.ToArgb(), Argb(b.Draw(), 20, 10));
        b.Enabled = true;
        b.Exit();
        Assert.Equal(Color.Red.ToArgb(), Argb(b.Draw(), 20, 10));
        b.Hover();
        // With the highlight bitmap removed while hovering, the test expects a Purple fill in its
        // place.
        b.BitmapHighlight = null;
        Assert.Equal(Color.Purple.ToArgb(), Argb(b.Draw(), 20, 10));
    }

    [Fact]
    public void ImageButtonShrinksTheFontOfATooWideCaption()
    {
        TestButton b = new TestButton { Width = 60, Height = 20, Font = new Font(FontFamily.GenericSansSerif, 12), BitmapNormal = Fill(Color.Red) };
        // The caption is set after the 12-point font, and drawing is expected to shrink b.Font
        // until the caption measures under 95% of the 60-pixel width.
        b.Caption = "A caption far too wide";
        Bitmap painted = b.Draw();
        Assert.True(b.Font.Size < 12);
        using (Graphics g = Graphics.FromImage(painted))
            Assert.True(g.MeasureString(b.Caption, b.Font).Width < 0.95f * b.Width);
    }

    [Fact]
    public void ImageProgressBarFillsValuePercentWithBitmapOn()
    {
        // A Value of 30 on a bar 100 pixels wide puts the on/off edge near x=30, so x=25 must show
        // the on bitmap and x=35 the off one.
        TestBar bar = new TestBar { Width = 100, Height = 10, BitmapOff = Fill(Color.Blue), BitmapOn = Fill(Color.Lime), Value = 30 };
        Bitmap painted = bar.Draw();
        Assert.Equal(Color.Lime.ToArgb(), Argb(painted, 25, 5));
        Assert.Equal(Color.Blue.ToArgb(), Argb(painted, 35, 5));
        // Without an on bitmap, the filled part is expected in LightGray.
        bar.BitmapOn = null;
        Assert.Equal(Color.LightGray.ToArgb(), Argb(bar.Draw(), 25, 5));
    }

    [Fact]
    public void RichTextPanelDrawsABulletPerLineFromBulletBitmap()
    {
        TestPanel p = new TestPanel { Width = 200, Height = 100, BulletBitmap = Fill(Color.Red), Lines = new[] { "one", "<b>two</b>" } };
        Bitmap painted = p.Draw();
        // Two lines give two separate red bullet runs in column 5. Text ink is expected somewhere
        // at x=14 or beyond in the top 30 rows, with the <b> tag not hiding it.
        Assert.Equal(2, Runs(painted, 5, Color.Red));
        Assert.NotNull(Find(painted, new Rectangle(14, 0, 60, 30), Ink));
    }

    /// <summary>The first pixel of the area, column by column, that the test accepts, or null.</summary>
    static Point? Find(Bitmap bmp, Rectangle area, Func<Color, bool> test)
    {
        for (int x = area.Left; x < area.Right; x++)
            for (int y = area.Top; y < area.Bottom; y++)
                if (test(bmp.GetPixel(x, y)))
                    return new Point(x, y);
        return null;
    }

    static bool Ink(Color c) { return c.ToArgb() != Color.White.ToArgb(); }

    [Fact]
    public void RichTextPanelHighlightsTheWholeLineLinkUnderTheMouse()
    {
        TestPanel p = new TestPanel { Width = 200, Height = 100, WholeLineHyperlinks = true, BulletBitmap = Fill(Color.Red),
            BulletBitmapMouseOver = Fill(Color.Lime), Lines = new[] { "plain", "<a href=\"http://example.test/\">news</a>" } };
        Bitmap painted = p.Draw();
        Assert.Equal(2, Runs(painted, 5, Color.Red));
        // Scans up from the bottom for the lowest red row, which is the last pixel of the link
        // line's bullet. The mouse then goes 2 pixels above it at x=20, inside that line.
        int y = painted.Height - 1;
        while (Argb(painted, 5, y) != Color.Red.ToArgb()) y--;
        p.MouseTo(new Point(20, y - 2));
        painted = p.Draw();
        // With WholeLineHyperlinks on, hovering the link line swaps only its bullet to
        // BulletBitmapMouseOver, leaving one red run and one lime run.
        Assert.Equal(1, Runs(painted, 5, Color.Red));
        Assert.Equal(1, Runs(painted, 5, Color.Lime));
    }

    [Fact]
    public void RichTextPanelWrapsALongLine()
    {
        // At 90 pixels the line cannot fit on one row. The height of one measured word sets the
        // second-row band searched below, placed after a 3-pixel top offset, one row and a 1-pixel
        // gap.
        TestPanel p = new TestPanel { Width = 90, Height = 100, UseBullets = false, Lines = new[] { "alpha beta gamma delta" } };
        Bitmap painted = p.Draw();
        int rowHeight;
        using (Graphics g = Graphics.FromImage(painted))
            rowHeight = (int)g.MeasureString("alpha", p.Font).Height;
        Assert.NotNull(Find(painted, new Rectangle(0, 3 + rowHeight + 1, 90, rowHeight), Ink));
    }

    [Fact]
    public void RichTextPanelBackdoorLinkIsSetByAClickAndReadOnce()
    {
        TestPanel p = new TestPanel { Width = 200, Height = 40, UseBullets = false, Lines = new[] { "go <a href=\"server:join 5\">here</a> now" } };
        Bitmap painted = p.Draw();
        // The link is located by its drawn colour, so the later click lands on link text wherever
        // the layout put it.
        Point? where = Find(painted, new Rectangle(0, 0, 200, 40), c => c.ToArgb() == Color.FromArgb(194, 140, 34).ToArgb());
        Assert.NotNull(where);

        // A click at 2,2 misses the link and must leave ActiveBackdoorLink null.
        p.MouseTo(new Point(2, 2));
        p.ClickHere();
        Assert.Null(p.ActiveBackdoorLink);
        p.MouseTo(where.Value);
        p.ClickHere();
        Assert.Equal("server:join 5", p.ActiveBackdoorLink);
        // Reading the property clears it, so after one click the second read is null.
        Assert.Null(p.ActiveBackdoorLink);
    }

    [Fact]
    public void RichTextPanelColourTags()
    {
        TestPanel p = new TestPanel { Width = 200, Height = 40, UseBullets = false, Lines = new[] { "<color=0,0,255>blue" } };
        Assert.NotNull(Find(p.Draw(), new Rectangle(0, 0, 200, 40), c => c.ToArgb() == Color.Blue.ToArgb()));
        // A colour tag with non-numeric parts is expected to leave the whole panel unpainted, the
        // plain line after it included.
        p.Lines = new[] { "<color=x,y,z>text", "more" };
        Assert.Null(Find(p.Draw(), new Rectangle(0, 0, 200, 40), Ink));
    }
}

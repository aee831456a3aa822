/*
 * Renders a list of text lines on a see-through panel, reading the b, /b, color=r,g,b, a href and
 * /a tags, with word wrapping and optional bullet bitmaps and right alignment. Each OnPaint clears
 * and rebuilds the list of link rectangles, and mouse moves and clicks hit-test that list, so link
 * handling follows the most recent paint. Hovering a whole-line link records its line text and
 * invalidates that line's area on the parent, which then repaints it in the mouse-over color and
 * bullet. Clicking starts a process for http and https links, while links containing "server:" are
 * held for one read of ActiveBackdoorLink.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Zenlefen.Launcher.Controls
{
    public class TransparentRichTextPanel : Panel
    {
        /// <summary>
        /// Shared by every instance; read in CreateParams when the handle is created and in
        /// OnPaintBackground on each paint.
        /// </summary>
        public static bool GoodTransparency = true;

        bool _RightAlign = false;
        bool _AllowHyperlinks = false;
        bool _WholeLineHyperlinks = false;
        bool _UseBullets = true;
        Color _HyperlinkMouseoverColor = Color.Blue;

        Bitmap _BulletBitmap = null;
        Bitmap _BulletBitmapMouseOver = null;

        /// <summary>
        /// Starts as an empty array; the Lines setter accepts null, which OnPaint treats like an
        /// empty list.
        /// </summary>
        string[] _Lines = new string[] { };

        int _LineSpacing = 10;

        /// <summary>
        /// Pixel widths from MeasureDisplayStringWidth keyed only by section text, which is why the
        /// Font setter clears it whenever the font changes.
        /// </summary>
        Dictionary<string, int> CachedWidths = new Dictionary<string, int>();

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// One clickable area recorded during painting. Where is in the panel's own client
        /// coordinates, and LineText is the full source line with its tags, used to group all areas
        /// of a whole-line link.
        /// </summary>
        class Link
        {

            public Rectangle Where;
            public string URL;
            public bool WholeLine;
            public string LineText;
            public Link(Rectangle where, string url, bool wholeLine, string lineText)
            {
                Where = where;
                URL = url;
                WholeLine = wholeLine;
                LineText = lineText;
            }
            /// <summary>
            /// True when the URL contains "server:" anywhere; such links are stored for
            /// ActiveBackdoorLink instead of being opened.
            /// </summary>
            public bool IsBackdoor
            {
                get
                {
                    return URL.Contains("server:");
                }
            }
        }
        /// <summary>
        /// Rebuilt by every OnPaint and read by the mouse handlers; every access takes a lock on
        /// the list itself.
        /// </summary>
        List<Link> OurLinks = new List<Link>();

        /// <summary>
        /// Updated on each MouseMove and used by the Click handler, whose event arguments carry no
        /// position.
        /// </summary>
        Point LastMouse = new Point(0, 0);
        /// <summary>
        /// Source text of the whole-line link under the mouse, or null; OnPaint compares each line
        /// with it to choose the mouse-over bullet and color.
        /// </summary>
        string LineMousedOver;
        /// <summary>
        /// Set when a MouseMove lands on a link and cleared when one does not or the mouse leaves;
        /// the parent-event handlers act only while it is set.
        /// </summary>
        bool MouseOverActive = false;

        public TransparentRichTextPanel()
        {
            InitializeComponent();

            this.MouseMove += new MouseEventHandler(TransparentRichTextPanel_MouseMove);
            this.MouseLeave += new EventHandler(TransparentRichTextPanel_MouseLeave);
            this.MouseCaptureChanged += new EventHandler(TransparentRichTextPanel_MouseCaptureChanged);
            this.Leave += new EventHandler(TransparentRichTextPanel_Leave);

            this.ParentChanged += new EventHandler(TransparentRichTextPanel_ParentChanged);

            this.Click += new EventHandler(TransparentRichTextPanel_Click);
        }

        /// <summary>
        /// Hooks the new parent's focus, leave and style events so hover highlighting is dropped
        /// when the parent loses focus or changes style.
        /// </summary>
        void TransparentRichTextPanel_ParentChanged(object sender, EventArgs e)
        {
            if (this.Parent != null)
            {
                Parent.LostFocus += new EventHandler(Parent_LostFocus);
                Parent.Leave += new EventHandler(Parent_Leave);
                Parent.StyleChanged += new EventHandler(Parent_StyleChanged);
            }
        }

        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                // Cached widths were measured with the old font, so they are dropped.
                CachedWidths.Clear();
            }
        }

        [Description("If true, then align the text (one line) to the right")]
        [Category("Appearance")]
        [DefaultValue(false)]
        public bool RightAlignText
        {
            get
            {
                return _RightAlign;
            }
            set
            {
                _RightAlign = value;
            }
        }

        [Category("Appearance")]
        [Description("If true, separate lines with bullet characters")]
        [DefaultValue(true)]
        public bool UseBullets
        {
            get
            {
                return _UseBullets;
            }
            set
            {
                _UseBullets = value;
            }
        }

        [Category("Appearance")]
        [Description("If true, parse and allow hyperlinks in the box")]
        [DefaultValue(false)]
        public bool AllowHyperlinks
        {
            get
            {
                return this._AllowHyperlinks;
            }
            set
            {
                this._AllowHyperlinks = value;
            }
        }

        [Category("Appearance")]
        [Description("If true, each line is a hyperlink")]
        [DefaultValue(false)]
        public bool WholeLineHyperlinks
        {
            get
            {
                return this._WholeLineHyperlinks;
            }
            set
            {
                this._WholeLineHyperlinks = value;
            }
        }

        [Category("Appearance")]
        [DefaultValue(10)]
        [Description("Padding between bullet lines in pixels")]
        public int LineSpacing
        {
            get
            {
                return this._LineSpacing;
            }
            set
            {
                this._LineSpacing = value;
            }
        }

        [Description("Color for mouseover hyperlinks")]
        [Category("Appearance")]
        public Color HyperlinkMouseoverColor
        {
            get
            {
                return this._HyperlinkMouseoverColor;
            }
            set
            {
                this._HyperlinkMouseoverColor = value;
            }
        }

        [Description("Bitmap for bullets")]
        [Category("Appearance")]
        public Bitmap BulletBitmap
        {
            get
            {
                return _BulletBitmap;
            }
            set
            {
                _BulletBitmap = value;
            }
        }

        [Description("Bitmap for bullets when moused over")]
        [Category("Appearance")]
        public Bitmap BulletBitmapMouseOver
        {
            get
            {
                return _BulletBitmapMouseOver;
            }
            set
            {
                _BulletBitmapMouseOver = value;
            }
        }

        [DefaultValue(new string[] { })]
        [Description("If true, parse and allow hyperlinks in the box")]
        [Category("Appearance")]
        public string[] Lines
        {
            get
            {
                return this._Lines;
            }
            set
            {
                // Compares element by element, so an equal array, even a different instance,
                // causes no repaint. Null on either side always counts as a change.
                bool same = _Lines != null && value != null && value.Length == _Lines.Length;
                for (int x = 0; same && x < value.Length; x++)
                    same = value[x] == _Lines[x];
                if (same) return;

                this._Lines = value;
                InvalidateEx();
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                if (GoodTransparency)
                {
                    CreateParams cp = base.CreateParams;
                    cp.ExStyle = cp.ExStyle | 0x20;
                    return cp;
                }
                else
                {
                    return base.CreateParams;
                }
            }
        }

        /// <summary>
        /// The panel does not paint its own background, so the parent is invalidated over the
        /// panel's bounds, children included, to redraw what lies behind the text.
        /// </summary>
        protected void InvalidateEx()
        {
            if (Parent == null)
                return;
            Rectangle rc = new Rectangle(this.Location, this.Size);

            Parent.Invalidate(rc, true);
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // With GoodTransparency the background pass is skipped entirely and the parent's
            // pixels show through.
            if (!GoodTransparency)
                base.OnPaintBackground(pevent);
        }

        /// <summary>
        /// Records the hovered whole-line link. When it changes, only the union of the link
        /// rectangles of the old and new lines is invalidated, shifted into parent coordinates by
        /// Location.
        /// </summary>
        void SetMouseoverLine(string newLine)
        {
            string oldLine = LineMousedOver;
            if (newLine != oldLine)
            {
                LineMousedOver = newLine;
                if (this.Parent != null)
                {
                    // Seeds for a min/max bounding box. Example: rectangles (10,5,50,12) and
                    // (10,40,60,12) give corners (10,5) and (70,52), so a 60 by 47 area. If no
                    // rectangle matches, lowerRight.X stays -1 and nothing is invalidated.
                    Point upperLeft = new Point(999, 999);
                    Point lowerRight = new Point(-1, -1);
                    lock (OurLinks) foreach (Link link in OurLinks)
                        {
                            if (link.LineText == newLine || link.LineText == oldLine)
                            {
                                upperLeft.X = Math.Min(upperLeft.X, link.Where.Left);
                                upperLeft.Y = Math.Min(upperLeft.Y, link.Where.Top);
                                lowerRight.X = Math.Max(lowerRight.X, link.Where.Right);
                                lowerRight.Y = Math.Max(lowerRight.Y, link.Where.Bottom);
                            }
                        }
                    Size s = new Size(lowerRight.X - upperLeft.X, lowerRight.Y - upperLeft.Y);
                    if (lowerRight.X != -1)
                    {
                        upperLeft.X = upperLeft.X + this.Location.X;
                        upperLeft.Y = upperLeft.Y + this.Location.Y;
                        Rectangle rc = new Rectangle(upperLeft, s);
                        Parent.Invalidate(rc, true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first recorded link containing p, or null. As a side effect it updates the
        /// hovered line: a whole-line link sets it and anything else clears it. SetMouseoverLine
        /// locks OurLinks again on the same thread, which Monitor allows.
        /// </summary>
        Link GetRelevantLink(Point p)
        {
            lock (OurLinks) foreach (Link link in OurLinks)
                {
                    if (link.Where.Contains(p))
                    {
                        if (link.WholeLine)
                        {
                            SetMouseoverLine(link.LineText);
                        }
                        else
                        {
                            SetMouseoverLine(null);
                        }
                        return link;
                    }
                }
            SetMouseoverLine(null);
            return null;
        }

        void TransparentRichTextPanel_MouseLeave(object sender, EventArgs e)
        {
            SetMouseoverLine(null);
            MouseOverActive = false;
            this.Cursor = Cursors.Default;
        }

        void TransparentRichTextPanel_Leave(object sender, EventArgs e)
        {
            SetMouseoverLine(null);
            MouseOverActive = false;
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Clears the highlight when the panel loses mouse capture during a hover, but leaves
        /// MouseOverActive set.
        /// </summary>
        void TransparentRichTextPanel_MouseCaptureChanged(object sender, EventArgs e)
        {
            if (MouseOverActive && !this.Capture)
            {
                SetMouseoverLine(null);
                this.Cursor = Cursors.Default;
            }
        }

        void Parent_LostFocus(object sender, EventArgs e)
        {
            if (MouseOverActive)
            {
                SetMouseoverLine(null);
                MouseOverActive = false;
                this.Cursor = Cursors.Default;
            }
        }

        void Parent_StyleChanged(object sender, EventArgs e)
        {
            if (MouseOverActive)
            {
                SetMouseoverLine(null);
                MouseOverActive = false;
                this.Cursor = Cursors.Default;
            }
        }

        void Parent_Leave(object sender, EventArgs e)
        {
            if (MouseOverActive)
            {
                SetMouseoverLine(null);
                MouseOverActive = false;
                this.Cursor = Cursors.Default;
            }
        }

        void TransparentRichTextPanel_MouseMove(object sender, MouseEventArgs e)
        {
            LastMouse = e.Location;
            if (GetRelevantLink(e.Location) != null)
            {
                // over a link
                this.Cursor = Cursors.Hand;
                MouseOverActive = true;
            }
            else
            {
                this.Cursor = Cursors.Default;
                MouseOverActive = false;
            }
        }

        void TransparentRichTextPanel_Click(object sender, EventArgs e)
        {
            // Re-runs the hit test at the last mouse position, which also refreshes the hovered
            // line.
            Link l = GetRelevantLink(LastMouse);
            if (l != null)
            {
                if (l.IsBackdoor)
                {
                    // Not opened; the URL waits in ActiveBackdoorLink until it is read.
                    _ActiveBackdoorLink = l.URL;
                }
                else
                {
                    Uri uri;
                    // Only absolute http or https URLs reach Process.Start. Relative paths and
                    // other schemes are ignored, and any failure to start a handler is swallowed.
                    if (TryGetWebLink(l.URL, out uri))
                    {
                        try
                        {
                            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(uri.AbsoluteUri);
                            System.Diagnostics.Process.Start(psi);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        private static bool TryGetWebLink(string url, out Uri uri)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                return false;
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }

        string _ActiveBackdoorLink;
        /// <summary>
        /// Read-once: the getter returns the stored URL and clears it, so a second read returns
        /// null until another such link is clicked.
        /// </summary>
        public string ActiveBackdoorLink
        {
            get
            {
                string temp = _ActiveBackdoorLink;
                _ActiveBackdoorLink = null;
                return temp;
            }
        }

        /// <summary>
        /// Receives any exception thrown while laying out lines. Painting stops at that point, so
        /// later lines are neither drawn nor recorded as links.
        /// </summary>
        Exception LastException = null;

        protected override void OnPaint(PaintEventArgs e)
        {
            // Cleared before the empty check so no stale link areas survive a paint with no lines.
            lock (OurLinks) OurLinks.Clear();

            if (_Lines == null || _Lines.Length == 0) return;
            Brush b = new SolidBrush(this.ForeColor);
            Brush bMouseOver = new SolidBrush(_HyperlinkMouseoverColor);
            // Fixed color for inline hyperlinks, separate from HyperlinkMouseoverColor, which
            // colors a hovered whole-line link.
            Brush bLink = new SolidBrush(Color.FromArgb(194, 140, 34));
            Font Underline = new Font(this.Font, FontStyle.Underline);
            Font Bold = new Font(this.Font, FontStyle.Bold);
            int y = this.Margin.Top;
            int x = this.Margin.Left;
            // Bullet width plus a 3 pixel gap; also used to indent wrapped continuation lines
            // under the text rather than under the bullet.
            int bulletAdvance = _UseBullets ? _BulletBitmap.Width + 3 : 0;

            try
            {
                foreach (string sOrig in _Lines)
                {
                    bool bold = false;
                    int rightJustifyPos = 0;

                    // A line becomes a whole-line link only when WholeLineHyperlinks is set and
                    // its source text holds an anchor tag.
                    bool wholeLine = _WholeLineHyperlinks && sOrig.Contains("<a href");
                    bool mousedoverline = wholeLine && this.LineMousedOver == sOrig;

                    string link = null;
                    string s = sOrig;
                    if (_UseBullets)
                    {
                        // Drawing is skipped outside the clip, but x and y still advance, so
                        // layout matches a full repaint. The whole-line link under the mouse
                        // gets the mouse-over bullet.
                        if (e.ClipRectangle.Contains(x + 3, y))
                            e.Graphics.DrawImage(mousedoverline ? _BulletBitmapMouseOver : _BulletBitmap, x, y + 3);
                        x += bulletAdvance;
                    }
                    if (_RightAlign)
                    {
                        // measure string length as if match had no html style tags
                        string measureStr = "";
                        // Example: text a, then a b tag, then c, then a /b tag measures as "ac".
                        bool inside = false;
                        foreach (char ch in sOrig)
                        {
                            if (ch == '<') inside = true;
                            else if (ch == '>') inside = false;
                            else if (!inside) measureStr += ch;
                        }

                        SizeF tsz = e.Graphics.MeasureString(measureStr, this.Font);

                        // Example: Width 300, Margin.Right 5 and a 120 pixel string give x = 173,
                        // which replaces the bullet advance.
                        int rightEdge = this.Width - 2
                            - this.Margin.Right;

                        rightJustifyPos = rightEdge - (int)tsz.Width;

                        x = rightJustifyPos;
                    }
                    SizeF size = new SizeF(0, 0);
                    bool hyperlink = false;
                    // Each pass takes the text before the next tag as section and the tag's inner
                    // text as type, and leaves the rest in s.
                    while (s.Length > 0)
                    {
                        bool dontMeasure = false;
                        int nextPos = 0;
                        int tagStart = s.IndexOf("<", nextPos);

                        // A '<' right after a backslash is not a tag. The search moves past it,
                        // and the backslash stays in the drawn text.
                        while (tagStart > 0 && s[tagStart - 1] == '\\')
                        {
                            nextPos = tagStart + 1;
                            tagStart = s.IndexOf("<", nextPos);
                        }

                        string section = "";
                        string type = null;
                        if (tagStart == -1)
                        {
                            section = s;
                            s = "";
                        }
                        else
                        {
                            // A '<' with no later '>' gives tagEnd -1, so the Substring length is
                            // negative and throws, ending the paint through the catch below.
                            int tagEnd = s.IndexOf(">", tagStart);
                            section = s.Substring(0, tagStart);
                            // Tag text is lowercased, so attribute values such as the link URL are
                            // lowercase too.
                            type = s.Substring(tagStart + 1, tagEnd - tagStart - 1).ToLower();
                            if (tagEnd < s.Length - 1)
                                s = s.Substring(tagEnd + 1);
                            else
                                s = "";
                        }

                        size = e.Graphics.MeasureString(section, this.Font);

                        // wrap on word boundary!
                        bool wrapped = false;
                        // The single space is a sentinel. The loop below keeps trimming while the
                        // section is too wide or the last removed character was not a space, so it
                        // stops just after removing a space with the rest fitting. Example: "hello
                        // world" that is too wide drops d, l, r, o, w and then the space, leaving
                        // "hello" and putting " world" back in front of s.
                        string remainder = " ";

                        int edge = this.Width - this.Margin.Right;

                        // Copies kept so the character-level fallback below can restart from the
                        // untrimmed section.
                        string fixedsection = section;
                        string fixeds = s;

                        while ((size.Width + x >= edge || remainder != " ") && section.Length > 1)
                        {
                            remainder = section.Substring(section.Length - 1, 1);
                            s = remainder + s;
                            section = section.Substring(0, section.Length - 1);
                            size = e.Graphics.MeasureString(section, this.Font);
                            wrapped = true;
                        }

                        // When trimming found no fitting word break, or the section had at most
                        // one character, the section is restored and cut character by character
                        // until it fits, breaking inside the word.
                        if (section.Length <= 1) // no spaces!
                        {
                            section = fixedsection;
                            s = fixeds;
                            while (size.Width + x >= edge && section.Length > 1)
                            {
                                remainder = section.Substring(section.Length - 1, 1);
                                s = remainder + s;
                                section = section.Substring(0, section.Length - 1);
                                size = e.Graphics.MeasureString(section, this.Font);
                                wrapped = true;
                            }
                        }

                        if (!string.IsNullOrEmpty(section) && e != null && Font != null)
                        {
                            if (section.StartsWith(","))
                                x++;

                            // Only the section's start point is tested against the clip; layout
                            // and link recording continue either way.
                            if (e.ClipRectangle.Contains(x, y))
                            {
                                // Inline hyperlink styling wins over bold, which wins over the
                                // mouse-over color.
                                if (hyperlink) e.Graphics.DrawString(section, Underline, bLink, x, y);
                                else if (bold) e.Graphics.DrawString(section, Bold, b, x, y);
                                else if (mousedoverline) e.Graphics.DrawString(section, this.Font, bMouseOver, x, y);
                                else e.Graphics.DrawString(section, this.Font, b, x, y);
                            }
                        }
                        size = e.Graphics.MeasureString(section, this.Font);
                        if (type != null && type.StartsWith("color="))
                        {
                            // Example: "color=255,0,0" splits into three parts for red; any other
                            // count resets to ForeColor. The new brush stays in effect for the
                            // rest of this line and for later lines. A non-number throws and ends
                            // the paint.
                            string[] cols = type.Replace("color=", "").Split(",".ToCharArray());
                            Color newColor;
                            if (cols.Length == 3)
                                newColor = Color.FromArgb(int.Parse(cols[0]), int.Parse(cols[1]), int.Parse(cols[2]));
                            else
                                newColor = ForeColor;
                            b.Dispose();
                            b = new SolidBrush(newColor);
                        }
                        else if (type == "b")
                            bold = true;
                        else if (type == "/b")
                            bold = false;
                        else if (type != null && type.StartsWith("a href=\"")) // begin link
                        {
                            // Keeps the tag text with its a href=" prefix and every double quote
                            // removed. Inline underline is used only when the line is not a
                            // whole-line link.
                            link = type.Replace("a href=\"", "").Replace("\"", "");
                            hyperlink = !wholeLine;
                        }
                        else if (type != null && type.StartsWith("/a")) // end link
                        {
                            // The rectangle covers the section that directly precedes the closing
                            // tag.
                            Rectangle rLink = new Rectangle(x, y, (int)size.Width, (int)size.Height);
                            lock (OurLinks) OurLinks.Add(new Link(rLink, link, wholeLine, sOrig));
                            // Marks this section as recorded so the whole-line step below does not
                            // add it twice.
                            dontMeasure = true;
                            hyperlink = false;
                        }

                        // Every section of a whole-line link's line gets its own rectangle, so the
                        // whole line is clickable. Sections processed before the href tag is
                        // parsed store a null URL, which is filled in after the line.
                        if (wholeLine && !dontMeasure)
                        {
                            // add link
                            Rectangle rLink = new Rectangle(x, y, (int)size.Width, (int)size.Height);
                            lock (OurLinks) OurLinks.Add(new Link(rLink, link, wholeLine, sOrig));
                            dontMeasure = true;
                        }

                        int adj;
                        // Advances by the inked width from MeasureDisplayStringWidth rather than
                        // by MeasureString, cached per section text.
                        if (!CachedWidths.TryGetValue(section, out adj))
                        {
                            adj = MeasureDisplayStringWidth(e.Graphics, section, Font);
                            CachedWidths[section] = adj;
                        }

                        x += adj;

                        if (wrapped)
                        {
                            // A wrap continues on the next row at the left margin plus the bullet
                            // indent, one section height lower, with leading spaces dropped.
                            x = this.Margin.Left + bulletAdvance;
                            y += (int)size.Height;
                            s = s.TrimStart();
                        }
                    }
                    if (wholeLine)
                    {
                        // Fills the null URLs left by sections placed before the href tag; this
                        // walks all recorded links, not only this line's.
                        lock (OurLinks) foreach (Link ll in OurLinks)
                                if (ll.URL == null) ll.URL = link;
                    }
                    // The next line starts below the last section's height plus LineSpacing.
                    y += (int)size.Height + _LineSpacing;
                    x = this.Margin.Left;
                }
            }
            catch (Exception ex)
            {
                LastException = ex;
            }
            finally
            {
                try
                {
                    Underline.Dispose();
                    Bold.Dispose();
                    b.Dispose();
                    bMouseOver.Dispose();
                    bLink.Dispose();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Measures the drawn width of text by rendering it black on white into a bitmap sized by
        /// MeasureString. It then scans columns from the right for the first one holding a pixel
        /// whose red value is below 255. The result is that column's index, and text with no ink,
        /// such as spaces, gives 0. A trailing space adds 4, so " " returns 4.
        /// </summary>
        static public int MeasureDisplayStringWidth(Graphics graphics, string text, Font font)
        {
            if (text.Length == 0)
                return 0;

            System.Drawing.SizeF size = graphics.MeasureString(text, font);
            System.Drawing.Bitmap bmp = new Bitmap((int)size.Width, (int)size.Height);
            Graphics tempGraphics = Graphics.FromImage(bmp);

            int x = (int)size.Width;
            int y = (int)size.Height;

            if (tempGraphics != null)
            {
                tempGraphics.Clear(Color.White);
                tempGraphics.DrawString(text, font, Brushes.Black, 0, 0);
                bool stop = false;
                // x drops by one for each column visited, so it ends equal to the column where ink
                // was found.
                for (int xPos = x - 1; xPos >= 0 && !stop; xPos--)
                {
                    x--;
                    for (int yPos = 0; yPos < y && !stop; yPos++)
                    {
                        if (bmp.GetPixel(xPos, yPos).R != 255)
                        {
                            stop = true;
                            break;
                        }
                    }
                }
                tempGraphics.Dispose();
            }
            bmp.Dispose();

            if (text.EndsWith(" "))
                x += 4;

            return x;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}

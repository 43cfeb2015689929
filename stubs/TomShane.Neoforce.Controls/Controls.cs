// Stand-in for the TomShane.Neoforce.Controls GUI library (the control kinds the screens use),
// written from this repo's calls only.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TomShane.Neoforce.Controls
{
    /// <summary>
    /// Push button: a fill per state (normal, hover, pressed, disabled) with centred text.
    /// </summary>
    public class Button : Control
    {
        public Button(Manager manager)
            : base(manager)
        {
        }

        protected internal override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            base.DrawControl(renderer, rect, gameTime);
            renderer.Text(Font, Text, rect, Alignment.MiddleCenter, TextColor, true);
        }
    }

    /// <summary>
    /// Text, split at line breaks and word-wrapped. Passive unless told otherwise.
    /// </summary>
    public class Label : Control
    {
        public Label(Manager manager)
            : base(manager)
        {
            Passive = true;
        }

        public Alignment Alignment { get; set; }

        protected internal override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            base.DrawControl(renderer, rect, gameTime);
            // The text is placed in the part of the label that its parent shows, so a label that
            // starts above its window's client area still shows its text inside the window.
            Rectangle shown = Parent == null ? rect : Rectangle.Intersect(rect, Parent.AbsoluteClientRect);
            renderer.Text(Font, Text, shown, Alignment, TextColor, true);
        }
    }

    /// <summary>
    /// Shows a texture, at its own size or stretched over the box. Passive unless told otherwise.
    /// </summary>
    public class ImageBox : Control
    {
        public ImageBox(Manager manager)
            : base(manager)
        {
            Passive = true;
        }

        public Texture2D Image { get; set; }

        public SizeMode SizeMode { get; set; }

        protected internal override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            base.DrawControl(renderer, rect, gameTime);
            if (Image != null)
            {
                Rectangle target = SizeMode == SizeMode.Stretched ? rect : new Rectangle(rect.X, rect.Y, Image.Width, Image.Height);
                renderer.Draw(Image, target, Shade(Color.White));
            }
        }
    }

    /// <summary>
    /// A control whose children are clipped to its client area.
    /// </summary>
    public class ClipBox : Control
    {
        public ClipBox(Manager manager)
            : base(manager)
        {
        }
    }

    /// <summary>
    /// Container that can scroll its children; with AutoScroll a vertical scroll bar appears on
    /// the right when they reach below the client area.
    /// </summary>
    public class Panel : ClipBox
    {
        private const int ScrollBarWidth = 12;
        private int m_scrollX;
        private int m_scrollY;
        private bool m_dragging;

        public Panel(Manager manager)
            : base(manager)
        {
        }

        public bool AutoScroll { get; set; }

        public ScrollBarValue ScrollBarValue
        {
            get { return new ScrollBarValue(m_scrollX, m_scrollY); }
        }

        /// <summary>
        /// Scrolls to the offsets, kept within the current range.
        /// </summary>
        public void ScrollTo(int horizontal, int vertical)
        {
            Point range = ScrollRange;
            m_scrollX = MathHelper.Clamp(horizontal, 0, range.X);
            m_scrollY = MathHelper.Clamp(vertical, 0, range.Y);
        }

        /// <summary>
        /// Keeps the offsets within the range of the current children.
        /// </summary>
        public override void Refresh()
        {
            ScrollTo(m_scrollX, m_scrollY);
        }

        internal override Point ScrollOffset
        {
            get { return new Point(m_scrollX, m_scrollY); }
        }

        /// <summary>
        /// How far the children reach beyond the client area.
        /// </summary>
        private Point ScrollRange
        {
            get
            {
                int right = 0;
                int bottom = 0;
                if (AutoScroll)
                {
                    foreach (Control child in m_controls)
                    {
                        right = Math.Max(right, child.Left + child.Width);
                        bottom = Math.Max(bottom, child.Top + child.Height);
                    }
                }
                return new Point(Math.Max(0, right - ClientWidth), Math.Max(0, bottom - ClientHeight));
            }
        }

        private Rectangle ScrollBarRect
        {
            get
            {
                Rectangle client = AbsoluteClientRect;
                return new Rectangle(client.Right - ScrollBarWidth, client.Y, ScrollBarWidth, client.Height);
            }
        }

        internal override bool HitsSelf(Point point)
        {
            return ScrollRange.Y > 0 && ScrollBarRect.Contains(point);
        }

        internal override void DoMouseDown(Point point)
        {
            base.DoMouseDown(point);
            m_dragging = HitsSelf(point);
            DoMouseDrag(point);
        }

        internal override void DoMouseDrag(Point point)
        {
            if (m_dragging)
            {
                Rectangle bar = ScrollBarRect;
                ScrollTo(m_scrollX, (point.Y - bar.Y) * ScrollRange.Y / Math.Max(1, bar.Height));
            }
        }

        protected internal override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            base.DrawControl(renderer, rect, gameTime);
            int range = ScrollRange.Y;
            if (range > 0)
            {
                Rectangle bar = ScrollBarRect;
                bar.Offset(rect.X - AbsoluteRect.X, rect.Y - AbsoluteRect.Y);
                int thumb = Math.Max(20, bar.Height * bar.Height / (bar.Height + range));
                renderer.Fill(bar, Shade(Skin.BorderColor));
                renderer.Fill(new Rectangle(bar.X, bar.Y + (bar.Height - thumb) * Math.Min(m_scrollY, range) / range, bar.Width, thumb), Shade(Skin.HeaderColor));
            }
        }
    }

    /// <summary>
    /// Dialog frame: a caption bar with its text above the client area.
    /// </summary>
    public class Window : Panel
    {
        public Window(Manager manager)
            : base(manager)
        {
        }

        public bool Movable { get; set; }

        public bool Resizable { get; set; }

        public bool CloseButtonVisible { get; set; }

        public bool IconVisible { get; set; }

        public bool Shadow { get; set; }

        /// <summary>
        /// Centres the window in its parent's client area, or on the screen.
        /// </summary>
        public void Center()
        {
            Left = ((Parent == null ? Manager.ScreenWidth : Parent.ClientWidth) - Width) / 2;
            Top = ((Parent == null ? Manager.ScreenHeight : Parent.ClientHeight) - Height) / 2;
        }

        protected internal override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            renderer.Fill(rect, Shade(IsEnabled ? Skin.BackColor : Skin.DisabledColor));
            Rectangle caption = new Rectangle(rect.X, rect.Y, rect.Width, Margin(1));
            renderer.Fill(caption, Shade(Skin.HeaderColor));
            caption.Inflate(-8, 0);
            renderer.Text(Font, Text, caption, Alignment.MiddleLeft, TextColor, false);
            renderer.Frame(rect, Shade(Skin.BorderColor));
        }
    }

    /// <summary>
    /// A box that toggles Checked when clicked, with its text to the right.
    /// </summary>
    public class CheckBox : Control
    {
        public CheckBox(Manager manager)
            : base(manager)
        {
        }

        public bool Checked { get; set; }

        internal override void DoClick(Point point, bool doubleClick)
        {
            Checked = !Checked;
            base.DoClick(point, doubleClick);
        }

        protected internal override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            int size = Math.Min(rect.Width, rect.Height);
            Rectangle box = new Rectangle(rect.X, rect.Y + (rect.Height - size) / 2, size, size);
            renderer.Fill(box, Shade(StateColor));
            renderer.Frame(box, Shade(Skin.BorderColor));
            if (Checked)
            {
                box.Inflate(-size / 4, -size / 4);
                renderer.Fill(box, Shade(Skin.HeaderColor));
            }
            renderer.Text(Font, Text, new Rectangle(rect.X + size + 6, rect.Y, rect.Width - size - 6, rect.Height), Alignment.MiddleLeft, TextColor, true);
        }
    }

    /// <summary>
    /// Slider for a value from 0 to Range; its slider button is its child. Clicking or dragging
    /// on the bar moves the value.
    /// </summary>
    public class TrackBar : Control
    {
        private const int SliderWidth = 14;
        private Button m_slider;
        private int m_range = 100;
        private int m_value;

        public TrackBar(Manager manager)
            : base(manager)
        {
        }

        public int Range
        {
            get { return m_range; }
            set
            {
                m_range = Math.Max(1, value);
                Value = m_value;
            }
        }

        public int Value
        {
            get { return m_value; }
            set
            {
                m_value = MathHelper.Clamp(value, 0, m_range);
                OnLayout();
            }
        }

        public override void Init()
        {
            base.Init();
            m_slider = new Button(Manager);
            m_slider.Init();
            m_slider.Skin = Manager.Skin.Controls["TrackBar.Button"];
            m_slider.Passive = true;
            m_slider.Parent = this;
            OnLayout();
        }

        internal override void OnLayout()
        {
            if (m_slider != null)
            {
                m_slider.Width = SliderWidth;
                m_slider.Height = ClientHeight;
                m_slider.Left = (ClientWidth - SliderWidth) * m_value / m_range;
                m_slider.Top = 0;
            }
        }

        internal override void DoMouseDown(Point point)
        {
            base.DoMouseDown(point);
            DoMouseDrag(point);
        }

        internal override void DoMouseDrag(Point point)
        {
            int track = Math.Max(1, ClientWidth - SliderWidth);
            Value = (int)Math.Round((point.X - AbsoluteClientRect.X - SliderWidth / 2) * m_range / (float)track);
        }

        protected internal override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            Rectangle track = new Rectangle(rect.X + ClientLeft, rect.Y + rect.Height / 2 - 3, ClientWidth, 6);
            renderer.Fill(track, Shade(IsEnabled ? Skin.BackColor : Skin.DisabledColor));
            renderer.Fill(new Rectangle(track.X, track.Y, m_slider.Left + SliderWidth / 2, track.Height), Shade(Skin.HeaderColor));
            renderer.Frame(track, Shade(Skin.BorderColor));
        }
    }

    /// <summary>
    /// Single-line text entry: takes the typed characters while focused, Backspace deletes the
    /// last one; KeyDown follows each change.
    /// </summary>
    public class TextBox : Control
    {
        public TextBox(Manager manager)
            : base(manager)
        {
        }

        public TextBoxMode Mode { get; set; }

        public bool AutoSelection { get; set; }

        internal void OnTextInput(char character)
        {
            if (character == '\b')
            {
                if (Text.Length > 0)
                {
                    Text = Text.Substring(0, Text.Length - 1);
                }
            }
            else if (!char.IsControl(character))
            {
                Text += character;
            }
            else
            {
                return;
            }
            RaiseKeyDown();
        }

        protected internal override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            base.DrawControl(renderer, rect, gameTime);
            bool caret = Focused && (int)(gameTime.TotalGameTime.TotalSeconds * 2) % 2 == 0;
            string text = Text + (caret ? "|" : "");
            Rectangle inner = new Rectangle(rect.X + 6, rect.Y, rect.Width - 12, rect.Height);
            // Text too long for the box shows its end.
            bool fits = Font == null || Font.MeasureString(Text + "|").X <= inner.Width;
            renderer.Text(Font, text, inner, fits ? Alignment.MiddleLeft : Alignment.MiddleRight, TextColor, false);
        }
    }

    /// <summary>
    /// Pages with a row of headers above them; clicking a header selects its page.
    /// </summary>
    public class TabControl : Control
    {
        private List<TabPage> m_pages = new List<TabPage>();
        private int m_selectedIndex = -1;

        public TabControl(Manager manager)
            : base(manager)
        {
        }

        public event EventHandler PageChanged;

        public IList<TabPage> TabPages
        {
            get { return m_pages; }
        }

        public TabPage SelectedPage
        {
            get { return m_selectedIndex < 0 ? null : m_pages[m_selectedIndex]; }
        }

        /// <summary>
        /// Shows the page; every assignment raises PageChanged.
        /// </summary>
        public int SelectedIndex
        {
            get { return m_selectedIndex; }
            set
            {
                m_selectedIndex = MathHelper.Clamp(value, 0, m_pages.Count - 1);
                for (int i = 0; i < m_pages.Count; i++)
                {
                    m_pages[i].Visible = i == m_selectedIndex;
                }
                if (PageChanged != null)
                {
                    PageChanged(this, new EventArgs());
                }
            }
        }

        public TabPage AddPage()
        {
            return AddPage("");
        }

        /// <summary>
        /// Appends a page filling the client area; the first page is selected.
        /// </summary>
        public TabPage AddPage(string text)
        {
            TabPage page = new TabPage(Manager);
            page.Init();
            page.Parent = this;
            m_pages.Add(page);
            page.Text = text;
            if (m_selectedIndex < 0)
            {
                m_selectedIndex = 0;
            }
            page.Visible = page == SelectedPage;
            return page;
        }

        /// <summary>
        /// Sizes the pages to the client area and lays the headers out left to right.
        /// </summary>
        internal override void OnLayout()
        {
            int x = 0;
            foreach (TabPage page in m_pages)
            {
                page.Left = 0;
                page.Top = 0;
                page.Width = ClientWidth;
                page.Height = ClientHeight;
                int width = (Font == null ? 60 : (int)Font.MeasureString(page.Text).X) + 24;
                page.HeaderRect = new Rectangle(x, 0, width, Math.Max(0, Margin(1) - 2));
                x += width + 2;
            }
        }

        internal override void DoClick(Point point, bool doubleClick)
        {
            Rectangle rect = AbsoluteRect;
            for (int i = 0; i < m_pages.Count; i++)
            {
                Rectangle header = m_pages[i].HeaderRect;
                header.Offset(rect.X, rect.Y);
                if (header.Contains(point))
                {
                    SelectedIndex = i;
                }
            }
            base.DoClick(point, doubleClick);
        }

        protected internal override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            Rectangle area = new Rectangle(rect.X, rect.Y + Margin(1) - 2, rect.Width, rect.Height - Margin(1) + 2);
            renderer.Fill(area, Shade(Skin.BackColor));
            renderer.Frame(area, Shade(Skin.BorderColor));
            Point mouse = Mouse.GetState().Position;
            foreach (TabPage page in m_pages)
            {
                Rectangle header = page.HeaderRect;
                header.Offset(rect.X, rect.Y);
                Color color = page == SelectedPage ? Skin.PressedColor
                    : Hovered && IsEnabled && header.Contains(mouse) ? Skin.HoverColor : Skin.HeaderColor;
                renderer.Fill(header, Shade(color));
                renderer.Frame(header, Shade(Skin.BorderColor));
                renderer.Text(Font, page.Text, header, Alignment.MiddleCenter, TextColor, false);
            }
        }
    }

    /// <summary>
    /// One page of a TabControl, created by AddPage; its origin is the TabControl's client origin.
    /// </summary>
    public class TabPage : Control
    {
        /// <summary>
        /// The page's header, relative to the TabControl's top-left corner.
        /// </summary>
        private Rectangle headerRect;

        public TabPage(Manager manager)
            : base(manager)
        {
            Passive = true;
        }

        internal Rectangle HeaderRect
        {
            get { return headerRect; }
            set { headerRect = value; }
        }

        /// <summary>
        /// The header text; the headers are laid out again when it changes.
        /// </summary>
        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                if (Parent != null)
                {
                    Parent.OnLayout();
                }
            }
        }
    }

    /// <summary>
    /// Named by a screen's using alias only.
    /// </summary>
    public class ComboBox
    {
    }

    /// <summary>
    /// Named by using aliases only.
    /// </summary>
    public class Image
    {
    }
}

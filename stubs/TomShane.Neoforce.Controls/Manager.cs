// Stand-in for the TomShane.Neoforce.Controls GUI library (Manager, skin and renderer), written
// from this repo's calls only. The skin is read from <SkinDirectory>/<skin name>.skin.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TomShane.Neoforce.Controls
{
    /// <summary>
    /// Owns the root controls, loads the skin, routes mouse and text input and draws the GUI on
    /// top of the game. Adds itself to the game's components.
    /// </summary>
    public class Manager : DrawableGameComponent
    {
        #region Fields

        private GraphicsDeviceManager m_graphics;
        private string m_skinName;
        private Renderer m_renderer;
        internal List<Control> m_roots = new List<Control>();
        internal Control m_focused;
        internal Control m_pressed;
        internal Control m_hovered;
        private bool m_wasDown;
        private Control m_lastClicked;
        private double m_lastClickTime;

        #endregion

        /// <summary>
        /// Creates the manager; nothing touches the device until Initialize.
        /// </summary>
        public Manager(Game game, GraphicsDeviceManager graphics, string skinName)
            : base(game)
        {
            m_graphics = graphics;
            m_skinName = skinName;
            // Controls that draw themselves (EnemyRenderBox) render into their own target in the
            // middle of the frame, so the back buffer must keep what was drawn before.
            graphics.PreparingDeviceSettings += (sender, e) =>
                e.GraphicsDeviceInformation.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;
            game.Components.Add(this);
        }

        #region Properties

        /// <summary>
        /// Folder that holds the skin file and its fonts.
        /// </summary>
        public string SkinDirectory { get; set; }

        /// <summary>
        /// The loaded skin: control looks and fonts by name.
        /// </summary>
        public Skin Skin { get; private set; }

        /// <summary>
        /// Current back-buffer width.
        /// </summary>
        public int ScreenWidth
        {
            get { return m_graphics.GraphicsDevice.PresentationParameters.BackBufferWidth; }
        }

        /// <summary>
        /// Current back-buffer height.
        /// </summary>
        public int ScreenHeight
        {
            get { return m_graphics.GraphicsDevice.PresentationParameters.BackBufferHeight; }
        }

        #endregion

        /// <summary>
        /// Loads the skin the first time; later calls keep the loaded skin objects.
        /// </summary>
        public override void Initialize()
        {
            if (Skin == null)
            {
                Skin = new Skin(this, SkinDirectory, m_skinName);
                m_renderer = new Renderer(GraphicsDevice);
                Game.Window.TextInput += Window_TextInput;
            }
            base.Initialize();
        }

        /// <summary>
        /// Makes a control a root control (detaching it from a parent it had).
        /// </summary>
        public void Add(Control control)
        {
            control.Parent = null;
            if (!m_roots.Contains(control))
            {
                m_roots.Add(control);
            }
        }

        /// <summary>
        /// Removes a root control with its children.
        /// </summary>
        public void Remove(Control control)
        {
            m_roots.Remove(control);
        }

        #region Input and update

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (Skin == null)
            {
                return;
            }
            MouseState mouse = Mouse.GetState();
            Point point = new Point(mouse.X, mouse.Y);
            bool down = mouse.LeftButton == ButtonState.Pressed;
            Control hit = HitTest(point);
            m_hovered = hit;
            if (down && !m_wasDown)
            {
                m_pressed = (hit != null && hit.IsEnabled) ? hit : null;
                if (m_pressed != null)
                {
                    m_focused = m_pressed;
                    m_pressed.DoMouseDown(point);
                }
            }
            else if (down && m_pressed != null)
            {
                m_pressed.DoMouseDrag(point);
            }
            else if (!down && m_wasDown && m_pressed != null)
            {
                Control pressed = m_pressed;
                m_pressed = null;
                if (hit == pressed && pressed.IsEnabled)
                {
                    double now = gameTime.TotalGameTime.TotalSeconds;
                    bool doubleClick = m_lastClicked == pressed && now - m_lastClickTime < 0.5;
                    m_lastClicked = doubleClick ? null : pressed;
                    m_lastClickTime = now;
                    pressed.DoClick(point, doubleClick);
                }
            }
            m_wasDown = down;

            foreach (Control control in m_roots.ToArray())
            {
                control.UpdateTree(gameTime);
            }
        }

        /// <summary>
        /// The topmost visible, non-passive control under the point, or null.
        /// </summary>
        private Control HitTest(Point point)
        {
            Rectangle screen = new Rectangle(0, 0, ScreenWidth, ScreenHeight);
            foreach (Control control in Control.Ordered(m_roots).Reverse())
            {
                Control hit = control.HitTest(point, screen);
                if (hit != null)
                {
                    return hit;
                }
            }
            return null;
        }

        /// <summary>
        /// Typed characters go to the focused text box.
        /// </summary>
        private void Window_TextInput(object sender, TextInputEventArgs e)
        {
            TextBox textBox = m_focused as TextBox;
            if (textBox != null && textBox.IsEnabled && textBox.IsShown)
            {
                textBox.OnTextInput(e.Character);
            }
        }

        #endregion

        #region Drawing

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            if (Skin == null)
            {
                return;
            }
            GraphicsDevice device = GraphicsDevice;
            List<Control> roots = Control.Ordered(m_roots).ToList();
            // Controls with their own drawing render into their targets before the GUI pass.
            foreach (Control control in roots)
            {
                control.PrepareOwnDraw(m_renderer, gameTime);
            }
            Rectangle screen = new Rectangle(0, 0, ScreenWidth, ScreenHeight);
            foreach (Control control in roots)
            {
                control.DrawTree(m_renderer, screen, 1f, gameTime);
            }
            m_renderer.End();
            device.ScissorRectangle = screen;
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullCounterClockwise;
            device.SamplerStates[0] = SamplerState.LinearWrap;
        }

        #endregion
    }

    /// <summary>
    /// A skin: control looks and fonts, each by name. A missing name makes the indexer throw.
    /// </summary>
    public class Skin
    {
        /// <summary>
        /// Control looks by name ("Button", "Custom.Button.Blue", ...).
        /// </summary>
        public Dictionary<string, SkinControl> Controls { get; private set; }

        /// <summary>
        /// Fonts by name ("Custom.Font.Button", ...).
        /// </summary>
        public Dictionary<string, SkinFont> Fonts { get; private set; }

        /// <summary>
        /// Reads <name>.skin.xml in the directory: Font elements (Name, Asset = SpriteFont .xnb
        /// beside it) and Control elements (Name, Font, colours as #RRGGBB or #RRGGBBAA, Margins
        /// "left top right bottom").
        /// </summary>
        internal Skin(Manager manager, string directory, string name)
        {
            XElement root = XElement.Load(Path.Combine(directory, name + ".skin.xml"));
            ContentManager content = new ContentManager(manager.Game.Services, directory);
            Fonts = new Dictionary<string, SkinFont>();
            foreach (XElement font in root.Elements("Font"))
            {
                Fonts[(string)font.Attribute("Name")] = new SkinFont(content.Load<SpriteFont>((string)font.Attribute("Asset")));
            }
            Controls = new Dictionary<string, SkinControl>();
            foreach (XElement element in root.Elements("Control"))
            {
                SkinControl control = new SkinControl();
                string fontName = (string)element.Attribute("Font");
                control.Font = fontName == null ? null : Fonts[fontName];
                control.TextColor = ReadColor(element, "Text", Color.White);
                control.BackColor = ReadColor(element, "Back", Color.Transparent);
                control.HoverColor = ReadColor(element, "Hover", control.BackColor);
                control.PressedColor = ReadColor(element, "Pressed", control.HoverColor);
                control.DisabledColor = ReadColor(element, "Disabled", control.BackColor);
                control.BorderColor = ReadColor(element, "Border", Color.Transparent);
                control.HeaderColor = ReadColor(element, "Header", control.BorderColor);
                string margins = (string)element.Attribute("Margins") ?? "0 0 0 0";
                control.Margins = margins.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
                Controls[(string)element.Attribute("Name")] = control;
            }
        }

        private static Color ReadColor(XElement element, string attribute, Color fallback)
        {
            string text = (string)element.Attribute(attribute);
            if (text == null)
            {
                return fallback;
            }
            uint value = uint.Parse(text.TrimStart('#'), NumberStyles.HexNumber);
            if (text.Length == 7)
            {
                value = (value << 8) | 0xFF;
            }
            return Color.FromNonPremultiplied((int)(value >> 24), (int)(value >> 16) & 0xFF, (int)(value >> 8) & 0xFF, (int)value & 0xFF);
        }
    }

    /// <summary>
    /// A font of the skin. Controls draw with this very SpriteFont instance.
    /// </summary>
    public class SkinFont
    {
        internal SkinFont(SpriteFont resource)
        {
            Resource = resource;
        }

        public SpriteFont Resource { get; private set; }
    }

    /// <summary>
    /// The look of one kind of control: font, text and fill colours per state, border, header
    /// (window caption, tab headers, scroll and slider parts) and client margins. Shared by every
    /// control that uses it and never changed by them.
    /// </summary>
    public class SkinControl
    {
        internal SkinFont Font;
        internal Color TextColor;
        internal Color BackColor;
        internal Color HoverColor;
        internal Color PressedColor;
        internal Color DisabledColor;
        internal Color BorderColor;
        internal Color HeaderColor;
        /// <summary>Left, top, right, bottom.</summary>
        internal int[] Margins;

        internal SkinControl()
        {
        }

        /// <summary>
        /// Copies another look.
        /// </summary>
        public SkinControl(SkinControl source)
        {
            Font = source.Font;
            TextColor = source.TextColor;
            BackColor = source.BackColor;
            HoverColor = source.HoverColor;
            PressedColor = source.PressedColor;
            DisabledColor = source.DisabledColor;
            BorderColor = source.BorderColor;
            HeaderColor = source.HeaderColor;
            Margins = (int[])source.Margins.Clone();
        }
    }

    /// <summary>
    /// Draws flat fills, textures and text with a SpriteBatch, clipped by the scissor rectangle.
    /// </summary>
    public class Renderer
    {
        private GraphicsDevice m_device;
        private SpriteBatch m_batch;
        private Texture2D m_white;
        private RasterizerState m_scissor = new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true };
        private Rectangle m_clip;
        private bool m_begun;

        internal Renderer(GraphicsDevice device)
        {
            m_device = device;
            m_batch = new SpriteBatch(device);
            m_white = new Texture2D(device, 1, 1);
            m_white.SetData(new[] { Color.White });
        }

        /// <summary>
        /// Area later drawing is clipped to.
        /// </summary>
        internal Rectangle Clip
        {
            set
            {
                if (value != m_clip)
                {
                    End();
                    m_clip = value;
                }
            }
        }

        internal void End()
        {
            if (m_begun)
            {
                m_batch.End();
                m_begun = false;
            }
        }

        private void Begin()
        {
            if (!m_begun)
            {
                m_device.ScissorRectangle = m_clip;
                m_batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, m_scissor);
                m_begun = true;
            }
        }

        internal void Draw(Texture2D texture, Rectangle rect, Color color)
        {
            Begin();
            m_batch.Draw(texture, rect, color);
        }

        internal void Fill(Rectangle rect, Color color)
        {
            if (color.A != 0)
            {
                Draw(m_white, rect, color);
            }
        }

        /// <summary>
        /// A one-pixel frame inside the rectangle.
        /// </summary>
        internal void Frame(Rectangle rect, Color color)
        {
            Fill(new Rectangle(rect.X, rect.Y, rect.Width, 1), color);
            Fill(new Rectangle(rect.X, rect.Bottom - 1, rect.Width, 1), color);
            Fill(new Rectangle(rect.X, rect.Y + 1, 1, rect.Height - 2), color);
            Fill(new Rectangle(rect.Right - 1, rect.Y + 1, 1, rect.Height - 2), color);
        }

        /// <summary>
        /// Text split at line breaks (and word-wrapped to the width if asked), placed by the
        /// alignment.
        /// </summary>
        internal void Text(SpriteFont font, string text, Rectangle rect, Alignment alignment, Color color, bool wrap)
        {
            if (font == null || string.IsNullOrEmpty(text) || color.A == 0)
            {
                return;
            }
            List<string> lines = Wrap(font, text, wrap ? rect.Width : int.MaxValue);
            float y = rect.Y;
            if (alignment != Alignment.TopCenter)
            {
                y += (rect.Height - lines.Count * font.LineSpacing) / 2f;
            }
            foreach (string line in lines)
            {
                float width = font.MeasureString(line).X;
                float x = alignment == Alignment.MiddleLeft ? rect.X
                    : alignment == Alignment.MiddleRight ? rect.Right - width
                    : rect.X + (rect.Width - width) / 2f;
                Begin();
                m_batch.DrawString(font, line, new Vector2((int)x, (int)y), color);
                y += font.LineSpacing;
            }
        }

        private static List<string> Wrap(SpriteFont font, string text, int width)
        {
            List<string> lines = new List<string>();
            foreach (string paragraph in text.Replace("\r", "").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && font.MeasureString(candidate).X > width)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else
                    {
                        line = candidate;
                    }
                }
                lines.Add(line);
            }
            return lines;
        }
    }
}

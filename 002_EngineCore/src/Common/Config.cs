using System;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Rendering.Materials;

namespace EngineCore.Common
{
    /// <summary>
    /// Engine settings read from the config file, plus the fallback texture, model and material
    /// handed out when loading fails.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Content root, relative to the working directory.
        /// </summary>
        public static string ContentDir = "Content";

        /// <summary>
        /// Screen size, used for the camera aspect ratio.
        /// </summary>
        public static int Width = 1024;
        public static int Height = 768;

        /// <summary>
        /// Field of view in radians.
        /// </summary>
        public static float Fov = MathHelper.PiOver4;
        public static float NearPlaneDistance = 1.0f;
        public static float FarPlaneDistance = 1000.0f;

        public static bool DebugDraw = false;
        public static bool DynamicLighting = true;
        public static bool EnableSounds = true;
        public static bool EnableCustomEffects = true;
        public static bool EnableParticleEffects = true;

        /// <summary>
        /// Fallbacks made by Init.
        /// </summary>
        public static Texture2D ErrorTexture;
        public static Model ErrorModel;
        public static IMaterial ErrorModelMaterial;

        /// <summary>
        /// Content asset of the error model.
        /// </summary>
        private const string ErrorModelAsset = @"Common\Models\ErrorModel";

        /// <summary>
        /// Reads the settings file: each child element of the root sets the setting of the same
        /// name; settings that are absent keep their values.
        /// </summary>
        public static void Load(string path)
        {
            try
            {
                XDocument document = XDocument.Load(path.Replace('\\', '/'));
                foreach (XElement element in document.Root.Elements())
                {
                    FieldInfo field = typeof(Config).GetField(element.Name.LocalName, BindingFlags.Public | BindingFlags.Static);
                    if (field == null || field.IsInitOnly || !(field.FieldType.IsPrimitive || field.FieldType == typeof(string)))
                    {
                        GameLog.WriteLine(LogLevel.Warning, "Config: unknown setting '" + element.Name.LocalName + "'");
                        continue;
                    }
                    field.SetValue(null, Convert.ChangeType(element.Value.Trim(), field.FieldType, CultureInfo.InvariantCulture));
                }
            }
            catch (Exception ex)
            {
                GameLog.WriteLine(LogLevel.Error, "Config: can't load '" + path + "'");
                GameLog.WriteLine(LogLevel.Debug, ex.ToString());
            }
        }

        /// <summary>
        /// Makes the error texture, model and material; what already exists is kept, so it may
        /// be called again.
        /// </summary>
        public static void Init(Game game)
        {
            if (ErrorTexture == null)
            {
                // Magenta and black checkerboard.
                const int size = 8;
                Color[] pixels = new Color[size * size];
                for (int i = 0; i < pixels.Length; i++)
                    pixels[i] = ((i % size) / 2 + (i / size) / 2) % 2 == 0 ? Color.Magenta : Color.Black;
                ErrorTexture = new Texture2D(game.GraphicsDevice, size, size);
                ErrorTexture.SetData(pixels);
            }

            if (ErrorModel == null)
            {
                try
                {
                    ErrorModel = game.Content.Load<Model>(ErrorModelAsset);
                }
                catch (Exception ex)
                {
                    GameLog.WriteLine(LogLevel.Error, "Config: can't load error model '" + ErrorModelAsset + "'");
                    GameLog.WriteLine(LogLevel.Debug, ex.ToString());
                }
            }

            if (ErrorModelMaterial == null)
            {
                BasicMaterial material = new BasicMaterial();
                material.Name = "ErrorMaterial";
                material.MaterialColor = Color.Magenta;
                material.Initialize(game, null);
                ErrorModelMaterial = material;
            }
        }
    }
}

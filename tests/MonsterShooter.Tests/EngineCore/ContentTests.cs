/*
 * Loads content into the shared running game and queries it. Each test writes XML text to a file
 * under the HOME folder, deserializes it into a content list or string table, and checks lookups.
 * The texture check runs on the game thread through the fixture's Do, after Config.Init.
 */
using System;
using System.IO;
using EngineCore.Common;
using EngineCore.Common.Localization;
using EngineCore.Common.Resources;
using Xunit;

namespace MonsterShooter.Tests.EngineCore
{
    /// <summary>
    /// Content as the game loads it: content lists into the resource manager, the string table,
    /// and textures that fall back to the error texture.
    /// </summary>
    [Collection("Game")]
    public class ContentTests
    {
        private readonly GameFixture m_device;

        public ContentTests(GameFixture device)
        {
            m_device = device;
        }

        private static string WriteFile(string name, string text)
        {
            // A call overwrites any earlier file of the same name there.
            string path = Path.Combine(Environment.GetEnvironmentVariable("HOME"), name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ContentListRegistersItemsByTypeAndId()
        {
            ContentList list = ContentList.Deserialize(WriteFile("Sounds.xml",
                "<ContentList><Item ID=\"S_Coin\" Type=\"Sound\" Path=\"Coin\" />" +
                "<Item ID=\"S_Odd\" Type=\"NoSuchType\" Path=\"Odd\" /></ContentList>"));
            ResourceManager resources = new ResourceManager(m_device.Game);

            resources.InitFromContentList(list);

            // A registered item is found by ID and type; here a sound's object is its Path text.
            // An unknown ID, or an item of an unknown type, gives null.
            Assert.Equal("Coin", resources.GetObject("S_Coin", "Sound"));
            Assert.Null(resources.GetObject("S_Missing", "Sound"));
            Assert.Null(resources.GetObject("S_Odd", "NoSuchType"));
        }

        [Fact]
        public void UnknownStringIdShowsTheId()
        {
            LocalizationManager strings = LocalizationManager.Deserialize(WriteFile("Strings.xml",
                "<LocalizationManager><String ID=\"BuyButtonText\">Buy</String></LocalizationManager>"));

            Assert.Equal("Buy", strings.GetStringById("BuyButtonText"));
            // An ID without a string comes back as the ID itself.
            Assert.Equal("NoSuchString", strings.GetStringById("NoSuchString"));
        }

        [Fact]
        public void MissingTextureGivesErrorTexture()
        {
            m_device.Do(() =>
            {
                Config.Init(m_device.Game);

                Assert.NotNull(Config.ErrorTexture);
                // A missing texture yields the same error texture instance that Config holds.
                Assert.Same(Config.ErrorTexture, EngineHelper.SafeLoadTexture(m_device.Game, "Textures/NoSuchTexture.png"));
            });
        }
    }
}

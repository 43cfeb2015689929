using System;
using System.IO;
using EngineCore.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

namespace MonsterShooter.Tests
{
    /// <summary>
    /// The "Game" collection: its tests run one after another and share one graphics device.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<DeviceFixture>
    {
    }

    /// <summary>
    /// A small MonoGame game run for one frame, so that tests have a graphics device. Its content
    /// root is the built executable's Content folder (the placeholder shaders live there), so
    /// the executable is built first.
    /// </summary>
    public sealed class DeviceFixture : IDisposable
    {
        private class DeviceGame : Game
        {
            public DeviceGame()
            {
                new GraphicsDeviceManager(this);
                // tests/MonsterShooter.Tests/bin/<Configuration>/ -> 001_MonsterShooter/bin/<Configuration>/Content
                string output = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
                Content = new FolderContent(Services, Path.GetFullPath(Path.Combine(output, "..", "..", "..", "..",
                    "001_MonsterShooter", "bin", Path.GetFileName(output), "Content")));
            }
        }

        /// <summary>
        /// Reads assets from an absolute folder; MonoGame opens an absolute root's assets as given,
        /// so their backslashes are turned into slashes here.
        /// </summary>
        private class FolderContent : ContentManager
        {
            public FolderContent(IServiceProvider services, string root)
                : base(services, root)
            {
            }

            protected override Stream OpenStream(string assetName)
            {
                return File.OpenRead(Path.Combine(RootDirectory, assetName.Replace('\\', '/') + ".xnb"));
            }
        }

        public Game Game { get; } = new DeviceGame();

        public DeviceFixture()
        {
            Game.RunOneFrame();
        }

        public void Dispose()
        {
            // The fallbacks belong to this device; a later game makes its own.
            Config.ErrorTexture = null;
            Config.ErrorModel = null;
            Config.ErrorModelMaterial = null;
            Game.Dispose();
        }
    }
}

/*
 * Sets up the game window, graphics device, audio and screen manager, then loads player settings
 * from a storage device before showing the main menu. Initialize fixes a 1024x768 back buffer,
 * registers assemblies for XML design types and opens the storage device selector; the main menu
 * appears only once the selector's callback, SettingsLoaded, has run. That callback reads
 * Settings.xml or writes defaults to it, picks a high or low effect detail level, and applies full
 * screen and audio volumes. Static properties share state with other screens: the level type and
 * file read by the death screen, the settings path shown by the main menu, and the types turrets
 * use to deserialize their model.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XEngine.Framework;
using XEngine.Framework.Audio;
using XEngine.Framework.Core;
using XEngine.Framework.Design;
using XEngine.Framework.Graphics;
using XEngine.Framework.GameState;
using XEngine.Framework.Input;
using XEngine.Framework.Network;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using System.Reflection;
using XEngine.Framework.Content;

namespace Nonsentience
{
    public class NonsentienceGame : Game
    {
        static GraphicsDeviceManager graphics;
        static ScreenManager screenManager;
        /// <summary>
        /// Filled in Initialize from the registered assemblies and passed as extra types to
        /// XmlSerializer, so reading it earlier gives null.
        /// </summary>
        static Type[] serializableTypes;

        /// <summary>
        /// Both stay null until a level sets them; the death screen treats any type other than the
        /// two world screens as a test level.
        /// </summary>
        static string currentLevelFile = null;
        static Type currentLevelType = null;

        static string settingsFileLocation = "";

        public static GraphicsDeviceManager GraphicsDeviceManager
        {
            get { return graphics; }
        }

        public static ScreenManager ScreenManager
        {
            get { return screenManager; }
        }

        public static Type[] SerializableTypes
        {
            get { return serializableTypes; }
        }

        public static string CurrentLevelFile
        {
            get { return currentLevelFile; }
            set { currentLevelFile = value; }
        }

        public static Type CurrentLevelType
        {
            get { return currentLevelType; }
            set { currentLevelType = value; }
        }
        
        public static string EndingVideoTrigger
        { get { return "Content\\Scenes\\MonkeyBananaRaffle"; } }

        public static string SettingsFileLocation
        {
            get { return settingsFileLocation; }
        }

        public NonsentienceGame()
            : base()
        {
            graphics = new GraphicsDeviceManager(this);
            screenManager = new ScreenManager(this);
            Components.Add(screenManager);
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            IsMouseVisible = false;
            this.Window.AllowUserResizing = false;
            graphics.SynchronizeWithVerticalRetrace = true;
            graphics.PreferredBackBufferWidth = 1024;
            graphics.PreferredBackBufferHeight = 768;
            graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
            graphics.MinimumVertexShaderProfile = ShaderProfile.VS_2_0;
            graphics.MinimumPixelShaderProfile = ShaderProfile.PS_2_0;
            graphics.ApplyChanges();

            // base.Initialize runs after the graphics changes are applied, so components,
            // including the screen manager, see the configured device.
            base.Initialize();

            AudioManager.Initialize("Content\\Audio\\NSSounds.xgs",
                @"Content\Audio\Sound Bank.xsb", @"Content\Audio\Wave Bank.xwb");

            // Registering both this assembly and the engine assembly lets GetSerializableTypes
            // collect types from both for XML scene and model loading.
            DesignHelper.RegisterAssembly(Assembly.GetExecutingAssembly());
            DesignHelper.RegisterAssembly(Assembly.GetAssembly(typeof(ObjectX)));
            serializableTypes = DesignHelper.GetSerializableTypes();

            // The selector runs asynchronously, so Initialize returns before settings are known,
            // and only the black clear is drawn until SettingsLoaded adds the main menu.
            Guide.BeginShowStorageDeviceSelector(SettingsLoaded, null);
        }

        protected override void Draw(GameTime gameTime)
        {
            graphics.GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
        }

        void SettingsLoaded(IAsyncResult result)
        {
            // These defaults are used when no device is chosen or the settings file does not exist
            // yet.
            GameSettings settings = new GameSettings(true, true, 2.2f, 4f, 0.6f, 1.5f);
            System.Xml.Serialization.XmlSerializer serializer = new
                System.Xml.Serialization.XmlSerializer(typeof(GameSettings));
            StorageDevice device = Guide.EndShowStorageDeviceSelector(result);
            // Without a connected device, or with none chosen, the defaults are used and the
            // settings path stays empty.
            if (device != null && device.IsConnected)
            {
                StorageContainer container = device.OpenContainer("Nonsentience");
                settingsFileLocation = System.IO.Path.Combine(container.Path, "Settings.xml");
                if (System.IO.File.Exists(settingsFileLocation))
                {
                    System.IO.FileStream fileStream = System.IO.File.Open(settingsFileLocation,
                        System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read);

                    settings = (GameSettings)serializer.Deserialize(fileStream);
                    fileStream.Close();
                }
                else
                {
                    // A missing file is created holding the defaults, so the path shown in the
                    // options message points to a file the player can edit.
                    System.IO.FileStream fileStream = System.IO.File.Open(settingsFileLocation,
                        System.IO.FileMode.OpenOrCreate);
                    serializer.Serialize(fileStream, settings);
                    fileStream.Close();
                }

                container.Dispose();
            }

            // High detail and multisampling need shader model 3 for both pixel and vertex shaders
            // plus the high quality setting; failing any one selects low detail.
            if (graphics.GraphicsDevice.
                GraphicsDeviceCapabilities.PixelShaderVersion.Major >= 3 &&
                graphics.GraphicsDevice.GraphicsDeviceCapabilities.
                VertexShaderVersion.Major >= 3 && settings.IsHighQualityOn)
            {
                EffectManager.DetailLevel = EffectManager.
                DetailLevels.High;
                graphics.PreferMultiSampling = true;
            }
            else
            {
                EffectManager.DetailLevel = EffectManager.
                    DetailLevels.Low;
                graphics.PreferMultiSampling = false;
            }

            graphics.IsFullScreen = settings.IsFullScreenOn;

            // Applied again because the full screen and multisampling choices changed after the
            // first ApplyChanges in Initialize.
            graphics.ApplyChanges();

            AudioManager.SetCategoryVolume("Effects", settings.EffectsVolume);
            AudioManager.SetCategoryVolume("Dialog", settings.DialogVolume);
            AudioManager.SetCategoryVolume("Music", settings.MusicVolume);
            AudioManager.SetCategoryVolume("Voices", settings.VoicesVolume);
            
            screenManager.AddScreen(new MainMenuScreen());
        }
    }
}

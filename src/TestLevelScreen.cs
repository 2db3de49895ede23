/*
 * Builds a fixed test level in code on top of the data-world screen, so it keeps the swap ability
 * and its ripple. The constructor places a player start marker, collision geometry, two lights, a
 * swappable sphere, a terminal, lasers, a door, three enemy types and a tutorial zone. Plain
 * objects are added with Scene.AddObject under fixed names. The characters call their own
 * AddToScene instead, so each can choose its scene name and register companion objects. Screen
 * transitions are set to zero length, so it appears and leaves at once.
 */
using System;
using XEngine.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Nonsentience
{
    public class TestLevelScreen : DataWorldLevelScreen
    {
        #region Private Fields

        private ObjectX playerCharacterPosition = new ObjectX();
        private DirectionalLight light = new DirectionalLight();
        private DirectionalLight backLight = new DirectionalLight();
        private CollisionModel level = new CollisionModel("Models\\levelGeometry1");
        private SwapableModel swapSphere = new SwapableModel("Models\\Sphere");
        private Terminal terminal1 = new Terminal();
        private LaserArray lasers = new LaserArray();
        private TourettesTurret turret = new TourettesTurret();
        private Door door = new Door();
        private OCDBot ocdBot = new OCDBot();
        private OCDBots ocdBots = new OCDBots();
        private TutorialZone zone = new TutorialZone();

        #endregion

        #region Constructors

        public TestLevelScreen(Game game)
            : base(game)
        {
            // The start marker sits one unit above the origin under the name
            // "playerCharacterPosition".
            playerCharacterPosition.Position = new Vector3(0, 1, 0);
            Scene.AddObject("playerCharacterPosition", null, playerCharacterPosition);

            TransitionOnTime = TimeSpan.FromSeconds(0);
            TransitionOffTime = TimeSpan.FromSeconds(0);

            Scene.AddObject("level", null, level);

            light.Orientation = new Vector3(MathHelper.Pi / 2, 0, 0);
            Scene.AddObject("primaryLight", null, light);

            backLight.Orientation = new Vector3(-0.3f, 0.2f, 0);
            backLight.Intensity = 0.3f;
            Scene.AddObject("backLight", null, backLight);

            swapSphere.Position = new Vector3(2.5f, 0.5f, -3.5f);
            // Dividing Vector3.One by 2 gives a uniform half-size sphere, which the swap ability
            // can target as a SwapableModel.
            swapSphere.Scale = Vector3.One / 2;
            Scene.AddObject("swapSphere", null, swapSphere);

            terminal1.Position = new Vector3(0, 0, 3);
            terminal1.OrientationY = MathHelper.Pi;
            // The terminal offers opening the door, toggling the lasers, switching to the real
            // world and a log screen, but not switching to the data world, since this screen
            // already derives from DataWorldLevelScreen.
            terminal1.OpenDoorOption = true;
            terminal1.ToggleLasersOption = true;
            terminal1.SwitchToDataWorldOption = false;
            terminal1.SwitchToRealWorldOption = true;
            terminal1.DataWorldFile = @"Content\Scenes\level1Data.xml";
            terminal1.RealWorldFile = @"Content\Scenes\level1Real.xml";
            terminal1.OpenDoorToData = false;
            terminal1.OpenDoorFile = @"Content\Scenes\level1Real.xml";
            terminal1.ShowLogOption = true;
            terminal1.LogScreenFile = @"Textures\LogScreens\Intro";
            Scene.AddObject("terminal1", null, terminal1);

            lasers.Position = new Vector3(0, -0.1f, -5);
            lasers.OrientationY = MathHelper.Pi;
            Scene.AddObject("lasers", null, lasers);

            door.Position = new Vector3(0, 0, -2.5f);
            door.Mode = Door.DoorMode.Proxy;
            Scene.AddObject("door", null, door);

            turret.Position = new Vector3(10, 0, 5);
            // Passing true lets each character add itself along with any companions; OCDBots, for
            // instance, names itself "ocdBots" plus its instance count.
            turret.AddToScene(Scene, true);

            ocdBot.Position = new Vector3(10, 0, -5);
            ocdBot.AddToScene(Scene, true);

            ocdBots.Position = new Vector3(12, 0, -5);
            ocdBots.AddToScene(Scene, true);

            zone.Size = new Vector3(5, 2.5f, 5);
            // A Y of half the zone's height, 2.5 / 2 = 1.25, would put its bottom at y = 0 if
            // Position marks the centre.
            zone.Position = new Vector3(10, zone.SizeY / 2, 0);
            zone.SoundName = "ItemSwapTutorial";
            Scene.AddObject("tutorialZone", null, zone);
        }

        #endregion
    }
}

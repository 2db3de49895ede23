/*
 * Plays a named sound once when the player or the player's hand enters a box placed in a level. On
 * its first in-game update the zone registers both objects with its box tests and hooks its enter
 * handler. After the sound has played, each later update unregisters them again. Outside the game
 * nothing is registered.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using XEngine.Framework;
using XEngine.Framework.Design;
using XEngine.Framework.Graphics;
using XEngine.Framework.Graphics.BoundingVolume;
using XEngine.Framework.Audio;

using System.Xml.Serialization;
using System.ComponentModel;

namespace Nonsentience
{
    [XmlSerializable]
    public class TutorialZone : Box
    {
        private string soundName;
        private bool hasPlayed;
        private bool isTestObjectSet = false;

        // whether the model is running in the game screen or not, or some other test screen
        private bool isInGame = true;

        [Description("Name of the sound that will be triggered by this zone.")]
        [DisplayName("Sound Name")]
        [Category("Tutorial Zone")]
        public string SoundName
        {
            get { return soundName; }
            set { soundName = value; }
        }

        /// <summary>
        /// Creates a new TutorialZone that is copy of the TutorialZone passed in.
        /// </summary>
        /// <param name="zone">TutorialZone to copy from</param>
        public TutorialZone(TutorialZone zone)
            : base(zone)
        {
            soundName = zone.soundName;
            hasPlayed = zone.hasPlayed;
            isInGame = zone.isInGame;
        }

        public TutorialZone()
            : base()
        {
            // A zone reacts only when a screen manager exists at construction; copies keep the
            // source's flag and played state.
            isInGame = NonsentienceGame.ScreenManager != null;
        }

        public override void Update(GameTime gameTime, GraphicsDevice device)
        {
            base.Update(gameTime, device);
            if (isInGame)
            {
                if (!isTestObjectSet)
                {
                    // Registration runs once, with whatever the scene returns for these names on
                    // the first in-game update.
                    RegisterTestObject(ParentScene.GetObject(PlayerCharacter.SceneName));
                    RegisterTestObject(ParentScene.GetObject(PlayerCharacterHand.SceneName));
                    ObjectEnter += new IntersectionEventHandler(TutorialZone_ObjectEnter);
                    isTestObjectSet = true;
                }
                else if(hasPlayed)
                {
                    UnregisterTestObject(ParentScene.GetObject(PlayerCharacter.SceneName));
                    UnregisterTestObject(ParentScene.GetObject(PlayerCharacterHand.SceneName));
                }
            }
        }

        void TutorialZone_ObjectEnter(object sender, IntersectionEventArgs e)
        {
            if (!hasPlayed)
            {
                // A zone with no sound name never marks itself played, so it stays registered and
                // keeps receiving entries.
                if (soundName != null)
                {
                    AudioManager.PlayCue(soundName);
                    hasPlayed = true;
                }
            }
        }
    }
}

/*
 * A level with no ability: it passes every constructor through unchanged, starts its music cue
 * after the base content loads, and reports a blank ability name.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using XEngine.Framework.Content;
using XEngine.Framework.UI;
using XEngine.Framework.Graphics;
using XEngine.Framework.GameState;
using XEngine.Framework.Graphics.CameraX;
using XEngine.Framework.Geometry;
using XEngine.Framework.Graphics.Lighting;
using XEngine.Framework.Graphics.RenderPasses;
using XEngine.Framework.Graphics.Shaders;
using XEngine.Framework.Audio;
using XEngine.Framework.Diagnostics.Profiling;

namespace Nonsentience
{
    public class RealWorldLevelScreen : LevelScreen
    {
        public RealWorldLevelScreen(Game game, string filename)
            : base(game, filename)
        {
        }

        public RealWorldLevelScreen(Game game, string filename, Vector3 startPosition)
            : base(game, filename, startPosition)
        {
        }

        public RealWorldLevelScreen(Game game)
            : base(game)
        {
        }

        public override void LoadContent()
        {
            base.LoadContent();
            // Assigning through BackgroundMusic lets the base UnloadContent stop and dispose of
            // the cue.
            BackgroundMusic = AudioManager.PlayCue("RealWorldMusic");
        }

        public override string GetAbilityName()
        {
            return " ";
        }

        /// <summary>
        /// Returning false hides the ability prompt in Draw and blocks ability input in
        /// HandleInput, so PerformAbility is never reached from there.
        /// </summary>
        public override bool CanPerformAbility()
        {
            return false;
        }

        public override void PerformAbility()
        {
        }
    }
}

// Stand-in for the Xclna.Xna.Animation library: an animation clip (a name and a duration) and the
// controller that plays it as a game component. While Enabled, a controller advances by game time
// times SpeedFactor; a looping one wraps, a non-looping one stops at Duration and raises
// AnimationEnded once. No skeleton is posed.
using System;
using Microsoft.Xna.Framework;

namespace Xclna.Xna.Animation
{
    public class AnimationClip
    {
        public string Name { get; set; }

        /// <summary>
        /// In seconds.
        /// </summary>
        public double Duration { get; set; }
    }

    public class AnimationController : GameComponent
    {
        long elapsedTime;
        bool hasEnded;

        public AnimationController(Game game, AnimationClip animationSource) : base(game)
        {
            AnimationSource = animationSource;
            SpeedFactor = 1;
            IsLooping = true;
            game.Components.Add(this);
        }

        public event EventHandler AnimationEnded;

        public AnimationClip AnimationSource { get; private set; }
        public double SpeedFactor { get; set; }
        public bool IsLooping { get; set; }

        /// <summary>
        /// In ticks.
        /// </summary>
        public long Duration { get { return TimeSpan.FromSeconds(AnimationSource.Duration).Ticks; } }

        /// <summary>
        /// In ticks; moving it back before the end lets AnimationEnded be raised again.
        /// </summary>
        public long ElapsedTime
        {
            get { return elapsedTime; }
            set
            {
                elapsedTime = value;
                if (value < Duration)
                    hasEnded = false;
            }
        }

        public override void Update(GameTime gameTime)
        {
            long time = elapsedTime + (long)(gameTime.ElapsedGameTime.Ticks * SpeedFactor);
            if (time < Duration)
                elapsedTime = time;
            else if (IsLooping)
                elapsedTime = Duration == 0 ? 0 : time % Duration;
            else
            {
                elapsedTime = Duration;
                if (!hasEnded)
                {
                    hasEnded = true;
                    if (AnimationEnded != null)
                        AnimationEnded(this, EventArgs.Empty);
                }
            }
        }
    }
}

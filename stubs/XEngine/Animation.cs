// Stand-in for the engine's property animation: it sets a property of its target from keyframes
// (times in milliseconds), interpolating floats linearly, and stops playing at its length unless it
// loops.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace XEngine.Framework.Graphics
{
    public class Keyframe<T>
    {
        public Keyframe(float time, T value)
        {
            Time = time;
            Value = value;
        }

        public float Time { get; private set; }
        public T Value { get; private set; }
    }

    public class Animation<T>
    {
        readonly TimeSpan length;
        readonly Dictionary<string, List<Keyframe<float>>> properties = new Dictionary<string, List<Keyframe<float>>>();
        TimeSpan elapsed;
        bool isLooping;

        public Animation(TimeSpan length)
        {
            this.length = length;
        }

        public bool IsPlaying { get; private set; }

        public void StartAnimatingProperty(string propertyName)
        {
            properties[propertyName] = new List<Keyframe<float>>();
        }

        public void AddKeyFrame<V>(string propertyName, Keyframe<V> keyframe)
        {
            properties[propertyName].Add(new Keyframe<float>(keyframe.Time, Convert.ToSingle(keyframe.Value)));
            properties[propertyName].Sort((a, b) => a.Time.CompareTo(b.Time));
        }

        public void Play(bool loop)
        {
            isLooping = loop;
            elapsed = TimeSpan.Zero;
            IsPlaying = true;
        }

        /// <summary>
        /// Advances by the game time and sets each animated property of the target.
        /// </summary>
        public void Apply(T target, GameTime gameTime)
        {
            elapsed += gameTime.ElapsedGameTime;
            if (elapsed >= length)
            {
                if (isLooping)
                    elapsed = TimeSpan.FromTicks(elapsed.Ticks % length.Ticks);
                else
                {
                    elapsed = length;
                    IsPlaying = false;
                }
            }
            float time = (float)elapsed.TotalMilliseconds;
            foreach (KeyValuePair<string, List<Keyframe<float>>> property in properties)
            {
                List<Keyframe<float>> keys = property.Value;
                int next = keys.FindIndex(k => k.Time > time);
                float value;
                if (next < 0)
                    value = keys[keys.Count - 1].Value;
                else if (next == 0)
                    value = keys[0].Value;
                else
                    value = MathHelper.Lerp(keys[next - 1].Value, keys[next].Value,
                        (time - keys[next - 1].Time) / (keys[next].Time - keys[next - 1].Time));
                typeof(T).GetProperty(property.Key).SetValue(target, value, null);
            }
        }
    }
}

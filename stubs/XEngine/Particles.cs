// Stand-in for the engine's particle systems: a hose emits at its rate along its orientation (its
// +Z axis), spread by its focus; particles move under the forces and die after their lifespan.
// Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XEngine.Framework.Graphics;

namespace XEngine.Framework.Graphics.ParticleSystems
{
    public class Particle
    {
        public Vector3 Position;
        public Vector3 LastPosition;
        public Vector3 Velocity;
        public float Age;
    }

    public class ConstantForce
    {
        public ConstantForce(Vector3 force)
        {
            Force = force;
        }

        public Vector3 Force { get; private set; }
    }

    public abstract class ParticleSystem : ObjectX
    {
        public enum BlendingTechniques { Alpha }

        protected ParticleSystem(string textureName)
        {
            TextureName = textureName;
            Particles = new LinkedList<Particle>();
            Forces = new List<ConstantForce>();
        }

        public string TextureName { get; set; }
        public float Lifespan { get; set; }
        public float StartingSize { get; set; }
        public float EndingSize { get; set; }
        public Color StartingColor { get; set; }
        public Color EndingColor { get; set; }
        public BlendingTechniques BlendingTechnique { get; set; }
        [XmlIgnore] public LinkedList<Particle> Particles { get; private set; }
        [XmlIgnore] public List<ConstantForce> Forces { get; private set; }

        public override void Update(GameTime gameTime, GraphicsDevice device)
        {
            base.Update(gameTime, device);
            float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            LinkedListNode<Particle> next;
            for (LinkedListNode<Particle> node = Particles.First; node != null; node = next)
            {
                next = node.Next;
                Particle particle = node.Value;
                particle.Age += seconds;
                if (particle.Age > Lifespan)
                {
                    Particles.Remove(node);
                    continue;
                }
                foreach (ConstantForce force in Forces)
                    particle.Velocity += force.Force * seconds;
                particle.LastPosition = particle.Position;
                particle.Position += particle.Velocity * seconds;
            }
        }
    }

    public class HoseParticleSystem : ParticleSystem
    {
        readonly Random spread = new Random(0);
        float toEmit;

        public HoseParticleSystem(string textureName) : base(textureName) { }

        public float Focus { get; set; }
        public float Speed { get; set; }
        public float EmittionRate { get; set; }

        public override void Update(GameTime gameTime, GraphicsDevice device)
        {
            base.Update(gameTime, device);
            toEmit += EmittionRate * (float)gameTime.ElapsedGameTime.TotalSeconds;
            Matrix transformation = Transformation;
            Vector3 direction = Vector3.Normalize(Vector3.TransformNormal(Vector3.Backward, transformation));
            for (; toEmit >= 1; toEmit--)
            {
                Vector3 aim = Vector3.Normalize(direction + Focus * new Vector3(
                    (float)spread.NextDouble() * 2 - 1, (float)spread.NextDouble() * 2 - 1, (float)spread.NextDouble() * 2 - 1));
                Particles.AddLast(new Particle
                {
                    Position = transformation.Translation,
                    LastPosition = transformation.Translation,
                    Velocity = aim * Speed,
                });
            }
        }
    }
}

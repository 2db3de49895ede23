/*
 * Drives a turret's fire as a hose of particles that fall under a constant downward force, bounce
 * weakly off scene collision meshes, and can be counted and consumed when they reach a target.
 * IsFiring switches the emission rate between 30 and zero, and ParticleScale resizes particles at
 * both ends of their life. Each update moves particles through the base system first, then clamps
 * any that crossed a collider belonging to a different parent object. GetTargetHitCount removes
 * each particle whose last step crossed the target's bounding box, so a particle is counted at
 * most once.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XEngine.Framework.Design;
using XEngine.Framework.Graphics;
using XEngine.Framework.Graphics.BoundingVolume;
using XEngine.Framework.Graphics.ParticleSystems;

namespace Nonsentience
{
    [XmlSerializable]
    public class TurretParticleSystem : HoseParticleSystem
    {
        private const float focus = .05f;
        private const float speed = 30f;
        private const float lifespan = 2f;
        private const float emittionRate = 30f;
        private const float particleSize = 1f;
        private const float gravity = -5f;
        private const float particleBounce = .1f;
        private float particleScale = 1f;
        private bool isFiring;

        [Browsable(false)]
        [XmlIgnore]
        public bool IsFiring
        {
            get { return isFiring; }
            set
            {
                isFiring = value;
                // Firing only changes the emission rate; particles already emitted are not removed
                // here.
                EmittionRate = value ? emittionRate : 0f;
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public float ParticleScale
        {
            get { return particleScale; }
            set
            {
                particleScale = value;
                // Start and end sizes stay equal, so particles do not grow or shrink; a scale of 2
                // makes both sizes 2.
                StartingSize = particleSize * value;
                EndingSize = particleSize * value;
            }
        }

        public TurretParticleSystem()
            : base(@"Textures\TourettesTurret\Turret Fire")
        {
            Orientation = Vector3.Zero;
            Focus = focus;
            Speed = speed;
            Lifespan = lifespan;
            
            StartingSize = particleSize;
            EndingSize = particleSize;
            BlendingTechnique = ParticleSystem.BlendingTechniques.Alpha;
            StartingColor = new Color(255, 255, 255, 200);
            EndingColor = new Color(255, 255, 255, 0);

            Forces.Add(new ConstantForce(new Vector3(0, gravity, 0)));
        }

        public override void Update(GameTime gameTime, GraphicsDevice device)
        {
            base.Update(gameTime, device);

            Vector3 intersectionPosition = Vector3.Zero, intersectionNormal = Vector3.Zero;
            BoxCollider.CollisionMesh mesh;
            foreach (Particle particle in Particles)
            {
                foreach (CollisionModel collider in ParentScene.CollisionModels)
                {
                    // Colliders sharing this system's parent object are skipped, so the turret's
                    // own model does not stop its fire.
                    if (collider.ParentObjectName != ParentObjectName)
                    {
                        mesh = collider.CollisionMesh;

                        Vector3 particlePosition0 = Vector3.Transform(particle.LastPosition,
                            collider.InverseTransformation);
                        Vector3 particlePosition1 = Vector3.Transform(particle.Position,
                            collider.InverseTransformation);

                        // The particle's last step, in the collider's local space, is tested
                        // against the mesh with the unscaled particle size; on a hit, the point
                        // and normal are taken back to world space.
                        if (mesh.PointMove(particlePosition0, particlePosition1, particleSize, 0f, 3U,
                            ref intersectionPosition, ref intersectionNormal))
                        {
                            intersectionPosition = Vector3.Transform(intersectionPosition,
                                collider.Transformation);
                            intersectionNormal = Vector3.TransformNormal(intersectionNormal,
                                collider.Transformation);

                            particle.Position = intersectionPosition;
                            // The reflected velocity keeps 10 percent of its speed, so a particle
                            // hitting a wall at 30 comes off at 3.
                            particle.Velocity = particleBounce * Vector3.Reflect(particle.Velocity,
                                intersectionNormal);
                        }
                    }
                }
            }
        }

        public int GetTargetHitCount(ObjectX targetObject)
        {
            int count = 0;

            LinkedListNode<Particle> next;
            for (LinkedListNode<Particle> node = Particles.First; node != null; node = next)
            {
                // Next is saved before a possible removal, so the walk continues past a removed
                // node.
                next = node.Next;
                Particle particle = node.Value;

                Vector3 rayDirection = particle.Position - particle.LastPosition;
                Ray ray = new Ray(particle.LastPosition, rayDirection);
                float? length = ray.Intersects(targetObject.BoundingBox);
                // The ray starts at the last position and points along this frame's step; the
                // particle counts as a hit only when the reported intersection is below the step's
                // length.
                if (length.HasValue && length < rayDirection.Length())
                {
                    count++;
                    Particles.Remove(node);
                }
            }

            return count;
        }
    }
}

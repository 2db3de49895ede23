/*
 * Adds simple falling to a targetable model. While gravity is on, each in-game update lowers
 * vertical velocity by 0.1 before the base update moves the model, and gravity switches itself off
 * once an update moves the model no more than 0.001. Turning gravity on also enables collisions,
 * and turning it off disables them and zeroes vertical velocity.
 */
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using XEngine.Framework;
using XEngine.Framework.Graphics;
using System.ComponentModel;
using XEngine.Framework.Design;

namespace Nonsentience
{
    [XmlSerializable]
    public class SwapableModel : TargetableModel
    {
        private const float gravity = -.1f;
        private const float epsilon = .001f;

        private bool isGravityOn;

        [Browsable(false)]
        [XmlIgnore]
        public bool IsGravityOn
        {
            get { return isGravityOn; }
            set 
            {
                isGravityOn = value;
                IsCollisionEnabled = value;
                if (!value) VelocityY = 0f;
            }
        }

        public SwapableModel()
            : base()
        {
        }

        public SwapableModel(string modelName)
            : base(modelName)
        {
        }

        public SwapableModel(SwapableModel model)
            : base(model)
        {
        }

        public override void Update(GameTime gameTime, GraphicsDevice device)
        {
            if (!IsInGame)
            { 
                base.Update(gameTime, device);
                return;
            }

            Vector3 position0 = Position;

            if (isGravityOn) VelocityY += gravity;

            base.Update(gameTime, device);

            // Comparing against the position saved before the base update detects a model that has
            // stopped; going through the property rather than the field also disables collisions
            // and clears vertical velocity.
            if (isGravityOn && Vector3.Distance(position0, Position) <= epsilon) IsGravityOn = false;
        }

        protected override void RespondToCollision(Vector3 collisionPosition, Vector3 collisionNormal)
        {
            base.RespondToCollision(collisionPosition, collisionNormal);
            VelocityY = 0f;
        }
    }
}

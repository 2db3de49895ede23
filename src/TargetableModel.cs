/*
 * Base for scene models the player can aim at and act on. It decides whether a model is within
 * targeting range and unobstructed from the camera, and whether the camera is within hearing
 * distance. It also supplies do-nothing action hooks that subclasses override. Whether the model
 * runs in the game is captured once at construction from the game's screen manager, and copies
 * take the source's flag rather than checking again.
 */
using System;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using XEngine.Framework;
using XEngine.Framework.Design;
using XEngine.Framework.Graphics;
using System.ComponentModel;

namespace Nonsentience
{
    [XmlSerializable]
    public class TargetableModel : CollisionModel
    {
        /// <summary>
        /// Targeting range in world units, measured from the model's absolute position to the
        /// player's position.
        /// </summary>
        private const float targetRange = 15f;

        private string overlayName = "Object";
        private bool isInGame;
        private float soundRange = 10f;

        [Browsable(false)]
        [XmlIgnore]
        protected bool IsInGame
        {
            get { return isInGame; }
        }

        [Category("Targetable Model")]
        [Description("Name that will appear in the overlay when targeting the model")]
        [DisplayName("Overlay Name")]
        public string OverlayName
        {
            get { return overlayName; }
            set { overlayName = value; }
        }
        
        [Browsable(false)]
        [XmlIgnore]
        protected float SoundRange
        {
            get { return soundRange; }
            set { soundRange = value; }
        }

        public TargetableModel()
        {
            isInGame = NonsentienceGame.ScreenManager != null;
        }
        
        public TargetableModel(string modelName)
            : base(modelName)
        {
            isInGame = NonsentienceGame.ScreenManager != null;
        }

        public TargetableModel(TargetableModel model)
            : base(model)
        {
            isInGame = model.isInGame;
        }

        public bool IsTargetable(PlayerCharacter player, bool testVisibility)
        {
            // A model 16 units away fails here without any visibility test.
            if (Vector3.Distance(AbsolutePosition, player.Position) > targetRange) return false;
 
            if (testVisibility)
            {
                Camera camera = player.ParentScene.Camera;

                foreach (CollisionModel collider in player.ParentScene.CollisionModels)
                {
                    if (collider != this)
                    {
                        // Camera and target are brought into each collider's local space so its
                        // collision mesh can test the segment between them; any hit on a model
                        // other than this one blocks targeting.
                        Vector3 cameraPosition = Vector3.Transform(camera.Position, collider.InverseTransformation);
                        Vector3 absolutePosition = Vector3.Transform(AbsolutePosition, collider.InverseTransformation);

                        float intersectionLength = 0f;
                        Vector3 intersectionPosition = Vector3.Zero, intersectionNormal = Vector3.Zero;

                        if (collider.CollisionMesh.PointIntersect(cameraPosition, absolutePosition, ref intersectionLength,
                            ref intersectionPosition, ref intersectionNormal))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        public bool IsInSoundRange()
        {
            // Hearing is measured from the scene camera to Position, with soundRange defaulting to
            // 10 units; exactly 10 units still counts as in range.
            return Vector3.Distance(ParentScene.Camera.Position, Position) <= soundRange;
        }

        public virtual string GetActionName()
        {
            return " ";
        }

        public virtual bool CanPerformAction(PlayerCharacter player)
        {
            return false;
        }

        public virtual void PerformAction(PlayerCharacter player)
        { }
    }
}

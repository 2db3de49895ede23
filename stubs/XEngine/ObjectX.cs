// Stand-in for the engine's scene graph: ObjectX, the base of every object in a level, and Scene,
// the objects by name. Objects may have a parent, whose transformation they follow; velocity is in
// units per second; an object with IsAutoTargetingEnabled turns to face the object named by
// TargetName; a collision-enabled object's update, right after it moves, pushes it out of the
// boxes of the collision models. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XEngine.Framework.Design;
using XEngine.Framework.Graphics.RenderPasses;

namespace XEngine.Framework.Graphics
{
    [XmlSerializable]
    public class ObjectX
    {
        Vector3 position;
        Vector3 velocity;
        Vector3 orientation;
        Vector3 scale = Vector3.One;

        public ObjectX()
        {
            IsVisible = true;
        }

        public ObjectX(ObjectX objectX)
        {
            position = objectX.position;
            orientation = objectX.orientation;
            scale = objectX.scale;
            TargetName = objectX.TargetName;
            IsAutoTargetingEnabled = objectX.IsAutoTargetingEnabled;
            IsCollisionEnabled = objectX.IsCollisionEnabled;
            IsVisible = objectX.IsVisible;
            DefaultBoundingBox = objectX.DefaultBoundingBox;
        }

        public string Name { get; set; }
        public string ParentObjectName { get; set; }
        public string TargetName { get; set; }
        public bool IsAutoTargetingEnabled { get; set; }
        public bool IsCollisionEnabled { get; set; }
        public bool IsVisible { get; set; }

        [XmlIgnore]
        public Scene ParentScene { get; internal set; }

        /// <summary>
        /// Position relative to the parent (the world when there is none).
        /// </summary>
        public Vector3 Position { get { return position; } set { position = value; } }
        [XmlIgnore] public float PositionX { get { return position.X; } set { position.X = value; } }
        [XmlIgnore] public float PositionY { get { return position.Y; } set { position.Y = value; } }
        [XmlIgnore] public float PositionZ { get { return position.Z; } set { position.Z = value; } }

        [XmlIgnore] public Vector3 Velocity { get { return velocity; } set { velocity = value; } }
        [XmlIgnore] public float VelocityX { get { return velocity.X; } set { velocity.X = value; } }
        [XmlIgnore] public float VelocityY { get { return velocity.Y; } set { velocity.Y = value; } }
        [XmlIgnore] public float VelocityZ { get { return velocity.Z; } set { velocity.Z = value; } }

        /// <summary>
        /// Pitch (X), yaw (Y) and roll (Z) in radians; at zero yaw the object faces +Z.
        /// </summary>
        public Vector3 Orientation { get { return orientation; } set { orientation = value; } }
        [XmlIgnore] public float OrientationY { get { return orientation.Y; } set { orientation.Y = value; } }

        public Vector3 Scale { get { return scale; } set { scale = value; } }
        [XmlIgnore] public float ScaleX { get { return scale.X; } }

        /// <summary>
        /// The box in model space; the world BoundingBox is this box through Transformation.
        /// </summary>
        public BoundingBox DefaultBoundingBox { get; set; }

        [XmlIgnore]
        public BoundingBox BoundingBox
        {
            get
            {
                Matrix transformation = Transformation;
                Vector3[] corners = DefaultBoundingBox.GetCorners();
                for (int i = 0; i < corners.Length; i++)
                    corners[i] = Vector3.Transform(corners[i], transformation);
                return BoundingBox.CreateFromPoints(corners);
            }
        }

        /// <summary>
        /// The full extent of the world box; setting it centres the model box on the origin.
        /// </summary>
        [XmlIgnore]
        public Vector3 Size
        {
            get { BoundingBox box = BoundingBox; return box.Max - box.Min; }
            set { DefaultBoundingBox = new BoundingBox(-value / 2, value / 2); }
        }
        [XmlIgnore] public float SizeY { get { return Size.Y; } }

        /// <summary>
        /// Scale, then rotation, then translation, then the parent's transformation. It is worked
        /// out on each read.
        /// </summary>
        [XmlIgnore]
        public Matrix Transformation
        {
            get
            {
                Matrix local = Matrix.CreateScale(scale) *
                    Matrix.CreateFromYawPitchRoll(orientation.Y, orientation.X, orientation.Z) *
                    Matrix.CreateTranslation(position);
                ObjectX parent = Parent;
                return parent == null ? local : local * parent.Transformation;
            }
        }

        [XmlIgnore] public Matrix InverseTransformation { get { return Matrix.Invert(Transformation); } }
        [XmlIgnore] public Vector3 AbsolutePosition { get { return Transformation.Translation; } }

        /// <summary>
        /// Where the object named by TargetName stands, or this object's own place without one.
        /// </summary>
        [XmlIgnore]
        public Vector3 TargetPosition
        {
            get { ObjectX target = Find(TargetName); return target == null ? AbsolutePosition : target.AbsolutePosition; }
        }

        ObjectX Parent { get { return Find(ParentObjectName); } }

        ObjectX Find(string name)
        {
            return name == null || ParentScene == null ? null : ParentScene.GetObject(name);
        }

        /// <summary>
        /// Transformation is worked out on each read, so there is nothing to refresh.
        /// </summary>
        public void SetTransformationMatrix() { }

        public virtual void LoadContent(GraphicsDevice device, ContentManager content) { }
        public virtual void UnloadContent() { }

        public virtual void Update(GameTime gameTime, GraphicsDevice device)
        {
            position += velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (IsCollisionEnabled && ParentScene != null)
                ParentScene.PushOut(this);
            ObjectX target = Find(TargetName);
            if (IsAutoTargetingEnabled && target != null)
            {
                Vector3 direction = target.AbsolutePosition - AbsolutePosition;
                if (direction.X != 0 || direction.Z != 0)
                    orientation.Y = (float)Math.Atan2(direction.X, direction.Z);
            }
        }

        /// <summary>
        /// Called after this object was pushed out of a collision model's box.
        /// </summary>
        protected internal virtual void RespondToCollision(Vector3 collisionPosition, Vector3 collisionNormal) { }
    }

    public class Scene
    {
        readonly List<ObjectX> objects = new List<ObjectX>();
        readonly Dictionary<string, ObjectX> objectsByName = new Dictionary<string, ObjectX>();
        GraphicsDevice device;
        ContentManager content;

        public Scene()
        {
            RenderPasses = new List<RenderPass> { new SceneRenderPass() };
        }

        /// <summary>
        /// The objects as a level file holds them.
        /// </summary>
        [XmlArray("Objects")]
        public ObjectX[] ObjectList
        {
            get { return objects.ToArray(); }
            set { foreach (ObjectX objectX in value) AddObject(objectX.Name, objectX.ParentObjectName, objectX); }
        }

        /// <summary>
        /// A snapshot, so objects can be added while it is walked.
        /// </summary>
        [XmlIgnore] public ObjectX[] Objects { get { return objects.ToArray(); } }
        [XmlIgnore] public string CameraName { get; set; }
        [XmlIgnore] public Camera Camera { get { return GetObject(CameraName ?? "") as Camera; } }
        [XmlIgnore] public List<RenderPass> RenderPasses { get; private set; }
        [XmlIgnore] public string ShadowLightName { get; set; }
        [XmlIgnore] public bool IsSoftShadowEnabled { get; set; }

        /// <summary>
        /// The collision models that are used in collisions.
        /// </summary>
        [XmlIgnore]
        public CollisionModel[] CollisionModels
        {
            get
            {
                return objects.FindAll(o => o is CollisionModel && ((CollisionModel)o).IsUsedInCollisions)
                    .ConvertAll(o => (CollisionModel)o).ToArray();
            }
        }

        /// <summary>
        /// Adds the object under the name; once the scene is loaded, its content is loaded at once.
        /// </summary>
        public void AddObject(string name, string parentName, ObjectX objectX)
        {
            objectX.Name = name;
            objectX.ParentObjectName = parentName;
            objectX.ParentScene = this;
            RemoveObject(name);
            objects.Add(objectX);
            objectsByName[name] = objectX;
            if (content != null)
                objectX.LoadContent(device, content);
        }

        public ObjectX GetObject(string name)
        {
            ObjectX objectX;
            objectsByName.TryGetValue(name, out objectX);
            return objectX;
        }

        public bool ContainsObject(string name)
        {
            return objectsByName.ContainsKey(name);
        }

        public void RemoveObject(string name)
        {
            ObjectX objectX = GetObject(name);
            if (objectX != null)
            {
                objects.Remove(objectX);
                objectsByName.Remove(name);
            }
        }

        public void LoadContent(GraphicsDevice device, ContentManager content)
        {
            this.device = device;
            foreach (ObjectX objectX in Objects)
                objectX.LoadContent(device, content);
            this.content = content;
        }

        public void UnloadContent()
        {
            foreach (ObjectX objectX in Objects)
                objectX.UnloadContent();
            content = null;
        }

        public void Update(GameTime gameTime, GraphicsDevice device)
        {
            foreach (ObjectX objectX in Objects)
                if (objects.Contains(objectX))
                    objectX.Update(gameTime, device);
        }

        /// <summary>
        /// Pushes the object out of the box of each collision model other than itself and its own
        /// children.
        /// </summary>
        internal void PushOut(ObjectX objectX)
        {
            foreach (CollisionModel collider in CollisionModels)
                if (collider != objectX && collider.ParentObjectName != objectX.Name)
                    PushOut(objectX, collider.BoundingBox);
        }

        /// <summary>
        /// Moves the object out of the box along the axis of least overlap and tells it the contact
        /// point and the surface normal.
        /// </summary>
        static void PushOut(ObjectX objectX, BoundingBox box)
        {
            BoundingBox own = objectX.BoundingBox;
            if (!(own.Min.X < box.Max.X && own.Max.X > box.Min.X && own.Min.Y < box.Max.Y &&
                own.Max.Y > box.Min.Y && own.Min.Z < box.Max.Z && own.Max.Z > box.Min.Z))
                return;
            float[] depths =
            {
                box.Max.X - own.Min.X, own.Max.X - box.Min.X,
                box.Max.Y - own.Min.Y, own.Max.Y - box.Min.Y,
                box.Max.Z - own.Min.Z, own.Max.Z - box.Min.Z,
            };
            Vector3[] normals = { Vector3.Right, Vector3.Left, Vector3.Up, Vector3.Down, Vector3.Backward, Vector3.Forward };
            int least = 0;
            for (int i = 1; i < depths.Length; i++)
                if (depths[i] < depths[least])
                    least = i;
            objectX.Position += normals[least] * depths[least];
            Vector3 contact = objectX.AbsolutePosition;
            float[] faces = { box.Max.X, box.Min.X, box.Max.Y, box.Min.Y, box.Max.Z, box.Min.Z };
            if (least < 2) contact.X = faces[least];
            else if (least < 4) contact.Y = faces[least];
            else contact.Z = faces[least];
            objectX.RespondToCollision(contact, normals[least]);
        }
    }
}

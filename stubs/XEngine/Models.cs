// Stand-in for the engine's models. A model's content is an XML file in the same serialized form
// as the game's model descriptors (see Content/Models): its mesh names, its bounding box and, for a
// skinned model, its bone names and animation clips. Nothing is drawn.
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xclna.Xna.Animation;
using XEngine.Framework.Design;
using XEngine.Framework.Graphics;
using XEngine.Framework.Graphics.ModelX;

namespace XEngine.Framework.Graphics.ModelX
{
    public class Mesh
    {
        public Mesh()
        {
            IsVisible = true;
        }

        public string Name { get; set; }
        public bool IsVisible { get; set; }
    }
}

namespace XEngine.Framework.Design
{
    /// <summary>
    /// A model loaded from its content: LoadContent takes the content's meshes and bounding box
    /// unless they are already set (by code, a descriptor or the level file).
    /// </summary>
    [XmlSerializable]
    public class ModelX : ObjectX
    {
        public ModelX()
        {
            Meshes = new List<Mesh>();
        }

        public ModelX(string modelName) : this()
        {
            ContentName = modelName;
        }

        public ModelX(ModelX model) : base(model)
        {
            ContentName = model.ContentName;
            Meshes = model.Meshes;
        }

        public string ContentName { get; set; }
        public List<Mesh> Meshes { get; set; }

        public override void LoadContent(GraphicsDevice device, ContentManager content)
        {
            base.LoadContent(device, content);
            if (string.IsNullOrEmpty(ContentName))
                return;
            TakeContent(LoadModel(content));
        }

        protected virtual void TakeContent(ModelX model)
        {
            if (Meshes == null || Meshes.Count == 0)
                Meshes = model.Meshes;
            if (DefaultBoundingBox == new BoundingBox())
                DefaultBoundingBox = model.DefaultBoundingBox;
        }

        protected virtual ModelX LoadModel(ContentManager content)
        {
            return content.Load<ModelX>(ContentName);
        }
    }
}

namespace XEngine.Framework.Graphics
{
    /// <summary>
    /// A model that others collide with; its CollisionMesh is its model-space box.
    /// </summary>
    [XmlSerializable]
    public class CollisionModel : Design.ModelX
    {
        public CollisionModel()
        {
            IsUsedInCollisions = true;
        }

        public CollisionModel(string modelName) : base(modelName)
        {
            IsUsedInCollisions = true;
        }

        public CollisionModel(CollisionModel model) : base(model)
        {
            IsUsedInCollisions = model.IsUsedInCollisions;
        }

        public bool IsUsedInCollisions { get; set; }

        [XmlIgnore]
        public BoxCollider.CollisionMesh CollisionMesh { get { return new BoxCollider.CollisionMesh(DefaultBoundingBox); } }
    }

    public class BonePose
    {
        public BonePose()
        {
            DefaultTransform = Matrix.Identity;
        }

        public string Name { get; set; }
        public Matrix DefaultTransform { get; set; }
        public AnimationController CurrentController { get; set; }
        public AnimationController CurrentBlendController { get; set; }
        public float BlendFactor { get; set; }
    }

    public class BonePoseCollection : List<BonePose>
    {
        public BonePose this[string name]
        {
            get
            {
                BonePose pose = Find(p => p.Name == name);
                if (pose == null)
                    throw new KeyNotFoundException("No bone named " + name);
                return pose;
            }
        }
    }

    /// <summary>
    /// An object carried by a bone of a skinned model.
    /// </summary>
    public interface IAttachable
    {
        BonePose AttachedBone { get; }
        Matrix CombinedTransform { get; set; }
        Matrix LocalTransform { get; }
    }

    /// <summary>
    /// A model with bones and named animation clips. Each update gives every attached object its
    /// bone's transform through the model's.
    /// </summary>
    [XmlSerializable]
    public class SkinnedModel : Design.ModelX
    {
        string currentAnimationName;

        public SkinnedModel()
        {
            Init();
        }

        public SkinnedModel(string modelName) : base(modelName)
        {
            Init();
        }

        public SkinnedModel(SkinnedModel model) : base(model)
        {
            Init();
        }

        void Init()
        {
            Bones = new List<string>();
            Clips = new List<AnimationClip>();
            Animations = new Dictionary<string, AnimationClip>();
            BonePoses = new BonePoseCollection();
            AttachedObjects = new List<IAttachable>();
        }

        [XmlArrayItem("Bone")] public List<string> Bones { get; set; }
        [XmlArrayItem("Clip")] public List<AnimationClip> Clips { get; set; }

        [XmlIgnore] public Dictionary<string, AnimationClip> Animations { get; private set; }
        [XmlIgnore] public BonePoseCollection BonePoses { get; private set; }
        [XmlIgnore] public List<IAttachable> AttachedObjects { get; private set; }

        /// <summary>
        /// The clip the model plays; it must be one of the model's clips.
        /// </summary>
        [XmlIgnore]
        public string CurrentAnimationName
        {
            get { return currentAnimationName; }
            set { currentAnimationName = Animations[value].Name; }
        }

        protected override void TakeContent(Design.ModelX content)
        {
            base.TakeContent(content);
            SkinnedModel model = (SkinnedModel)content;
            Animations.Clear();
            foreach (AnimationClip clip in model.Clips)
                Animations[clip.Name] = clip;
            BonePoses.Clear();
            foreach (string bone in model.Bones)
                BonePoses.Add(new BonePose { Name = bone });
        }

        protected override Design.ModelX LoadModel(ContentManager content)
        {
            return content.Load<SkinnedModel>(ContentName);
        }

        public override void Update(GameTime gameTime, GraphicsDevice device)
        {
            base.Update(gameTime, device);
            foreach (IAttachable attached in AttachedObjects)
                attached.CombinedTransform = attached.LocalTransform * attached.AttachedBone.DefaultTransform * Transformation;
        }
    }
}

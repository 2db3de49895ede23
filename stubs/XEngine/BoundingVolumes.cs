// Stand-in for the engine's bounding volumes: each update they raise ObjectEnter and ObjectLeave
// for the objects registered with them (an object that is hidden counts as outside). Size is the
// full extent.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XEngine.Framework.Design;
using XEngine.Framework.Graphics;

namespace XEngine.Framework.Graphics.BoundingVolume
{
    public class IntersectionEventArgs : EventArgs
    {
        public ObjectX IntersectingObject { get; internal set; }
    }

    [XmlSerializable]
    public class Box : XEngine.Framework.BoundingVolume
    {
        public Box() { }
        public Box(Box box) : base(box) { }

        protected override bool Contains(ObjectX objectX)
        {
            return BoundingBox.Intersects(objectX.BoundingBox);
        }
    }
}

namespace XEngine.Framework.Graphics
{
    [XmlSerializable]
    public class Sphere : XEngine.Framework.BoundingVolume
    {
        protected override bool Contains(ObjectX objectX)
        {
            Vector3 center = AbsolutePosition;
            BoundingBox box = objectX.BoundingBox;
            return Vector3.Distance(Vector3.Max(box.Min, Vector3.Min(center, box.Max)), center) <= Size.X / 2;
        }
    }
}

namespace XEngine.Framework
{
    public abstract class BoundingVolume : ObjectX
    {
        public delegate void IntersectionEventHandler(object sender, IntersectionEventArgs e);

        public class IntersectionEventArgs : Graphics.BoundingVolume.IntersectionEventArgs { }

        readonly List<ObjectX> testObjects = new List<ObjectX>();
        readonly List<ObjectX> inside = new List<ObjectX>();

        protected BoundingVolume() { }
        protected BoundingVolume(BoundingVolume volume) : base(volume) { }

        public event IntersectionEventHandler ObjectEnter;
        public event IntersectionEventHandler ObjectLeave;

        public void RegisterTestObject(ObjectX objectX)
        {
            if (objectX != null && !testObjects.Contains(objectX))
                testObjects.Add(objectX);
        }

        public void UnregisterTestObject(ObjectX objectX)
        {
            testObjects.Remove(objectX);
            inside.Remove(objectX);
        }

        protected abstract bool Contains(ObjectX objectX);

        public override void Update(GameTime gameTime, GraphicsDevice device)
        {
            base.Update(gameTime, device);
            foreach (ObjectX objectX in testObjects.ToArray())
            {
                bool isInside = objectX.IsVisible && Contains(objectX);
                if (isInside == inside.Contains(objectX))
                    continue;
                IntersectionEventHandler handler;
                if (isInside)
                {
                    inside.Add(objectX);
                    handler = ObjectEnter;
                }
                else
                {
                    inside.Remove(objectX);
                    handler = ObjectLeave;
                }
                if (handler != null)
                    handler(this, new IntersectionEventArgs { IntersectingObject = objectX });
            }
        }
    }
}

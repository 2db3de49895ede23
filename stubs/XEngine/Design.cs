// Stand-in for the engine's design-time helpers: the attribute that marks a class a level file may
// hold, and the registry that lists those classes for XmlSerializer.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace XEngine.Framework.Design
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class XmlSerializableAttribute : Attribute { }

    public static class DesignHelper
    {
        static readonly List<Assembly> assemblies = new List<Assembly>();

        public static void RegisterAssembly(Assembly assembly)
        {
            if (!assemblies.Contains(assembly))
                assemblies.Add(assembly);
        }

        /// <summary>
        /// Every class of the registered assemblies that is itself marked [XmlSerializable].
        /// </summary>
        public static Type[] GetSerializableTypes()
        {
            List<Type> types = new List<Type>();
            foreach (Assembly assembly in assemblies)
                foreach (Type type in assembly.GetTypes())
                    if (type.IsDefined(typeof(XmlSerializableAttribute), false))
                        types.Add(type);
            return types.ToArray();
        }
    }
}

// The game imports these engine namespaces but calls nothing in them. A namespace exists for the
// compiler only when it holds a type, so each holds this one empty marker.
namespace XEngine { static class NamespaceMarker { } }
namespace XEngine.Framework.Core { static class NamespaceMarker { } }
namespace XEngine.Framework.Network { static class NamespaceMarker { } }
namespace XEngine.Framework.Input { static class NamespaceMarker { } }
namespace XEngine.Framework.Content { static class NamespaceMarker { } }
namespace XEngine.Framework.View { static class NamespaceMarker { } }
namespace XEngine.Framework.InputDevices { static class NamespaceMarker { } }
namespace XEngine.Framework.Physics { static class NamespaceMarker { } }
namespace XEngine.Framework.Geometry { static class NamespaceMarker { } }
namespace XEngine.Framework.Graphics.CameraX { static class NamespaceMarker { } }
namespace XEngine.Framework.Diagnostics.Profiling { static class NamespaceMarker { } }

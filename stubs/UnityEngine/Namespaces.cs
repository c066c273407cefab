// Stand-in for Unity's engine: the sub-namespaces that src imports without using a type of them; each only has to exist.
namespace UnityEngine.UI { static class NamespaceMarker { } }
namespace UnityEngine.Events { static class NamespaceMarker { } }
namespace UnityEngine.EventSystems { static class NamespaceMarker { } }

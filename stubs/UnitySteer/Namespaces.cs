// UnitySteer's root and Helpers namespaces: the NPC files import them (using UnitySteer; using UnitySteer.Helpers;)
// but call nothing in them, so each only needs to exist for those using-directives to compile.
namespace UnitySteer
{
    internal static class NamespaceAnchor
    {
    }
}

namespace UnitySteer.Helpers
{
    internal static class NamespaceAnchor
    {
    }
}

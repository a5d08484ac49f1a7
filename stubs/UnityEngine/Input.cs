// Stand-in for UnityEngine.Input: mouse state that the host sets (there is no input device). The scroll delta is
// this frame's: the engine clears it after each frame.
namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }

        public static Vector2 mouseScrollDelta { get; set; }
    }
}

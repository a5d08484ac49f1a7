// Stand-in for the UnityEngine.AddressableAssets namespace: the game imports it and calls nothing in it, so it holds
// only the entry class, empty.
namespace UnityEngine.AddressableAssets
{
    public static class Addressables { }
}

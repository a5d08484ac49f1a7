using Mirror;

namespace VALVATOR.Networking
{
    // A networked list of strings; listeners use the SyncList callbacks of StringList.
    public class SyncListString : NetworkBehaviour
    {
        public readonly SyncList<string> StringList = new();

        public void Add(string value) => StringList.Add(value);

        public void Clear() => StringList.Clear();

        // Re-raises OnAdd for every item, so that listeners see the current list.
        public void RefreshAllItems()
        {
            for (var index = 0; index < StringList.Count; index++)
            {
                // Only the callback is invoked with existing indices, so nothing is added and the
                // list itself stays unchanged.
                StringList.OnAdd?.Invoke(index);
            }
        }
    }
}

/*
 * Binds the networked string-keyed dictionary to bool values.
 */
namespace VALVATOR.Networking
{
    public class SyncDictionaryBool : SyncDictionaryBase<bool> { }
}

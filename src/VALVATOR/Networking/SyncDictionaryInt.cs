/*
 * Binds the networked string-keyed dictionary to int values.
 */
namespace VALVATOR.Networking
{
    public class SyncDictionaryInt : SyncDictionaryBase<int> { }
}

/*
 * Binds the networked string-keyed dictionary to string values.
 */
namespace VALVATOR.Networking
{
    public class SyncDictionaryString : SyncDictionaryBase<string> { }
}

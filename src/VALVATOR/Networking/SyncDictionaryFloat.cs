/*
 * Binds the networked string-keyed dictionary to float values.
 */
namespace VALVATOR.Networking
{
    public class SyncDictionaryFloat : SyncDictionaryBase<float> { }
}

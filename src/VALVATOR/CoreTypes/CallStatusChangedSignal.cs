/*
 * Signal carrying an int, a CallStatus and a string.
 */
using deVoid.Utils;

namespace VALVATOR.CoreTypes {
    public class CallStatusChangedSignal : ASignal<int, CallStatus, string> { }
}

/*
 * deVoid signals raised when a character's motion, shields or power split changes. Each carries an
 * int and then the new value, typed as float, int or bool. Listeners subscribe through
 * Signals.Get<T>().
 */
using deVoid.Utils;

namespace VALVATOR.CoreTypes.Messaging
{
    public class CharacterNormalizedSpeedChangedSignal : ASignal<int, float> { }
    public class CharacterNormalizedTurnSpeedChangedSignal : ASignal<int, float> { }
    public class CharacterMotionStateChangedSignal : ASignal<int, int> { }
    public class CharacterShieldsChangedSignal : ASignal<int, float> { }
    public class CharacterMaxShieldsChangedSignal : ASignal<int, float> { }
    public class CharacterShieldsRegenEnabledChangedSignal : ASignal<int, bool> { }
    public class CharacterWeaponsPercentChangedSignal : ASignal<int, float> { }
    public class CharacterShieldsPercentChangedSignal : ASignal<int, float> { }
    public class CharacterEnginesPercentChangedSignal : ASignal<int, float> { }
}

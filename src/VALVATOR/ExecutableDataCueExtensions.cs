/*
 * Each overload builds a new cue data object and copies its value into it; each call gives a fresh
 * instance.
 */
using VALVATOR.Scripting;
using VALVATOR.Ship.Systems;

namespace VALVATOR
{
    // Turns a plain value into the data object that the receiving cue reads.
    public static class ExecutableDataCueExtensions
    {
        /// <summary>
        /// For example, "alarm".ToExecutableDataCue() gives an object whose id is "alarm".
        /// </summary>
        public static TriggerCueOrCueCardByIdData ToExecutableDataCue(this string id) => new() { id = id };

        public static MultipurposeBoolValueCue ToExecutableDataCue(this bool value) => new() { value = value };

        public static MultipurposeFloatValueCue ToExecutableDataCue(this float value) => new() { value = value };

        /// <summary>
        /// Tuple element names do not restrict the call: any (string, float) tuple, such as
        /// ("engines", -10f), fills system and value.
        /// </summary>
        public static SystemHealthState.SetOrModifySystemHealthCue ToExecutableDataCue(this (string system, float value) cue) =>
            new() { system = cue.system, value = cue.value };
    }
}

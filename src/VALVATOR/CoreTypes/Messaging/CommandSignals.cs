/*
 * Each command carries an int, and nearly all also carry one string whose format only the receiver
 * knows. ShipAssignedSignal carries just the int. SetCrewStationConnectedCommandSignal also passes
 * a Mirror client connection.
 */
using deVoid.Utils;
using Mirror;

namespace VALVATOR.CoreTypes.Messaging {
    // Command signals dispatched by Cue.Execute for cue types whose receivers live outside CommonSignals.cs.
    public class ShipAssignedSignal : ASignal<int> { }

    /// <summary>
    /// The only three-argument command: the NetworkConnectionToClient of the client concerned
    /// travels with the int and string.
    /// </summary>
    public class SetCrewStationConnectedCommandSignal : ASignal<int, string, NetworkConnectionToClient> { }
    /// <summary>
    /// Every command below shares the (int, string) shape, so the compiler cannot tell them apart;
    /// only the signal type decides which listeners run, and registering on the wrong type goes
    /// unnoticed.
    /// </summary>
    public class SetCrewStationLoggedInCommandSignal : ASignal<int, string> { }
    public class SetCrewStationHealthCommandSignal : ASignal<int, string> { }
    public class ModifyCrewStationHealthCommandSignal : ASignal<int, string> { }
    /// <summary>
    /// Health comes in Set, Modify, ModifyRandom and ModifyAll forms; the system-health group below
    /// follows the same pattern.
    /// </summary>
    public class ModifyRandomCrewStationHealthCommandSignal : ASignal<int, string> { }
    public class ModifyAllCrewStationHealthCommandSignal : ASignal<int, string> { }
    public class SetCrewStationOverlayCommandSignal : ASignal<int, string> { }
    public class SetAllCrewStationOverlaysCommandSignal : ASignal<int, string> { }

    /// <summary>
    /// Status text and alert level pair with StatusTextChangedSignal and AlertLevelChangedSignal,
    /// which also carry a string.
    /// </summary>
    public class SetStatusTextCommandSignal : ASignal<int, string> { }
    public class SetAlertLevelCommandSignal : ASignal<int, string> { }

    /// <summary>
    /// A procedure can be started, assisted, cancelled and completed;
    /// ControlCenterSpecialProcedureChangedSignal is the matching change signal.
    /// </summary>
    public class StartSpecialProcedureCommandSignal : ASignal<int, string> { }
    public class AssistSpecialProcedureCommandSignal : ASignal<int, string> { }
    public class CancelSpecialProcedureCommandSignal : ASignal<int, string> { }
    public class CompleteSpecialProcedureCommandSignal : ASignal<int, string> { }
    public class SetControlCenterGizmoStateCommandSignal : ASignal<int, string> { }

    public class AddInventorySlotCommandSignal : ASignal<int, string> { }
    public class RemoveInventorySlotCommandSignal : ASignal<int, string> { }
    public class AddInventoryItemCommandSignal : ASignal<int, string> { }
    public class RemoveInventoryItemCommandSignal : ASignal<int, string> { }
    public class SetInventoryItemQuantityCommandSignal : ASignal<int, string> { }
    public class CreateInventoryItemFromBlueprintCommandSignal : ASignal<int, string> { }
    public class DisassembleInventoryItemCommandSignal : ASignal<int, string> { }

    public class SetSystemHealthCommandSignal : ASignal<int, string> { }
    public class ModifySystemHealthCommandSignal : ASignal<int, string> { }
    public class ModifyRandomSystemHealthCommandSignal : ASignal<int, string> { }
    public class ModifyAllSystemsHealthCommandSignal : ASignal<int, string> { }
    public class SetSystemPowerLevelCommandSignal : ASignal<int, string> { }
    public class ModifySystemPowerLevelCommandSignal : ASignal<int, string> { }
    /// <summary>
    /// The reactor temperature arrives here as a string, while ReactorTemperatureChangedSignal
    /// reports it as a float.
    /// </summary>
    public class SetReactorTemperatureCommandSignal : ASignal<int, string> { }
    public class BlowoutReactorCommandSignal : ASignal<int, string> { }

    public class AssignRepairCrewCommandSignal : ASignal<int, string> { }
    public class FulfillHelpRequestCommandSignal : ASignal<int, string> { }
    /// <summary>
    /// Repair speed pairs with RepairSpeedChangedSignal (float).
    /// </summary>
    public class SetRepairSpeedCommandSignal : ASignal<int, string> { }

    /// <summary>
    /// Several of these have typed change signals: MaxWeaponsRangeChanged, ShieldsUpChanged,
    /// DamageMultiplierChanged, MaxSensorRangeChanged, HighlightSensorsTargetOnViewscreenChanged
    /// and MaxCommRangeChanged.
    /// </summary>
    public class SetMaxWeaponsRangeCommandSignal : ASignal<int, string> { }
    public class FireWeaponCommandSignal : ASignal<int, string> { }
    public class SetShieldsUpCommandSignal : ASignal<int, string> { }
    public class EqualizeShieldsCommandSignal : ASignal<int, string> { }
    public class SetDamageMultiplierCommandSignal : ASignal<int, string> { }
    public class SetMaxSensorRangeCommandSignal : ASignal<int, string> { }
    public class HighlightSensorTargetOnViewscreenCommandSignal : ASignal<int, string> { }
    public class SetMaxCommRangeCommandSignal : ASignal<int, string> { }

    /// <summary>
    /// Most of these match a Character*ChangedSignal that carries a float, int or bool; CanMove and
    /// AggroRange have no change signal, and MaxShields has a change signal but no command.
    /// </summary>
    public class CharacterSetCanMoveCommandSignal : ASignal<int, string> { }
    public class CharacterSetNormalizedSpeedCommandSignal : ASignal<int, string> { }
    public class CharacterSetNormalizedTurnSpeedCommandSignal : ASignal<int, string> { }
    public class CharacterSetMotionStateCommandSignal : ASignal<int, string> { }
    public class CharacterSetAggroRangeCommandSignal : ASignal<int, string> { }
    public class CharacterSetShieldsCommandSignal : ASignal<int, string> { }
    public class CharacterSetShieldsRegenEnabledCommandSignal : ASignal<int, string> { }
    public class CharacterSetWeaponsPercentCommandSignal : ASignal<int, string> { }
    public class CharacterSetShieldsPercentCommandSignal : ASignal<int, string> { }
    public class CharacterSetEnginesPercentCommandSignal : ASignal<int, string> { }
}

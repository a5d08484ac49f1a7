/*
 * Requests carry the asking client's Mirror connection along with an int and a path or key. Change
 * notifications are keyed by an int and, for per-station state, a station string before the new
 * value.
 */
using System;
using deVoid.Utils;
using Mirror;
using UnityEngine;

namespace VALVATOR.CoreTypes.Messaging
{
    // Crew stations, Control Center and alerts: client requests and state changes.
    public class RequestHeaderImageCommandSignal : ASignal<int, string, NetworkConnectionToClient> { }
    public class RequestLoginImageCommandSignal : ASignal<int, string, NetworkConnectionToClient> { }
    /// <summary>
    /// The module icon request pairs a relative path with a Guid; ModuleIconChangedSignal carries a
    /// Guid next to the Sprite.
    /// </summary>
    public class RequestModuleIconCommandSignal : ASignal<int, (string relativePath, Guid transferId), NetworkConnectionToClient> { }
    /// <summary>
    /// The Control Center sprite request takes only a string, yet ControlCenterSpriteChangedSignal
    /// carries a Guid next to the Sprite.
    /// </summary>
    public class RequestControlCenterSpriteCommandSignal : ASignal<int, string, NetworkConnectionToClient> { }

    public class CrewStationNoControlsChangedSignal : ASignal<int, string, bool> { }
    public class CrewStationConnectedChangedSignal : ASignal<int, string, bool> { }
    public class CrewStationLoginChangedSignal : ASignal<int, string, bool> { }
    public class CrewStationHealthChangedSignal : ASignal<int, string, float> { }
    public class CrewStationOverlayChangedSignal : ASignal<int, string, string> { }
    /// <summary>
    /// Unlike the per-station signals above it, this one has no station string.
    /// </summary>
    public class AllowMenuButtonOnCrewStationsChangedSignal : ASignal<int, bool> { }
    public class HeaderImageChangedSignal : ASignal<int, Sprite> { }
    public class LoginImageChangedSignal : ASignal<int, Sprite> { }
    public class ModuleIconChangedSignal : ASignal<int, Guid, Sprite> { }
    public class CrewStationRequestTabButtonAttentionIndicatorSignal : ASignal<int> { }

    public class ControlCenterSpecialProcedureChangedSignal : ASignal<int, string> { }
    /// <summary>
    /// Progress is a float, the task list one string, and the current task an int index into it.
    /// </summary>
    public class ControlCenterProgressChangedSignal : ASignal<int, float> { }
    public class ControlCenterTasksChangedSignal : ASignal<int, string> { }
    public class ControlCenterCurrentTaskIndexChangedSignal : ASignal<int, int> { }
    public class ControlCenterSpriteChangedSignal : ASignal<int, Guid, Sprite> { }

    public class AlertLevelChangedSignal : ASignal<int, string> { }
    public class StatusTextChangedSignal : ASignal<int, string> { }
}

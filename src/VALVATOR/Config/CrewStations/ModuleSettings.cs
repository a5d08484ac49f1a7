using System;

namespace VALVATOR.Config.CrewStations
{
    // Settings of the other crew-station modules; no screen reads a member of them yet.
    [Serializable] public class DefenseModuleSettings { }
    [Serializable] public class ReactorModuleSettings { }
    [Serializable] public class RepairsModuleSettings { }
    [Serializable] public class SynthesisLabModuleSettings { }
    [Serializable] public class WeaponsModuleSettings { }
    [Serializable] public class WebViewModuleSettings { }
    [Serializable] public class NavigationModuleSettings { }
    [Serializable] public class OperationsSensorsModuleSettings { }
}

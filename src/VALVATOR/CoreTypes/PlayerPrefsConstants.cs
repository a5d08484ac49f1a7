/*
 * Holds the text keys for saved preferences. They cover network discovery and auto-connect, server
 * module settings, camera shake and menu button options, the default script, the character
 * directory and spawn tray, volume levels, range ring modes and the viewscreen camera position.
 */
namespace VALVATOR.CoreTypes
{
	public static class PlayerPrefsConstants
	{
		public const string NetworkDiscoveryKey = "Network Discovery";
		public const string LastServerIPAddressKey = "Last Server IP Address";
		public const string AutoConnectKey = "Auto Connect";
		public const string LastServerConnectionSuccessfulKey = "Last Server Connection Successful";

		public const string ServerModuleViewscreenKey = "Server Module Viewscreen";
		public const string ServerModuleFlightDirectorKey = "Server Module Flight Director";
		public const string ServerModuleHardwareHelmKey = "Server Module Hardware Helm";

		public const string AllowCameraShakeOnViewscreenKey = "Allow Camera Shake On Viewscreen";
		public const string AllowCameraShakeOnCrewStationsKey = "Allow Camera Shake On Crew Stations";
		/// <summary>
		/// This constant has no Key suffix, yet it holds key text like its neighbours.
		/// </summary>
		public const string AllowMenuButtonOnCrewStations = "Allow Menu Button on Crew Stations";

		public const string DefaultScriptIdKey = "Default Script Id";
		/// <summary>
		/// This is a fallback value, Demo, rather than a key; it is kept next to the default script
		/// key it goes with.
		/// </summary>
		public const string DefaultScriptFallbackValue = "Demo";

		public const string LastGoodCharacterDirectoryKey = "Last Good Character Directory";
		public const string SpawnTrayItemsKey = "Spawn Tray Items";

		public const string MasterVolumeKey = "Master Volume";
		public const string MusicVolumeKey = "Music Volume";
		public const string SoundEffectsVolumeKey = "Sound Effects Volume";
		public const string EngineHumVolumeKey = "Engine Hum Volume";
		public const string AmbienceVolumeKey = "Ambience Volume";
		public const string VideoVolumeKey = "Video Volume";

		public const string SensorRangeRingModeKey = "Sensor Range Ring Mode";
		public const string WeaponsRangeRingModeKey = "Weapons Range Ring Mode";
		public const string CommRangeRingModeKey = "Comm Range Ring Mode";
		/// <summary>
		/// Unlike the other keys, this text has no spaces, so it must be written exactly as shown.
		/// </summary>
		public const string ViewscreenCameraPositionKey = "ViewscreenCameraPosition";
	}
}

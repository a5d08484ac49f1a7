/*
 * Nine scene names: init, main menu, stage, flight director, viewscreen, crew station base, two
 * reconnection scenes and a reset scene.
 */
namespace VALVATOR.CoreTypes
{
	public static class SceneConstants
	{
		public const string InitScene = "Init";
		public const string MainMenuScene = "MainMenu";
		public const string StageScene = "Stage";
		public const string FlightDirectorScene = "FlightDirector";
		public const string FlightDirectorReconnectionScene = "FlightDirectorReconnection";
		public const string ViewscreenScene = "Viewscreen";
		public const string CrewStationBaseScene = "CrewStationBase";
		public const string CrewStationReconnectionScene = "CrewStationReconnection";
		public const string ResetScene = "Reset";
	}
}

/*
 * Defines the string identifiers for cue actions, grouped under headings for scripts, audio,
 * visuals, stage, characters, helm, sensors, weapons, defense, communications, crew stations,
 * alerts, systems, repairs, control center, gizmos, inventory and async work. Each value is a
 * category prefix and an action name joined by a dot, such as Audio.SetVolume, so code can name an
 * action through a constant instead of retyping the literal. The class holds no state and no
 * behavior; it only fixes the spelling of each identifier in one place.
 */
namespace VALVATOR.CoreTypes.Messaging
{
	/// <summary>
	/// Because these are const fields, each value is copied into the code that reads it at compile
	/// time, so changing a value means rebuilding everything that uses it. The value text, not the
	/// constant's name, is the identifier, so renaming a constant is harmless while editing its
	/// string is not.
	/// </summary>
	public static class CueType
	{
		//Script Actions
		public const string ScriptsTriggerCueFromFile = "Scripts.TriggerCueFromFile";
		/// <summary>
		/// All script identifiers share the Scripts prefix. Counters and timers each have a set
		/// entry, a remove-one entry and a remove-all entry, and timers also have a separate
		/// running flag, so any new counter or timer action fits beside these.
		/// </summary>
		public const string ScriptsTriggerCueCardFromFile = "Scripts.TriggerCueCardFromFile";
		public const string ScriptsTriggerScriptFromFile = "Scripts.TriggerScriptFromFile";
		public const string ScriptsTriggerCueCardOnLabeledCharacters = "Scripts.TriggerCueCardOnLabeledCharacters";
		public const string ScriptsWaitForSeconds = "Scripts.WaitForSeconds";
		public const string ScriptsFlightDirectorNote = "Scripts.FlightDirectorNote";
		public const string ScriptsClearFlightDirectorNotes = "Scripts.ClearFlightDirectorNotes";
		public const string ScriptsUpdateCounter = "Scripts.UpdateCounter";
		public const string ScriptsSetCounter = "Scripts.SetCounter";
		public const string ScriptsRemoveCounter = "Scripts.RemoveCounter";
		public const string ScriptsRemoveAllCounters = "Scripts.RemoveAllCounters";
		public const string ScriptsSetTimer = "Scripts.SetTimer";
		public const string ScriptsSetTimerRunning = "Scripts.SetTimerRunning";
		public const string ScriptsRemoveTimer = "Scripts.RemoveTimer";
		public const string ScriptsRemoveAllTimers = "Scripts.RemoveAllTimers";

		//Audio Actions
		public const string AudioSetVolume = "Audio.SetVolume";
		/// <summary>
		/// Audio identifiers share the Audio prefix. The sound effect entries are separate strings
		/// for playing one effect, playing a random one, stopping one, stopping all and stopping
		/// only the looping ones.
		/// </summary>
		public const string AudioSetMusicAlbum = "Audio.SetMusicAlbum";
		public const string AudioPlaySoundEffect = "Audio.PlaySoundEffect";
		public const string AudioStopSoundEffect = "Audio.StopSoundEffect";
		public const string AudioStopAllSoundEffects = "Audio.StopAllSoundEffects";
		public const string AudioStopAllLoopingSoundEffects = "Audio.StopAllLoopingSoundEffects";
		public const string AudioPlayRandomSoundEffect = "Audio.PlayRandomSoundEffect";

		//Visuals Actions
		public const string VisualsSetSkybox = "Visuals.SetSkybox";
		/// <summary>
		/// After Character, Visuals is the largest group, with twenty-one entries. Video and the
		/// viewscreen overlay each come as a start and stop pair. Fifteen of the entries are Set
		/// identifiers that each cover a single visual setting.
		/// </summary>
		public const string VisualsSetSkyboxExposure = "Visuals.SetSkyboxExposure";
		public const string VisualsSetSkyboxRotation = "Visuals.SetSkyboxRotation";
		public const string VisualsPlayVideo = "Visuals.PlayVideo";
		public const string VisualsStopVideo = "Visuals.StopVideo";
		public const string VisualsSetViewscreenOverlay = "Visuals.SetViewscreenOverlay";
		public const string VisualsStopViewscreenOverlay = "Visuals.StopViewscreenOverlay";
		public const string VisualsPlayHyperjumpEffect = "Visuals.PlayHyperjumpEffect";
		public const string VisualsPlayExitHyperspaceEffect = "Visuals.PlayExitHyperspaceEffect";
		public const string VisualsSetSpaceMotionEffects = "Visuals.SetSpaceMotionEffects";
		public const string VisualsSetBloom = "Visuals.SetBloom";
		public const string VisualsSetVignette = "Visuals.SetVignette";
		public const string VisualsSetLensFlares = "Visuals.SetLensFlares";
		public const string VisualsSetChromaticAberration = "Visuals.SetChromaticAberration";
		public const string VisualsShakeViewscreenCamera = "Visuals.ShakeViewscreenCamera";
		public const string VisualsSetHeadlight = "Visuals.SetHeadlight";
		public const string VisualsSetInfiniteAsteroidField = "Visuals.SetInfiniteAsteroidField";
		public const string VisualsSetInfiniteGasCloud = "Visuals.SetInfiniteGasCloud";
		public const string VisualsSetStageLightIntensity = "Visuals.SetStageLightIntensity";
		public const string VisualsSetStageLightRotation = "Visuals.SetStageLightRotation";
		public const string VisualsSetViewscreenCameraPosition = "Visuals.SetViewscreenCameraPosition";

		//Stage Actions
		public const string StageSetTimeRunning = "Stage.SetTimeRunning";
		/// <summary>
		/// The despawn action has two distinct strings, one ending in Internal, and text that
		/// matches one never matches the other.
		/// </summary>
		public const string StageSpawnCharacter = "Stage.SpawnCharacter";
		public const string StageDespawnCharacter = "Stage.DespawnCharacter";
		public const string StageDespawnCharacterInternal = "Stage.DespawnCharacterInternal";
		public const string StageClearStage = "Stage.ClearStage";
		public const string StageSetSpawnTray = "Stage.SetSpawnTray";

		//Character Actions
		public const string CharacterSetName = "Character.SetName";
		/// <summary>
		/// Blank lines split the character identifiers into four runs: identity and sensor
		/// appearance, health and shields, movement and combat, and labels and enemies.
		/// </summary>
		public const string CharacterSetDescription = "Character.SetDescription";
		public const string CharacterSetClassification = "Character.SetClassification";
		public const string CharacterSetDetails = "Character.SetDetails";
		public const string CharacterSetSize = "Character.SetSize";
		public const string CharacterSetSensorSprite = "Character.SetSensorSprite";
		public const string CharacterSetSensorSpriteColor = "Character.SetSensorSpriteColor";
		public const string CharacterSetIdentifiedBy = "Character.SetIdentifiedBy";
		public const string CharacterSetDeepScannedBy = "Character.SetDeepScannedBy";
		public const string CharacterSetCommSignal = "Character.SetCommSignal";
		public const string CharacterSetDetectability = "Character.SetDetectability";
		
		/// <summary>
		/// Health and shields each have Set, Change, SetMax, regen-per-second and regen-enabled
		/// entries. Health also has ApplyDamage and the damage absorption flag, and the weapons,
		/// shields and engines percent entries sit between the two sets.
		/// </summary>
		public const string CharacterSetHealth = "Character.SetHealth";
		public const string CharacterChangeHealth = "Character.ChangeHealth";
		public const string CharacterApplyDamage = "Character.ApplyDamage";
		public const string CharacterSetMaxHealth = "Character.SetMaxHealth";
		public const string CharacterSetHealthRegenPerSecond = "Character.SetHealthRegenPerSecond";
		public const string CharacterSetHealthRegenEnabled = "Character.SetHealthRegenEnabled";
		public const string CharacterSetDamageAbsorptionEnabled = "Character.SetDamageAbsorptionEnabled";
		public const string CharacterSetWeaponsPercent = "Character.SetWeaponsPercent";
		public const string CharacterSetShieldsPercent = "Character.SetShieldsPercent";
		public const string CharacterSetEnginesPercent = "Character.SetEnginesPercent";
		public const string CharacterSetShields = "Character.SetShields";
		public const string CharacterChangeShields = "Character.ChangeShields";
		public const string CharacterSetMaxShields = "Character.SetMaxShields";
		public const string CharacterSetShieldsRegenPerSecond = "Character.SetShieldsRegenPerSecond";
		public const string CharacterSetShieldsRegenEnabled = "Character.SetShieldsRegenEnabled";

		public const string CharacterSetCanMove = "Character.SetCanMove";
		public const string CharacterSetNormalizedSpeed = "Character.SetNormalizedSpeed";
		public const string CharacterSetNormalizedTurnSpeed = "Character.SetNormalizedTurnSpeed";
		public const string CharacterSetMotionState = "Character.SetMotionState";
		public const string CharacterSetAggroRange = "Character.SetAggroRange";
		public const string CharacterSetCanAttack = "Character.SetCanAttack";
		public const string CharacterSetCombatState = "Character.SetCombatState";
		public const string CharacterSetWeaponsRange = "Character.SetWeaponsRange";

		/// <summary>
		/// Labels and enemies follow the same pattern: one Set entry plus Add and Remove entries
		/// for single items.
		/// </summary>
		public const string CharacterSetLabels = "Character.SetLabels";
		public const string CharacterAddLabel = "Character.AddLabel";
		public const string CharacterRemoveLabel = "Character.RemoveLabel";
		public const string CharacterSetEnemies = "Character.SetEnemies";
		public const string CharacterAddEnemy = "Character.AddEnemy";
		public const string CharacterRemoveEnemy = "Character.RemoveEnemy";

		//Helm Actions
		public const string HelmFdOverrideThrottle = "Helm.SetFdOverrideThrottle";
		/// <summary>
		/// The two override constants leave Set out of their names, but their values include it,
		/// reading Helm.SetFdOverrideThrottle and Helm.SetFdOverrideSteering. Search by the value
		/// text when tracing these.
		/// </summary>
		public const string HelmFdOverrideSteering = "Helm.SetFdOverrideSteering";
		public const string HelmSetBoost = "Helm.SetBoost";
		public const string HelmReorient = "Helm.Reorient";
		public const string HelmSetThrottle = "Helm.SetThrottle";
		public const string HelmSetShipPosition = "Helm.SetShipPosition";
		public const string HelmShowGuidance = "Helm.ShowGuidance";

		//Sensors Actions
		public const string SensorsSetMaxSensorRange = "Sensors.SetMaxSensorRange";
		/// <summary>
		/// Sensors, Weapons and Communications each have their own max range identifier under their
		/// own prefix rather than sharing one.
		/// </summary>
		public const string SensorsSetCurrentTargetId = "Sensors.SetCurrentTargetId";
		public const string SensorsHighlightSensorTargetOnViewscreen = "Sensors.HighlightSensorTargetOnViewscreen";

		//Weapons Actions
		public const string WeaponsSetMaxWeaponsRange = "Weapons.SetMaxWeaponsRange";
		public const string WeaponsFireWeapon = "Weapons.FireWeapon";

		//Defense Actions
		public const string DefenseSetShieldsUp = "Defense.SetShieldsUp";
		/// <summary>
		/// Defense covers shields and stealth. Its four stealth entries separately name turning
		/// stealth on, whether a ship has it, its label and its detectability.
		/// </summary>
		public const string DefenseEqualizeShields = "Defense.EqualizeShields";
		public const string DefenseSetDamageMultiplier = "Defense.SetDamageMultiplier";
		public const string DefenseSetStealthOn = "Defense.SetStealthOn";
		public const string DefenseSetHasStealth = "Defense.SetHasStealth";
		public const string DefenseSetStealthLabel = "Defense.SetStealthLabel";
		public const string DefenseSetStealthDetectability = "Defense.SetStealthDetectability";

		//Comms Actions
		public const string CommunicationsSetCallStatus = "Communications.SetCallStatus";
		public const string CommunicationsSendMailToShip = "Communications.SendMailToShip";
		public const string CommunicationsDeleteMailToShip = "Communications.DeleteMailToShip";
		/// <summary>
		/// The constant is named SetMailEncryption, but its value is
		/// Communications.SetMailEncrypted. The value is what identifies the action, so the two
		/// spellings must not be treated as interchangeable.
		/// </summary>
		public const string CommunicationsSetMailEncryption = "Communications.SetMailEncrypted";
		public const string CommunicationsResetMail = "Communications.ResetMail";
		public const string CommunicationsSetMaxCommRange = "Communications.SetMaxCommRange";

		//Crew Stations Actions
		public const string CrewStationsSetConnected = "CrewStations.SetConnected";
		public const string CrewStationsSetLoggedIn = "CrewStations.SetLoggedIn";
		public const string CrewStationsSetHealth = "CrewStations.SetHealth";
		public const string CrewStationsModifyHealth = "CrewStations.ModifyHealth";
		/// <summary>
		/// These two constants have shorter names than their values, which spell out
		/// ModifyRandomCrewStationHealth and ModifyAllCrewStationsHealth. The Systems group uses
		/// the same random-and-all pattern for system health.
		/// </summary>
		public const string CrewStationsModifyRandomHealth = "CrewStations.ModifyRandomCrewStationHealth";
		public const string CrewStationsModifyAllHealth = "CrewStations.ModifyAllCrewStationsHealth";
		public const string CrewStationsSetOverlay = "CrewStations.SetOverlay";
		public const string CrewStationsSetAllOverlays = "CrewStations.SetAllOverlays";

		//Alert Actions
		public const string AlertsSetStatusText = "Alerts.SetStatusText";
		public const string AlertsSetAlertLevel = "Alerts.SetAlertLevel";

		// Systems Actions
		public const string SystemsSetSystemHealth = "Systems.SetSystemHealth";
		/// <summary>
		/// Systems pairs a Set form and a Modify form for both health and power level, then adds
		/// two reactor entries.
		/// </summary>
		public const string SystemsModifySystemHealth = "Systems.ModifySystemHealth";
		public const string SystemsModifyRandomSystemHealth = "Systems.ModifyRandomSystemHealth";
		public const string SystemsModifyAllSystemsHealth = "Systems.ModifyAllSystemsHealth";
		public const string SystemsSetSystemPowerLevel = "Systems.SetSystemPowerLevel";
		public const string SystemsModifySystemPowerLevel = "Systems.ModifySystemPowerLevel";
		public const string SystemsSetReactorTemperature = "Systems.SetReactorTemperature";
		public const string SystemsBlowoutReactor = "Systems.BlowoutReactor";

		//Repairs Actions
		public const string RepairsAssignRepairCrew = "Repairs.AssignRepairCrew";
		public const string RepairsFulfillHelpRequest = "Repairs.FulfillHelpRequest";
		public const string RepairsSetRepairSpeed = "Repairs.SetRepairSpeed";

		//Control Center Actions
		public const string ControlCenterStartSpecialProcedure = "ControlCenter.StartSpecialProcedure";
		/// <summary>
		/// Special procedures have start, cancel, complete and assist identifiers, all under the
		/// ControlCenter prefix. The gizmo state identifier that follows has its own heading but
		/// uses the same ControlCenter prefix.
		/// </summary>
		public const string ControlCenterCancelSpecialProcedure = "ControlCenter.CancelSpecialProcedure";
		public const string ControlCenterCompleteSpecialProcedure = "ControlCenter.CompleteSpecialProcedure";
		public const string ControlCenterAssistSpecialProcedure = "ControlCenter.AssistSpecialProcedure";

		//Gizmo Actions
		public const string ControlCenterSetGizmoState = "ControlCenter.SetGizmoState";

		//Inventory Actions
		public const string InventoryAddSlot = "Inventory.AddSlot";
		/// <summary>
		/// Inventory identifiers divide into slot entries (add and remove) and item entries (add,
		/// remove, set quantity, create from blueprint and disassemble).
		/// </summary>
		public const string InventoryRemoveSlot = "Inventory.RemoveSlot";
		public const string InventoryAddItem = "Inventory.AddItem";
		public const string InventoryRemoveItem = "Inventory.RemoveItem";
		public const string InventorySetItemQuantity = "Inventory.SetItemQuantity";
		public const string InventoryCreateItemFromBlueprint = "Inventory.CreateItemFromBlueprint";
		/// <summary>
		/// The final identifier, Temp.Awaited, is the only one with the Temp prefix and sits alone
		/// under the async heading.
		/// </summary>
		public const string InventoryDisassembleItem = "Inventory.DisassembleItem";

		//Async Actions
		public const string TempAwaited = "Temp.Awaited";
	}
}

/*
 * Drives the motion panel for whatever fdSensors has selected: it mirrors NpcMotionState into mode
 * toggles and a speed slider, and turns user edits into cues for each selected object that can
 * move. Meander and hold position take effect at once. Follow and attack motion instead switch
 * fdSensors into a target-picking click mode and open a panel, whose ship button sends the cue and
 * then closes it. Selection refreshes run under _pauseUiNotificationCueExecution so they send no
 * cues. _selectedObject and _previousSelectionCount let the close handlers replay the last
 * refresh.
 */
using System.Collections.Generic;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.NPCs;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Scripting;
using deVoid.Utils;
using Template.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;

namespace VALVATOR.FlightDirector.UI
{
	public class FdTargetMotionUi : MonoBehaviour
	{
		[SerializeField] private FdSensors fdSensors;

		[Space(10)]
		[SerializeField] private GameObject motionContainer;

		[SerializeField] private GameObject speedControlsContainer;
		[SerializeField] private ToggleGroup speedControlsToggleGroup;
		[SerializeField] private Toggle meanderToggle;
		[SerializeField] private Toggle holdPositionToggle;
		[SerializeField] private Toggle followToggle;
		[SerializeField] private Toggle combatMotionToggle;
		[SerializeField] private Slider normalizedSpeedSlider;
		/// <summary>
		/// These images all show the assigned ship's sprite and are refreshed by OnShipAssigned and
		/// OnCharacterSensorSpriteChanged.
		/// </summary>
		[SerializeField] private Image[] selectShipImages;

		[Header("Target Selection: Follow")]
		[SerializeField] private ShowAndHideEffect followTargetSelection;
		[SerializeField] private Button followTargetSelectionCloseButton;
		[SerializeField] private Button followShipButton;

		[Header("Target Selection: Attack Motion")]
		[SerializeField] private ShowAndHideEffect attackMotionTargetSelection;
		[SerializeField] private Button attackMotionTargetSelectionCloseButton;
		[SerializeField] private Button attackMotionShipButton;

		[Header("Target Selection: Go To Point")]
		[SerializeField] private Button sensorBackgroundButton;
		[SerializeField] private RectTransform blipContainer;

		/// <summary>
		/// Set while selection state is copied into the controls; the Toggle.isOn and Slider.value
		/// setters raise onValueChanged, and every change handler returns early while this is true.
		/// </summary>
		private bool _pauseUiNotificationCueExecution;

		/// <summary>
		/// The last object and selection count passed to OnCharacterSelected; the next event
		/// compares against them to decide whether to reset the click mode, and they are replayed
		/// when a target panel closes.
		/// </summary>
		private SpawnedObject _selectedObject;
		private int _previousSelectionCount;

		private void OnEnable()
		{
			fdSensors.OnCharacterSelectedEvent += OnCharacterSelected;
			fdSensors.OnSensorClickModeChanged += OnSensorClickModeChanged;
			meanderToggle.onValueChanged.AddListener(OnMeanderToggleChanged);
			holdPositionToggle.onValueChanged.AddListener(OnHoldPositionToggleChanged);
			followToggle.onValueChanged.AddListener(OnFollowToggleChanged);
			combatMotionToggle.onValueChanged.AddListener(OnAttackMotionToggleChanged);
			normalizedSpeedSlider.onValueChanged.AddListener(OnNormalizedSpeedSliderChanged);
			Signals.Get<ShipAssignedSignal>().AddListener(OnShipAssigned);
			Signals.Get<CharacterSensorSpriteChangedSignal>().AddListener(OnCharacterSensorSpriteChanged);
			followTargetSelectionCloseButton.onClick.AddListener(OnCloseFollowTargetSelection);
			followShipButton.onClick.AddListener(OnFollowShipButtonClicked);
			attackMotionTargetSelectionCloseButton.onClick.AddListener(OnCloseAttackMotionTargetSelection);
			attackMotionShipButton.onClick.AddListener(OnAttackMotionShipButtonClicked);
			sensorBackgroundButton.onClick.AddListener(OnSensorBackgroundButtonClicked);
		}

		private void OnDisable()
		{
			fdSensors.OnCharacterSelectedEvent -= OnCharacterSelected;
			fdSensors.OnSensorClickModeChanged -= OnSensorClickModeChanged;
			meanderToggle.onValueChanged.RemoveListener(OnMeanderToggleChanged);
			holdPositionToggle.onValueChanged.RemoveListener(OnHoldPositionToggleChanged);
			followToggle.onValueChanged.RemoveListener(OnFollowToggleChanged);
			combatMotionToggle.onValueChanged.RemoveListener(OnAttackMotionToggleChanged);
			normalizedSpeedSlider.onValueChanged.RemoveListener(OnNormalizedSpeedSliderChanged);
			Signals.Get<ShipAssignedSignal>().RemoveListener(OnShipAssigned);
			Signals.Get<CharacterSensorSpriteChangedSignal>().RemoveListener(OnCharacterSensorSpriteChanged);
			followTargetSelectionCloseButton.onClick.RemoveListener(OnCloseFollowTargetSelection);
			followShipButton.onClick.RemoveListener(OnFollowShipButtonClicked);
			attackMotionTargetSelectionCloseButton.onClick.RemoveListener(OnCloseAttackMotionTargetSelection);
			attackMotionShipButton.onClick.RemoveListener(OnAttackMotionShipButtonClicked);
			sensorBackgroundButton.onClick.RemoveListener(OnSensorBackgroundButtonClicked);
		}

		/// <summary>
		/// Reads the sprite from fdSensors.AssignedShip rather than from the id argument, and
		/// copies it into all select-ship images.
		/// </summary>
		private void OnShipAssigned(int id)
		{
			foreach (Image selectShipImage in selectShipImages)
			{
				selectShipImage.sprite = fdSensors.AssignedShip.Sprite;
			}
		}

		private void OnSensorClickModeChanged(FdSensors.SensorClickMode clickMode)
		{
			// Both target panels are hidden when the mode becomes Default or
			// AttackTargetSelection; other modes leave them as they are.
			if (clickMode == FdSensors.SensorClickMode.Default || clickMode == FdSensors.SensorClickMode.AttackTargetSelection)
			{
				followTargetSelection.Hide(false);
				attackMotionTargetSelection.Hide(false);
			}
		}

		private void OnCharacterSelected(SpawnedObject selectedObject)
		{
			int selectionCount = fdSensors.SelectedObjects.Count;

			// An empty selection hides the panel, clears the cached selection and resets the click
			// mode unconditionally.
			if (selectionCount == 0)
			{
				motionContainer.SetActive(false);
				_selectedObject = null;
				_previousSelectionCount = 0;
				fdSensors.SetClickMode(FdSensors.SensorClickMode.Default);
				return;
			}

			// This is a reference comparison. Reselecting the same object with the same count
			// keeps the current click mode, so a refresh during a target pick does not cancel it.
			bool isNewSelection = selectedObject != _selectedObject;
			bool selectionCountChanged = selectionCount != _previousSelectionCount;

			if (selectionCount == 1)
			{
				UpdateSingleSelection(selectedObject);
			}
			else
			{
				UpdateMultiSelection();
			}

			_selectedObject = selectedObject;
			_previousSelectionCount = selectionCount;

			if (isNewSelection || selectionCountChanged)
			{
				fdSensors.SetClickMode(FdSensors.SensorClickMode.Default);
			}
		}

		private void UpdateSingleSelection(SpawnedObject selectedObject)
		{
			// The assigned ship gets no motion controls; for it, or for a null object, the panel
			// is hidden.
			if (selectedObject == null || selectedObject.Id == fdSensors.AssignedShip.Id)
			{
				motionContainer.SetActive(false);
				return;
			}

			NpcMotionState motionState = selectedObject.NpcMotionState;

			if (motionState != null && motionState.CanMove)
			{
				motionContainer.SetActive(true);
				meanderToggle.gameObject.SetActive(true);
				holdPositionToggle.gameObject.SetActive(true);
				followToggle.gameObject.SetActive(true);
				speedControlsContainer.SetActive(true);
				_pauseUiNotificationCueExecution = true;
				meanderToggle.isOn = motionState.CurrentMotionState == CharacterMotionStateEnum.Meander;
				holdPositionToggle.isOn = motionState.CurrentMotionState == CharacterMotionStateEnum.HoldPosition;
				// Follow and Protect both light the follow toggle, since one toggle stands for
				// both states.
				followToggle.isOn = motionState.CurrentMotionState == CharacterMotionStateEnum.Follow || motionState.CurrentMotionState == CharacterMotionStateEnum.Protect;
				combatMotionToggle.isOn = motionState.CurrentMotionState == CharacterMotionStateEnum.AttackMotion;

				// GoToPoint, TakeCover and AutoNav have no toggle of their own. Switch-off is
				// allowed briefly so all four toggles can be cleared, because a ToggleGroup that
				// disallows switch-off turns a toggle back on when none would be left on.
				if (motionState.CurrentMotionState == CharacterMotionStateEnum.GoToPoint || motionState.CurrentMotionState == CharacterMotionStateEnum.TakeCover || motionState.CurrentMotionState == CharacterMotionStateEnum.AutoNav)
				{
					speedControlsToggleGroup.allowSwitchOff = true;
					meanderToggle.isOn = false;
					holdPositionToggle.isOn = false;
					followToggle.isOn = false;
					combatMotionToggle.isOn = false;
					speedControlsToggleGroup.allowSwitchOff = false;
				}
				
				normalizedSpeedSlider.value = motionState.NormalizedSpeed;
				_pauseUiNotificationCueExecution = false;
			}
			else
			{
				motionContainer.SetActive(false);
			}
		}

		/// <summary>
		/// With several objects selected, the mode toggles appear only if at least one of them can
		/// move; the speed controls stay hidden for groups.
		/// </summary>
		private void UpdateMultiSelection()
		{
			bool hasMovableEntity = false;
			foreach (SpawnedObject entity in fdSensors.SelectedObjects)
			{
				if (entity?.NpcMotionState?.CanMove == true)
				{
					hasMovableEntity = true;
					break;
				}
			}

			if (!hasMovableEntity)
			{
				motionContainer.SetActive(false);
				return;
			}

			motionContainer.SetActive(true);
			meanderToggle.gameObject.SetActive(true);
			holdPositionToggle.gameObject.SetActive(true);
			followToggle.gameObject.SetActive(true);
			speedControlsContainer.SetActive(false);
			_pauseUiNotificationCueExecution = true;

			// Entities that cannot move are ignored in both checks. A Meander ship plus an
			// immobile one is not mixed and lights Meander, while Meander plus HoldPosition clears
			// every toggle.
			if (HasMixedMotionStates())
			{
				speedControlsToggleGroup.allowSwitchOff = true;
				meanderToggle.isOn = false;
				holdPositionToggle.isOn = false;
				followToggle.isOn = false;
				combatMotionToggle.isOn = false;
				speedControlsToggleGroup.allowSwitchOff = false;
			}
			else
			{
				speedControlsToggleGroup.allowSwitchOff = true;
				// At least one movable entity exists and the states are not mixed, so HasValue
				// holds on this path.
				CharacterMotionStateEnum? commonMotionState = GetCommonMotionState();
				if (commonMotionState.HasValue)
				{
					meanderToggle.isOn = commonMotionState.Value == CharacterMotionStateEnum.Meander;
					holdPositionToggle.isOn = commonMotionState.Value == CharacterMotionStateEnum.HoldPosition;
					followToggle.isOn = commonMotionState.Value == CharacterMotionStateEnum.Follow || commonMotionState.Value == CharacterMotionStateEnum.Protect;
					combatMotionToggle.isOn = commonMotionState.Value == CharacterMotionStateEnum.AttackMotion;
				}
				speedControlsToggleGroup.allowSwitchOff = false;
			}
			
			_pauseUiNotificationCueExecution = false;
		}

		/// <summary>
		/// Returns true only when two or more movable selected entities disagree on
		/// CurrentMotionState; zero or one movable entity counts as not mixed.
		/// </summary>
		private bool HasMixedMotionStates()
		{
			List<SpawnedObject> movableEntities = new List<SpawnedObject>();
			foreach (SpawnedObject entity in fdSensors.SelectedObjects)
			{
				if (entity?.NpcMotionState?.CanMove == true)
				{
					movableEntities.Add(entity);
				}
			}

			if (movableEntities.Count <= 1)
			{
				return false;
			}

			CharacterMotionStateEnum firstState = movableEntities[0].NpcMotionState.CurrentMotionState;
			foreach (SpawnedObject entity in movableEntities)
			{
				if (entity.NpcMotionState.CurrentMotionState != firstState)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the shared CurrentMotionState of the movable selected entities, or null when
		/// there are none or any of them differ; the first entity is also compared with itself,
		/// which changes nothing.
		/// </summary>
		private CharacterMotionStateEnum? GetCommonMotionState()
		{
			List<SpawnedObject> movableEntities = new List<SpawnedObject>();
			foreach (SpawnedObject entity in fdSensors.SelectedObjects)
			{
				if (entity?.NpcMotionState?.CanMove == true)
				{
					movableEntities.Add(entity);
				}
			}

			if (movableEntities.Count == 0)
			{
				return null;
			}

			CharacterMotionStateEnum firstState = movableEntities[0].NpcMotionState.CurrentMotionState;
			foreach (SpawnedObject entity in movableEntities)
			{
				if (entity.NpcMotionState.CurrentMotionState != firstState)
				{
					return null;
				}
			}

			return firstState;
		}

		private void OnMeanderToggleChanged(bool isOn)
		{
			if (_pauseUiNotificationCueExecution)
			{
				return;
			}

			// Toggles in the group also fire with false when another is switched on, so only the
			// turn-on acts. The cue goes to each movable selected entity, not just the primary
			// one.
			if (!isOn)
			{
				return;
			}

			foreach (SpawnedObject entity in fdSensors.SelectedObjects)
			{
				if (entity?.NpcMotionState?.CanMove == true)
				{
					Cue.CreateAndExecute("Character.SetMotionState", new { state = CharacterMotionStateEnum.Meander }, entity.Id);
				}
			}
		}

		private void OnHoldPositionToggleChanged(bool isOn)
		{
			if (_pauseUiNotificationCueExecution)
			{
				return;
			}

			if (!isOn)
			{
				return;
			}

			foreach (SpawnedObject entity in fdSensors.SelectedObjects)
			{
				if (entity?.NpcMotionState?.CanMove == true)
				{
					Cue.CreateAndExecute("Character.SetMotionState", new { state = CharacterMotionStateEnum.HoldPosition }, entity.Id);
				}
			}
		}

		private void OnFollowToggleChanged(bool isOn)
		{
			if (_pauseUiNotificationCueExecution)
			{
				return;
			}

			if (!isOn)
			{
				return;
			}

			// No cue is sent yet: the follow target is chosen afterwards, for example through
			// followShipButton, while fdSensors is in FollowTargetSelection mode.
			fdSensors.SetClickMode(FdSensors.SensorClickMode.FollowTargetSelection);
			followTargetSelection.Show(false);
		}

		private void OnAttackMotionToggleChanged(bool isOn)
		{
			if (_pauseUiNotificationCueExecution)
			{
				return;
			}

			if (!isOn)
			{
				return;
			}

			fdSensors.SetClickMode(FdSensors.SensorClickMode.AttackMotionTargetSelection);
			attackMotionTargetSelection.Show(false);
		}

		/// <summary>
		/// Sends the same raw slider value to every movable selected entity; the slider itself is
		/// shown only for single selections.
		/// </summary>
		private void OnNormalizedSpeedSliderChanged(float sliderValue)
		{
			if (_pauseUiNotificationCueExecution)
			{
				return;
			}

			foreach (SpawnedObject entity in fdSensors.SelectedObjects)
			{
				if (entity?.NpcMotionState?.CanMove == true)
				{
					Cue.CreateAndExecute("Character.SetNormalizedSpeed", new { value = sliderValue }, entity.Id);
				}
			}
		}

		private void OnCharacterSensorSpriteChanged(int objectId, Sprite newValue)
		{
			// Only sprite changes for the assigned ship matter, since the select-ship images
			// depict it.
			if (objectId != fdSensors.AssignedShip.Id)
			{
				return;
			}

			foreach (Image shipImage in selectShipImages)
			{
				shipImage.sprite = newValue;
			}
		}

		/// <summary>
		/// Returning to Default and replaying the cached selection reloads the toggles from the
		/// real motion state, so a follow toggle switched on and then cancelled falls back to the
		/// object's current mode.
		/// </summary>
		private void OnCloseFollowTargetSelection()
		{
			fdSensors.SetClickMode(FdSensors.SensorClickMode.Default);
			OnCharacterSelected(_selectedObject);
		}

		private void OnFollowShipButtonClicked()
		{
			foreach (SpawnedObject entity in fdSensors.SelectedObjects)
			{
				if (entity?.NpcMotionState?.CanMove == true)
				{
					// The payload carries the assigned ship's Id as the target alongside the
					// Follow state, while each cue is addressed to the moving entity's own Id.
					Cue.CreateAndExecute("Character.SetMotionState", new { state = CharacterMotionStateEnum.Follow, Id = fdSensors.AssignedShip.Id }, entity.Id);
				}
			}

			OnCloseFollowTargetSelection();
		}

		private void OnCloseAttackMotionTargetSelection()
		{
			fdSensors.SetClickMode(FdSensors.SensorClickMode.Default);
			OnCharacterSelected(_selectedObject);
		}

		private void OnAttackMotionShipButtonClicked()
		{
			foreach (SpawnedObject entity in fdSensors.SelectedObjects)
			{
				if (entity?.NpcMotionState?.CanMove == true)
				{
					Cue.CreateAndExecute("Character.SetMotionState", new { state = CharacterMotionStateEnum.AttackMotion, Id = fdSensors.AssignedShip.Id }, entity.Id);
				}
			}

			OnCloseAttackMotionTargetSelection();
		}

		private void OnSensorBackgroundButtonClicked()
		{
			// Passes the raw screen-space mouse position together with blipContainer; turning it
			// into a destination is left to fdSensors.
			fdSensors.CharacterGoToPoint(blipContainer, Input.mousePosition);
		}
	}
}

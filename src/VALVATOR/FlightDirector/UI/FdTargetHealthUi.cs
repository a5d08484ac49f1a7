/*
 * Keeps a health and shields panel in step with the selection reported by fdSensors, and turns the
 * user's slider and toggle edits into cues addressed to the selected object's Id. On each
 * selection event, the selection count picks the single or multi container. For one object, the
 * controls are shown or hidden from its NpcHealthState maxima and then loaded with its current
 * values. _pauseUiNotificationCueExecution is raised during that load, and every change handler
 * checks it first, so values copied from the state are not sent back as cues.
 */
using System;
using VALVATOR.NPCs;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Scripting;
using UnityEngine;
using UnityEngine.UI;

namespace VALVATOR.FlightDirector.UI
{
	public class FdTargetHealthUi : MonoBehaviour
	{
		[SerializeField] private FdSensors fdSensors;

		[Header("Single Selection")]
		[SerializeField] private GameObject singleSelectContainer;
		[SerializeField] private VALVATOR.UI.CycleProtectedSlider healthSlider;
		[SerializeField] private VALVATOR.UI.CycleProtectedSlider shieldsSlider;
		[SerializeField] private Toggle healthRegenToggle;
		[SerializeField] private Toggle shieldsRegenToggle;
		[SerializeField] private Toggle damageAbsorptionToggle;

		[Header("Multi Selection")]
		[SerializeField] private GameObject multiSelectContainer;

		/// <summary>
		/// True only while UpdateSingleSelection writes state into the controls; setting
		/// Toggle.isOn raises onValueChanged, so without this guard loading a selection would send
		/// a cue for every toggle.
		/// </summary>
		private bool _pauseUiNotificationCueExecution;

		/// <summary>
		/// Each subscription is paired with a removal in OnDisable, so a disabled panel reacts
		/// neither to selection nor to control changes.
		/// </summary>
		private void OnEnable()
		{
			fdSensors.OnCharacterSelectedEvent += OnCharacterSelected;
			healthSlider.OnValueChanged += OnHealthSliderChanged;
			shieldsSlider.OnValueChanged += OnShieldsSliderChanged;
			healthRegenToggle.onValueChanged.AddListener(OnHealthRegenToggleChanged);
			shieldsRegenToggle.onValueChanged.AddListener(OnShieldsRegenToggleChanged);
			damageAbsorptionToggle.onValueChanged.AddListener(OnDamageAbsorptionToggleChanged);
		}

		private void OnDisable()
		{
			fdSensors.OnCharacterSelectedEvent -= OnCharacterSelected;
			healthSlider.OnValueChanged -= OnHealthSliderChanged;
			shieldsSlider.OnValueChanged -= OnShieldsSliderChanged;
			healthRegenToggle.onValueChanged.RemoveListener(OnHealthRegenToggleChanged);
			shieldsRegenToggle.onValueChanged.RemoveListener(OnShieldsRegenToggleChanged);
			damageAbsorptionToggle.onValueChanged.RemoveListener(OnDamageAbsorptionToggleChanged);
		}

		private void OnCharacterSelected(SpawnedObject selectedObject)
		{
			// Zero selected hides both containers, one shows the single panel, and any larger
			// count shows the multi panel.
			int selectionCount = fdSensors.SelectedObjects.Count;

			if (selectionCount == 0)
			{
				singleSelectContainer.SetActive(false);
				multiSelectContainer.SetActive(false);
				return;
			}

			if (selectionCount == 1)
			{
				singleSelectContainer.SetActive(true);
				multiSelectContainer.SetActive(false);
				UpdateSingleSelection(selectedObject);
				return;
			}

			singleSelectContainer.SetActive(false);
			multiSelectContainer.SetActive(true);
			UpdateMultiSelection();
		}

		private void UpdateSingleSelection(SpawnedObject selectedObject)
		{
			if (selectedObject == null)
			{
				return;
			}

			NpcHealthState healthState = selectedObject.NpcHealthState;
			if (healthState != null)
			{
				_pauseUiNotificationCueExecution = true;
				// A control appears only when its pool exists: MaxHealth or MaxShields above zero,
				// and for a regen toggle also a regen rate not approximately zero.
				healthSlider.gameObject.SetActive(healthState.MaxHealth > 0f);
				shieldsSlider.gameObject.SetActive(healthState.MaxShields > 0f);
				healthRegenToggle.gameObject.SetActive(healthState.MaxHealth > 0f && !Mathf.Approximately(healthState.HealthRegenPerSecond, 0f));
				shieldsRegenToggle.gameObject.SetActive(healthState.MaxShields > 0f && !Mathf.Approximately(healthState.ShieldsRegenPerSecond, 0f));
				damageAbsorptionToggle.gameObject.SetActive(healthState.MaxHealth > 0f);
				// Sliders hold fractions of the maximum, e.g. Health 30 of MaxHealth 120 gives
				// 0.25; a zero maximum gives 0 instead of dividing by zero.
				healthSlider.SafeSetValue(healthState.MaxHealth > 0f ? healthState.Health / healthState.MaxHealth : 0f);
				shieldsSlider.SafeSetValue(healthState.MaxShields > 0f ? healthState.Shields / healthState.MaxShields : 0f);
				healthRegenToggle.isOn = healthState.HealthRegenEnabled;
				shieldsRegenToggle.isOn = healthState.ShieldsRegenEnabled;
				damageAbsorptionToggle.isOn = healthState.DamageAbsorptionEnabled;
				_pauseUiNotificationCueExecution = false;
				return;
			}

			// An object without a health state hides every control while the single container
			// itself stays visible.
			healthSlider.gameObject.SetActive(false);
			shieldsSlider.gameObject.SetActive(false);
			healthRegenToggle.gameObject.SetActive(false);
			shieldsRegenToggle.gameObject.SetActive(false);
			damageAbsorptionToggle.gameObject.SetActive(false);
		}

		private void UpdateMultiSelection()
		{
		}

		private void OnHealthSliderChanged(float sliderValue)
		{
			if (_pauseUiNotificationCueExecution)
			{
				return;
			}

			// Reverses the fraction: 0.25 on a MaxHealth of 120 sends 30. NpcHealthState is read
			// with ?. so the product is a nullable float.
			float? newHealth = sliderValue * fdSensors.SelectedObject.NpcHealthState?.MaxHealth;
			Cue.CreateAndExecute("Character.SetHealth", new { value = newHealth }, fdSensors.SelectedObject.Id);
		}

		private void OnShieldsSliderChanged(float sliderValue)
		{
			if (_pauseUiNotificationCueExecution)
			{
				return;
			}

			float? newShields = sliderValue * fdSensors.SelectedObject.NpcHealthState?.MaxShields;
			Cue.CreateAndExecute("Character.SetShields", new { value = newShields }, fdSensors.SelectedObject.Id);
		}

		private void OnHealthRegenToggleChanged(bool isOn)
		{
			if (_pauseUiNotificationCueExecution)
			{
				return;
			}

			// Toggle edits send the new flag unchanged to the selected object's Id, with no
			// conversion.
			Cue.CreateAndExecute("Character.SetHealthRegenEnabled", new { value = isOn }, fdSensors.SelectedObject.Id);
		}

		private void OnShieldsRegenToggleChanged(bool isOn)
		{
			if (_pauseUiNotificationCueExecution)
			{
				return;
			}

			Cue.CreateAndExecute("Character.SetShieldsRegenEnabled", new { value = isOn }, fdSensors.SelectedObject.Id);
		}

		private void OnDamageAbsorptionToggleChanged(bool isOn)
		{
			if (_pauseUiNotificationCueExecution)
			{
				return;
			}

			Cue.CreateAndExecute("Character.SetDamageAbsorptionEnabled", new { value = isOn }, fdSensors.SelectedObject.Id);
		}
	}
}

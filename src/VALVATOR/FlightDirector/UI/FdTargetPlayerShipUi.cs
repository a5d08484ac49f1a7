/*
 * Shows container only while exactly one object is selected and that object is fdSensors' assigned
 * ship.
 */
using UnityEngine;

namespace VALVATOR.FlightDirector.UI
{
	public class FdTargetPlayerShipUi : MonoBehaviour
	{
		[SerializeField] private FdSensors fdSensors;
		[SerializeField] private GameObject container;

		/// <summary>
		/// The handler is added in Awake and removed in OnDestroy, so it keeps running while the
		/// component is disabled.
		/// </summary>
		private void Awake()
		{
			fdSensors.OnCharacterSelectedEvent += OnCharacterSelected;
		}

		private void OnDestroy()
		{
			fdSensors.OnCharacterSelectedEvent -= OnCharacterSelected;
		}

		private void OnCharacterSelected(NPCs.Spawning.SpawnedObject selectedObject)
		{
			container.SetActive(fdSensors.SelectedObjects != null &&
								fdSensors.SelectedObjects.Count == 1 &&
			                    selectedObject != null && 
			                    selectedObject.Id == fdSensors.AssignedShip.Id);
		}
	}
}

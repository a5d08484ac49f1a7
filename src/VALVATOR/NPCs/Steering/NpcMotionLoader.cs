/*
 * Builds an NPC's motion rig. It initializes the behaviour handler from config and instantiates
 * the vehicle prefab under prefabParent, bound to the character's transform and rigidbody. It then
 * instantiates the motion prefab under the vehicle and passes everything to that prefab's
 * NpcMotion.
 */
using VALVATOR.Config;
using VALVATOR.NPCs.Spawning;
using UnityEngine;
using UnitySteer.Behaviors;

namespace VALVATOR.NPCs.Steering
{
    public class NpcMotionLoader : MonoBehaviour
    {
        [SerializeField] private SpawnedObject spawnedObject;
        [SerializeField] private Rigidbody characterRigidbody;
        [SerializeField] private Transform prefabParent;
        [SerializeField] private MotionBehaviorHandler motionBehaviorHandler;
        
        [Header("Motion Prefabs")]
        [SerializeField] private Transform vehiclePrefab;
        [SerializeField] private Transform motion3dPrefab;

        public void Initialize(NpcBehaviorConfig behaviorConfig, bool warpIn, Vector3 warpInPosition)
        {
            // Initialized before NpcMotion wires the ram controller's arrival event to this
            // handler.
            motionBehaviorHandler.Initialize(behaviorConfig);
            
            var vehicleTransform = Instantiate(vehiclePrefab, prefabParent);
            var vehicle = vehicleTransform.GetComponent<AutonomousVehicle>();
            vehicle.Initialize(spawnedObject.transform, characterRigidbody);
            
            var motion3dTransform = Instantiate(motion3dPrefab, vehicleTransform);
            // Runs after the motion prefab is parented under the vehicle, so any steering
            // components in that prefab already exist when this runs.
            vehicle.InitializeSteeringComponents();
            
            var npcMotion = motion3dTransform.GetComponent<NpcMotion>();
            // The motion prefab must carry an NpcMotion component, and the warp-in arguments pass
            // through unchanged.
            npcMotion.Initialize(spawnedObject, vehicle, motionBehaviorHandler, warpIn, warpInPosition);
        }
    }
}

/*
 * Builds two of the roots that Scene.Build completes: the Stage, and the NPC prefab. The Stage
 * holds the network manager, time, scripting, the character spawner and the content-pack loaders.
 * The NPC prefab references separate vehicle and motion prefabs through their transforms.
 * Scene.Build calls BuildNpcPrefab before BuildStage, because the spawner is handed NpcPrefab and
 * would otherwise receive null. The motion prefab is not among Scene.Build's completed roots, so
 * BuildNpcPrefab completes it itself once its controls are wired.
 */
using UnityEngine;
using UnitySteer.Behaviors;
using VALVATOR.AddressableScripts;
using VALVATOR.Audio;
using VALVATOR.Inventory;
using VALVATOR.NPCs;
using VALVATOR.NPCs.Combat;
using VALVATOR.NPCs.Spawning;
using VALVATOR.NPCs.Steering;
using VALVATOR.Networking;
using VALVATOR.Scripting;
using VALVATOR.Setup;
using VALVATOR.Ship.CrewStations;
using VALVATOR.Ship.Weapons;
using VALVATOR.Visuals.Effects;

namespace Valvator.Example
{
    public sealed partial class Scene
    {
        // The Stage scene: network manager, time, scripts, spawner and the content-pack loaders.
        private void BuildStage()
        {
            // The Stage is parentless and therefore inactive until Scene.Build activates it.
            Stage = SceneBuilder.Node("Stage");
            Stage.Add<ValvatorNetworkManager>();
            Stage.Add<TimeState>();
            Stage.Add<ScriptUtility>();
            // NpcPrefab must already exist here, which is why the NPC prefab is built first.
            Stage.Add<CharacterSpawner>().Wire("npcPrefab", NpcPrefab);
            Stage.Add<ModelLoader>();
            Stage.Add<WeaponLoader>();
            Stage.Add<CrewStationSpriteLoader>();
            Stage.Add<InventoryLoader>();
            Stage.Add<SoundEffectLoader>();
        }

        // The NPC prefab with its vehicle and motion-control prefabs.
        private void BuildNpcPrefab()
        {
            var vehicle = Engine.CreatePrefab("Vehicle");
            vehicle.Add<AutonomousVehicle>();

            var motion = Engine.CreatePrefab("Motion3D");
            var npcMotion = motion.Add<NpcMotion>();
            // The curve falls linearly from 4 at time 0 to 0.5 at time 1; at time 0.5 it gives
            // 2.25.
            npcMotion.Wire("turnTimeCurve", AnimationCurve.Linear(0f, 4f, 1f, 0.5f));
            // Each control comes from Control, which gives it its own SteerForPoint on its own
            // child. The motion prefab therefore holds many SteerForPoint components, which
            // Complete could not tell apart, so every control is wired by name.
            npcMotion.Wire("meanderControl", Control<Meander3D>(motion, "Meander"));
            npcMotion.Wire("followControl", Control<Pursuit3D>(motion, "Follow"));
            var combat = Control<CombatMotion3D>(motion, "Combat");
            // Combat also gets a SteerForForward on its own child, wired by name before it is
            // passed to the motion.
            combat.Wire("steerForForward", combat.gameObject.Add<SteerForForward>());
            npcMotion.Wire("combatMotionControl", combat);
            // The go-to-point control is handed the NpcMotion back, so the two reference each
            // other within the same prefab.
            npcMotion.Wire("goToPointControl", Control<GoToPoint3D>(motion, "GoToPoint").Wire("npcMotion", npcMotion));
            // Follow and Ram are both Pursuit3D children, which is another reason the controls are
            // named rather than left to Complete; Ram alone gets an arrival distance of 50.
            npcMotion.Wire("ramControl", Control<Pursuit3D>(motion, "Ram").Wire("arrivalDistance", 50f));
            npcMotion.Wire("patrolControl", Control<Patrol3D>(motion, "Patrol"));
            // Warp-out is made directly rather than through Control, so it gets a SteerForForward
            // but no SteerForPoint.
            var warpOut = motion.Child<WarpOut3D>("WarpOut");
            warpOut.Wire("steerForForward", warpOut.gameObject.Add<SteerForForward>());
            npcMotion.Wire("warpOutControl", warpOut);

            NpcPrefab = Engine.CreatePrefab("Npc");
            NpcPrefab.Add<SpawnedObject>();
            NpcPrefab.Add<CharacterStateBase>();
            NpcPrefab.Add<NpcHealthState>();
            // The two death-sound lists share a type, so both are wired to the appearance state by
            // name.
            var initialDeathSounds = NpcPrefab.Child<VALVATOR.Networking.SyncListString>("InitialDeathSounds");
            var finalDeathSounds = NpcPrefab.Child<VALVATOR.Networking.SyncListString>("FinalDeathSounds");
            NpcPrefab.Add<NpcAppearanceState>().Wire("initialDeathSoundList", initialDeathSounds).Wire("finalDeathSoundList", finalDeathSounds);
            NpcPrefab.Add<NpcAffiliationState>();
            NpcPrefab.Add<NpcCombatState>();
            NpcPrefab.Add<CombatBase>();
            var motionParent = SceneBuilder.Node("Motion", NpcPrefab.transform);
            // The motion loader gets the Motion child's transform, plus the vehicle and motion
            // prefabs by their transforms rather than their GameObjects.
            NpcPrefab.Add<NpcMotionLoader>().Wire("prefabParent", motionParent.transform)
                .Wire("vehiclePrefab", vehicle.transform).Wire("motion3dPrefab", motion.transform);
            NpcPrefab.Add<NpcMotionState>();
            NpcPrefab.Add<MotionBehaviorHandler>();
            NpcPrefab.Add<CollisionHandler>();
            NpcPrefab.Add<DetectableObject>();
            var modelContainer = SceneBuilder.Node("ModelContainer", NpcPrefab.transform);
            var modelParent = SceneBuilder.Node("ModelParent", modelContainer.transform);
            // The undrawn unit box that a model is fitted into before the character's size scales it.
            var boundingBox = modelParent.Child<MeshRenderer>("BoundingBox");
            boundingBox.enabled = false;
            NpcPrefab.Add<ModelPositionSmoother>().Wire("modelContainer", modelContainer.transform);
            // On the container, which the model's trails stay under once it is detached.
            modelContainer.Add<VisualEffectScaler>();
            modelContainer.Add<DelayedTrailRendererStarter>();
            // The audio-player prefab is a separate object holding only an AudioSource, and it is
            // passed as its GameObject.
            NpcPrefab.Add<CharacterModelLoader>().Wire("modelParent", modelParent.transform).Wire("boundingObject", boundingBox.gameObject)
                .Wire("audioPlayerPrefab", Engine.CreatePrefab("AudioPlayer").Add<AudioSource>().gameObject);
            // Scene.Build appends only NpcPrefab to its completed roots, so the motion prefab's
            // remaining empty fields are filled here, with the motion prefab itself as the root.
            SceneBuilder.Complete(motion);
        }

        /// <summary>
        /// Creates a child of type T named after the control, adds a SteerForPoint to that same
        /// child, wires it in, and returns the control so further Wire calls can chain.
        /// </summary>
        private static T Control<T>(GameObject motion, string name) where T : Component
        {
            var control = motion.Child<T>(name);
            control.Wire("steerForPoint", control.gameObject.Add<SteerForPoint>());
            return control;
        }
    }
}

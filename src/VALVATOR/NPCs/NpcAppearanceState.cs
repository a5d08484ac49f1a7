/*
 * Holds a spawned object's networked model, exhaust style, sensor sprite and colour, and death
 * sound lists. The server sets them from a CharacterConfig; sensor sprite and colour can change
 * later through set-command signals. On clients, a model change raises OnModelSetOnClient with the
 * exhaust style, then OnSizeChanged with the current size. A sensor sprite change requests the
 * Sprite by name, then stores and announces it by id when the callback delivers it. Size signals
 * for this object's id are forwarded through OnSizeChanged too.
 */
using System;
using deVoid.Utils;
using Mirror;
using UnityEngine;
using VALVATOR.Config;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Networking;
using VALVATOR.NPCs.Spawning;
using VALVATOR.Scripting;

namespace VALVATOR.NPCs
{
    // Model, exhaust, sensor sprite and death sounds of a spawned object.
    public class NpcAppearanceState : NetworkBehaviour
    {
        [SerializeField] private SpawnedObject spawnedObject;
        [SerializeField] private SyncListString initialDeathSoundList;
        [SerializeField] private SyncListString finalDeathSoundList;

        /// <summary>
        /// Has no hook. It reaches listeners only with a model change, so changing it alone raises
        /// nothing.
        /// </summary>
        [SyncVar] private string exhaustStyle;
        [SyncVar(hook = nameof(OnModelChanged))] private string model;
        [SyncVar(hook = nameof(OnSensorSpriteChanged))] private string sensorSprite;
        [SyncVar(hook = nameof(OnSensorSpriteColorChanged))] private string sensorSpriteColor;

        /// <summary>
        /// Stays null until the first sprite request calls back.
        /// </summary>
        public Sprite SensorSprite { get; private set; }
        public string SensorSpriteColor => sensorSpriteColor;
        public SyncListString InitialDeathSoundList => initialDeathSoundList;
        public SyncListString FinalDeathSoundList => finalDeathSoundList;

        public event Action<string, string> OnModelSetOnClient;
        public event Action<float> OnSizeChanged;

        private void Awake()
        {
            Signals.Get<CharacterSetSensorSpriteCommandSignal>().AddListener(CmdSetSensorSprite);
            Signals.Get<CharacterSetSensorSpriteColorCommandSignal>().AddListener(CmdSetSensorSpriteColor);
            // The size signal is global for all characters, so OnCharacterSizeChanged filters by
            // id.
            Signals.Get<CharacterSizeChangedSignal>().AddListener(OnCharacterSizeChanged);
        }

        private void OnDestroy()
        {
            Signals.Get<CharacterSetSensorSpriteCommandSignal>().RemoveListener(CmdSetSensorSprite);
            Signals.Get<CharacterSetSensorSpriteColorCommandSignal>().RemoveListener(CmdSetSensorSpriteColor);
            Signals.Get<CharacterSizeChangedSignal>().RemoveListener(OnCharacterSizeChanged);
        }

        [Server]
        public void Initialize(CharacterConfig config)
        {
            exhaustStyle = config.exhaustStyle;
            model = config.model;
            sensorSprite = config.sensorSprite;
            sensorSpriteColor = config.sensorSpriteColor;
            // Null sound lists in the config are skipped. Entries are added to the synced lists.
            config.initialDeathSounds?.ForEach(initialDeathSoundList.Add);
            config.finalDeathSounds?.ForEach(finalDeathSoundList.Add);
        }

        // Data: { "value": "<image path in the content pack>" }
        [Command(requiresAuthority = false)]
        private void CmdSetSensorSprite(int targetObjectId, string data)
        {
            if (spawnedObject.TryParseCue(targetObjectId, data, out MultipurposeStringValueCue cue)) sensorSprite = cue.value;
        }

        // Data: { "value": "#RRGGBB" }
        [Command(requiresAuthority = false)]
        private void CmdSetSensorSpriteColor(int targetObjectId, string data)
        {
            if (spawnedObject.TryParseCue(targetObjectId, data, out MultipurposeStringValueCue cue)) sensorSpriteColor = cue.value;
        }

        private void OnModelChanged(string oldValue, string newValue)
        {
            // Passes whatever exhaust style the client holds at the moment the model changes.
            OnModelSetOnClient?.Invoke(newValue, exhaustStyle);
            // Reads the size from the sibling character state, so a new model starts at the
            // character's current size.
            OnSizeChanged?.Invoke(spawnedObject.CharacterState.Size);
        }

        private void OnSensorSpriteChanged(string oldValue, string newValue)
        {
            // SensorSprite and the announcement change only inside the callback, once a sprite
            // arrives for the new name.
            Signals.Get<RequestSensorSpriteSignal>().Dispatch(newValue, sprite =>
            {
                SensorSprite = sprite;
                Signals.Get<CharacterSensorSpriteChangedSignal>().Dispatch(spawnedObject.Id, sprite);
            });
        }

        private void OnSensorSpriteColorChanged(string oldValue, string newValue) => Signals.Get<CharacterSensorSpriteColorChangedSignal>().Dispatch(spawnedObject.Id, newValue);

        private void OnCharacterSizeChanged(int id, float newSize)
        {
            // Ignores size changes that belong to other characters.
            if (id == spawnedObject.Id)
            {
                OnSizeChanged?.Invoke(newSize);
            }
        }
    }
}

/*
 * Sets up a fixed set of quick-access buttons from the flight director config each time that
 * config loads. Each button in use gets an effect id, colour, icon and tooltip. A left click sends
 * a play cue for that effect to the assigned ship and a right click sends a stop cue. Listening is
 * tied to OnEnable and OnDisable, so a config load while the component is disabled is not picked
 * up.
 */
using System;
using System.Collections.Generic;
using VALVATOR.Audio;
using VALVATOR.CoreTypes;
using VALVATOR.Scripting;
using EditorAttributes;
using VALVATOR.Scripting.Cues;
using VALVATOR.UI;
using Template.Scripts.UI;
using UnityEngine;
using UnityEngine.Events;

namespace VALVATOR.FlightDirector.UI.Dashboard
{
    public class FdQuickAccessSoundEffectUi : MonoBehaviour
    {
        /// <summary>
        /// One inspector-assigned button slot with the widgets that display its effect; id holds
        /// the effect last assigned to it.
        /// </summary>
        [Serializable]
        public class SoundEffectButton
        {
            [ReadOnly]
            public string id;
            public MultiClickableButton button;
            public ColorBlockSetter colorBlockSetter;
            public AsyncSpriteSetter iconSetter;
            public Tooltip tooltip;
        }

        [SerializeField]
        private AssignedShip assignedShip;

        [SerializeField]
        private FdConfigLoader fdConfigLoader;

        [SerializeField]
        private List<SoundEffectButton> soundEffectButtons;

        private void OnEnable()
        {
            fdConfigLoader.OnConfigLoaded += OnConfigLoaded;
        }

        private void OnDisable()
        {
            fdConfigLoader.OnConfigLoaded -= OnConfigLoaded;
        }

        private void OnConfigLoaded()
        {
            foreach (var soundEffectButton in soundEffectButtons)
            {
                // All buttons are hidden first, so slots left over from a longer earlier list do
                // not stay visible.
                soundEffectButton.button.gameObject.SetActive(false);
            }

            // Only as many slots as both lists allow are filled. For example, 8 buttons with 5
            // configured effects shows buttons 0 to 4, and 12 effects with 8 buttons leaves the
            // last 4 effects out.
            var numQuickAccessSoundEffects = Mathf.Min(soundEffectButtons.Count, fdConfigLoader.FlightDirectorConfig.quickAccessSoundEffects.Count);
            for (int i = 0; i < numQuickAccessSoundEffects; i++)
            {
                var soundEffectButton = soundEffectButtons[i];
                var soundEffectId = fdConfigLoader.FlightDirectorConfig.quickAccessSoundEffects[i].id;

                // Setup and enable the button
                soundEffectButton.button.gameObject.SetActive(true);

                // Setup the UI
                soundEffectButton.id = soundEffectId;

                soundEffectButton.colorBlockSetter.SetColor(fdConfigLoader.FlightDirectorConfig.quickAccessSoundEffects[i].color);

                // soundEffectId is declared inside the loop, so each lambda captures its own
                // button's id.
                soundEffectButton.button.onLeftClick.AddListener(() => OnQuickAccessButtonClick(soundEffectId));
                soundEffectButton.button.onRightClick.AddListener(() => OnQuickAccessButtonRightClick(soundEffectId));

                soundEffectButton.iconSetter.SetSprite(fdConfigLoader.FlightDirectorConfig.quickAccessSoundEffects[i].iconRelativePath);

                // The tooltip shows the prettified id, while the cues use the raw id.
                var prettySoundEffectId = SoundEffect.Prettify(soundEffectId);
                soundEffectButton.tooltip.SetText(prettySoundEffectId);
            }
        }

        private void OnQuickAccessButtonClick(string id)
        {
            Cue.CreateAndExecute("Audio.PlaySoundEffect", new IdValueObject<string>(id), assignedShip.Id);
        }

        private void OnQuickAccessButtonRightClick(string id)
        {
            Cue.CreateAndExecute("Audio.StopSoundEffect", new IdValueObject<string>(id), assignedShip.Id);
        }
    }
}

/*
 * Serializable settings for a Control Center module, one level deep: the module holds three
 * sliders, two flip switches, two hex buttons and a system panel. Validate fills in missing parts
 * in place after deserialization, leaving present values untouched.
 */
using System;

namespace VALVATOR.Config.CrewStations
{
    // Settings of a station's Control Center module: three sliders, two flip switches, two hex buttons, a system.
    [Serializable]
    public class ControlCenterModuleSettings
    {
        public SliderGizmoSettings sliderA;
        public SliderGizmoSettings sliderB;
        public SliderGizmoSettings sliderC;
        public FlipSwitchGizmoSettings flipSwitchA;
        public FlipSwitchGizmoSettings flipSwitchB;
        public HexButtonGizmoSettings buttonA;
        public HexButtonGizmoSettings buttonB;
        public ControlCenterSystemSettings system;

        // Fills what the JSON left out, so that every gizmo and the system can be read.
        public void Validate()
        {
            sliderA = Validated(sliderA);
            sliderB = Validated(sliderB);
            sliderC = Validated(sliderC);
            flipSwitchA ??= new FlipSwitchGizmoSettings();
            flipSwitchB ??= new FlipSwitchGizmoSettings();
            buttonA ??= new HexButtonGizmoSettings();
            buttonB ??= new HexButtonGizmoSettings();
            system ??= new ControlCenterSystemSettings();
            // Only the system title gets an empty-string default; its label and imagePath, and
            // every gizmo's strings, can stay null.
            system.title ??= string.Empty;
        }

        /// <summary>
        /// Shared by the three sliders: creates the slider if missing and swaps a null label array
        /// for an empty one, so a reader counting incrementLabels sees 0 rather than null. An
        /// existing slider comes back as the same instance with its title unchanged.
        /// </summary>
        private static SliderGizmoSettings Validated(SliderGizmoSettings slider)
        {
            slider ??= new SliderGizmoSettings();
            slider.incrementLabels ??= Array.Empty<string>();
            return slider;
        }
    }

    [Serializable]
    public class SliderGizmoSettings
    {
        public string title;
        public string[] incrementLabels;
    }

    [Serializable]
    public class FlipSwitchGizmoSettings
    {
        public string label;
    }

    [Serializable]
    public class HexButtonGizmoSettings
    {
        public string title;
        public string label;
        public string spritePath;
    }

    [Serializable]
    public class ControlCenterSystemSettings
    {
        public string title;
        public string label;
        public string imagePath;
    }
}

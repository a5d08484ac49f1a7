/*
 * Serializable procedure step: a station name, a GizmoType, and slider, switch and display-text
 * values.
 */
using System;
using UnityEngine;

namespace VALVATOR.CoreTypes {
    [Serializable]
    public class ControlCenterProcedureTask {
        public string station;
        public GizmoType gizmoType;
        public int sliderValue;
        public bool switchValue;
        public string displayText;
    }
}

using UnityEngine;

namespace VALVATOR.UI.CrewStations
{
    // The canvas of one module of a crew-station screen; its index is that of the module's tab.
    public class StationModuleCanvasUi : MonoBehaviour
    {
        /// <summary>
        /// Set per canvas in the inspector to match its module tab's index.
        /// </summary>
        [SerializeField] private int moduleIndex;

        public int ModuleIndex => moduleIndex;
    }
}

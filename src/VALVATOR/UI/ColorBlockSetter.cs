/*
 * Colors a Graphic from an HTML color string such as "#FF8800" or "red". An unparsable string logs
 * a warning and leaves the color unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VALVATOR.UI
{
    public class ColorBlockSetter : MonoBehaviour
    {
        [SerializeField] private Graphic targetGraphic;

        public void SetColor(string hexColor)
        {
            if (ColorUtility.TryParseHtmlString(hexColor, out var color))
            {
                targetGraphic.color = color;
            }
            else
            {
                Debug.LogWarning($"[ColorBlockSetter] Invalid color: {hexColor}");
            }
        }
    }
}

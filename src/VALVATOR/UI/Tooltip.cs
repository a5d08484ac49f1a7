/*
 * Holds a tooltip's text, editable in the inspector or through SetText.
 */
using UnityEngine;

namespace VALVATOR.UI
{
    public class Tooltip : MonoBehaviour
    {
        [SerializeField] private string text;

        public string Text => text;

        public void SetText(string newText)
        {
            text = newText;
        }
    }
}

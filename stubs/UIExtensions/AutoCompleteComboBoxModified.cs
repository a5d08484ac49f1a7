// Stand-in for the game's modified copy of Unity UI Extensions' AutoCompleteComboBox: a text box with a list of
// options; picking one raises OnItemSelected, SetValueWithoutNotify only shows a value.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    public class AutoCompleteComboBoxModified : MonoBehaviour
    {
        [SerializeField] private List<string> availableOptions = new List<string>();
        [SerializeField] private string text = string.Empty;

        public UnityEvent<string> OnItemSelected = new UnityEvent<string>();

        public IReadOnlyList<string> AvailableOptions => availableOptions;

        /// <summary>The value the box shows.</summary>
        public string Text => text;

        public void SetAvailableOptions(List<string> newOptions)
        {
            availableOptions = new List<string>(newOptions);
        }

        public void SetValueWithoutNotify(string value)
        {
            text = value;
        }

        /// <summary>Host-side (not the library's): picks an option from the list as a user would.</summary>
        public void PickOption(string option)
        {
            if (!availableOptions.Contains(option))
            {
                throw new ArgumentException($"'{option}' is not one of the combo box's options.", nameof(option));
            }
            text = option;
            OnItemSelected.Invoke(option);
        }
    }
}

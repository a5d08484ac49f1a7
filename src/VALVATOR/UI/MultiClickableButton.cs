/*
 * A Selectable that raises separate events for left and right pointer clicks. Other buttons are
 * ignored.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VALVATOR.UI
{
    public class MultiClickableButton : Selectable, IPointerClickHandler
    {
        public UnityEvent onLeftClick = new();
        public UnityEvent onRightClick = new();

        public void OnPointerClick(PointerEventData eventData)
        {
            // A non-interactable button ignores clicks completely.
            if (!IsInteractable())
                return;

            if (eventData.button == PointerEventData.InputButton.Left)
            {
                onLeftClick.Invoke();
            }
            else if (eventData.button == PointerEventData.InputButton.Right)
            {
                onRightClick.Invoke();
            }
        }
    }
}

/*
 * Shows or hides its GameObject by tweening a uniform scale between 0 and 1 with PrimeTween. It
 * activates the object before a show and deactivates it only after a hide finishes. Each call
 * first stops the running tween so an earlier one can't keep overwriting the scale.
 */
using PrimeTween;
using UnityEngine;

namespace Template.Scripts.UI
{
    // Shows or hides its object by scaling it in or out (at once when instant).
    public class ShowAndHideEffect : MonoBehaviour
    {
        [SerializeField] private float duration = 0.2f;

        private Tween _tween;

        public void Show(bool instant)
        {
            _tween.Stop();
            gameObject.SetActive(true);
            SetScale(instant ? 1f : 0f);
            if (!instant)
            {
                _tween = Tween.Custom(0f, 1f, duration, SetScale);
            }
        }

        public void Hide(bool instant)
        {
            _tween.Stop();
            // An object that is already inactive stays inactive, and no tween is started.
            if (instant || !gameObject.activeSelf)
            {
                gameObject.SetActive(false);
                return;
            }
            // Starts from the current scale, so hiding in the middle of a show shrinks from
            // wherever the show had reached.
            _tween = Tween.Custom(transform.localScale.x, 0f, duration, SetScale).OnComplete(() => gameObject.SetActive(false));
        }

        private void SetScale(float scale)
        {
            transform.localScale = Vector3.one * scale;
        }
    }
}

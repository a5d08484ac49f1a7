using deVoid.Utils;
using UnityEngine;
using UnityEngine.UI;
using VALVATOR.CoreTypes.Messaging;

namespace VALVATOR.UI
{
    // Loads an image from a path relative to the content pack through the sprite loader.
    public class AsyncSpriteSetter : MonoBehaviour
    {
        [SerializeField] private Image image;

        public void SetSprite(string relativePath)
        {
            // Each call's callback writes the image, and nothing cancels earlier requests, so the
            // last callback to run wins.
            Signals.Get<RequestCrewStationSpriteSignal>().Dispatch(relativePath, sprite => image.sprite = sprite);
        }
    }
}

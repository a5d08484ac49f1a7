using System;
using System.IO;
using deVoid.Utils;
using VALVATOR.Config;
using VALVATOR.CoreTypes.Messaging;
using UnityEngine;

namespace VALVATOR.Ship.CrewStations
{
    // Answers sprite requests (crew-station images, module icons, inventory icons, sensor sprites) with PNGs from the content pack.
    public class CrewStationSpriteLoader : MonoBehaviour
    {
        private void Awake()
        {
            Signals.Get<RequestCrewStationSpriteSignal>().AddListener(OnRequestSprite);
            Signals.Get<RequestSensorSpriteSignal>().AddListener(OnRequestSprite);
        }

        private void OnDestroy()
        {
            Signals.Get<RequestCrewStationSpriteSignal>().RemoveListener(OnRequestSprite);
            Signals.Get<RequestSensorSpriteSignal>().RemoveListener(OnRequestSprite);
        }

        /// <summary>
        /// Both request signals share this handler. The callback runs before this method returns
        /// and receives null on any failure.
        /// </summary>
        private void OnRequestSprite(string relativePath, Action<Sprite> callback)
        {
            callback?.Invoke(LoadSprite(relativePath));
        }

        private static Sprite LoadSprite(string relativePath)
        {
            // An empty path, a missing file or an undecodable file each log and answer null. The
            // crew-station requesters treat null as "no transfer" and unregister it.
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                Debug.LogWarning("[CrewStationSpriteLoader] Sprite requested with an empty path.");
                return null;
            }

            var path = Path.Combine(ConfigManager.ContentPackPath, relativePath);
            if (!File.Exists(path))
            {
                Debug.LogWarning($"[CrewStationSpriteLoader] Sprite file not found: {path}");
                return null;
            }

            // The 2x2 size is only a starting size; LoadImage resizes the texture to the image's
            // own dimensions.
            var texture = new Texture2D(2, 2);
            if (!texture.LoadImage(File.ReadAllBytes(path)))
            {
                Debug.LogWarning($"[CrewStationSpriteLoader] Failed to load image: {path}");
                return null;
            }

            // The sprite covers the whole texture and has a centred pivot.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}

using System;
using System.Collections.Generic;
using deVoid.Utils;
using UnityEngine;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.NPCs;

namespace VALVATOR.AddressableScripts
{
    // Answers model requests with the model prefab of that name; a model without
    // a prefab is a blank placeholder object whose NpcAppearanceController has nothing to draw.
    public class ModelLoader : MonoBehaviour
    {
        [SerializeField] private List<GameObject> models = new();

        private void Awake()
        {
            // The listener lives from Awake to OnDestroy.
            Signals.Get<RequestModelSignal>().AddListener(OnModelRequested);
        }

        private void OnDestroy()
        {
            Signals.Get<RequestModelSignal>().RemoveListener(OnModelRequested);
        }

        // The requester instantiates its own copy; a placeholder template goes at the end of the frame.
        private void OnModelRequested(string model, Action<GameObject> callback)
        {
            // Null entries are skipped. If names repeat, the first prefab in the list answers.
            var prefab = models.Find(m => m != null && m.name == model);
            if (prefab != null)
            {
                callback?.Invoke(prefab);
                return;
            }
            // A new placeholder is made for each request and carries the requested name. It is
            // created and destroyed even when callback is null.
            var placeholder = new GameObject(model, typeof(NpcAppearanceController));
            callback?.Invoke(placeholder);
            Destroy(placeholder);
        }
    }
}

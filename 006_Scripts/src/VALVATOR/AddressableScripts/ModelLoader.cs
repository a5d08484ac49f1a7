using System;
using deVoid.Utils;
using UnityEngine;
using VALVATOR.CoreTypes.Messaging;

namespace VALVATOR.AddressableScripts
{
    // Answers model requests. No art ships with the project: every model is a blank placeholder object.
    public class ModelLoader : MonoBehaviour
    {
        private void Awake()
        {
            Signals.Get<RequestModelSignal>().AddListener(OnModelRequested);
        }

        private void OnDestroy()
        {
            Signals.Get<RequestModelSignal>().RemoveListener(OnModelRequested);
        }

        // The requester instantiates its own copy; the template goes at the end of the frame.
        private void OnModelRequested(string model, Action<GameObject> callback)
        {
            var placeholder = new GameObject(model);
            callback?.Invoke(placeholder);
            Destroy(placeholder);
        }
    }
}

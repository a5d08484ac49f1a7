/*
 * Raises a UnityEvent set up in the scene, once, from the component's Start.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Template.Scripts.Utilities
{
    public class MonoBehaviorEventUtility : MonoBehaviour
    {
        public UnityEvent onStart = new();

        private void Start()
        {
            onStart.Invoke();
        }
    }
}

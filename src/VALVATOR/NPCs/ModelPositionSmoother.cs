/*
 * Detaches a model container from this object, then eases it toward this object's position and
 * rotation every frame until this component is destroyed.
 */
using VALVATOR.NPCs.Spawning;
using EditorAttributes;
using UnityEngine;

namespace VALVATOR.NPCs
{
    public class ModelPositionSmoother : MonoBehaviour
    {
        [SerializeField]
        private Transform modelContainer;

        private bool _following;
        private Transform _target;
        private const float SmoothSpeed = 10f;

        private void LateUpdate()
        {
            if (!_following) return;

            // This blend factor does not depend on frame rate. At 60 frames per second t is about
            // 0.15, so each frame closes roughly 15 percent of the remaining gap.
            float t = 1f - Mathf.Exp(-SmoothSpeed * Time.deltaTime);
            modelContainer.position = Vector3.Lerp(modelContainer.position, transform.position, t);
            modelContainer.rotation = Quaternion.Slerp(modelContainer.rotation, transform.rotation, t);
        }

        public void DetachAndFollow(string detachedContainerName)
        {
            modelContainer.parent = null;
            modelContainer.name = detachedContainerName;
            _following = true;
        }

        private void OnDestroy()
        {
            // Once unparented, the container no longer goes away with this object, so it is
            // removed here.
            if (_following && modelContainer != null)
            {
                Destroy(modelContainer.gameObject);
            }
        }
    }
}

// Stand-in for UnityEngine's physics types as the game sees them: Rigidbody, Collider and Collision carry no
// simulation; the host delivers collision messages with GameObject.SendMessage("OnCollisionEnter", new Collision(other)).
namespace UnityEngine
{
    public class Rigidbody : Component { }

    public class Collider : Component { }

    public class Collision
    {
        /// <summary>Host-side: the collision with the given object.</summary>
        public Collision(GameObject other) => gameObject = other;

        /// <summary>The object hit.</summary>
        public GameObject gameObject { get; }
    }
}

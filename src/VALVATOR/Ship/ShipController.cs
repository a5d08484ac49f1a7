using UnityEngine;

namespace VALVATOR.Ship
{
    // Marks the player ship's spawned object.
    public class ShipController : MonoBehaviour
    {
    }
}

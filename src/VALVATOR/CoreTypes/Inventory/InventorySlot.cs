using System;

namespace VALVATOR.CoreTypes.Inventory
{
    // A slot of the ship's inventory; also a blueprint part (id, quantity).
    [Serializable]
    public class InventorySlot
    {
        public string id;
        public int quantity;
        /// <summary>
        /// capacity is 1 when omitted. quantity and createAutomaticallyIfLessThan are 0.
        /// </summary>
        public int capacity = 1;
        public int createAutomaticallyIfLessThan;
    }
}

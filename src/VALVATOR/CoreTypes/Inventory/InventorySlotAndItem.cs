/*
 * Value-type copy of a slot's four fields, paired with its item definition.
 */
using System;

namespace VALVATOR.CoreTypes.Inventory
{
    [Serializable]
    public struct InventorySlotAndItem
    {
        public string id;
        public int quantity;
        public int capacity;
        public int createAutomaticallyIfLessThan;
        public InventoryItem item;
    }
}

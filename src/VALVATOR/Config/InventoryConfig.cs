/*
 * Starting inventory slots, plus the automatic synthesis interval, which is 10 unless set.
 */
using System;
using System.Collections.Generic;
using VALVATOR.CoreTypes.Inventory;

namespace VALVATOR.Config
{
    [Serializable]
    public class InventoryConfig
    {
        public List<InventorySlot> startingSlots = new();
        public float automaticSynthesisInterval = 10f;
    }
}

/*
 * An inventory item type with a label, a blueprint made of slot parts, and an icon path.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace VALVATOR.CoreTypes.Inventory
{
    [Serializable]
    public class InventoryItem
    {
        public string id;
        public string label;
        public List<InventorySlot> blueprint = new();
        public string iconPath;

        /// <summary>
        /// The loaded sprite is kept out of JSON; only iconPath is saved.
        /// </summary>
        [JsonIgnore]
        public Sprite icon;
    }
}

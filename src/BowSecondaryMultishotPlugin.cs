using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BowSecondaryMultishot
{
    // Gives the bow a secondary multishot attack. The secondary attack is redirected onto the
    // primary attack, and the extra arrows of the burst are consumed from the inventory.
    // The amount of arrows grows with the bow skill, from 2 up to 6 at skill 100.
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class BowSecondaryMultishotPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.example.bowsecondarymultishot";
        public const string PluginName = "BowSecondaryMultishot";
        public const string PluginVersion = "1.3.0";

        internal static ConfigEntry<int> LevelsPerExtraArrow;
        internal static ConfigEntry<int> MaxArrows;
        internal static ConfigEntry<float> Spread;
        internal static ConfigEntry<float> ArrowSpeedMultiplier;

        private void Awake()
        {
            LevelsPerExtraArrow = Config.Bind("Multishot", "LevelsPerExtraArrow", 25,
                new ConfigDescription(
                    "Every this many bow skill levels adds one more arrow. The multishot always fires at " +
                    "least 2 arrows (1 extra). With 25: skill 0-24 = 2 arrows, 25-49 = 3, 50-74 = 4, 75-99 = 5, 100 = 6.",
                    new AcceptableValueRange<int>(1, 100)));
            MaxArrows = Config.Bind("Multishot", "MaxArrows", 20, new ConfigDescription(
                "Hard cap on arrows per shot.", new AcceptableValueRange<int>(1, 50)));
            Spread = Config.Bind("Multishot", "Spread", 1.5f, new ConfigDescription(
                "Spread in degrees added to the bow's normal accuracy so the arrows fan out. 0 = as tight as a normal shot.",
                new AcceptableValueRange<float>(0f, 30f)));
            ArrowSpeedMultiplier = Config.Bind("Multishot", "ArrowSpeedMultiplier", 0.5f, new ConfigDescription(
                "Arrow speed of the secondary attack relative to a normal shot (1 = same speed, 0.5 = half). " +
                "Slower arrows drop faster, so the volley is mainly useful at close range.",
                new AcceptableValueRange<float>(0.05f, 2f)));

            new Harmony(PluginGuid).PatchAll();
        }

        internal static int ArrowCount(Player player)
        {
            // Fractional skill progress is dropped, so 49.9 counts as 49.
            int level = Mathf.FloorToInt(player.GetSkillLevel(Skills.SkillType.Bows));
            // Integer division floors the level bonus: with LevelsPerExtraArrow 25, skill 60 gives
            // 2 + 60/25 = 4 arrows. The clamp lets MaxArrows go below 2, so a cap of 1 turns the
            // volley into a single arrow.
            return Mathf.Clamp(2 + level / LevelsPerExtraArrow.Value, 1, MaxArrows.Value);
        }

        internal static bool IsBow(ItemDrop.ItemData.SharedData shared)
        {
            // Both the item type and the skill type must match, so a bow-type item trained on
            // another skill gets no multishot.
            return shared != null && shared.m_itemType == ItemDrop.ItemData.ItemType.Bow
                && shared.m_skillType == Skills.SkillType.Bows;
        }

        internal static bool IsAmmoFor(ItemDrop.ItemData item, ItemDrop.ItemData.SharedData bow)
        {
            // Only the ammo type is compared; excluding bows stops a bow that shares the ammo type
            // from being counted or removed as ammo.
            return item != null && item.m_shared != null
                && item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Bow
                && item.m_shared.m_ammoType == bow.m_ammoType;
        }

        // Total amount of ammo in the inventory that fits the bow.
        internal static int CountAmmo(Player player, ItemDrop.ItemData.SharedData bow)
        {
            Inventory inventory = player.GetInventory();
            // Without an ammo type on the bow nothing can match, so the count is 0 and a burst
            // falls back to a single arrow.
            if (inventory == null || bow == null || string.IsNullOrEmpty(bow.m_ammoType))
            {
                return 0;
            }
            int count = 0;
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
            {
                if (IsAmmoFor(item, bow))
                {
                    count += item.m_stack;
                }
            }
            return count;
        }

        // The stack the arrow draw is using keeps reserveOnPreferred arrows for the game's own consumption,
        // so its stack never gets removed completely while the draw is still running.
        internal static int RemoveAmmo(Player player, ItemDrop.ItemData.SharedData bow, ItemDrop.ItemData preferred, int amount, int reserveOnPreferred)
        {
            Inventory inventory = player.GetInventory();
            if (inventory == null || bow == null || amount <= 0)
            {
                return 0;
            }
            int removed = 0;
            if (preferred != null && inventory.ContainsItem(preferred))
            {
                // The draw stack is reduced by at most its size minus the reserve: a stack of 5
                // with reserve 1 and 10 wanted gives 4 here, and the remaining 6 come from other
                // stacks.
                int take = Math.Min(amount, Math.Max(0, preferred.m_stack - reserveOnPreferred));
                if (take > 0)
                {
                    inventory.RemoveItem(preferred, take);
                    removed += take;
                }
            }
            if (removed < amount)
            {
                // The item list is copied first because RemoveItem can drop an emptied stack from
                // the inventory while it is being looped over.
                foreach (ItemDrop.ItemData item in new List<ItemDrop.ItemData>(inventory.GetAllItems()))
                {
                    if (removed >= amount)
                    {
                        break;
                    }
                    // The preferred stack is skipped so its reserve is never taken in this second
                    // pass.
                    if (item == preferred || !IsAmmoFor(item, bow))
                    {
                        continue;
                    }
                    int take = Math.Min(amount - removed, item.m_stack);
                    inventory.RemoveItem(item, take);
                    removed += take;
                }
            }
            // The result can be less than amount when the inventory runs short; callers must not
            // assume the full amount was taken.
            return removed;
        }
    }
}

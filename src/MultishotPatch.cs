using HarmonyLib;
using System.Reflection;
using UnityEngine;

namespace BowSecondaryMultishot
{
    // Arrow count, spread, speed and ammo consumption of the multishot burst. The Prefix raises the
    // projectile count of a burst that was drawn with the secondary button, the Postfix removes the
    // extra arrows from the inventory. The game's own ammo consumption takes one arrow; if it has already
    // come off before the burst, that arrow counts for the shot, otherwise one arrow stays reserved on
    // the draw stack.
    [HarmonyPatch(typeof(Attack), "FireProjectileBurst")]
    internal static class MultishotPatch
    {
        private static void Prefix(Attack __instance, out BurstState __state)
        {
            __state = null;
            Traverse traverse = Traverse.Create(__instance);
            Player attacker = traverse.Field("m_character").GetValue<Humanoid>() as Player;
            if (attacker == null || attacker != Player.m_localPlayer)
            {
                return;
            }
            if (!InputRedirectPatch.PendingBurstIsMultishot)
            {
                return;
            }
            InputRedirectPatch.PendingBurstIsMultishot = false;
            ItemDrop.ItemData weapon = traverse.Field("m_weapon").GetValue<ItemDrop.ItemData>();
            if (weapon == null || !BowSecondaryMultishotPlugin.IsBow(weapon.m_shared))
            {
                return;
            }
            ItemDrop.ItemData ammo = traverse.Field("m_ammoItem").GetValue<ItemDrop.ItemData>();
            // ammoNow already excludes an arrow the game took during the draw, so that arrow is
            // added back once to count as part of the shot.
            int ammoNow = BowSecondaryMultishotPlugin.CountAmmo(attacker, weapon.m_shared);
            int ammoAtDraw = InputRedirectPatch.AmmoCountAtDrawStart;
            // An arrow already gone since the draw started = the game's own consumption has come off,
            // that one becomes part of the shot.
            int extraFreeAmmo = ammoAtDraw >= 0 ? Mathf.Clamp(ammoAtDraw - ammoNow, 0, 1) : 0;
            int shots = ammoNow + extraFreeAmmo;

            int wanted = BowSecondaryMultishotPlugin.ArrowCount(attacker);
            // At least one arrow is always fired, even when no matching ammo is counted, because
            // the game's own shot has already been paid for.
            int fired = Mathf.Max(1, Mathf.Min(wanted, shots));
            // Spread and speed are based on the bow's own attack values.
            Attack bowAttack = weapon.m_shared.m_attack;
            float spread = BowSecondaryMultishotPlugin.Spread.Value;
            // The values are set on this Attack instance only, taken from the bow's own attack
            // with the spread added, so repeated bursts do not build up spread or slow down
            // further.
            __instance.m_projectiles = fired;
            __instance.m_projectileAccuracy = bowAttack.m_projectileAccuracy + spread;
            __instance.m_projectileAccuracyMin = bowAttack.m_projectileAccuracyMin + spread;
            float speed = BowSecondaryMultishotPlugin.ArrowSpeedMultiplier.Value;
            foreach (string name in new string[] { "m_projectileVel", "m_projectileVelMin" })
            {
                FieldInfo field = AccessTools.Field(typeof(Attack), name);
                if (field != null && field.FieldType == typeof(float))
                {
                    // The speed fields are reached by name and their type is checked; if one is
                    // missing or not a float, that speed is left unchanged.
                    field.SetValue(__instance, (float)field.GetValue(bowAttack) * speed);
                }
            }
            // One arrow stays reserved on the draw stack only when the game has not yet used its
            // arrow.
            __state = new BurstState { Shots = fired, ReserveOnPreferred = extraFreeAmmo == 0 ? 1 : 0, Ammo = ammo, Bow = weapon.m_shared, Player = attacker };
        }

        private static void Postfix(BurstState __state)
        {
            if (__state == null)
            {
                return;
            }
            // Shots 4 removes 3 arrows here, on top of the one arrow used by the game.
            int toRemove = __state.Shots - 1; // one arrow has just been consumed by the game
            if (toRemove <= 0)
            {
                return;
            }
            // The return value is ignored, so when ammo runs short the volley still flies with
            // fewer arrows removed.
            BowSecondaryMultishotPlugin.RemoveAmmo(__state.Player, __state.Bow, __state.Ammo, toRemove, __state.ReserveOnPreferred);
        }

        internal class BurstState
        {
            public int Shots;
            public int ReserveOnPreferred;
            public ItemDrop.ItemData Ammo;
            public ItemDrop.ItemData.SharedData Bow;
            public Player Player;
        }
    }
}

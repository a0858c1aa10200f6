using HarmonyLib;
using UnityEngine;

namespace BowSecondaryMultishot
{
    // Redirects the bow's secondary attack into the primary attack and records whether the
    // current draw was started with the secondary button. When the hold ends, that record is
    // handed to MultishotPatch for the burst that follows.
    [HarmonyPatch(typeof(Player), "SetControls")]
    internal static class InputRedirectPatch
    {
        private static bool _currentDrawIsMultishot;
        private static bool _wasHolding;
        internal static bool PendingBurstIsMultishot; // transfer to MultishotPatch
        internal static int AmmoCountAtDrawStart = -1; // when the draw button was pressed

        private static void Prefix(Player __instance, ref bool attack, ref bool attackHold, ref bool secondaryAttack, ref bool secondaryAttackHold)
        {
            if (__instance != Player.m_localPlayer)
            {
                return;
            }

            ItemDrop.ItemData weapon = __instance.GetCurrentWeapon();
            if (weapon == null || !BowSecondaryMultishotPlugin.IsBow(weapon.m_shared))
            {
                // Switching away from the bow clears all state, so a half-recorded secondary draw
                // cannot turn a later bow shot into a multishot.
                _wasHolding = false;
                _currentDrawIsMultishot = false;
                PendingBurstIsMultishot = false;
                return;
            }

            // Only a secondary press with no primary input starts a multishot draw. The ammo count
            // is taken here so the burst can tell whether the game has already used its arrow.
            if (secondaryAttack && !attack && !attackHold)
            {
                // a new draw button press just now
                _currentDrawIsMultishot = true;
                AmmoCountAtDrawStart = BowSecondaryMultishotPlugin.CountAmmo(__instance, weapon.m_shared);
            }
            else if (attack && !secondaryAttackHold)
            {
                // A new primary attack is sent during the hold that is not part of the multishot-press.
                _currentDrawIsMultishot = false;
            }

            // The game sees every secondary input as primary and never gets a secondary attack for
            // the bow.
            attack = attack || secondaryAttack;
            attackHold = attackHold || secondaryAttackHold;
            secondaryAttack = false;
            secondaryAttackHold = false;

            // The hold has ended: the next burst is a multishot if the draw was started with the secondary button.
            if (_wasHolding && !attackHold)
            {
                PendingBurstIsMultishot = _currentDrawIsMultishot;
            }

            _wasHolding = attackHold;
        }
    }
}

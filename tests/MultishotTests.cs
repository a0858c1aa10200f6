using BowSecondaryMultishot.Example;
using HarmonyLib;
using System.Collections.Generic;
using Xunit;

// The patches keep static state, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BowSecondaryMultishot.Tests
{
    public class MultishotTests
    {
        static MultishotTests()
        {
            // Loaded once per run, as the loader does: a second Awake would patch twice.
            Host.Load();
        }

        // A whole draw of the bow up to the game's burst.
        private static Attack Draw(Player player, bool primary)
        {
            Host.Press(player, primary);
            Host.HoldAndRelease(player, primary);
            return Host.Burst(player);
        }

        private static float[] SpreadAndSpeed(Attack attack)
        {
            return new float[] { attack.m_projectileAccuracy, attack.m_projectileAccuracyMin, attack.m_projectileVel, attack.m_projectileVelMin };
        }

        [Fact]
        public void LoadBindsTheDefaultsAndPatchesBothGameMethods()
        {
            Assert.Equal(25, BowSecondaryMultishotPlugin.LevelsPerExtraArrow.Value);
            Assert.Equal(20, BowSecondaryMultishotPlugin.MaxArrows.Value);
            Assert.Equal(1.5f, BowSecondaryMultishotPlugin.Spread.Value);
            Assert.Equal(0.5f, BowSecondaryMultishotPlugin.ArrowSpeedMultiplier.Value);
            Patches input = Harmony.GetPatchInfo(AccessTools.Method(typeof(Player), "SetControls"));
            Patches burst = Harmony.GetPatchInfo(AccessTools.Method(typeof(Attack), "FireProjectileBurst"));
            Assert.Equal(BowSecondaryMultishotPlugin.PluginGuid, input.Prefixes[0].owner);
            Assert.Equal(BowSecondaryMultishotPlugin.PluginGuid, burst.Prefixes[0].owner);
            Assert.Equal(BowSecondaryMultishotPlugin.PluginGuid, burst.Postfixes[0].owner);
        }

        [Fact]
        public void SecondaryDrawReachesTheGameAsAPrimaryDrawAndMarksAMultishot()
        {
            Player player = Host.CreatePlayer(60, 35);
            Host.Press(player, false);
            Assert.True(player.m_attack && player.m_attackHold);
            Assert.False(player.m_secondaryAttack || player.m_secondaryAttackHold);
            Host.HoldAndRelease(player, false);
            Assert.True(InputRedirectPatch.PendingBurstIsMultishot);
        }

        [Fact]
        public void VolleyFiresArrowsBySkillWithSpreadAndSpeedFromTheBow()
        {
            Attack attack = Draw(Host.CreatePlayer(60, 35), false);
            Assert.Equal(4, attack.m_projectiles);
            Assert.Equal(new float[] { 3.5f, 21.5f, 30f, 1f }, SpreadAndSpeed(attack));
        }

        [Fact]
        public void ExtraArrowsAreTakenFromTheInventory()
        {
            Player player = Host.CreatePlayer(60, 5, 30);
            Attack attack = Draw(player, false);
            player.GetInventory().RemoveItem(attack.m_ammoItem, 1);
            Assert.Equal(new List<int> { 1, 30 }, Host.ArrowStacks(player));
        }

        [Fact]
        public void ArrowCountFloorsTheSkillAndFollowsTheSettings()
        {
            Assert.Equal(3, Draw(Host.CreatePlayer(49.9f, 100), false).m_projectiles);
            try
            {
                BowSecondaryMultishotPlugin.LevelsPerExtraArrow.Value = 10;
                Assert.Equal(8, Draw(Host.CreatePlayer(60, 100), false).m_projectiles);
                BowSecondaryMultishotPlugin.MaxArrows.Value = 3;
                Assert.Equal(3, Draw(Host.CreatePlayer(60, 100), false).m_projectiles);
                BowSecondaryMultishotPlugin.MaxArrows.Value = 1;
                Assert.Equal(1, Draw(Host.CreatePlayer(60, 100), false).m_projectiles);
            }
            finally
            {
                BowSecondaryMultishotPlugin.LevelsPerExtraArrow.Value = 25;
                BowSecondaryMultishotPlugin.MaxArrows.Value = 20;
            }
        }

        [Fact]
        public void OnlyASecondaryDrawOfTheLocalPlayersBowIsAMultishot()
        {
            // A primary draw right after a secondary one is a normal shot.
            Player archer = Host.CreatePlayer(60, 35);
            Draw(archer, false);
            Assert.Equal(1, Draw(archer, true).m_projectiles);

            // Another player's inputs and bursts are left alone, even while a multishot is pending.
            Player other = Host.CreatePlayer(60, 35);
            Player local = Host.CreatePlayer(60, 35);
            Host.Press(other, false);
            Assert.True(other.m_secondaryAttack);
            Host.Press(local, false);
            Host.HoldAndRelease(local, false);
            Assert.Equal(1, Host.Burst(other).m_projectiles);

            // A weapon that is not of the bow type, or a bow trained on another skill.
            foreach (bool anotherSkill in new bool[] { false, true })
            {
                Player player = Host.CreatePlayer(60, 35);
                ItemDrop.ItemData.SharedData weapon = player.GetCurrentWeapon().m_shared;
                if (anotherSkill)
                {
                    weapon.m_skillType = Skills.SkillType.None;
                }
                else
                {
                    weapon.m_itemType = ItemDrop.ItemData.ItemType.None;
                }
                Host.Press(player, false);
                Assert.True(player.m_secondaryAttack);
                Host.HoldAndRelease(player, false);
                Assert.Equal(1, Host.Burst(player).m_projectiles);
            }

            // Switching off the bow mid-draw forgets that the draw began with the secondary button.
            Player switcher = Host.CreatePlayer(60, 35);
            ItemDrop.ItemData bow = switcher.GetCurrentWeapon();
            Host.Press(switcher, false);
            switcher.m_currentWeapon = null;
            switcher.SetControls(false, false, false, true);
            switcher.m_currentWeapon = bow;
            Host.HoldAndRelease(switcher, false);
            Assert.Equal(1, Host.Burst(switcher).m_projectiles);
        }

        [Fact]
        public void VolleyIsCappedByTheAmmoAndDoesNotBuildUp()
        {
            Assert.Equal(3, Draw(Host.CreatePlayer(100, 3), false).m_projectiles);
            Assert.Equal(1, Draw(Host.CreatePlayer(100), false).m_projectiles);
            Player player = Host.CreatePlayer(60, 35);
            Draw(player, false);
            Assert.Equal(new float[] { 3.5f, 21.5f, 30f, 1f }, SpreadAndSpeed(Draw(player, false)));
        }

        [Fact]
        public void ExtraArrowsComeFromTheDrawStackFirstAndOnlyFromTheBowsAmmo()
        {
            // The game's arrow already taken since the draw counts for the shot, and nothing is reserved.
            Player early = Host.CreatePlayer(60, 3, 30);
            Host.Press(early, false);
            Host.HoldAndRelease(early, false);
            early.GetInventory().RemoveItem(early.GetInventory().GetAllItems()[1], 1);
            Assert.Equal(4, Host.Burst(early).m_projectiles);
            Assert.Equal(new List<int> { 29 }, Host.ArrowStacks(early));

            // Not yet taken: one arrow stays on the draw stack for the game.
            Player late = Host.CreatePlayer(60, 3, 30);
            Draw(late, false);
            Assert.Equal(new List<int> { 1, 29 }, Host.ArrowStacks(late));

            // Bows and ammo of another type are neither counted nor taken.
            Player mixed = Host.CreatePlayer(60, 2);
            mixed.GetInventory().GetAllItems().Add(Host.CreateAmmo("bolt", 10));
            Assert.Equal(2, Draw(mixed, false).m_projectiles);
            Assert.Equal(new List<int> { 1, 10 }, Host.ArrowStacks(mixed));
            Assert.Contains(mixed.GetCurrentWeapon(), mixed.GetInventory().GetAllItems());

            // No volley can ask for more than there is, so running short is asked of RemoveAmmo itself.
            Player shortOf = Host.CreatePlayer(60, 2);
            Assert.Equal(2, BowSecondaryMultishotPlugin.RemoveAmmo(shortOf, shortOf.GetCurrentWeapon().m_shared, null, 5, 0));
            Assert.Empty(Host.ArrowStacks(shortOf));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace BowSecondaryMultishot.Example
{
    // Does the host's part without the game: loads the plug-in as the loader and the engine do, sets
    // up the local player with a bow and arrows, and draws the bow once with the secondary button
    // and once with the primary, as the game would call SetControls and FireProjectileBurst.
    public static class Host
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: dotnet run --project example -- <bow skill> [<arrow stack> ...]");
                return 1;
            }
            Load();
            List<int> stacks = new List<int>();
            for (int i = 1; i < args.Length; i++)
            {
                stacks.Add(int.Parse(args[i], CultureInfo.InvariantCulture));
            }
            Player player = CreatePlayer(float.Parse(args[0], CultureInfo.InvariantCulture), stacks.ToArray());
            foreach (bool primary in new bool[] { false, true })
            {
                Console.WriteLine(primary ? "primary draw" : "secondary draw");
                Press(player, primary);
                Console.WriteLine(FormattableString.Invariant(
                    $"  game received on the press: attack {player.m_attack}, attackHold {player.m_attackHold}, secondaryAttack {player.m_secondaryAttack}, secondaryAttackHold {player.m_secondaryAttackHold}"));
                HoldAndRelease(player, primary);
                Attack attack = Burst(player);
                // The game takes its own arrow from the draw stack once the burst has fired.
                if (attack.m_ammoItem != null)
                {
                    player.GetInventory().RemoveItem(attack.m_ammoItem, 1);
                }
                Console.WriteLine(FormattableString.Invariant(
                    $"  burst: {attack.m_projectiles} arrows, accuracy {attack.m_projectileAccuracy} / {attack.m_projectileAccuracyMin}, speed {attack.m_projectileVel} / {attack.m_projectileVelMin}"));
                Console.WriteLine("  arrow stacks left: " + string.Join(", ", ArrowStacks(player)));
            }
            return 0;
        }

        // The loader creates the plug-in and the engine calls its private Awake.
        public static void Load()
        {
            BowSecondaryMultishotPlugin plugin = new BowSecondaryMultishotPlugin();
            typeof(BowSecondaryMultishotPlugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
        }

        // The local player holds a bow and carries it with one arrow stack per given size.
        public static Player CreatePlayer(float bowSkill, params int[] arrowStacks)
        {
            Attack bowAttack = new Attack { m_projectiles = 1, m_projectileAccuracy = 2f, m_projectileAccuracyMin = 20f, m_projectileVel = 60f, m_projectileVelMin = 2f };
            ItemDrop.ItemData bow = new ItemDrop.ItemData
            {
                m_stack = 1,
                m_shared = new ItemDrop.ItemData.SharedData
                {
                    m_itemType = ItemDrop.ItemData.ItemType.Bow,
                    m_skillType = Skills.SkillType.Bows,
                    m_ammoType = "arrow",
                    m_attack = bowAttack
                }
            };
            Player player = new Player { m_currentWeapon = bow };
            player.m_skillLevels[Skills.SkillType.Bows] = bowSkill;
            player.m_inventory.m_inventory.Add(bow);
            foreach (int stack in arrowStacks)
            {
                player.m_inventory.m_inventory.Add(CreateAmmo("arrow", stack));
            }
            Player.m_localPlayer = player;
            return player;
        }

        public static ItemDrop.ItemData CreateAmmo(string ammoType, int stack)
        {
            return new ItemDrop.ItemData
            {
                m_stack = stack,
                m_shared = new ItemDrop.ItemData.SharedData { m_itemType = ItemDrop.ItemData.ItemType.Ammo, m_ammoType = ammoType }
            };
        }

        // The frame the primary or the secondary button goes down.
        public static void Press(Player player, bool primary)
        {
            player.SetControls(primary, primary, !primary, !primary);
        }

        // One frame of holding the button, then the frame it comes up.
        public static void HoldAndRelease(Player player, bool primary)
        {
            player.SetControls(false, primary, false, !primary);
            player.SetControls(false, false, false, false);
        }

        public static List<int> ArrowStacks(Player player)
        {
            List<int> stacks = new List<int>();
            foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
            {
                if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo)
                {
                    stacks.Add(item.m_stack);
                }
            }
            return stacks;
        }

        // The game's burst: a new Attack for this shot from the bow's own attack, drawing from the first
        // stack of the bow's ammo still in the inventory.
        public static Attack Burst(Player player)
        {
            ItemDrop.ItemData bow = player.GetCurrentWeapon();
            Attack bowAttack = bow.m_shared.m_attack;
            Attack attack = new Attack
            {
                m_character = player,
                m_weapon = bow,
                m_ammoItem = player.GetInventory().GetAllItems().Find(item => item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo
                    && item.m_shared.m_ammoType == bow.m_shared.m_ammoType),
                m_projectiles = bowAttack.m_projectiles,
                m_projectileAccuracy = bowAttack.m_projectileAccuracy,
                m_projectileAccuracyMin = bowAttack.m_projectileAccuracyMin,
                m_projectileVel = bowAttack.m_projectileVel,
                m_projectileVelMin = bowAttack.m_projectileVelMin
            };
            attack.FireProjectileBurst();
            return attack;
        }
    }
}

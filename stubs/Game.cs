// Plain stand-in for the host game: the members the plug-in uses, and the public fields a host sets
// up (the player's weapon, skill levels and inventory). The game's own behaviour is not rebuilt.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class Humanoid
{
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public ItemDrop.ItemData m_currentWeapon;
    public Dictionary<Skills.SkillType, float> m_skillLevels = new Dictionary<Skills.SkillType, float>();
    public Inventory m_inventory = new Inventory();

    // What the last SetControls call reached the game with.
    public bool m_attack;
    public bool m_attackHold;
    public bool m_secondaryAttack;
    public bool m_secondaryAttackHold;

    public ItemDrop.ItemData GetCurrentWeapon()
    {
        return m_currentWeapon;
    }

    public float GetSkillLevel(Skills.SkillType skillType)
    {
        return m_skillLevels.TryGetValue(skillType, out float level) ? level : 0f;
    }

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    // Harmony patches this method, so it must not be inlined into its callers. The Prefix binds its
    // ref parameters by these names.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetControls(bool attack, bool attackHold, bool secondaryAttack, bool secondaryAttackHold)
    {
        m_attack = attack;
        m_attackHold = attackHold;
        m_secondaryAttack = secondaryAttack;
        m_secondaryAttackHold = secondaryAttackHold;
    }
}

public class Skills
{
    public enum SkillType
    {
        None,
        Bows
    }
}

public class ItemDrop
{
    public class ItemData
    {
        public SharedData m_shared;
        public int m_stack;

        public enum ItemType
        {
            None,
            Bow,
            Ammo
        }

        public class SharedData
        {
            public ItemType m_itemType;
            public Skills.SkillType m_skillType;
            public string m_ammoType;
            public Attack m_attack;
        }
    }
}

public class Inventory
{
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems()
    {
        return m_inventory;
    }

    public bool ContainsItem(ItemDrop.ItemData item)
    {
        return m_inventory.Contains(item);
    }

    // An emptied stack leaves the inventory.
    public void RemoveItem(ItemDrop.ItemData item, int amount)
    {
        item.m_stack -= amount;
        if (item.m_stack <= 0)
        {
            m_inventory.Remove(item);
        }
    }
}

public class Attack
{
    public Humanoid m_character;
    public ItemDrop.ItemData m_weapon;
    public ItemDrop.ItemData m_ammoItem;
    public int m_projectiles;
    public float m_projectileAccuracy;
    public float m_projectileAccuracyMin;
    public float m_projectileVel;
    public float m_projectileVelMin;

    // The game spawns the arrows that this Attack's fields describe; here those fields are the
    // result. Harmony patches this method, so it must not be inlined.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FireProjectileBurst()
    {
    }
}

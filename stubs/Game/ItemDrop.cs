/*
 * Stand-in for the game's items and hits: an item's armour and damage grow from its base values
 * with the quality asked for, its tooltip is built from its own data, and a hit carries its
 * damage types and its kind.
 */
using System;
using UnityEngine;

/// <summary>
/// Armour and damage are the base value plus (quality − 1) times the per-level amount, and quality
/// below 1 adds nothing. For example, armour 28 with 2 per level gives 34 at quality 4.
/// </summary>
public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public GameObject m_dropPrefab;
        public int m_quality = 1;
        public float m_armor;
        public float m_armorPerLevel;
        public HitData.DamageTypes m_damages;
        public HitData.DamageTypes m_damagesPerLevel;

        public float GetArmor()
        {
            return m_armor + Math.Max(0, m_quality - 1) * m_armorPerLevel;
        }

        public float GetArmor(int quality, float worldLevel)
        {
            // worldLevel is ignored here, unlike the game, which adds a world-level amount.
            return m_armor + Math.Max(0, quality - 1) * m_armorPerLevel;
        }

        public HitData.DamageTypes GetDamage(int quality, float worldLevel)
        {
            HitData.DamageTypes damage = m_damages;

            damage.Add(m_damagesPerLevel, Math.Max(0, quality - 1));

            return damage;
        }

        public static string GetTooltip(ItemData item, int qualityLevel)
        {
            return item.m_dropPrefab.name + "\nQuality: " + qualityLevel + "\nArmor: " + item.GetArmor(qualityLevel, 0f);
        }
    }
}

public class HitData
{
    public DamageTypes m_damage;
    public HitType m_hitType;

    public enum HitType
    {
        Undefined,
        EnemyHit,
        PlayerHit,
        Fall,
        Drowning,
        Burning,
        Freezing
    }

    public struct DamageTypes
    {
        public float m_damage;
        public float m_blunt;
        public float m_slash;
        public float m_pierce;
        public float m_fire;
        public float m_frost;
        public float m_lightning;
        public float m_poison;
        public float m_spirit;

        public float GetTotalDamage()
        {
            return m_damage + m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit;
        }

        public void Add(DamageTypes other, int multiplier)
        {
            m_damage += other.m_damage * multiplier;
            m_blunt += other.m_blunt * multiplier;
            m_slash += other.m_slash * multiplier;
            m_pierce += other.m_pierce * multiplier;
            m_fire += other.m_fire * multiplier;
            m_frost += other.m_frost * multiplier;
            m_lightning += other.m_lightning * multiplier;
            m_poison += other.m_poison * multiplier;
            m_spirit += other.m_spirit * multiplier;
        }
    }
}

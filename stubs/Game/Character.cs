/*
 * Stand-in for the game's characters, not the game itself: Character, Humanoid and Player keep
 * health, stamina, jump force, equipment and skills in their own fields, and each method that the
 * plug-in patches computes its result from them, so that a patch's effect shows. The host part
 * calls these methods where the game would.
 */
using UnityEngine;

public class Character : MonoBehaviour
{
    public float m_jumpForce = 8f;
    public Rigidbody m_body;
    public float m_health = 100f;
    public float m_maxHealth = 100f;
    public bool m_onGround = true;
    public bool m_swimming;

    private readonly SEMan m_seman = new SEMan();

    /// <summary>
    /// Sets the body's upward speed to the jump force.
    /// </summary>
    public void Jump()
    {
        Vector3 velocity = m_body.linearVelocity;

        velocity.y = m_jumpForce;
        m_body.linearVelocity = velocity;
    }

    /// <summary>
    /// Takes the hit's total damage from health.
    /// </summary>
    public void Damage(HitData hit)
    {
        m_health -= hit.m_damage.GetTotalDamage();
    }

    public void Heal(float hp, bool showText)
    {
        m_health = Mathf.Clamp(m_health + hp, 0f, GetMaxHealth());
    }

    public bool IsDead()
    {
        return m_health <= 0f;
    }

    public bool IsSwimming()
    {
        return m_swimming;
    }

    public bool IsOnGround()
    {
        return m_onGround;
    }

    public float GetHealth()
    {
        return m_health;
    }

    public float GetMaxHealth()
    {
        return m_maxHealth;
    }

    /// <summary>
    /// Characters other than players have no stamina to run out of.
    /// </summary>
    public virtual bool HaveStamina(float amount)
    {
        return true;
    }

    public virtual void UseStamina(float stamina)
    {
    }

    public SEMan GetSEMan()
    {
        return m_seman;
    }
}

public class Humanoid : Character
{
    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData m_helmetItem;
    public ItemDrop.ItemData m_chestItem;
    public ItemDrop.ItemData m_legItem;
    public ItemDrop.ItemData m_shoulderItem;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public float m_stamina = 100f;
    public float m_staminaRegen = 6f;
    public float m_baseHP = 25f;
    public float m_baseStamina = 75f;
    public float m_maxCarryWeight = 300f;
    public float m_equipmentMovementModifier;

    private readonly Skills m_skills = new Skills();

    /// <summary>
    /// The game's own per-frame work is not rebuilt; the plug-in's patches run after it.
    /// </summary>
    public void Update()
    {
    }

    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = m_baseHP;
        stamina = m_baseStamina;
        eitr = 0f;
    }

    public float GetMaxCarryWeight()
    {
        return m_maxCarryWeight;
    }

    /// <summary>
    /// Regenerates stamina over dt seconds at m_staminaRegen per second.
    /// </summary>
    public void UpdateStats(float dt)
    {
        m_stamina += m_staminaRegen * dt;
    }

    public float GetEquipmentMovementModifier()
    {
        return m_equipmentMovementModifier;
    }

    public override bool HaveStamina(float amount)
    {
        return m_stamina >= amount;
    }

    public override void UseStamina(float stamina)
    {
        m_stamina = Mathf.Max(0f, m_stamina - stamina);
    }

    public Skills GetSkills()
    {
        return m_skills;
    }
}

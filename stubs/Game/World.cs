/*
 * Stand-in for the game's status effects, skills, prefab registry and input: SEMan keeps the
 * effects a character has by the stable hash of their names, Skills keeps levels, ZNetScene keeps
 * the prefabs the host part registers, and ZInput the buttons the host part presses.
 */
using System.Collections.Generic;
using UnityEngine;

public class SEMan
{
    private readonly HashSet<int> effects = new HashSet<int>();

    /// <summary>
    /// The game's stable string hash: two multiply-by-33-then-XOR accumulators over the even and
    /// odd characters, combined at the end, so it is the same in every run.
    /// </summary>
    public static int GetStableHashCode(string text)
    {
        int even = 5381;
        int odd = 5381;

        for (int i = 0; i < text.Length; i++)
        {
            if (i % 2 == 0)
                even = ((even << 5) + even) ^ text[i];
            else
                odd = ((odd << 5) + odd) ^ text[i];
        }

        return even + odd * 1566083941;
    }

    public void AddStatusEffect(string name)
    {
        effects.Add(GetStableHashCode(name));
    }

    public bool HaveStatusEffect(int nameHash)
    {
        return effects.Contains(nameHash);
    }

    public void RemoveStatusEffect(int nameHash, bool quiet)
    {
        effects.Remove(nameHash);
    }
}

public class Skills
{
    private readonly Dictionary<SkillType, float> m_skills = new Dictionary<SkillType, float>();

    public enum SkillType
    {
        None,
        Swords,
        Knives,
        Clubs,
        Polearms,
        Spears,
        Blocking,
        Axes,
        Bows,
        Unarmed,
        Pickaxes,
        WoodCutting,
        Jump,
        Sneak,
        Run,
        Swim
    }

    public void SetSkillLevel(SkillType skillType, float level)
    {
        m_skills[skillType] = level;
    }

    public float GetSkillLevel(SkillType skillType)
    {
        m_skills.TryGetValue(skillType, out float level);
        return level;
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    private readonly List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }

    public void AddPrefab(GameObject prefab)
    {
        m_prefabs.Add(prefab);
    }

    public GameObject GetPrefab(string name)
    {
        return m_prefabs.Find(prefab => prefab.name == name);
    }
}

/// <summary>
/// A button is down only at the Time.time at which the host part pressed it.
/// </summary>
public static class ZInput
{
    private static readonly Dictionary<string, float> pressedAt = new Dictionary<string, float>();

    public static void SetButton(string name, bool held)
    {
        if (!held)
            pressedAt.Remove(name);
        else if (!pressedAt.ContainsKey(name))
            pressedAt[name] = Time.time;
    }

    public static bool GetButton(string name)
    {
        return pressedAt.ContainsKey(name);
    }

    public static bool GetButtonDown(string name)
    {
        return pressedAt.TryGetValue(name, out float time) && time == Time.time;
    }
}

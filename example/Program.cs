/*
 * The start: loads the plug-in into the stand-in host, makes the local player wearing the set and
 * holding the scythe, runs its frames and prints what each of the plug-in's parts did, then takes
 * the set off and puts it back on.
 * Usage: dotnet run --project example -- [settings-folder] [quality]
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace WarriorGloryPlus.Example
{
    /// <summary>
    /// Drives the plug-in through a fixed script and prints what it sees. Main loads the plug-in,
    /// builds the world and runs the first frame. It then lists the settings files and prints
    /// gameplay and visual readings while the full set is worn. Next it swaps the helmet to another
    /// quality and takes the scythe out of the hand, then reads everything again. Last it puts the
    /// original helmet back. PrintGameplay and PrintVisuals both call Host.Frame, so each reading
    /// also moves the clock forward and later output depends on the earlier calls. Each print
    /// helper resets the health or stamina it measures, so its own numbers start from known values.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // With no arguments, the settings folder is BepInEx/config, relative to the working
            // directory.
            string folder = args.Length > 0 ? args[0] : Path.Combine("BepInEx", "config");
            // int.Parse throws when the text is not a number.
            int quality = args.Length > 1 ? int.Parse(args[1]) : 4;

            Section("Loading the plug-in");
            Host.Load(folder);
            Player player = Host.CreateWorld(quality);
            // Both items are kept here because the world is changed below: the helmet is replaced,
            // the hand is emptied, and the helmet is later put back.
            ItemDrop.ItemData scythe = player.m_rightItem;
            ItemDrop.ItemData helmet = player.m_helmetItem;

            Section("First frame of the local player");
            Host.Frame(player, 0.1f);

            Section("Settings files");
            // Runs after the first frame and lists only files named WarriorGloryPlus.*.cfg, sorted
            // by path. GetFiles throws if the folder does not exist.
            foreach (string file in Directory.GetFiles(folder, "WarriorGloryPlus.*.cfg").OrderBy(f => f))
                Console.WriteLine(Path.GetFullPath(file));

            Section("Set worn at quality " + quality);
            PrintGameplay(player, scythe);
            // Moves the clock 1.1 seconds before the look is read.
            Host.Frame(player, 1.1f);
            PrintVisuals(player);

            // Picks a quality that differs from the one worn. For example, 4 gives 3, and 2 gives
            // 4.
            int other = quality == 4 ? 3 : 4;
            Section("Helmet at quality " + other + " and the scythe out of the hand");
            player.m_helmetItem = Host.Item(Host.SetPieces[0], other, 28f, 2f);
            // The scythe stays out of the hand for the rest of the run. Only the helmet is put
            // back below.
            player.m_rightItem = null;
            Host.Frame(player, 0.6f);
            PrintGameplay(player, scythe);
            PrintVisuals(player);

            Section("Set back on");
            player.m_helmetItem = helmet;
            Host.Frame(player, 0.1f);
        }

        private static void PrintGameplay(Player player, ItemDrop.ItemData scythe)
        {
            Console.WriteLine("-- armour");
            // The iron chest belongs to no registered prefab and is not in the set, so it gives a
            // baseline for comparison. With the stub's formula it shows 34 at quality 4.
            foreach (ItemDrop.ItemData item in new[] { player.m_helmetItem, player.m_chestItem, player.m_legItem, player.m_shoulderItem, Host.Item("ArmorIronChest", 4, 28f, 2f) })
            {
                Console.WriteLine(item.m_dropPrefab.name + " quality " + item.m_quality +
                    ": GetArmor() = " + item.GetArmor() +
                    ", GetArmor(" + item.m_quality + ", 0) = " + item.GetArmor(item.m_quality, 0f));
            }

            Console.WriteLine("-- set bonuses");
            player.GetTotalFoodValue(out float hp, out float stamina, out float eitr);
            Console.WriteLine("food totals: health " + hp + ", stamina " + stamina + ", eitr " + eitr +
                " (base " + player.m_baseHP + ", " + player.m_baseStamina + ")");
            Console.WriteLine("max carry weight: " + player.GetMaxCarryWeight() + " (base " + player.m_maxCarryWeight + ")");
            // Stamina is reset to 100 first so the spend reads against a known start. Unchanged,
            // the stub would leave 80.
            player.m_stamina = 100f;
            player.UseStamina(20f);
            Console.WriteLine("stamina 100 after UseStamina(20): " + player.m_stamina);
            float before = player.m_stamina;
            // Measures the gain over one second. At the stub's 6 per second with no changes, this
            // prints 6.
            player.UpdateStats(1f);
            Console.WriteLine("stamina gained in UpdateStats(1): " + (player.m_stamina - before) +
                ", m_staminaRegen after it: " + player.m_staminaRegen);
            Console.WriteLine("movement modifier: " + player.GetEquipmentMovementModifier() +
                " (base " + player.m_equipmentMovementModifier + ")");
            // The stub's Update does nothing, so any health gained over these two one-second
            // frames comes from work attached to Update.
            player.m_health = 50f;
            Host.Frame(player, 1f);
            Host.Frame(player, 1f);
            Console.WriteLine("health 50 after two seconds: " + player.m_health);

            Console.WriteLine("-- resistances and fall damage");
            // Every type is 20 except plain damage, which is 10, for a total of 170 when nothing
            // changes it.
            HitData.DamageTypes all = new HitData.DamageTypes
            {
                m_damage = 10f, m_slash = 20f, m_pierce = 20f, m_blunt = 20f, m_fire = 20f,
                m_frost = 20f, m_lightning = 20f, m_poison = 20f, m_spirit = 20f
            };
            Hit(player, HitData.HitType.EnemyHit, all);
            // Fall and drowning hits carry the same 40 damage, so any difference between them
            // comes from the hit kind.
            Hit(player, HitData.HitType.Fall, new HitData.DamageTypes { m_damage = 40f });
            Hit(player, HitData.HitType.Drowning, new HitData.DamageTypes { m_damage = 40f });

            Console.WriteLine("-- immunities");
            string[] effects = { "Cold", "Freezing", "Wet", "Frost", "Rested" };
            foreach (string effect in effects)
                player.GetSEMan().AddStatusEffect(effect);
            Console.WriteLine("before: " + Effects(player, effects));
            // A single 0.2-second frame runs between the two listings, so any effect removed
            // during that frame drops out of the second one.
            Host.Frame(player, 0.2f);
            Console.WriteLine("after: " + Effects(player, effects));

            Console.WriteLine("-- jump");
            // Starting from zero velocity, Jump sets the upward speed to m_jumpForce. The stub's
            // default is 8.
            player.m_body.linearVelocity = Vector3.zero;
            player.Jump();
            Console.WriteLine("Jump: vertical velocity " + player.m_body.linearVelocity.y + ", m_jumpForce after it " + player.m_jumpForce);
            // The player is marked off the ground so the presses below count as mid-air.
            player.m_onGround = false;
            for (int press = 2; press <= 3; press++)
            {
                // For each press: stamina is refilled to 100, a frame runs with the button
                // released, then the player is set falling at -3 and a frame runs with the button
                // held. This makes each loop a fresh press.
                player.m_stamina = 100f;
                Host.Frame(player, 0.1f);
                player.m_body.linearVelocity = new Vector3(0f, -3f, 0f);
                Host.Frame(player, 0.1f, true);
                Console.WriteLine("mid-air press " + press + ": vertical velocity -3 -> " + player.m_body.linearVelocity.y +
                    ", stamina 100 -> " + player.m_stamina);
            }
            // Puts the player back on the ground and runs one frame so later readings start
            // grounded.
            player.m_onGround = true;
            Host.Frame(player, 0.1f);

            Console.WriteLine("-- skills");
            Skills skills = player.GetSkills();
            foreach (Skills.SkillType skill in new[] { (Skills.SkillType)FrostfireSkills.ScytheID, Skills.SkillType.Blocking, Skills.SkillType.Jump, Skills.SkillType.Swords })
            {
                // Each skill is set to 50 and then read back, so any printed value other than 50
                // comes from the reading side.
                skills.SetSkillLevel(skill, 50f);
                Console.WriteLine(skill + " at 50: " + skills.GetSkillLevel(skill));
            }

            Console.WriteLine("-- tooltip");
            // The set chest and the unrelated iron chest are printed one after the other, so a
            // difference in their tooltips shows.
            Console.WriteLine(ItemDrop.ItemData.GetTooltip(player.m_chestItem, player.m_chestItem.m_quality));
            Console.WriteLine(ItemDrop.ItemData.GetTooltip(Host.Item("ArmorIronChest", 4, 28f, 2f), 4));

            Console.WriteLine("-- scythe damage");
            // With the stub's formula, slash is 138 at quality 4 and 132 at quality 3. The spirit
            // damage stays at 20.
            Console.WriteLine("GetDamage(4): " + Describe(scythe.GetDamage(4, 0f)));
            Console.WriteLine("GetDamage(3): " + Describe(scythe.GetDamage(3, 0f)));
        }

        private static void PrintVisuals(Player player)
        {
            Console.WriteLine("-- scythe look");
            // Passing true includes inactive objects. Only renderers named "Scythe" are taken,
            // which here means the copy in the right hand.
            foreach (MeshRenderer renderer in player.GetComponentsInChildren<MeshRenderer>(true).Where(r => r.name == "Scythe"))
            {
                foreach (Material material in renderer.sharedMaterials)
                {
                    Console.WriteLine("material " + material.name +
                        (material.HasProperty("_Color") ? ", _Color " + material.GetColor("_Color") : ""));
                }

                // Looks only at direct children of the scythe renderer for an overlay with this
                // name.
                Transform overlay = renderer.transform.Find("WGP_Slayer_Glow_V4");
                Console.WriteLine(overlay == null
                    ? "no overlay"
                    : "overlay " + overlay.name + " with " + overlay.GetComponent<MeshRenderer>().sharedMaterial.name);
            }

            Console.WriteLine("-- armour glow");
            // Takes two samples 0.5 seconds apart, so a glow that changes over time prints
            // different values.
            for (int moment = 0; moment < 2; moment++)
            {
                MaterialPropertyBlock block = new MaterialPropertyBlock();
                foreach (SkinnedMeshRenderer skin in player.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                {
                    // Reads the block for material slot 0, which holds the armour material on
                    // every armour mesh.
                    skin.GetPropertyBlock(block, 0);
                    Console.WriteLine("t=" + Time.time + " " + skin.name + " slot 0: " +
                        (block.isEmpty ? "no property block" : "emission " + block.GetColor(Shader.PropertyToID("_EmissionColor"))));
                }
                Host.Frame(player, 0.5f);
            }

            // Searches the whole player hierarchy, inactive objects included, and takes the first
            // match by name.
            Transform flame = player.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == "WGP_ChestFlame");
            if (flame == null)
            {
                Console.WriteLine("no chest flame");
            }
            else
            {
                ParticleSystem ps = flame.GetComponent<ParticleSystem>();
                Console.WriteLine("chest flame under " + flame.parent.name + " at " + flame.localPosition +
                    ": playing " + ps.isPlaying + ", lifetime " + ps.main.startLifetime.constantMin + "-" + ps.main.startLifetime.constantMax +
                    ", rate " + ps.emission.rateOverTime.constantMax + ", max " + ps.main.maxParticles +
                    ", render " + flame.GetComponent<ParticleSystemRenderer>().renderMode +
                    ", texture " + flame.GetComponent<ParticleSystemRenderer>().sharedMaterial.mainTexture.width + "x" +
                    flame.GetComponent<ParticleSystemRenderer>().sharedMaterial.mainTexture.height);
            }

            Console.WriteLine("-- spectral flames");
            // Counts the created effects grouped by parent name, printed for example as "LeftHand
            // 2".
            Transform[] made = player.GetComponentsInChildren<Transform>(true).Where(t => t.name.StartsWith("WGP_FrostfireV5_")).ToArray();
            Console.WriteLine(made.Length + " effects" + (made.Length == 0 ? "" : ", on " +
                string.Join(", ", made.GroupBy(t => t.parent.name).Select(g => g.Key + " " + g.Count()))));
        }

        private static void Hit(Player player, HitData.HitType type, HitData.DamageTypes damage)
        {
            HitData hit = new HitData { m_hitType = type, m_damage = damage };
            // Health is reset to 1000 before each hit, so the loss is measured from a known value
            // and earlier hits do not add up.
            float health = player.m_health = 1000f;

            Console.WriteLine(type + " hit before: " + Describe(hit.m_damage));
            // DamageTypes is a struct held inside the HitData object, so any change Damage makes
            // to hit.m_damage shows in the "after" line.
            player.Damage(hit);
            Console.WriteLine(type + " hit after:  " + Describe(hit.m_damage) + ", health lost " + (health - player.m_health));
        }

        private static string Describe(HitData.DamageTypes d)
        {
            return "damage " + d.m_damage + ", slash " + d.m_slash + ", pierce " + d.m_pierce + ", blunt " + d.m_blunt +
                ", fire " + d.m_fire + ", frost " + d.m_frost + ", lightning " + d.m_lightning +
                ", poison " + d.m_poison + ", spirit " + d.m_spirit;
        }

        private static string Effects(Player player, string[] names)
        {
            // Effects are matched by the stable hash of their name, not by the name itself.
            return string.Join(", ", names.Where(n => player.GetSEMan().HaveStatusEffect(SEMan.GetStableHashCode(n))));
        }

        private static void Section(string title)
        {
            Console.WriteLine();
            Console.WriteLine("===== " + title + " =====");
        }
    }
}

/*
 * The gameplay patches as the game runs them: the host calls the game's method, the plug-in's
 * patch changes the result, and only while the local player wears all four pieces at quality 4.
 */
using System;
using UnityEngine;
using WarriorGloryPlus.Example;
using Xunit;

namespace WarriorGloryPlus.Tests
{
    public class GameplayTests
    {
        [Fact]
        public void SetArmourReplacesOnlyQuality4PiecesInBothOverloads()
        {
            Player player = new GameRun().Playing();

            // Both GetArmor overloads give 85 for the quality-4 set pieces. The shoulder item
            // keeps 30 in both overloads. The chest asked at quality 3 gives 32, and an iron chest
            // at quality 4 gives 34, which matches a base of 28 plus 2 for each level above 1.
            Assert.Equal(85f, player.m_helmetItem.GetArmor());
            Assert.Equal(85f, player.m_legItem.GetArmor(4, 0f));
            Assert.Equal(30f, player.m_shoulderItem.GetArmor());
            Assert.Equal(30f, player.m_shoulderItem.GetArmor(4, 0f));
            Assert.Equal(32f, player.m_chestItem.GetArmor(3, 0f));
            Assert.Equal(34f, Host.Item("ArmorIronChest", 4, 28f, 2f).GetArmor());
        }

        [Fact]
        public void FullSetGivesEveryBonus()
        {
            GameRun run = new GameRun();
            Player player = run.Playing();

            // The test expects these values with all four pieces at quality 4: food totals of 125
            // health and 225 stamina, 450 carry weight, and 14 stamina spent for a cost of 20. The
            // 0.075 movement modifier is the 7.5 percent default divided by 100.
            player.GetTotalFoodValue(out float hp, out float stamina, out float eitr);
            Assert.Equal((125f, 225f, 0f), (hp, stamina, eitr));
            Assert.Equal(450f, player.GetMaxCarryWeight());
            player.UseStamina(20f);
            Assert.Equal(86f, player.m_stamina, 4);
            player.UpdateStats(1f);
            Assert.Equal(98f, player.m_stamina, 4);
            Assert.Equal(6f, player.m_staminaRegen);
            Assert.Equal(0.075f, player.GetEquipmentMovementModifier(), 4);
            // Health stays at 50 after a 0.5 s frame and reaches 57 once 1.1 s have passed. The
            // extra health therefore comes as a step after at least a second, not a little every
            // frame.
            player.m_health = 50f;
            Host.Frame(player, 0.5f);
            Assert.Equal(50f, player.m_health);
            Host.Frame(player, 0.6f);
            Assert.Equal(57f, player.m_health);
            Assert.Contains("[Frostfire] Set bonuslari AKTIF.", run.Log.ToString());
        }

        [Fact]
        public void APieceAtQuality3OrMissingTurnsEveryBonusOff()
        {
            // Each way of breaking the set gets its own GameRun: lowering the helmet to quality 3,
            // or removing the shoulder item. The 1.1 s frame gives the change time to be noticed
            // before the bonuses are checked.
            foreach (Action<Player> breakSet in new Action<Player>[] { p => p.m_helmetItem.m_quality = 3, p => p.m_shoulderItem = null })
            {
                GameRun run = new GameRun();
                Player player = run.Playing();
                breakSet(player);
                Host.Frame(player, 1.1f);

                player.GetTotalFoodValue(out float hp, out float stamina, out float eitr);
                // With the set broken, the 20-stamina cost is taken in full, carry weight falls
                // back to 300 and the movement modifier to 0.
                Assert.Equal((25f, 75f), (hp, stamina));
                Assert.Equal(300f, player.GetMaxCarryWeight());
                player.UseStamina(20f);
                Assert.Equal(80f, player.m_stamina);
                Assert.Equal(0f, player.GetEquipmentMovementModifier());
                Assert.Contains("[Frostfire] Set bonuslari KAPALI.", run.Log.ToString());
            }
        }

        [Fact]
        public void ResistancesCutEachDamageTypeOfTheLocalPlayersHitsOnly()
        {
            Player player = new GameRun().Playing();
            Player other = new GameObject("Other").AddComponent<Player>();
            HitData hit = Hit(HitData.HitType.EnemyHit, 20f);
            HitData otherHit = Hit(HitData.HitType.EnemyHit, 20f);

            // The other player's hit is the control: its fire damage stays at 20, so only the
            // local player's hits are cut.
            player.Damage(hit);
            other.Damage(otherHit);

            HitData.DamageTypes d = hit.m_damage;
            // From 20 of each type, the test expects fire and pierce at 0, frost at 5, and poison,
            // lightning, spirit, slash and blunt at 10. The generic damage stays at 20. Health
            // drops by the sum that is left: 20 + 5 + 5 × 10 = 75.
            Assert.Equal(new[] { 20f, 0f, 5f, 10f, 10f, 10f, 10f, 0f, 10f }, new[] { d.m_damage, d.m_fire, d.m_frost, d.m_poison, d.m_lightning, d.m_spirit, d.m_slash, d.m_pierce, d.m_blunt });
            Assert.Equal(100f - 75f, player.m_health);
            Assert.Equal(20f, otherHit.m_damage.m_fire);
        }

        [Fact]
        public void FallDamageIsScaledAndOtherHitsKeepTheirGenericDamage()
        {
            GameRun run = new GameRun();
            // A setting written before the first frame must be read and kept. The fall damage of
            // 40 becomes 40 × (1 − 0.75) = 10, and the file still holds 75 afterwards instead of
            // the default 100.
            System.IO.File.WriteAllText(run.File("WarriorGloryPlus.Frostfire.cfg"), "[04 - Passives]\nFallDamageReduction = 75\n");
            Player player = run.Playing();
            HitData fall = new HitData { m_hitType = HitData.HitType.Fall, m_damage = { m_damage = 40f } };
            HitData drowning = new HitData { m_hitType = HitData.HitType.Drowning, m_damage = { m_damage = 40f } };

            player.Damage(fall);
            player.Damage(drowning);

            Assert.Equal(10f, fall.m_damage.m_damage);
            Assert.Equal(40f, drowning.m_damage.m_damage);
            Assert.Contains("FallDamageReduction = 75", System.IO.File.ReadAllText(run.File("WarriorGloryPlus.Frostfire.cfg")));
        }

        [Fact]
        public void ImmunitiesRemoveColdWetAndFrostEachBehindItsToggle()
        {
            foreach (bool wetImmunity in new[] { true, false })
            {
                GameRun run = new GameRun();
                // Concatenating the bool writes "True" or "False". Cold, Freezing and Frost are
                // expected to go in both runs, Wet only when the toggle is on, and Rested always
                // stays.
                System.IO.File.WriteAllText(run.File("WarriorGloryPlus.Frostfire.cfg"), "[04 - Passives]\nWetImmunity = " + wetImmunity + "\n");
                Player player = run.Playing();
                string[] effects = { "Cold", "Freezing", "Wet", "Frost", "Rested" };
                foreach (string effect in effects)
                    player.GetSEMan().AddStatusEffect(effect);

                Host.Frame(player, 0.2f);

                Assert.Equal(
                    new[] { false, false, !wetImmunity, false, true },
                    Array.ConvertAll(effects, e => player.GetSEMan().HaveStatusEffect(SEMan.GetStableHashCode(e))));
            }
        }

        [Fact]
        public void JumpIsRaisedOnlyDuringJumpAndOneMidAirJumpFollowsAFreshPress()
        {
            Player player = new GameRun().Playing();

            player.Jump();
            // The jump speed is scaled by the square root of 1.3. After the jump the force reads 8
            // again, so the raise applies only during the jump itself.
            Assert.Equal(8f * Mathf.Sqrt(1.3f), player.m_body.linearVelocity.y, 4);
            Assert.Equal(8f, player.m_jumpForce);

            player.m_onGround = false;
            // A frame without the key counts as a release, and the next frame with it pressed
            // jumps in mid-air. The third sequence of release and press leaves the fall speed at
            // −3, so only one mid-air jump is allowed.
            Host.Frame(player, 0.1f);
            player.m_body.linearVelocity = new Vector3(0f, -3f, 0f);
            Host.Frame(player, 0.1f, true);
            Assert.Equal(8f * Mathf.Sqrt(1.3f), player.m_body.linearVelocity.y, 4);
            Assert.Equal(93f, player.m_stamina, 4);

            player.m_body.linearVelocity = new Vector3(0f, -3f, 0f);
            Host.Frame(player, 0.1f);
            Host.Frame(player, 0.1f, true);
            Assert.Equal(-3f, player.m_body.linearVelocity.y);
        }

        [Fact]
        public void NoSecondJumpWithoutAReleaseOrWithout10Stamina()
        {
            Player player = new GameRun().Playing();

            player.m_onGround = false;
            // Holding the key across two frames with no release gives no jump. A fresh press with
            // 9 stamina gives no jump either and takes no stamina.
            Host.Frame(player, 0.1f, true);
            Host.Frame(player, 0.1f, true);
            Assert.Equal(0f, player.m_body.linearVelocity.y);

            player.m_stamina = 9f;
            Host.Frame(player, 0.1f);
            Host.Frame(player, 0.1f, true);
            Assert.Equal(0f, player.m_body.linearVelocity.y);
            Assert.Equal(9f, player.m_stamina);
        }

        [Fact]
        public void SkillBonusesRaiseTheLocalPlayersLevelsClampedTo100()
        {
            GameRun run = new GameRun();
            Player player = run.Playing();
            Skills skills = player.GetSkills();
            Skills others = new Skills();
            skills.SetSkillLevel(Skills.SkillType.Blocking, 90f);
            skills.SetSkillLevel(Skills.SkillType.Jump, 10f);
            skills.SetSkillLevel(Skills.SkillType.Swords, 150f);
            others.SetSkillLevel(Skills.SkillType.Jump, 10f);

            // Blocking at 90 comes back as 100 and Jump at 10 as 25. Swords set to 150 stays 150,
            // so a level already above 100 is not cut down. The separate Skills object for another
            // player keeps its 10.
            Assert.Equal(45f, skills.GetSkillLevel((Skills.SkillType)FrostfireSkills.ScytheID));
            Assert.Equal(100f, skills.GetSkillLevel(Skills.SkillType.Blocking));
            Assert.Equal(25f, skills.GetSkillLevel(Skills.SkillType.Jump));
            Assert.Equal(150f, skills.GetSkillLevel(Skills.SkillType.Swords));
            Assert.Equal(10f, others.GetSkillLevel(Skills.SkillType.Jump));
            Assert.Contains("Scythe = 20", System.IO.File.ReadAllText(run.File("WarriorGloryPlus.Frostfire.Skills.cfg")));
        }

        [Fact]
        public void TooltipOfASetPieceGetsTheSetBlockOnce()
        {
            Player player = new GameRun().Playing();
            ItemDrop.ItemData iron = Host.Item("ArmorIronChest", 4, 28f, 2f);

            string tooltip = ItemDrop.ItemData.GetTooltip(player.m_chestItem, 4);

            Assert.StartsWith("ArmorCharredWarlordChest_DO\nQuality: 4\nArmor: 85", tooltip);
            // Splitting on the heading gives two parts only if the heading appears exactly once.
            // The iron chest's tooltip must come back with no set block at all.
            Assert.Equal(2, tooltip.Split("FROSTFIRE GLORY").Length);
            Assert.Contains("SET BONUSU AKTİF", tooltip);
            Assert.Contains("Tırpan: +20", tooltip);
            Assert.Equal("ArmorIronChest\nQuality: 4\nArmor: 34", ItemDrop.ItemData.GetTooltip(iron, 4));
        }

        [Fact]
        public void ScytheAtQuality4DealsTheConfiguredDamage()
        {
            GameRun run = new GameRun();
            System.IO.File.WriteAllText(run.File("WarriorGloryPlus.Frostfire.Scythe.cfg"), "[02 - Damage]\nSlash = 300\nPoison = -5\n");
            Player player = run.Playing();
            ItemDrop.ItemData scythe = player.m_rightItem;

            HitData.DamageTypes q4 = scythe.GetDamage(4, 0f);
            HitData.DamageTypes q3 = scythe.GetDamage(3, 0f);

            // Slash is 300 as configured and the −5 poison comes out as 0. The quality-3 values
            // (132 slash, 0 fire, 20 spirit) show that the configured damage applies only at
            // quality 4.
            Assert.Equal(new[] { 0f, 300f, 50f, 35f, 100f, 100f, 50f, 0f, 50f }, new[] { q4.m_damage, q4.m_slash, q4.m_pierce, q4.m_blunt, q4.m_fire, q4.m_frost, q4.m_lightning, q4.m_poison, q4.m_spirit });
            Assert.Equal((132f, 0f, 20f), (q3.m_slash, q3.m_fire, q3.m_spirit));
        }

        /// <summary>
        /// All nine damage fields, the generic one included, get the same amount, so each
        /// resistance can be read from what is left of its field.
        /// </summary>
        private static HitData Hit(HitData.HitType type, float each)
        {
            return new HitData
            {
                m_hitType = type,
                m_damage =
                {
                    m_damage = each, m_slash = each, m_pierce = each, m_blunt = each, m_fire = each,
                    m_frost = each, m_lightning = each, m_poison = each, m_spirit = each
                }
            };
        }
    }
}

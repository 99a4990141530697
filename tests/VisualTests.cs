/*
 * The visuals and inspectors: the scythe's look, the armour's glow and flames, and the inspectors'
 * dumps, each made while it applies and undone when it no longer does.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using WarriorGloryPlus.Example;
using Xunit;

namespace WarriorGloryPlus.Tests
{
    /// <summary>
    /// Checks that each visual the mod adds is present while its equipment applies and is undone
    /// once it no longer does. Each test builds a fresh GameRun, reaches a playing player and
    /// inspects the result. It then clears an equipped item and advances time with Host.Frame so
    /// the mod can notice the change. The flame tests gather clones by name prefix through the
    /// Effects helper. The last two tests rename the helper prefab or destroy a bone to reach the
    /// fallback paths, and count log lines in the run to check how often each inspector dumps.
    /// </summary>
    public class VisualTests
    {
        [Fact]
        public void HeldScytheIsTintedAndOverlaidUntilItLeavesTheHand()
        {
            Player player = new GameRun().Playing();
            // Single throws unless exactly one child renderer is named Scythe, so a missing or
            // duplicated scythe fails here.
            MeshRenderer scythe = player.GetComponentsInChildren<MeshRenderer>(true).Single(r => r.name == "Scythe");
            // Read from the prefab rather than the held instance, these are the untouched
            // materials that the worn ones must differ from and later revert to.
            Material[] originals = ZNetScene.instance.GetPrefab(Host.ScytheName).GetComponentsInChildren<MeshRenderer>(true)[0].sharedMaterials;

            Material[] worn = scythe.sharedMaterials;
            Transform overlay = scythe.transform.Find("WGP_Slayer_Glow_V4");
            MeshRenderer glow = overlay.GetComponent<MeshRenderer>();
            // NotSame on slot 0, together with the original still being white below, shows the
            // tint went onto a new material; slot 1 stays the shared one.
            Assert.NotSame(originals[0], worn[0]);
            Assert.Equal(new Color(0.18f, 0.24f, 0.30f), worn[0].GetColor("_Color"));
            Assert.Equal(new[] { "_EMISSION" }, worn[0].shaderKeywords);
            Assert.Equal(Color.white, originals[0].GetColor("_Color"));
            Assert.Same(originals[1], worn[1]);
            Assert.Equal(new[] { "WGP_Slayer_Energy_V4_Stable", "WGP_Slayer_Energy_V4_Stable" }, glow.sharedMaterials.Select(m => m.name));
            Assert.Equal(0f, glow.sharedMaterial.GetFloat("_VertPush"));
            Assert.Equal(ShadowCastingMode.Off, glow.shadowCastingMode);

            // Clearing the right hand and advancing 0.6 seconds is enough for the restore to run.
            player.m_rightItem = null;
            Host.Frame(player, 0.6f);

            Assert.Equal(originals, scythe.sharedMaterials);
            // Unity's overloaded == reports a destroyed object as null, so this proves the overlay
            // was destroyed; the Find below proves it is also no longer a child.
            Assert.True(overlay == null);
            Assert.Null(scythe.transform.Find("WGP_Slayer_Glow_V4"));
        }

        [Fact]
        public void ArmourSlotsPulseAndTheChestBurnsUntilTheSetComesOff()
        {
            Player player = new GameRun().Playing();
            SkinnedMeshRenderer[] skins = player.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            SkinnedMeshRenderer helmet = skins.Single(s => s.name == "y_Helmet");
            int emission = Shader.PropertyToID("_EmissionColor");
            MaterialPropertyBlock block = new MaterialPropertyBlock();

            helmet.GetPropertyBlock(block, 0);
            // The pulse is recomputed from the same Time.time; for example, at Time.time 0 the
            // sine is 0, the multiplier is 1 and the expected emission is the base colour times 6.
            float pulse = 1f + Mathf.Sin(Time.time * 2f) * 0.25f;
            // Colours are compared as strings, which round the float channels.
            Assert.Equal((new Color(0.55f, 0.04f, 1f) * 6f * pulse).ToString(), block.GetColor(emission).ToString());
            helmet.GetPropertyBlock(block, 1);
            // Only submesh 0 of a slot gets a block; the helmet's submesh 1 and the body stay
            // empty.
            Assert.True(block.isEmpty);
            skins.Single(s => s.name == "body").GetPropertyBlock(block, 0);
            Assert.True(block.isEmpty);

            Transform flame = player.GetComponentsInChildren<Transform>(true).Single(t => t.name == "WGP_ChestFlame");
            Texture2D texture = (Texture2D)flame.GetComponent<ParticleSystemRenderer>().sharedMaterial.mainTexture;
            Assert.Equal("Spine2", flame.parent.name);
            Assert.Equal(new Vector3(0f, 0f, 0.18f).ToString(), flame.localPosition.ToString());
            Assert.True(flame.GetComponent<ParticleSystem>().isPlaying);
            // An opaque middle pixel and a fully transparent edge pixel show the flame texture
            // fades out toward its border.
            Assert.True(texture.GetPixel(30, 64).a > 0.5f);
            Assert.Equal(0f, texture.GetPixel(0, 64).a);

            // Two 1.1 second frames pass before the legs come off, so the glow has run through
            // several frames before the set breaks.
            Host.Frame(player, 1.1f);
            Host.Frame(player, 1.1f);
            player.m_legItem = null;
            Host.Frame(player, 0.1f);

            foreach (SkinnedMeshRenderer skin in skins)
            {
                skin.GetPropertyBlock(block, 0);
                Assert.True(block.isEmpty);
            }

            Assert.True(flame == null);
        }

        [Fact]
        public void SpectralFlamesCloneTheHelpersSystemsOnEveryBoneSpotUntilTheSetComesOff()
        {
            Player player = new GameRun().Playing();
            // The helper's first system is checked at the end to show the clones were changed and
            // the source was not.
            ParticleSystem source = ZNetScene.instance.GetPrefab("THSwordGold_FrostFire").GetComponentsInChildren<ParticleSystem>(true)[0];

            Transform[] made = Effects(player);
            ParticleSystem foot = made.First(t => t.parent.name == "RightFoot").GetComponentsInChildren<ParticleSystem>(true)[0];
            ParticleSystem shoulder = made.First(t => t.parent.name == "LeftShoulder").GetComponentsInChildren<ParticleSystem>(true)[0];
            Assert.Equal(52, made.Length);
            Assert.Equal(6, made.Count(t => t.parent.name == "LeftShoulder"));
            // The clone plays at a rate of 28 × 0.65 = 18.2 with no bursts, while the source keeps
            // a rate of 10 and one burst and stays stopped.
            Assert.Equal((28f * 0.65f, 0, true), (foot.emission.rateOverTime.constantMax, foot.emission.burstCount, foot.isPlaying));
            Assert.Equal(0.7f, shoulder.main.startColor.color.a, 4);
            Assert.Equal((10f, 1, false), (source.emission.rateOverTime.constantMax, source.emission.burstCount, source.isPlaying));

            player.m_chestItem = null;
            Host.Frame(player, 0.6f);

            Assert.Empty(Effects(player));
        }

        [Fact]
        public void WithoutTheHelperPrefabNoFlamesAreMadeUntilItLoadsAndAMissingBoneIsSkipped()
        {
            GameRun run = new GameRun();
            Player player = run.Start();
            GameObject helper = ZNetScene.instance.GetPrefab("THSwordGold_FrostFire");
            // The rename keeps lookups by the helper's name from matching, and destroying LeftFoot
            // removes one bone spot.
            helper.name = "Unloaded";
            Object.Destroy(player.GetComponentsInChildren<Transform>(true).Single(t => t.name == "LeftFoot").gameObject);

            Host.Frame(player, 0.1f);
            // Even after more than half a second, nothing is made without the helper.
            Host.Frame(player, 0.6f);
            Assert.Empty(Effects(player));

            helper.name = "THSwordGold_FrostFire";
            Host.Frame(player, 0.6f);
            // With the helper found again, two fewer clones than the 52 in the full set are made.
            // The missing bone is logged once, not on every frame.
            Assert.Equal(50, Effects(player).Length);
            Assert.Equal(1, run.Count("[FrostfireV5] Kemik yok: LeftFoot"));
        }

        [Fact]
        public void EachInspectorDumpsOnceAndTheArmourDumpRepeatsWhenTheSetIsPutBackOn()
        {
            GameRun run = new GameRun();
            Player player = run.Playing();
            ItemDrop.ItemData helmet = player.m_helmetItem;

            Host.Frame(player, 0.1f);
            player.m_helmetItem = null;
            Host.Frame(player, 0.1f);
            player.m_helmetItem = helmet;
            // Taking the helmet off and putting it back on breaks and restores the set, so the
            // armour inspector must dump a second time while the others stay at one.
            Host.Frame(player, 0.1f);

            Assert.Equal(2, run.Count("[ArmorInspector] BASLANGIC"));
            Assert.Equal(1, run.Count("[FrostfireInspector] BASLANGIC"));
            Assert.Equal(1, run.Count("[Slayer V2] ===== START ====="));
            Assert.Equal(1, run.Count("[ScytheInspector] START"));
            Assert.Equal(1, run.Count("[Frostfire Skill V2] BASLANGIC"));
            Assert.Equal(14, run.Count("[ArmorInspector] MODEL: "));
            Assert.Equal(1, run.Count("[FrostfireInspector] EFEKT: THSwordGold_FrostFire/attach/Krom/Burny vfx/flames"));
            Assert.Equal(1, run.Count("[Slayer V2] PROPERTY: _VertPush | Type: Float"));
            Assert.Equal(1, run.Count("[ScytheInspector] Child: Scythe |"));
            Assert.Equal(1, run.Count("[Frostfire Skill V2] key = Blocking"));
        }

        private static Transform[] Effects(Player player)
        {
            // Passing true includes inactive children, so disabled clones are still counted.
            return player.GetComponentsInChildren<Transform>(true).Where(t => t.name.StartsWith("WGP_FrostfireV5_")).ToArray();
        }
    }
}

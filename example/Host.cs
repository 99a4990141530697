/*
 * Does the host's part that the game and the mod loader do: sets the settings folder, loads the
 * plug-in as the loader does, builds blank placeholder content under the names that the plug-in
 * looks up, and runs the local player's frames.
 */
using BepInEx;
using UnityEngine;
using UnityEngine.Rendering;

namespace WarriorGloryPlus.Example
{
    /// <summary>
    /// Builds a small test world in a fixed order. Load records the settings folder and then
    /// creates the plug-in component. CreateWorld makes the net scene first, then registers the
    /// scythe, the slayer sword and the frost-fire sword prefabs. It then builds the player's bone
    /// tree and skinned meshes, registers the set prefabs, and equips items made by Item, which
    /// finds those prefabs through ZNetScene.instance. Frame adds time to the clock, sets the jump
    /// button and runs the player's Update, so each call moves the game forward by exactly one
    /// step.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// The four set piece names in the order the equip slots use them: helmet, chest, legs and
        /// then cape.
        /// </summary>
        public static readonly string[] SetPieces =
        {
            "ArmorCharredWarlordHelmet_DO",
            "ArmorCharredWarlordChest_DO",
            "ArmorCharredWarlordLegs_DO",
            "ArmorCharredWarlordCape_DO"
        };

        public const string ScytheName = "ScytheHeavyFlametal_DO";

        /// <summary>
        /// Sets the loader's settings folder and creates the plug-in on a GameObject, whose Awake
        /// then applies the patches.
        /// </summary>
        public static Plugin Load(string configFolder)
        {
            // Set before the plug-in is created, so anything the plug-in does when it is created
            // already sees the folder.
            Paths.ConfigPath = configFolder;

            return new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        }

        /// <summary>
        /// Registers the placeholder prefabs and makes the local player, wearing the four set
        /// pieces and holding the scythe at the given quality, with the bones, meshes and
        /// materials that the visual patches look for.
        /// </summary>
        public static Player CreateWorld(int quality)
        {
            // Materials made from this shader answer HasProperty for these six names. Program
            // prints a material's _Color only when that check passes.
            Shader lit = new Shader(
                "Custom/Lit",
                ("_Color", ShaderPropertyType.Color),
                ("_MainTex", ShaderPropertyType.Texture),
                ("_EmissionColor", ShaderPropertyType.Color),
                ("_EmissionMap", ShaderPropertyType.Texture),
                ("_Metallic", ShaderPropertyType.Range),
                ("_Glossiness", ShaderPropertyType.Range));

            // Item looks prefabs up through ZNetScene.instance, so this scene must exist before
            // any Item call.
            ZNetScene scene = new GameObject("_NetScene").AddComponent<ZNetScene>();

            GameObject scythe = new GameObject(ScytheName);
            // Builds the hierarchy scythe/attach/Scythe. The innermost node, named "Scythe",
            // carries the mesh.
            Transform blade = Node(Node(scythe.transform, "attach"), "Scythe");
            Material scytheMaterial = new Material(lit) { name = "ScytheFlametalDO_mat" };
            scytheMaterial.SetColor("_Color", Color.white);
            scytheMaterial.SetTexture("_EmissionMap", new Texture2D(8, 8) { name = "ScytheFlametal_emissive" });
            // There are two submeshes, one for each material: the blade material fills slot 0 and
            // the handle material fills slot 1.
            AddMesh(blade.gameObject, "scythe_mesh", 2, scytheMaterial, new Material(lit) { name = "ScytheHandle_mat" });
            scene.AddPrefab(scythe);

            GameObject slayer = new GameObject("THSwordSlayerLightning");
            // This material comes from a second shader that has only float properties besides
            // _Color. Only _VertPush and _ScrollSpeed get values here.
            Material glow = new Material(new Shader(
                "Custom/LightningGlow",
                ("_Color", ShaderPropertyType.Color),
                ("_VertPush", ShaderPropertyType.Float),
                ("_CurlStrength", ShaderPropertyType.Float),
                ("_CurlSize", ShaderPropertyType.Float),
                ("_ScrollSpeed", ShaderPropertyType.Float)));
            glow.name = "Niedhogg_LightningGlow_Mat";
            glow.SetFloat("_VertPush", 0.02f);
            glow.SetFloat("_ScrollSpeed", 1f);
            AddMesh(Node(Node(slayer.transform, "attach"), "Blade").gameObject, "sword_mesh", 1, glow);
            scene.AddPrefab(slayer);

            GameObject helper = new GameObject("THSwordGold_FrostFire");
            // Builds the path attach/Krom/Burny vfx; both particle systems hang under its last
            // node.
            Transform vfx = Node(Node(Node(helper.transform, "attach"), "Krom"), "Burny vfx");
            ParticleSystem torch = Node(vfx, "fx_Torch_Basic").gameObject.AddComponent<ParticleSystem>();
            torch.main.startColor = new Color(1f, 0.6f, 0.2f, 1f);
            // Sets one burst of 5 particles at time 0.
            torch.emission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, 5f) });
            ParticleSystem flames = Node(vfx, "flames").gameObject.AddComponent<ParticleSystem>();
            // Each particle's start color is picked between a deep orange and a yellow. Particles
            // are drawn stretched.
            flames.main.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.3f, 0f, 1f), new Color(1f, 0.8f, 0.1f, 1f));
            flames.GetComponent<ParticleSystemRenderer>().renderMode = ParticleSystemRenderMode.Stretch;
            scene.AddPrefab(helper);

            Player player = new GameObject("Player").AddComponent<Player>();
            player.m_body = player.gameObject.AddComponent<Rigidbody>();
            player.GetSkills().SetSkillLevel(Skills.SkillType.Blocking, 30f);
            // Casting FrostfireSkills.ScytheID to SkillType stores the scythe skill alongside the
            // built-in skills.
            player.GetSkills().SetSkillLevel((Skills.SkillType)FrostfireSkills.ScytheID, 25f);
            // Makes this player the one that code reading Player.m_localPlayer sees.
            Player.m_localPlayer = player;

            // Hips sits 1 unit up. Spine, Spine1 and Spine2 stack on top of it, and spine ends up
            // as Spine2.
            Transform hips = Node(Node(Node(player.transform, "Visual"), "Armature"), "Hips", 0f, 1f, 0f);
            Transform spine = Node(Node(Node(hips, "Spine", 0f, 0.1f, 0f), "Spine1", 0f, 0.15f, 0f), "Spine2", 0f, 0.15f, 0f);

            foreach (string side in new[] { "Left", "Right" })
            {
                // Mirrors the limbs across x. For example, LeftShoulder sits at x -0.08 and
                // RightShoulder at x 0.08.
                float sign = side == "Left" ? -1f : 1f;
                Transform hand = Node(Node(Node(Node(spine, side + "Shoulder", 0.08f * sign, 0.1f, 0f), side + "Arm", 0.1f * sign, 0f, 0f), side + "ForeArm", 0.25f * sign, 0f, 0f), side + "Hand", 0.25f * sign, 0f, 0f);
                Node(Node(Node(hips, side + "UpLeg", 0.1f * sign, -0.05f, 0f), side + "Leg", 0f, -0.45f, 0f), side + "Foot", 0f, -0.45f, 0f);

                // Copies the scythe's attach node, with its Scythe child and mesh, into the right
                // hand. Program finds the scythe's renderer through this copy.
                if (side == "Right")
                    Object.Instantiate(blade.parent.gameObject, hand, false);
            }

            Material armor = new Material(lit) { name = "CharredWarlord_DO_mat" };
            Material body = new Material(lit) { name = "PlayerBody_mat" };

            foreach (string mesh in new[] { "y_Helmet", "x_Chest", "x_Ruki", "x_Plechi", "z_Pants", "z_Boots", "body" })
            {
                SkinnedMeshRenderer skin = Node(player.transform.Find("Visual"), mesh).gameObject.AddComponent<SkinnedMeshRenderer>();
                // Each armour mesh has the armour material in slot 0 and the body material in slot
                // 1. The "body" mesh has only the body material.
                skin.sharedMaterials = mesh == "body" ? new[] { body } : new[] { armor, body };
                // Every skinned mesh binds the hips and Spine2 as its two bones.
                skin.bones = new[] { hips, spine };
            }

            // Registered before the Item calls below, so each equipped piece's drop prefab is the
            // registered object and not a fresh one.
            foreach (string piece in SetPieces)
                scene.AddPrefab(new GameObject(piece));

            // With the stub's armour formula, base 28 plus 2 per level gives 34 at quality 4 (28 +
            // 3 × 2).
            player.m_helmetItem = Item(SetPieces[0], quality, 28f, 2f);
            player.m_chestItem = Item(SetPieces[1], quality, 28f, 2f);
            player.m_legItem = Item(SetPieces[2], quality, 28f, 2f);
            // The cape uses base 1 plus 1 per level, which gives 4 at quality 4.
            player.m_shoulderItem = Item(SetPieces[3], quality, 1f, 1f);

            player.m_rightItem = Item(ScytheName, quality, 0f, 0f);
            // Slash grows by 6 per level and spirit does not grow. At quality 4, GetDamage gives
            // slash 120 + 3 × 6 = 138 and spirit 20.
            player.m_rightItem.m_damages.m_slash = 120f;
            player.m_rightItem.m_damages.m_spirit = 20f;
            player.m_rightItem.m_damagesPerLevel.m_slash = 6f;

            return player;
        }

        /// <summary>
        /// An item whose drop prefab is the registered prefab of that name, or a new one.
        /// </summary>
        public static ItemDrop.ItemData Item(string prefab, int quality, float armor, float armorPerLevel)
        {
            // When the scene returns null for the name, a new unregistered object with that name
            // is used.
            GameObject dropPrefab = ZNetScene.instance.GetPrefab(prefab) ?? new GameObject(prefab);

            return new ItemDrop.ItemData
            {
                m_dropPrefab = dropPrefab,
                m_quality = quality,
                m_armor = armor,
                m_armorPerLevel = armorPerLevel
            };
        }

        /// <summary>
        /// One frame of the game: the clock moves on, the jump button is read as held or not, and
        /// the local player's Update runs.
        /// </summary>
        public static void Frame(Player player, float seconds, bool jumpHeld = false)
        {
            // Frames add up, so every time-based reading depends on the total time passed in all
            // earlier calls.
            Time.time += seconds;
            // Set before Update so that Update sees this frame's button state.
            ZInput.SetButton("Jump", jumpHeld);
            player.Update();
        }

        private static Transform Node(Transform parent, string name, float x = 0f, float y = 0f, float z = 0f)
        {
            Transform node = new GameObject(name).transform;

            // Passing false keeps local values, so the position set next is measured from the
            // parent.
            node.SetParent(parent, false);
            node.localPosition = new Vector3(x, y, z);

            return node;
        }

        private static void AddMesh(GameObject target, string meshName, int subMeshes, params Material[] materials)
        {
            Mesh mesh = new Mesh { name = meshName, subMeshCount = subMeshes };
            // Only three vertices are set, spanning x -0.05 to 0.6 and y 0 to 1.6. No triangles
            // are assigned.
            mesh.vertices = new[] { new Vector3(-0.05f, 0f, -0.02f), new Vector3(0.05f, 1.6f, 0.02f), new Vector3(0.6f, 1.5f, 0f) };

            target.AddComponent<MeshFilter>().sharedMesh = mesh;
            // The materials fill the renderer's slots in the order they are passed.
            target.AddComponent<MeshRenderer>().sharedMaterials = materials;
        }
    }
}

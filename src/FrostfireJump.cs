/*
 * Strengthens jumps and adds one mid-air second jump while the set is active. JumpHeightPatch
 * raises the jump force only for the length of each Jump call and then restores it, so the field
 * always holds the unboosted value. DoubleJumpPatch keeps static flags on the local player's
 * Update, resetting them on landing, on player change and when the set is off. It reads the jump
 * button through ZInput methods found by reflection.
 */
using HarmonyLib;
using System;
using System.Reflection;

using UnityEngine;

namespace WarriorGloryPlus
{
    public static class FrostfireJump
    {
        private static Player currentPlayer;

        private static bool doubleJumpUsed;

        /// <summary>
        /// Set once the button is seen up while airborne, so the press that began the ground jump
        /// cannot fire the second one.
        /// </summary>
        private static bool jumpReleased;

        private static MethodInfo getButton;
        private static MethodInfo getButtonDown;

        private static bool inputInitialized;

        /// <summary>
        /// inputInitialized is set before the lookup, so a failure is logged once and not retried;
        /// callers check the MethodInfo fields instead.
        /// </summary>
        private static void InitializeInput()
        {
            if (inputInitialized)
                return;

            inputInitialized = true;

            Type zInputType = AccessTools.TypeByName("ZInput");

            if (zInputType == null)
            {
                Debug.LogWarning("[Frostfire] ZInput bulunamadi.");
                return;
            }

            getButton = AccessTools.Method(
                zInputType,
                "GetButton",
                new Type[] { typeof(string) });

            getButtonDown = AccessTools.Method(
                zInputType,
                "GetButtonDown",
                new Type[] { typeof(string) });

            if (
                getButton != null &&
                getButtonDown != null &&
                getButton.IsStatic &&
                getButtonDown.IsStatic)
            {
                Debug.Log("[Frostfire] Jump Input sistemi hazir.");
                return;
            }

            Debug.LogWarning(
                "[Frostfire] Jump Input API uyumsuz.");
        }

        /// <summary>
        /// Calls the static ZInput method with the button name and unboxes its bool; a missing or
        /// non-static method reads as not pressed.
        /// </summary>
        private static bool ReadButton(MethodInfo method)
        {
            if (method == null ||
                !method.IsStatic)
                return false;

            return (bool)method.Invoke(
                null,
                new object[] { "Jump" });
        }

        /// <summary>
        /// Negative settings count as zero, so the multiplier is at least 1; 30 gives 1.3.
        /// </summary>
        private static float GetJumpMultiplier()
        {
            return 1f + Mathf.Max(
                0f,
                FrostfireConfig.JumpHeight.Value) / 100f;
        }

        private static readonly FieldInfo JumpForceField =
            AccessTools.Field(
                typeof(Character),
                "m_jumpForce");

        private static readonly FieldInfo BodyField =
            AccessTools.Field(
                typeof(Character),
                "m_body");

        [HarmonyPatch(typeof(Character), "Jump")]
        public static class JumpHeightPatch
        {
            /// <summary>
            /// __state carries the original force to the Finalizer and stays null when nothing
            /// changed, which tells the Finalizer not to write.
            /// </summary>
            public static void Prefix(
                Character __instance,
                ref float? __state)
            {
                __state = null;

                if (!(__instance is Player player))
                    return;

                if (!FrostfireSetBonus.IsActive(player))
                    return;

                if (JumpForceField == null)
                    return;

                float original =
                    (float)JumpForceField.GetValue(player);

                __state = original;

                // Scaling by the square root makes the squared force grow by the multiplier: 1.3
                // gives a factor of about 1.140.
                JumpForceField.SetValue(
                    player,
                    original *
                    Mathf.Sqrt(
                        GetJumpMultiplier()));
            }

            /// <summary>
            /// Runs even when Jump throws, so the boost never lingers and compounds on the next
            /// jump; returning __exception passes any error on unchanged.
            /// </summary>
            public static Exception Finalizer(
                Character __instance,
                float? __state,
                Exception __exception)
            {
                if (
                    __state.HasValue &&
                    JumpForceField != null)
                {
                    JumpForceField.SetValue(
                        __instance,
                        __state.Value);
                }

                return __exception;
            }
        }

        [HarmonyPatch(typeof(Player), "Update")]
        public static class DoubleJumpPatch
        {
            public static void Postfix(Player __instance)
            {
                if (__instance != Player.m_localPlayer)
                return;

                if (currentPlayer != __instance)
                {
                    currentPlayer = __instance;

                    doubleJumpUsed = false;

                    jumpReleased = false;
                }

                if (!FrostfireSetBonus.IsActive(__instance))
                {
                    doubleJumpUsed = false;
                    jumpReleased = false;
                    return;
                }

                if (!FrostfireConfig.DoubleJump.Value)
                return;

                InitializeInput();

                if (
                    getButton == null ||
                    getButtonDown == null ||
                    !getButton.IsStatic ||
                    !getButtonDown.IsStatic)
                {
                    return;
                }

                if (__instance.IsDead() ||
                    __instance.IsSwimming())
                {
                    return;
                }

                // Touching ground rearms the second jump.
                if (__instance.IsOnGround())
                {
                    doubleJumpUsed = false;
                    jumpReleased = false;
                    return;
                }

                if (!ReadButton(getButton))
                {
                    jumpReleased = true;
                    return;
                }

                if (!ReadButton(getButtonDown))
                    return;

                // Needs a fresh press after a release while airborne, and allows only one such
                // jump per airtime.
                if (!jumpReleased ||
                    doubleJumpUsed)
                    return;

                if (BodyField == null ||
                    JumpForceField == null)
                    return;

                Rigidbody body =
                    BodyField.GetValue(__instance)
                    as Rigidbody;

                if (body == null)
                    return;

                // Checked before anything changes, so without 10 stamina the velocity and flags
                // stay as they are.
                if (!__instance.HaveStamina(10f))
                    return;

                float jumpForce =
                    (float)JumpForceField.GetValue(
                        __instance);

                Vector3 velocity =
                    body.linearVelocity;

                // Vertical speed is replaced, not added to, so a fall is stopped outright. The
                // force read here is unboosted because the Jump finalizer restores it; at 1.3 it
                // is lifted by about 1.14.
                velocity.y = jumpForce * Mathf.Sqrt(GetJumpMultiplier());

                body.linearVelocity = velocity;

                __instance.UseStamina(10f);

                doubleJumpUsed = true;
                jumpReleased = false;

                Debug.Log(
                    "[Frostfire] Cift ziplama aktif.");
            }
        }
    }
}

/*
 * Stand-in for the rest of the Unity engine that the plug-in calls: the game clock, which the
 * host part advances frame by frame, the log, which goes to the console, key codes and the
 * rigid body's velocity.
 */
using System;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Seconds since the start; read-only in Unity, set here by the host part.
        /// </summary>
        public static float time { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
    }

    public enum KeyCode
    {
        None = 0,
        Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }
}

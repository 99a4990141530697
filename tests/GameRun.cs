/*
 * Starts each test as a fresh start of the game: the plug-in's patches come off and its static
 * state is cleared, the console is captured as the log, and the host part then loads the plug-in
 * into a new settings folder and builds the world.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using HarmonyLib;
using WarriorGloryPlus.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WarriorGloryPlus.Tests
{
    internal sealed class GameRun
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "wgp-" + Guid.NewGuid().ToString("N"));

        public readonly StringWriter Log = new StringWriter();

        public GameRun()
        {
            new Harmony("custom.warriorgloryplus").UnpatchAll("custom.warriorgloryplus");

            foreach (Type type in typeof(Plugin).Assembly.GetTypes())
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (field.IsLiteral)
                        continue;

                    object value = field.GetValue(null);

                    if (!field.IsInitOnly)
                        field.SetValue(null, null);
                    else if (value is IList list)
                        list.Clear();
                    else if (value is IDictionary dictionary)
                        dictionary.Clear();
                }
            }

            Directory.CreateDirectory(Folder);
            Console.SetOut(Log);
        }

        public string File(string name)
        {
            return Path.Combine(Folder, name);
        }

        public Player Start()
        {
            Host.Load(Folder);

            return Host.CreateWorld(4);
        }

        /// <summary>
        /// Started, with the local player's first frame run.
        /// </summary>
        public Player Playing()
        {
            Player player = Start();

            Host.Frame(player, 0.1f);

            return player;
        }

        /// <summary>
        /// How many times the log holds the text.
        /// </summary>
        public int Count(string text)
        {
            return Log.ToString().Split(text).Length - 1;
        }
    }
}

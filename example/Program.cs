/*
 * Entry point that chooses a scene from the first argument, then reads input lines until input
 * ends or quit is typed, settling Player after the build and after each command. Command splits a
 * line into at most three words, so the TEXT given to type may contain spaces. It looks up NAME
 * with GameObject.Find, dispatches on the verb and prints a short note when the action fails. The
 * finally block resets Player and unplugs ToolScene, even when a command throws.
 */
using System;
using System.Globalization;
using System.Linq;
using StandIn;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The start: builds the `tool` or `library` scene, runs the frame loop and feeds typed input, one action a line:
    /// click NAME, choose NAME INDEX, type NAME TEXT, wait SECONDS, show, plug PORT TYPE|none (tool), quit.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With the invariant culture, float.TryParse for wait accepts a dot decimal separator
            // whatever the machine locale.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            switch (args.FirstOrDefault())
            {
                case "tool":
                    // The remaining arguments, such as module names, go to ToolScene.
                    ToolScene.Build(args.Skip(1).ToArray());
                    break;
                case "library":
                    LibraryScene.Build();
                    break;
                default:
                    Console.Error.WriteLine("usage: example tool [rayson|shenzhen|microchip ...] | example library");
                    // Returns exit code 2 when the scene is unknown or missing; a normal run
                    // returns 0.
                    return 2;
            }
            Player.Settle();
            try
            {
                string line;
                // Stops when input ends, where ReadLine returns null, or when Command returns
                // false for quit.
                while ((line = Console.ReadLine()) != null && Command(line))
                    Player.Settle();
            }
            finally
            {
                Player.Reset();
                ToolScene.Unplug();
            }
            return 0;
        }

        /// <summary>Runs one typed action and prints what it gives; false on quit.</summary>
        public static bool Command(string line)
        {
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are skipped without an echo.
            if (words.Length == 0 || words[0].StartsWith("#"))
                return true;
            Console.WriteLine("> " + line.Trim());
            GameObject target = words.Length > 1 ? GameObject.Find(words[1]) : null;
            bool done;
            switch (words[0])
            {
                case "click":
                    done = Player.Click(target);
                    break;
                case "choose":
                    // An index that is missing or does not parse as an int makes done false
                    // without calling Choose.
                    done = words.Length > 2 && int.TryParse(words[2], out int index) && Player.Choose(target, index);
                    break;
                case "type":
                    done = Player.Type(target, words.Length > 2 ? words[2] : "");
                    break;
                case "wait":
                    float seconds = 0;
                    done = words.Length > 1 && float.TryParse(words[1], out seconds);
                    // Run is called even when parsing fails, and then it runs with 0 seconds.
                    Player.Run(seconds);
                    break;
                case "show":
                    Console.Write(Player.Dump());
                    // show prints the dump and returns early, so no failure note can follow.
                    return true;
                case "plug":
                    done = words.Length > 2 && ToolScene.Plug(words[1], words[2]);
                    break;
                case "quit":
                    return false;
                default:
                    done = false;
                    break;
            }
            if (!done)
                Console.WriteLine(words[0] is "click" or "choose" or "type" && target == null ? "  no such active object" : "  nothing happened");
            return true;
        }
    }
}

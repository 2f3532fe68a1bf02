/*
 * Parses the process's arguments once, when constructed, into a case-insensitive map from name to
 * value, which GetArgument reads with a fallback default.
 */
using System;
using System.Collections.Generic;

namespace GarvoDor
{
    /// <summary>
    /// The program's command-line arguments by name: "-name value", "/name value" or "/name:value"
    /// (e.g. GarvoDor.exe -file "C:\Video\clip.mp4").
    /// </summary>
    public class Commandline
    {
        public Dictionary<string, string> Arguments { get; private set; }

        public Commandline()
        {
            Arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string[] args = Environment.GetCommandLineArgs();
            // Index 0 is the program path, so parsing starts at 1.
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i].Length < 2 || (args[i][0] != '-' && args[i][0] != '/'))
                    continue;
                string name = args[i].TrimStart('-', '/');
                string value = string.Empty;
                int colon = name.IndexOf(':');
                // A colon after the name splits it, so "/file:C:\a" gives file=C:\a (only the
                // first colon splits). A colon at index 0 stays part of the name.
                if (colon > 0)
                {
                    value = name.Substring(colon + 1);
                    name = name.Substring(0, colon);
                }
                else if (i + 1 < args.Length && args[i + 1].StartsWith("-") == false && args[i + 1].StartsWith("/") == false)
                {
                    // Takes the next argument as the value, so "-file clip.mp4" gives
                    // file=clip.mp4. When a switch follows, the value stays empty.
                    value = args[++i];
                }
                // A repeated name keeps its last value.
                Arguments[name] = value;
            }
        }

        public string GetArgument(string name, string defaultValue)
        {
            string value;
            return Arguments.TryGetValue(name, out value) ? value : defaultValue;
        }
    }
}

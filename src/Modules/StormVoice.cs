using System.Collections.Generic;
using System.IO;
using RoR2;
using UnityEngine;

namespace HashiramaMod.Modules
{
    /// <summary>
    /// The kit's voice lines and sound events, all played through the game's Util.PlaySound.
    /// </summary>
    public static class StormVoice
    {
        // Bank names (without ".bnk") found beside the mod and handed to the game.
        private static readonly HashSet<string> loaded = new HashSet<string>();
        private static string effectsBank;
        private static readonly Dictionary<string, int> turns = new Dictionary<string, int>();

        /// <summary>
        /// bankFiles holds the voice bank, then the sound-effect bank. A bank counts as loaded
        /// when its file lies beside the mod's assembly; the game's SoundbankLoader loads those.
        /// </summary>
        public static void Init(string[] bankFiles)
        {
            effectsBank = bankFiles.Length > 1 ? Path.GetFileNameWithoutExtension(bankFiles[1]) : null;
            string folder = Path.GetDirectoryName(typeof(StormVoice).Assembly.Location) ?? "";
            List<string> found = new List<string>();
            foreach (string file in bankFiles)
            {
                if (File.Exists(Path.Combine(folder, file))) found.Add(Path.GetFileNameWithoutExtension(file));
                else Log.Warning("StormVoice: " + file + " is missing; its sounds fall back to the game's.");
            }
            if (found.Count == 0) return;
            loaded.UnionWith(found);
            new GameObject("StormVoice banks").AddComponent<RoR2.WwiseUtils.SoundbankLoader>().soundbankStrings = found.ToArray();
        }

        /// <summary>
        /// One of the kit's variants when the effects bank is loaded, else the vanilla event.
        /// </summary>
        public static string Sfx(string[] table, string vanillaEvent)
        {
            if (table == null || table.Length == 0 || effectsBank == null || !loaded.Contains(effectsBank)) return vanillaEvent;
            return table[Random.Range(0, table.Length)];
        }

        /// <summary>
        /// One line of the group, said with the given chance. A speaker says one line at a time:
        /// an ordinary line is dropped while another still runs, while an ooc line cuts in.
        /// </summary>
        public static void Say(GameObject who, string[] lines, float chance = 1f, bool ooc = false)
        {
            if (!who || lines == null || lines.Length == 0) return;
            if (chance < 1f && Random.value >= chance) return;
            VoiceBox.Speak(who, lines[Random.Range(0, lines.Length)], ooc);
        }

        /// <summary>
        /// The group's lines one after another, counted per key.
        /// </summary>
        public static void SayInTurn(GameObject who, string[] lines, string key, bool ooc)
        {
            if (!who || lines == null || lines.Length == 0) return;
            int turn;
            turns.TryGetValue(key, out turn);
            turns[key] = turn + 1;
            VoiceBox.Speak(who, lines[turn % lines.Length], ooc);
        }
    }

    /// <summary>
    /// The line each speaker is saying.
    /// </summary>
    public static class VoiceBox
    {
        // How long a line keeps its speaker busy.
        private const float lineLength = 2.5f;

        private class Line
        {
            public string sound;
            public float until;
        }

        private static readonly Dictionary<GameObject, Line> speaking = new Dictionary<GameObject, Line>();

        internal static void Speak(GameObject who, string sound, bool ooc)
        {
            Line line;
            if (speaking.TryGetValue(who, out line) && Time.time < line.until)
            {
                if (!ooc) return;
                Hush(who);
            }
            Forget();
            Util.PlaySound(sound, who);
            speaking[who] = new Line { sound = sound, until = Time.time + lineLength };
        }

        /// <summary>
        /// Stops the speaker's line if it still runs, through its Stop_ event.
        /// </summary>
        public static void Hush(GameObject who)
        {
            Line line;
            if (!speaking.TryGetValue(who, out line)) return;
            speaking.Remove(who);
            if (Time.time < line.until && line.sound.StartsWith("Play_")) Util.PlaySound("Stop_" + line.sound.Substring(5), who);
        }

        // Drops speakers that were destroyed.
        private static void Forget()
        {
            List<GameObject> gone = null;
            foreach (GameObject who in speaking.Keys)
                if (!who) (gone = gone ?? new List<GameObject>()).Add(who);
            if (gone != null) foreach (GameObject who in gone) speaking.Remove(who);
        }
    }
}

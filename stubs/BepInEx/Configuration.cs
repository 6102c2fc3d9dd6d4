// Stand-in for BepInEx (the plugin loader): config entries kept in memory, and keyboard shortcuts read from UnityEngine.Input.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, object> entries = new Dictionary<ConfigDefinition, object>();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        /// <summary>
        /// Unlike BepInEx, this Bind loads no saved value from a file and saves none, so each entry
        /// starts at its default. It also accepts any T, where BepInEx rejects types that it cannot
        /// convert to text.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var definition = new ConfigDefinition(section, key);
            if (entries.TryGetValue(definition, out object found)) return (ConfigEntry<T>)found;
            var entry = new ConfigEntry<T>(definition, defaultValue, configDescription ?? new ConfigDescription(""));
            entries[definition] = entry;
            return entry;
        }
    }

    public class ConfigDefinition : System.IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }

        public string Key { get; }

        public bool Equals(ConfigDefinition other) => other != null && other.Section == Section && other.Key == Key;

        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);

        public override int GetHashCode() => (Section + "\n" + Key).GetHashCode();

        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    public sealed class ConfigEntry<T>
    {
        private T value;

        internal ConfigEntry(ConfigDefinition definition, T defaultValue, ConfigDescription description)
        {
            Definition = definition;
            DefaultValue = defaultValue;
            Description = description;
            value = defaultValue;
        }

        public ConfigDefinition Definition { get; }

        public ConfigDescription Description { get; }

        public T DefaultValue { get; }

        public event System.EventHandler SettingChanged;

        public T Value
        {
            get => value;
            set
            {
                // BepInEx's setter also checks the value against the description's acceptable
                // values and can save the file; this stub does neither.
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                SettingChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }
    }

    public struct KeyboardShortcut
    {
        private readonly KeyCode[] modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            this.modifiers = modifiers ?? new KeyCode[0];
        }

        public static KeyboardShortcut Empty => new KeyboardShortcut(KeyCode.None);

        public KeyCode MainKey { get; }

        public IEnumerable<KeyCode> Modifiers => modifiers ?? Enumerable.Empty<KeyCode>();

        // Main key went down this frame with the modifiers held.
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && ModifiersHeld();

        private bool ModifiersHeld() => Modifiers.All(Input.GetKey);

        public override string ToString()
        {
            return MainKey == KeyCode.None ? "Not set" : string.Join(" + ", Modifiers.Append(MainKey));
        }
    }
}

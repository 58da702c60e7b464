/*
 * Stand-in of the game's API (Verse): mods, mod settings saved to a file with Scribe_Values, and
 * the settings window's Listing_Standard and Widgets, which write what they draw as lines and take
 * a user's slider moves and button presses from fields the host sets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

namespace Verse
{
    public class ModContentPack
    {
        public string PackageId;
        public string Name;
        public string RootDir;
    }

    public interface IExposable
    {
        void ExposeData();
    }

    public abstract class ModSettings : IExposable
    {
        public Mod Mod;

        public virtual void ExposeData()
        {
        }

        public void Write() => LoadedModManager.WriteModSettings(Mod.Content.PackageId, Mod.GetType().Name, this);
    }

    public abstract class Mod
    {
        private ModSettings modSettings;

        protected Mod(ModContentPack content)
        {
            Content = content;
        }

        public ModContentPack Content { get; }

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = LoadedModManager.ReadModSettings<T>(Content.PackageId, GetType().Name);
                modSettings.Mod = this;
            }

            return (T)modSettings;
        }

        public virtual string SettingsCategory() => "";

        public virtual void DoSettingsWindowContents(Rect inRect)
        {
        }
    }

    public static class GenFilePaths
    {
        /// <summary>
        /// A folder relative to the working directory; the game keeps Config under the player's
        /// save-data folder.
        /// </summary>
        public static string ConfigFolderPath = "Config";
    }

    public enum LoadSaveMode
    {
        Inactive,
        Saving,
        LoadingVars
    }

    public static class Scribe
    {
        public static LoadSaveMode mode;
        internal static XElement curNode;
    }

    public static class Scribe_Values
    {
        /// <summary>
        /// A value equal to its default is not written; a missing value loads as the default.
        /// </summary>
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (Scribe.mode == LoadSaveMode.Saving && !Equals(value, defaultValue))
            {
                Scribe.curNode.Add(new XElement(label, Convert.ToString(value, CultureInfo.InvariantCulture)));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                var element = Scribe.curNode.Element(label);
                // Parsing goes through Convert.ChangeType, so an enum, or any other type it cannot
                // convert, throws here, where the game's Scribe_Values parses enums.
                value = element == null ? defaultValue : (T)Convert.ChangeType(element.Value, typeof(T), CultureInfo.InvariantCulture);
            }
        }
    }

    public static partial class LoadedModManager
    {
        private static string SettingsFile(string packageId, string modClass) => Path.Combine(GenFilePaths.ConfigFolderPath, $"Mod_{packageId}_{modClass}.xml");

        public static T ReadModSettings<T>(string packageId, string modClass) where T : ModSettings, new()
        {
            var settings = new T();
            var file = SettingsFile(packageId, modClass);
            if (File.Exists(file))
            {
                Scribe.curNode = XElement.Load(file);
                Scribe.mode = LoadSaveMode.LoadingVars;
                settings.ExposeData();
                Scribe.mode = LoadSaveMode.Inactive;
            }

            return settings;
        }

        public static void WriteModSettings(string packageId, string modClass, ModSettings settings)
        {
            Directory.CreateDirectory(GenFilePaths.ConfigFolderPath);
            Scribe.curNode = new XElement("ModSettings");
            Scribe.mode = LoadSaveMode.Saving;
            settings.ExposeData();
            Scribe.mode = LoadSaveMode.Inactive;
            Scribe.curNode.Save(SettingsFile(packageId, modClass));
        }
    }

    public static class Widgets
    {
        /// <summary>
        /// What the last draw showed, one line per label, slider or button.
        /// </summary>
        public static readonly List<string> Drawn = new List<string>();

        /// <summary>
        /// The user's input for the next draw: slider number to the value it is dragged to, and the
        /// number of the button pressed (both counted from 1 within one draw).
        /// </summary>
        public static readonly Dictionary<int, float> SliderInput = new Dictionary<int, float>();
        public static int ButtonPressed;

        internal static int sliders;
        internal static int buttons;

        public static float HorizontalSlider(Rect rect, float value, float min, float max)
        {
            sliders++;
            if (SliderInput.TryGetValue(sliders, out var moved))
            {
                value = Mathf.Clamp(moved, min, max);
            }

            Drawn.Add($"[slider {sliders}: {value.ToString("0.##", CultureInfo.InvariantCulture)} ({min}..{max})]");
            return value;
        }

        public static bool ButtonText(Rect rect, string label)
        {
            buttons++;
            Drawn.Add($"[button {buttons}: {label}]");
            // Returns true only when the host set ButtonPressed to this button's number, in place
            // of a mouse click.
            return ButtonPressed == buttons;
        }
    }

    public class Listing_Standard
    {
        private Rect rect;
        private float curY;

        public void Begin(Rect rect)
        {
            this.rect = rect;
            curY = 0f;
            Widgets.Drawn.Clear();
            Widgets.sliders = 0;
            Widgets.buttons = 0;
        }

        public void End()
        {
            // Clears the host's scripted input so it applies to one draw only; the game's End
            // closes the GUI group instead.
            Widgets.SliderInput.Clear();
            Widgets.ButtonPressed = 0;
        }

        public Rect GetRect(float height)
        {
            var result = new Rect(rect.x, rect.y + curY, rect.width, height);
            curY += height;
            return result;
        }

        public Rect Label(string label)
        {
            Widgets.Drawn.Add(label);
            // Every label takes a fixed 22 units of height; the game measures the label's text to
            // size it.
            return GetRect(22f);
        }

        public void Gap(float gapHeight = 12f) => curY += gapHeight;

        public bool ButtonText(string label) => Widgets.ButtonText(GetRect(30f), label);
    }
}

/*
 * Stand-in of the game's API (Verse): the game's start-up for one mod folder. It reads
 * About/About.xml, the Defs XML and the active language's Keyed XML, creates the mod's Mod classes,
 * binds [DefOf] fields, runs [StaticConstructorOnStartup] classes and registers float-menu
 * providers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RimWorld;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute
    {
    }

    public static partial class LoadedModManager
    {
        public static readonly List<Mod> runningModClasses = new List<Mod>();
        private static readonly List<Action> crossRefs = new List<Action>();
        private static Assembly[] assemblies;

        public static ModContentPack LoadMod(string folder, Assembly modAssembly)
        {
            assemblies = new[] { typeof(Def).Assembly, modAssembly };
            var about = XElement.Load(Path.Combine(folder, "About", "About.xml"));
            var content = new ModContentPack { PackageId = about.Element("packageId")?.Value, Name = about.Element("name")?.Value, RootDir = folder };

            foreach (Def def in new Def[] { HediffDefOf.MissingBodyPart, DamageDefOf.Cut, DamageDefOf.Blunt, DamageDefOf.Cut.hediff, DamageDefOf.Blunt.hediff, PawnCapacityDefOf.Manipulation, new JoyKindDef { defName = "Social", label = "社交" } })
            {
                DefDatabase.Add(def);
            }

            foreach (var file in Directory.GetFiles(Path.Combine(folder, "Defs"), "*.xml", SearchOption.AllDirectories))
            {
                foreach (var element in XElement.Load(file).Elements())
                {
                    DefDatabase.Add((Def)Parse(element, FindType(element.Name.LocalName)));
                }
            }

            crossRefs.ForEach(resolve => resolve());
            crossRefs.Clear();

            // Always reads the ChineseSimplified Keyed folder, where the game reads the folder of
            // the active language.
            var keyed = Path.Combine(folder, "Languages", "ChineseSimplified", "Keyed");
            foreach (var file in Directory.Exists(keyed) ? Directory.GetFiles(keyed, "*.xml") : Array.Empty<string>())
            {
                foreach (var element in XElement.Load(file).Elements())
                {
                    LanguageDatabase.keyed[element.Name.LocalName] = element.Value;
                }
            }

            var types = modAssembly.GetTypes();
            foreach (var type in types.Where(t => typeof(Mod).IsAssignableFrom(t) && !t.IsAbstract))
            {
                // Mod classes are made here, after every def is read; the game creates them before
                // loading any Defs XML, so defs exist in their constructors here but not in the
                // game.
                runningModClasses.Add((Mod)Activator.CreateInstance(type, content));
            }

            DefOfHelper.BindingStarted = true;
            foreach (var type in types.Where(t => t.IsDefined(typeof(DefOfAttribute))))
            {
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    var def = DefDatabase.GetNamedSilentFail(field.FieldType, field.Name);
                    if (def == null)
                    {
                        Log.Error($"Failed to find {field.FieldType.Name} named {field.Name} for {type.Name}");
                    }

                    field.SetValue(null, def);
                }
            }

            foreach (var type in types.Where(t => t.IsDefined(typeof(StaticConstructorOnStartupAttribute))))
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }

            foreach (var type in types.Where(t => typeof(FloatMenuOptionProvider).IsAssignableFrom(t) && !t.IsAbstract))
            {
                FloatMenuMakerMap.providers.Add((FloatMenuOptionProvider)Activator.CreateInstance(type));
            }

            return content;
        }

        private static Type FindType(string name)
        {
            return assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.FullName == name || (t.Name == name && (t.Namespace == "Verse" || t.Namespace == "RimWorld")))
                   ?? throw new InvalidDataException($"Could not find a type named {name}");
        }

        /// <summary>
        /// Builds a value of the given type from XML: text for plain values, a type by name, a list
        /// from its li items, or an object whose fields are its child elements. A field naming a
        /// def is filled once every def has been read.
        /// </summary>
        private static object Parse(XElement element, Type type)
        {
            if (type == typeof(string))
            {
                return element.Value;
            }

            if (type == typeof(Type))
            {
                return FindType(element.Value);
            }

            if (type.IsPrimitive)
            {
                return Convert.ChangeType(element.Value, type, CultureInfo.InvariantCulture);
            }

            var result = Activator.CreateInstance(type);
            if (result is System.Collections.IList list)
            {
                foreach (var li in element.Elements("li"))
                {
                    list.Add(Parse(li, type.GetGenericArguments()[0]));
                }

                return result;
            }

            // Attributes such as Class, ParentName and Abstract are ignored, unlike in the game's
            // loader; an enum field also comes out as its zero value here, because its text is
            // never parsed.
            foreach (var child in element.Elements())
            {
                var field = type.GetField(child.Name.LocalName);
                if (field == null)
                {
                    Log.Error($"XML error: {type.Name} has no field {child.Name.LocalName}");
                }
                else if (typeof(Def).IsAssignableFrom(field.FieldType))
                {
                    // An unknown def name throws when the cross-references resolve, where the game
                    // logs an error instead.
                    crossRefs.Add(() => field.SetValue(result, DefDatabase.GetNamedSilentFail(field.FieldType, child.Value)
                                                               ?? throw new InvalidDataException($"Could not resolve {field.FieldType.Name} named {child.Value}")));
                }
                else
                {
                    field.SetValue(result, Parse(child, field.FieldType));
                }
            }

            return result;
        }
    }
}

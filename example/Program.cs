/*
 * Runs the plug-in the way the game would and prints the results. Main first attaches the plug-in
 * to a manager object, before any language or body exists. It then loads two languages and prints
 * the skin tokens in each. Last, it sets the unlockables, builds seven bodies with Body, hands
 * them to BodyCatalog, and prints every skin each body ends up with. The order matters: the
 * plug-in must already be waiting when the languages and the catalog load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

namespace FloofSkins.Example
{
    /// <summary>
    /// Plays the host's part: BepInEx starts the plug-in, then the game loads its languages and
    /// its body catalog. Prints what the plug-in made of them.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Name tokens of the seven skins. Language.GetString returns the token itself when it has
        /// no string for it, so an unfilled token prints as its own name.
        /// </summary>
        private static readonly string[] skinTokens =
        {
            "TELBENIA_SKIN_FLOOF_BANDIT_DEF_NAME", "TELBENIA_SKIN_FLOOF_CAPTAIN_DEF_NAME", "TELBENIA_SKIN_FLOOF_HUNTRESS_DEF_NAME", "TELBENIA_SKIN_FLOOF_LOADER_DEF_NAME",
            "TELBENIA_SKIN_FLOOF_MAGE_DEF_NAME", "TELBENIA_SKIN_FLOOFY_VOID_DEF_NAME", "TELBENIA_SKIN_FLOOF_GUNNER_NAME"
        };

        public static void Main()
        {
            // AddComponent starts the plug-in here, while no language or body is loaded yet.
            new GameObject("BepInEx_Manager").AddComponent<FloofSkinsPlugin>();

            // The "en" language has its own string for the mage token and "fr" has none, so the
            // output shows which string each token ends with after loading.
            foreach (var language in new[]
            {
                new Language("en", new Dictionary<string, string> { ["BANDIT2_BODY_NAME"] = "Bandit", ["TELBENIA_SKIN_FLOOF_MAGE_DEF_NAME"] = "mage skin" }),
                new Language("fr", new Dictionary<string, string> { ["BANDIT2_BODY_NAME"] = "Bandit (fr)" })
            })
            {
                // Strings are loaded only after the plug-in has started, which is the order the
                // plug-in must handle.
                language.LoadStrings();
                Console.WriteLine($"Language {language.name}: BANDIT2_BODY_NAME = \"{language.GetString("BANDIT2_BODY_NAME")}\"");
                foreach (var token in skinTokens)
                {
                    Console.WriteLine($"  {token} = \"{language.GetString(token)}\"");
                }
            }

            // The tests expect only the mage skin to get this unlockable.
            ContentManager.unlockableDefs = new[] { new UnlockableDef { cachedName = "floofy Mage" } };
            // Renderer counts matter: with 7 renderers instead of 8, the tests see the mage skin
            // refused on its renderer infos.
            var bodies = new[] { Body("Bandit2Body", 7), Body("CaptainBody", 7), Body("HuntressBody", 12), Body("LoaderBody", 3), Body("MageBody", 8), Body("VoidSurvivorBody", 4), Body("RailgunnerBody", 4) };
            // Stores each body's skin array and then fires BodyCatalog.availability, which runs
            // any callbacks that were waiting for the catalog.
            BodyCatalog.SetBodyPrefabs(bodies);
            foreach (var body in bodies)
            {
                // FindBodyIndex is the body's position in the array just given, so it indexes
                // skins directly.
                var skins = BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)];
                Console.WriteLine($"{body.name} skins: {string.Join(", ", skins.Select(skin => skin.name))}");
                // Skips index 0, which is the default skin that Body creates. Any added skins
                // follow it.
                foreach (var skin in skins.Skip(1))
                {
                    Console.WriteLine($"  {skin.name}: token {skin.nameToken}, icon {skin.icon?.name}, base skin {skin.baseSkins[0].name}, unlockable {skin.unlockableDef?.cachedName ?? "none"}");
                    foreach (var info in skin.rendererInfos)
                    {
                        // A renderer info can have no material, so "none" is printed in its place.
                        Console.WriteLine($"    renderer {info.renderer.name}: material {info.defaultMaterial?.name ?? "none"}, shader {info.defaultMaterial?.shader?.name ?? "none"}");
                    }
                    foreach (var replacement in skin.meshReplacements)
                    {
                        Console.WriteLine($"    mesh for {replacement.renderer.name}: {replacement.mesh?.name ?? "none"}");
                    }
                }
            }
        }

        /// <summary>
        /// A body prefab as the game holds it: a ModelLocator pointing at a child model, which has
        /// a ModelSkinController with one default skin and the given number of Renderer children.
        /// </summary>
        public static GameObject Body(string bodyName, int rendererCount)
        {
            // The body holds no renderers itself. Only the child model does, and ModelLocator is
            // the way to reach it.
            var body = new GameObject(bodyName);
            var model = new GameObject($"mdl{bodyName}");
            model.transform.SetParent(body.transform);
            body.AddComponent<ModelLocator>().modelTransform = model.transform;
            for (var i = 0; i < rendererCount; i++)
            {
                var part = new GameObject($"{bodyName} renderer {i}");
                part.transform.SetParent(model.transform);
                part.AddComponent<Renderer>();
            }
            // Added after the renderers. The default skin's rootObject is the model, and the tests
            // expect an added skin to share it.
            model.AddComponent<ModelSkinController>().skins = new[] { new SkinDef { name = $"{bodyName}Default", rootObject = model } };
            return body;
        }
    }
}

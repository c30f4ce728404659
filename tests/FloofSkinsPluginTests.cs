/*
 * Three xUnit facts run the plug-in against the game classes through StartPluginThen. That helper
 * captures console output, resets catalog availability, starts the plug-in, and then plays the
 * game's part. The facts check three things: skin names in a language loaded later, the fields of
 * the seven added skins, and the warnings for bodies missing parts. The last fact also checks that
 * those failures leave the other skins in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FloofSkins.Example;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using Xunit;

namespace FloofSkins.Tests
{
    /// <summary>
    /// The stand-ins keep the game's static state, so these tests run one after another in this
    /// one class.
    /// </summary>
    public class FloofSkinsPluginTests
    {
        /// <summary>
        /// Starts the plug-in as BepInEx does, before the game is ready, then plays the game's
        /// part. Returns what was logged.
        /// </summary>
        private static string StartPluginThen(Action game)
        {
            // The original writer is kept so that the finally block can restore it even if game
            // throws. Otherwise later output would keep going into this test's StringWriter.
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                // A fresh instance is needed because MakeAvailable leaves the old one available.
                // Without it, the next plug-in's callback would run at once at start, before this
                // test's bodies are set.
                BodyCatalog.availability = new ResourceAvailability();
                new GameObject("BepInEx_Manager").AddComponent<FloofSkinsPlugin>();
                game();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        /// <summary>
        /// Follows ModelLocator to the model's ModelSkinController. It throws on a body that lacks
        /// either, so it is used only on bodies that have both.
        /// </summary>
        private static ModelSkinController Controller(GameObject body) => body.GetComponent<ModelLocator>().modelTransform.gameObject.GetComponent<ModelSkinController>();

        [Fact]
        public void LanguageLoadedAfterStartHoldsTheSkinNames()
        {
            // The language brings its own "gunner" for the gunner token, yet "floof gunner" is
            // expected below, while BANDIT2_BODY_NAME keeps its own "Bandit".
            var language = new Language("en", new Dictionary<string, string> { ["BANDIT2_BODY_NAME"] = "Bandit", ["TELBENIA_SKIN_FLOOF_GUNNER_NAME"] = "gunner" });

            // Passing LoadStrings as the game's part makes it run after the plug-in has started.
            StartPluginThen(language.LoadStrings);

            Assert.Equal("Bandit", language.GetString("BANDIT2_BODY_NAME"));
            // Compared text for text, including the two spaces in "floof  captain".
            Assert.Equal(
                new[] { "floofy bandit", "floof  captain", "floofy huntress", "floofy loader", "floofy Mage", "floofy void", "floof gunner" },
                new[]
                {
                    "TELBENIA_SKIN_FLOOF_BANDIT_DEF_NAME", "TELBENIA_SKIN_FLOOF_CAPTAIN_DEF_NAME", "TELBENIA_SKIN_FLOOF_HUNTRESS_DEF_NAME", "TELBENIA_SKIN_FLOOF_LOADER_DEF_NAME",
                    "TELBENIA_SKIN_FLOOF_MAGE_DEF_NAME", "TELBENIA_SKIN_FLOOFY_VOID_DEF_NAME", "TELBENIA_SKIN_FLOOF_GUNNER_NAME"
                }.Select(language.GetString));
        }

        [Fact]
        public void SevenSkinsLandOnTheirBodiesWithTheGameShader()
        {
            // The same object is checked later with Equal, so it has to be this exact unlockable.
            var mageUnlockable = new UnlockableDef { cachedName = "floofy Mage" };
            ContentManager.unlockableDefs = new[] { mageUnlockable };
            var expected = new[]
            {
                (body: Program.Body("Bandit2Body", 7), skin: "floof bandit def", token: "TELBENIA_SKIN_FLOOF_BANDIT_DEF_NAME"),
                (body: Program.Body("CaptainBody", 7), skin: "floof captain def", token: "TELBENIA_SKIN_FLOOF_CAPTAIN_DEF_NAME"),
                (body: Program.Body("HuntressBody", 12), skin: "floof huntress def", token: "TELBENIA_SKIN_FLOOF_HUNTRESS_DEF_NAME"),
                (body: Program.Body("LoaderBody", 3), skin: "floof loader def", token: "TELBENIA_SKIN_FLOOF_LOADER_DEF_NAME"),
                (body: Program.Body("MageBody", 8), skin: "floof mage def", token: "TELBENIA_SKIN_FLOOF_MAGE_DEF_NAME"),
                (body: Program.Body("VoidSurvivorBody", 4), skin: "floofy void def", token: "TELBENIA_SKIN_FLOOFY_VOID_DEF_NAME"),
                (body: Program.Body("RailgunnerBody", 4), skin: "floof gunner", token: "TELBENIA_SKIN_FLOOF_GUNNER_NAME")
            };

            // Everything the plug-in logs while the catalog loads ends up in log.
            var log = StartPluginThen(() => BodyCatalog.SetBodyPrefabs(expected.Select(e => e.body).ToArray()));

            // Had SkinDef.Awake run on the unfilled skins, each would have failed with a warning.
            Assert.Equal("", log);
            foreach (var (body, skinName, token) in expected)
            {
                var skins = Controller(body).skins;
                // Same requires the catalog's entry to be the very array now held by the
                // controller, not a copy taken at a different moment.
                Assert.Same(skins, BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)]);
                // The body's default skin plus exactly one added skin.
                Assert.Equal(2, skins.Length);
                var skin = skins[1];
                Assert.Equal((skinName, token), (skin.name, skin.nameToken));
                Assert.NotNull(skin.icon);
                Assert.Same(Controller(body).gameObject, skin.rootObject);
                // The only base skin is the body's default skin.
                Assert.Equal(new[] { skins[0] }, skin.baseSkins);
                // Only the mage skin carries the unlockable. Every other added skin has null.
                Assert.Equal(skinName == "floof mage def" ? mageUnlockable : null, skin.unlockableDef);
                Assert.NotEmpty(skin.meshReplacements);
                Assert.NotEmpty(skin.rendererInfos);
                // The implicit bool on Material skips null materials. Every material that remains
                // must use the shader loaded under the game's HGStandard path.
                Assert.All(skin.rendererInfos.Where(info => info.defaultMaterial), info => Assert.Equal("RoR2/Base/Shaders/HGStandard.shader", info.defaultMaterial.shader.name));
                // These three arrays must be empty, not null.
                Assert.Empty(skin.gameObjectActivations);
                Assert.Empty(skin.minionSkinReplacements);
                Assert.Empty(skin.projectileGhostReplacements);
            }
            // The empty hook is taken off once the skins are built: a new skin runs Awake again.
            Assert.Throws<NullReferenceException>(() => ScriptableObject.CreateInstance<SkinDef>());
        }

        /// <summary>
        /// Six bodies are built, each lacking a different thing, and LoaderBody is left out
        /// altogether.
        /// </summary>
        [Fact]
        public void MissingPartsSkipOnlyTheirOwnSkin()
        {
            // No ModelLocator at all.
            var noModelLocator = new GameObject("CaptainBody");
            var noSkinController = new GameObject("HuntressBody");
            // Has a ModelLocator and a model, but the model has no ModelSkinController.
            var model = new GameObject("mdlHuntressBody");
            model.transform.SetParent(noSkinController.transform);
            noSkinController.AddComponent<ModelLocator>().modelTransform = model.transform;
            // Seven renderers where the example gives MageBody eight, which leads to the "Renderer
            // Infos" failure.
            var tooFewRenderers = Program.Body("MageBody", 7);
            var noSkins = Program.Body("VoidSurvivorBody", 4);
            // With no default skin there is nothing to base the new skin on, which leads to the
            // "Base Skins" failure.
            Controller(noSkins).skins = Array.Empty<SkinDef>();
            // Two complete bodies show that a failure skips only its own skin.
            var bandit = Program.Body("Bandit2Body", 7);
            var railgunner = Program.Body("RailgunnerBody", 4);

            var log = StartPluginThen(() => BodyCatalog.SetBodyPrefabs(new[] { noModelLocator, noSkinController, tooFewRenderers, noSkins, bandit, railgunner }));

            Assert.Contains("[Warning:floof skins] Failed to add \"floof loader def\" skin because \"LoaderBody\" doesn't exist", log);
            Assert.Contains("Failed to add \"floof captain def\" skin to \"CaptainBody\" because it doesn't have \"ModelLocator\" component", log);
            Assert.Contains("Failed to add \"floof huntress def\" skin to \"HuntressBody\" because it doesn't have \"ModelSkinController\" component", log);
            // The failure and the field that caused it are two separate log lines, joined by
            // Console.WriteLine's newline.
            Assert.Contains($"Failed to add \"floof mage def\" skin to \"MageBody\"{Environment.NewLine}[Warning:floof skins] Field causing issue: Renderer Infos", log);
            Assert.Contains($"Failed to add \"floofy void def\" skin to \"VoidSurvivorBody\"{Environment.NewLine}[Warning:floof skins] Field causing issue: Base Skins", log);
            // The refused mage skin is not left on the controller.
            Assert.Single(Controller(tooFewRenderers).skins);
            Assert.Empty(Controller(noSkins).skins);
            Assert.Equal(new[] { "Bandit2BodyDefault", "floof bandit def" }, BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bandit)].Select(skin => skin.name));
            Assert.Equal(new[] { "RailgunnerBodyDefault", "floof gunner" }, BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(railgunner)].Select(skin => skin.name));
        }
    }
}

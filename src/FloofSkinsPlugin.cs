/*
 * Adds seven extra character skins to the game as a BepInEx plugin, building each one from meshes,
 * materials and icons packed in an asset bundle that is embedded in the assembly. At startup the
 * bundle is loaded into shared static state. The bundle's materials are then switched to the
 * game's standard shader, a hook on language loading adds the skins' display names, and a callback
 * is queued for when the body catalog becomes available. That callback makes SkinDef.Awake a no-op
 * for a while and runs seven near-identical builders, one per body. Each builder finds the body
 * prefab, creates a SkinDef, fills its fields through TryCatchThrow, and appends it to both the
 * model's skin controller and the body catalog's skin table. Field failures are wrapped in
 * FieldException so the log names the field that broke, and each builder catches its own errors,
 * so a failure on one body does not stop the others.
 */
using BepInEx;
using RoR2;
using RoR2.ContentManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using BepInEx.Logging;
using MonoMod.RuntimeDetour.HookGen;

namespace FloofSkins
{
    /// <summary>
    /// The first argument is the GUID that BepInEx uses to identify the plugin. BepInEx creates
    /// this class as a MonoBehaviour, so Unity calls Start on it once after it is created.
    /// </summary>
    [BepInPlugin("com.telbenia.FloofSkins", "floof skins", "1.0.0")]
    public class FloofSkinsPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Assigned in Start and made static so that the static builders and hook handlers below
        /// can reach the plugin's logger without holding an instance.
        /// </summary>
        internal static FloofSkinsPlugin Instance { get; private set; }
        /// <summary>
        /// Because of the null-conditional, this is null until Start has set Instance. Every static
        /// method below logs through it, so all of them assume Start has already run.
        /// </summary>
        internal static ManualLogSource InstanceLogger => Instance?.Logger;

        /// <summary>
        /// Loaded once in Start. ReplaceShaders and all seven skin builders load their materials,
        /// meshes and icons from it, so it must be set before either of them runs.
        /// </summary>
        private static AssetBundle assetBundle;

        /// <summary>
        /// The order matters here: Instance first, then the bundle, and only then the steps that
        /// read from the bundle or log through Instance.
        /// </summary>
        private void Start()
        {
            // Set before anything else so that InstanceLogger is usable by the callbacks and hooks
            // registered below.
            Instance = this;
            // The resource name has to match the embedded file's manifest name exactly. The using
            // block disposes the stream once LoadFromStream has returned.
            using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("FloofSkins.telbeniafloofskins"))
            {
                // This is the synchronous load, so the bundle is ready when the next lines run.
                assetBundle = AssetBundle.LoadFromStream(assetStream);
            }
            // The builders need BodyCatalog.FindBodyPrefab, BodyCatalog.FindBodyIndex and
            // BodyCatalog.skins, which depend on the catalog being ready. So the skin work is
            // queued here instead of running directly in Start.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);

            // Registers a MonoMod detour on Language.LoadStrings. The cast picks the hook
            // signature, in which the handler receives the original method as orig and the
            // Language instance as self.
            HookEndpointManager.Add(typeof(Language).GetMethod(nameof(Language.LoadStrings)), (Action<Action<Language>, Language>)LanguageLoadStrings);
            // Runs synchronously during Start, using the bundle loaded a few lines above.
            ReplaceShaders();
        }

        /// <summary>
        /// Collects each bundle material whose shader has been replaced.
        /// LoadMaterialsWithReplacedShader fills it once during Start.
        /// </summary>
        static readonly List<Material> materialsWithRoRShader = new List<Material>();

        /// <summary>
        /// Lists exactly the seven material paths that the builders assign to renderers. A material
        /// added to a skin but not listed here keeps whatever shader the bundle gave it.
        /// </summary>
        private static void ReplaceShaders()
        {
            // The first argument is the Addressables key of the game's HGStandard shader and the
            // rest are bundle asset paths. Thanks to the params array, any number of materials
            // share a single shader load.
            LoadMaterialsWithReplacedShader(
                "RoR2/Base/Shaders/HGStandard.shader",
                "Assets/bandit/floof/New Material.mat", "Assets/captain/floof/floof captain.mat", "Assets/huntress/floof huntress.mat", "Assets/Railgunner/floof1.mat", "Assets/loader/floof/floof loader.mat", "Assets/mage/floof/New Material.mat", "Assets/voidfiend/floofy/floof void.mat"
            );
        }

        /// <summary>
        /// Loads the shader once and then walks the material paths in order. Each material is taken
        /// from the bundle, switched to that shader and added to materialsWithRoRShader.
        /// </summary>
        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
            // WaitForCompletion blocks until the asynchronous Addressables load finishes, so the
            // shader object exists before the loop starts. Every material then receives this same
            // shader.
            var vanillaOpaqueShader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();
            foreach (var item in materialPaths)
            {
                // These paths use forward slashes and must match the bundle's asset names. For a
                // missing path LoadAsset returns null, the shader assignment then throws a
                // NullReferenceException, and nothing in Start catches it.
                var mat = assetBundle.LoadAsset<Material>(item);
                // Replaces the material's shader with the one loaded from the game, so any
                // renderer that uses this material draws with the game's shader.
                mat.shader = vanillaOpaqueShader;
                // The material is recorded only after its shader has been set, so every entry in
                // the list already has the game's shader.
                materialsWithRoRShader.Add(mat);
            }
        }

        /// <summary>
        /// Detour body for Language.LoadStrings. It lets the game load the language normally and
        /// then writes the seven skin name tokens into that same Language instance.
        /// </summary>
        static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            // Calling the original first means the tokens below are written after the language's
            // own strings, so they are present when the call returns.
            orig(self);

            // Each token must equal the nameToken of one builder below. self is never checked, so
            // every language that loads gets the same English text.
            self.SetStringByToken("TELBENIA_SKIN_FLOOF_BANDIT_DEF_NAME", "floofy bandit");
            self.SetStringByToken("TELBENIA_SKIN_FLOOF_CAPTAIN_DEF_NAME", "floof  captain");
            self.SetStringByToken("TELBENIA_SKIN_FLOOF_HUNTRESS_DEF_NAME", "floofy huntress");
            self.SetStringByToken("TELBENIA_SKIN_FLOOF_LOADER_DEF_NAME", "floofy loader");
            self.SetStringByToken("TELBENIA_SKIN_FLOOF_MAGE_DEF_NAME", "floofy Mage");
            self.SetStringByToken("TELBENIA_SKIN_FLOOFY_VOID_DEF_NAME", "floofy void");
            // This token has no DEF part. It matches the nameToken set by
            // AddRailgunnerBodyFloofGunnerSkin, not the pattern used by the other six.
            self.SetStringByToken("TELBENIA_SKIN_FLOOF_GUNNER_NAME", "floof gunner");
        }

        /// <summary>
        /// Hook body for SkinDef.Awake. It never calls orig, so while this hook is attached, the
        /// original Awake does not run for any SkinDef.
        /// </summary>
        private static void Nothing(Action<SkinDef> orig, SkinDef self)
        {
            return;
        }

        /// <summary>
        /// Runs once the body catalog is available. It attaches the no-op Awake hook, builds all
        /// seven skins in a fixed order and then detaches the hook.
        /// </summary>
        private static void BodyCatalogInit()
        {
            // Awake is a non-public instance method, so it can only be found by reflection with
            // these binding flags. The same MethodInfo is used both to add and to remove the hook.
            var m = typeof(SkinDef).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic);
            // ScriptableObject.CreateInstance calls Awake immediately, before the builder has set
            // any field. With this hook attached, that call does nothing during the builds.
            HookEndpointManager.Add(m, (Action<Action<SkinDef>, SkinDef>)Nothing);
            // Each builder catches its own exceptions and logs them. If one body is missing or one
            // field fails, the remaining builders still run.
            AddBandit2BodyFloofBanditDefSkin();
            AddCaptainBodyFloofCaptainDefSkin();
            AddHuntressBodyFloofHuntressDefSkin();
            AddLoaderBodyFloofLoaderDefSkin();
            AddMageBodyFloofMageDefSkin();
            AddVoidSurvivorBodyFloofyVoidDefSkin();
            AddRailgunnerBodyFloofGunnerSkin();
            // The removal uses a new delegate instance. Delegates to the same static method
            // compare equal, so this detaches the hook added above, and SkinDef.Awake behaves
            // normally again from here on.
            HookEndpointManager.Remove(m, (Action<Action<SkinDef>, SkinDef>)Nothing);
        }

        /// <summary>
        /// Builder for the Bandit2Body skin, and the template the other six follow. It first
        /// checks, in order, for the prefab, its ModelLocator and the model's ModelSkinController,
        /// and returns with a warning if any is missing. It then fills a new SkinDef field by field
        /// and appends it to the controller and the catalog. Any exception before the resize means
        /// the controller and the catalog are left unchanged.
        /// </summary>
        private static void AddBandit2BodyFloofBanditDefSkin()
        {
            // The body name is used both for the prefab lookup and in every log message below.
            var targetName = "Bandit2Body";
            try
            {
                // Returns null when no body has this name. The Unity bool conversion in the check
                // below treats null and destroyed objects alike as false.
                var bodyPrefab = BodyCatalog.FindBodyPrefab(targetName);
                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning($"Failed to add \"floof bandit def\" skin because \"{targetName}\" doesn't exist");
                    return;
                }
                // Only the prefab's root object is checked for ModelLocator, not its children.
                var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"floof bandit def\" skin to \"{targetName}\" because it doesn't have \"ModelLocator\" component");
                    return;
                }
                // modelTransform is dereferenced without a check. If it is null, the
                // NullReferenceException goes to the general catch at the end of this method.
                var modelObject = modelLocator.modelTransform.gameObject;
                // The conditional avoids calling GetComponent on a missing or destroyed model
                // object, so that case reaches the ModelSkinController warning below instead.
                var modelSkinController = modelObject ? modelObject.GetComponent<ModelSkinController>() : null;
                if (!modelSkinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"floof bandit def\" skin to \"{targetName}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }
                // Passing true includes inactive renderers. The fixed indices used below therefore
                // count hidden parts of the model too, and they depend on the model's hierarchy
                // staying as it is.
                var renderers = modelObject.GetComponentsInChildren<Renderer>(true);
                // CreateInstance runs Awake at once. Because of the hook attached in
                // BodyCatalogInit, that Awake does nothing here.
                var skin = ScriptableObject.CreateInstance<SkinDef>();
                // Icon paths in the bundle use backslashes, unlike the material paths. Any failure
                // in this assignment is reported under the label "Icon".
                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\FloofSkins\\Icons\\floof bandit defIcon.png"));
                // name, nameToken and rootObject are set directly, outside TryCatchThrow, so a
                // failure here would reach the general catch without a field label.
                skin.name = "floof bandit def";
                // Must equal a token set in LanguageLoadStrings for the skin to show that display
                // name.
                skin.nameToken = "TELBENIA_SKIN_FLOOF_BANDIT_DEF_NAME";
                // The model object whose child renderers are listed in the renderer infos and mesh
                // replacements below.
                skin.rootObject = modelObject;
                // Uses the controller's first skin as the only base skin. If the controller has no
                // skins, the IndexOutOfRangeException is reported as "Base Skins".
                TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[]
                {
                    modelSkinController.skins[0]
                });
                // FirstOrDefault returns null when no unlockable has this cachedName. In that case
                // skin.unlockableDef is simply left null and nothing throws.
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault((UnlockableDef def) => def.cachedName == "floofy bandit"));
                // Array.Empty returns a shared zero-length array, so the field holds an empty list
                // of activations rather than null.
                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());
                // Five entries: renderers 0 to 3 get the bandit material, and renderer 6 gets an
                // entry with no material. Renderers 4 and 5 are not listed at all. The array must
                // have at least seven renderers, otherwise the index error is reported as
                // "Renderer Infos".
                TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        // Every entry calls LoadAsset again with the same path instead of loading
                        // the material once and reusing it.
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/bandit/floof/New Material.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[0]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/bandit/floof/New Material.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[1]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/bandit/floof/New Material.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[2]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/bandit/floof/New Material.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[3]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[6]
                    }
                });
                // The entries pair one-to-one with the renderer infos above: renderers 0 to 3 get
                // the Body.001 mesh, and renderer 6 gets an entry whose mesh is null.
                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                    {
                        // Mesh paths use the same backslash style as the icon path and must match
                        // the bundle's asset names exactly.
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body.001.mesh"),
                        renderer = renderers[0]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body.001.mesh"),
                        renderer = renderers[1]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body.001.mesh"),
                        renderer = renderers[2]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body.001.mesh"),
                        renderer = renderers[3]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = null,
                        renderer = renderers[6]
                    }
                });
                // An empty array, so the skin defines no minion skin replacements.
                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
                // Likewise empty, so the skin defines no projectile ghost replacements.
                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());
                // Array.Resize allocates a new array one element longer, copies the old entries
                // and stores it back in the field through ref. For example, three existing skins
                // give a new array of length four whose last slot is still empty.
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                // Puts the new skin in that last slot, index 3 in the example above, so the
                // existing skins keep their positions.
                modelSkinController.skins[modelSkinController.skins.Length - 1] = skin;
                // This must come after the resize. Resize replaced the array, so the catalog's row
                // for this body has to be pointed at the new one. Afterwards the catalog and the
                // controller share the same array.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = modelSkinController.skins;
            }
            catch (FieldException e)
            {
                // The FieldException catch has to come before the general Exception catch. Its
                // Message is the label passed to TryCatchThrow, which names the failed field.
                InstanceLogger.LogWarning($"Failed to add \"floof bandit def\" skin to \"{targetName}\"");
                InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                // The inner exception is the original error thrown inside the field assignment,
                // with its stack trace.
                InstanceLogger.LogError(e.InnerException);
            }
            catch (Exception ex)
            {
                // This catch handles failures outside TryCatchThrow, such as a missing
                // modelTransform or errors while resizing or writing to the catalog.
                InstanceLogger.LogWarning($"Failed to add \"floof bandit def\" skin to \"{targetName}\"");
                InstanceLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Builder for CaptainBody. It follows the same flow as the bandit builder but covers more
        /// renderers: all seven, indices 0 to 6.
        /// </summary>
        private static void AddCaptainBodyFloofCaptainDefSkin()
        {
            var targetName = "CaptainBody";
            try
            {
                var bodyPrefab = BodyCatalog.FindBodyPrefab(targetName);
                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning($"Failed to add \"floof captain def\" skin because \"{targetName}\" doesn't exist");
                    return;
                }
                var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"floof captain def\" skin to \"{targetName}\" because it doesn't have \"ModelLocator\" component");
                    return;
                }
                var modelObject = modelLocator.modelTransform.gameObject;
                var modelSkinController = modelObject ? modelObject.GetComponent<ModelSkinController>() : null;
                if (!modelSkinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"floof captain def\" skin to \"{targetName}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }
                // The captain model must have at least seven renderers, counting inactive ones, or
                // the renderer infos below fail.
                var renderers = modelObject.GetComponentsInChildren<Renderer>(true);
                var skin = ScriptableObject.CreateInstance<SkinDef>();
                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\FloofSkins\\Icons\\floof captain defIcon.png"));
                skin.name = "floof captain def";
                skin.nameToken = "TELBENIA_SKIN_FLOOF_CAPTAIN_DEF_NAME";
                skin.rootObject = modelObject;
                TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[]
                {
                    modelSkinController.skins[0]
                });
                // This looks up "floof captain", with a single space. The display text set for
                // this skin's token in LanguageLoadStrings contains two spaces.
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault((UnlockableDef def) => def.cachedName == "floof captain"));
                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());
                // Each of renderers 0 to 6 gets the captain material, with shadows on and overlays
                // allowed.
                TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/captain/floof/floof captain.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[0]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/captain/floof/floof captain.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[1]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/captain/floof/floof captain.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[2]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/captain/floof/floof captain.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[3]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/captain/floof/floof captain.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[4]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/captain/floof/floof captain.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[5]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/captain/floof/floof captain.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[6]
                    }
                });
                // Every renderer except index 1 gets the Body2 mesh. Renderer 1 has an entry with
                // a null mesh while its renderer info still assigns the captain material.
                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body2.mesh"),
                        renderer = renderers[0]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = null,
                        renderer = renderers[1]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body2.mesh"),
                        renderer = renderers[2]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body2.mesh"),
                        renderer = renderers[3]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body2.mesh"),
                        renderer = renderers[4]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body2.mesh"),
                        renderer = renderers[5]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body2.mesh"),
                        renderer = renderers[6]
                    }
                });
                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = skin;
                // The catalog row for CaptainBody now points at the resized controller array that
                // holds the new skin.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = modelSkinController.skins;
            }
            catch (FieldException e)
            {
                InstanceLogger.LogWarning($"Failed to add \"floof captain def\" skin to \"{targetName}\"");
                InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                InstanceLogger.LogError(e.InnerException);
            }
            catch (Exception ex)
            {
                InstanceLogger.LogWarning($"Failed to add \"floof captain def\" skin to \"{targetName}\"");
                InstanceLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Builder for HuntressBody. Unlike the others, it targets renderers that are not next to
        /// each other, 10, 11 and 4, so the model needs at least twelve renderers counting inactive
        /// ones.
        /// </summary>
        private static void AddHuntressBodyFloofHuntressDefSkin()
        {
            var targetName = "HuntressBody";
            try
            {
                var bodyPrefab = BodyCatalog.FindBodyPrefab(targetName);
                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning($"Failed to add \"floof huntress def\" skin because \"{targetName}\" doesn't exist");
                    return;
                }
                var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"floof huntress def\" skin to \"{targetName}\" because it doesn't have \"ModelLocator\" component");
                    return;
                }
                var modelObject = modelLocator.modelTransform.gameObject;
                var modelSkinController = modelObject ? modelObject.GetComponent<ModelSkinController>() : null;
                if (!modelSkinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"floof huntress def\" skin to \"{targetName}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }
                var renderers = modelObject.GetComponentsInChildren<Renderer>(true);
                var skin = ScriptableObject.CreateInstance<SkinDef>();
                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\FloofSkins\\Icons\\floof huntress defIcon.png"));
                skin.name = "floof huntress def";
                skin.nameToken = "TELBENIA_SKIN_FLOOF_HUNTRESS_DEF_NAME";
                skin.rootObject = modelObject;
                TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[]
                {
                    modelSkinController.skins[0]
                });
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault((UnlockableDef def) => def.cachedName == "floofy huntress"));
                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());
                // Renderers 10 and 11 get the huntress material. Renderer 4 gets the material
                // loaded from the Railgunner path, which AddRailgunnerBodyFloofGunnerSkin also
                // uses.
                TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/huntress/floof huntress.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[10]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/huntress/floof huntress.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[11]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Railgunner/floof1.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[4]
                    }
                });
                // Only renderers 10 and 11 get the Body3 mesh. Renderer 4 has no mesh replacement
                // entry, so it is given only a material.
                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body3.mesh"),
                        renderer = renderers[10]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body3.mesh"),
                        renderer = renderers[11]
                    }
                });
                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = skin;
                // Catalog update for HuntressBody, done after the resize for the same reason as in
                // the bandit builder.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = modelSkinController.skins;
            }
            catch (FieldException e)
            {
                InstanceLogger.LogWarning($"Failed to add \"floof huntress def\" skin to \"{targetName}\"");
                InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                InstanceLogger.LogError(e.InnerException);
            }
            catch (Exception ex)
            {
                InstanceLogger.LogWarning($"Failed to add \"floof huntress def\" skin to \"{targetName}\"");
                InstanceLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Builder for LoaderBody, which changes two renderers, indices 1 and 2.
        /// </summary>
        private static void AddLoaderBodyFloofLoaderDefSkin()
        {
            var targetName = "LoaderBody";
            try
            {
                var bodyPrefab = BodyCatalog.FindBodyPrefab(targetName);
                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning($"Failed to add \"floof loader def\" skin because \"{targetName}\" doesn't exist");
                    return;
                }
                var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"floof loader def\" skin to \"{targetName}\" because it doesn't have \"ModelLocator\" component");
                    return;
                }
                var modelObject = modelLocator.modelTransform.gameObject;
                var modelSkinController = modelObject ? modelObject.GetComponent<ModelSkinController>() : null;
                if (!modelSkinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"floof loader def\" skin to \"{targetName}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }
                var renderers = modelObject.GetComponentsInChildren<Renderer>(true);
                var skin = ScriptableObject.CreateInstance<SkinDef>();
                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\FloofSkins\\Icons\\floof loader defIcon.png"));
                skin.name = "floof loader def";
                skin.nameToken = "TELBENIA_SKIN_FLOOF_LOADER_DEF_NAME";
                skin.rootObject = modelObject;
                TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[]
                {
                    modelSkinController.skins[0]
                });
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault((UnlockableDef def) => def.cachedName == "floofy loader"));
                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());
                // Both entries use the loader material, so the loader model needs at least three
                // renderers.
                TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/loader/floof/floof loader.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[1]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/loader/floof/floof loader.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[2]
                    }
                });
                // The Body4 mesh goes on the same two renderers that received the material above.
                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body4.mesh"),
                        renderer = renderers[1]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body4.mesh"),
                        renderer = renderers[2]
                    }
                });
                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = skin;
                // Catalog update for LoaderBody. The body index comes from the same prefab found
                // at the start of the method.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = modelSkinController.skins;
            }
            catch (FieldException e)
            {
                InstanceLogger.LogWarning($"Failed to add \"floof loader def\" skin to \"{targetName}\"");
                InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                InstanceLogger.LogError(e.InnerException);
            }
            catch (Exception ex)
            {
                InstanceLogger.LogWarning($"Failed to add \"floof loader def\" skin to \"{targetName}\"");
                InstanceLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Builder for MageBody, which changes renderers 6 and 7.
        /// </summary>
        private static void AddMageBodyFloofMageDefSkin()
        {
            var targetName = "MageBody";
            try
            {
                var bodyPrefab = BodyCatalog.FindBodyPrefab(targetName);
                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning($"Failed to add \"floof mage def\" skin because \"{targetName}\" doesn't exist");
                    return;
                }
                var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"floof mage def\" skin to \"{targetName}\" because it doesn't have \"ModelLocator\" component");
                    return;
                }
                var modelObject = modelLocator.modelTransform.gameObject;
                var modelSkinController = modelObject ? modelObject.GetComponent<ModelSkinController>() : null;
                if (!modelSkinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"floof mage def\" skin to \"{targetName}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }
                var renderers = modelObject.GetComponentsInChildren<Renderer>(true);
                var skin = ScriptableObject.CreateInstance<SkinDef>();
                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\FloofSkins\\Icons\\floof mage defIcon.png"));
                skin.name = "floof mage def";
                skin.nameToken = "TELBENIA_SKIN_FLOOF_MAGE_DEF_NAME";
                skin.rootObject = modelObject;
                TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[]
                {
                    modelSkinController.skins[0]
                });
                // Looks up an unlockable named "floofy Mage" with a capital M. The comparison is
                // case-sensitive, so the capital must match the unlockable's name.
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault((UnlockableDef def) => def.cachedName == "floofy Mage"));
                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());
                // Both entries use the mage material, so the mage model needs at least eight
                // renderers counting inactive ones.
                TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/mage/floof/New Material.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[6]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/mage/floof/New Material.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[7]
                    }
                });
                // The Body5 mesh goes on renderers 6 and 7, matching the renderer infos.
                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body5.mesh"),
                        renderer = renderers[6]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body5.mesh"),
                        renderer = renderers[7]
                    }
                });
                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = skin;
                // Catalog update for MageBody, pointing its row at the resized array.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = modelSkinController.skins;
            }
            catch (FieldException e)
            {
                InstanceLogger.LogWarning($"Failed to add \"floof mage def\" skin to \"{targetName}\"");
                InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                InstanceLogger.LogError(e.InnerException);
            }
            catch (Exception ex)
            {
                InstanceLogger.LogWarning($"Failed to add \"floof mage def\" skin to \"{targetName}\"");
                InstanceLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Builder for VoidSurvivorBody, which changes renderers 0 to 3.
        /// </summary>
        private static void AddVoidSurvivorBodyFloofyVoidDefSkin()
        {
            var targetName = "VoidSurvivorBody";
            try
            {
                var bodyPrefab = BodyCatalog.FindBodyPrefab(targetName);
                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning($"Failed to add \"floofy void def\" skin because \"{targetName}\" doesn't exist");
                    return;
                }
                var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"floofy void def\" skin to \"{targetName}\" because it doesn't have \"ModelLocator\" component");
                    return;
                }
                var modelObject = modelLocator.modelTransform.gameObject;
                var modelSkinController = modelObject ? modelObject.GetComponent<ModelSkinController>() : null;
                if (!modelSkinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"floofy void def\" skin to \"{targetName}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }
                var renderers = modelObject.GetComponentsInChildren<Renderer>(true);
                var skin = ScriptableObject.CreateInstance<SkinDef>();
                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\FloofSkins\\Icons\\floofy void defIcon.png"));
                skin.name = "floofy void def";
                // Uses the FLOOFY token form, which matches the token set in LanguageLoadStrings.
                skin.nameToken = "TELBENIA_SKIN_FLOOFY_VOID_DEF_NAME";
                skin.rootObject = modelObject;
                TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[]
                {
                    modelSkinController.skins[0]
                });
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault((UnlockableDef def) => def.cachedName == "floofy void"));
                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());
                // All four entries use the void material, so the model needs at least four
                // renderers.
                TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/voidfiend/floofy/floof void.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[0]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/voidfiend/floofy/floof void.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[1]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/voidfiend/floofy/floof void.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[2]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/voidfiend/floofy/floof void.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[3]
                    }
                });
                // The Body6 mesh is applied to all four renderers that get the void material.
                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body6.mesh"),
                        renderer = renderers[0]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body6.mesh"),
                        renderer = renderers[1]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body6.mesh"),
                        renderer = renderers[2]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body6.mesh"),
                        renderer = renderers[3]
                    }
                });
                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = skin;
                // Catalog update for VoidSurvivorBody, after the resize.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = modelSkinController.skins;
            }
            catch (FieldException e)
            {
                InstanceLogger.LogWarning($"Failed to add \"floofy void def\" skin to \"{targetName}\"");
                InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                InstanceLogger.LogError(e.InnerException);
            }
            catch (Exception ex)
            {
                InstanceLogger.LogWarning($"Failed to add \"floofy void def\" skin to \"{targetName}\"");
                InstanceLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Builder for RailgunnerBody, which changes renderers 2 and 3. Its name and token lack the
        /// "def" part that the other six builders use.
        /// </summary>
        private static void AddRailgunnerBodyFloofGunnerSkin()
        {
            var targetName = "RailgunnerBody";
            try
            {
                var bodyPrefab = BodyCatalog.FindBodyPrefab(targetName);
                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning($"Failed to add \"floof gunner\" skin because \"{targetName}\" doesn't exist");
                    return;
                }
                var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"floof gunner\" skin to \"{targetName}\" because it doesn't have \"ModelLocator\" component");
                    return;
                }
                var modelObject = modelLocator.modelTransform.gameObject;
                var modelSkinController = modelObject ? modelObject.GetComponent<ModelSkinController>() : null;
                if (!modelSkinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"floof gunner\" skin to \"{targetName}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }
                var renderers = modelObject.GetComponentsInChildren<Renderer>(true);
                var skin = ScriptableObject.CreateInstance<SkinDef>();
                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\FloofSkins\\Icons\\floof gunnerIcon.png"));
                skin.name = "floof gunner";
                skin.nameToken = "TELBENIA_SKIN_FLOOF_GUNNER_NAME";
                skin.rootObject = modelObject;
                TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[]
                {
                    modelSkinController.skins[0]
                });
                // Looks up "floof gunner", which is the same text as this skin's display name and
                // SkinDef name.
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault((UnlockableDef def) => def.cachedName == "floof gunner"));
                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());
                // Both entries use the Railgunner material, which the huntress builder also
                // assigns to one of its renderers.
                TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Railgunner/floof1.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[2]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Railgunner/floof1.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[3]
                    }
                });
                // The Body7 mesh goes on renderers 2 and 3, matching the renderer infos.
                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body7.mesh"),
                        renderer = renderers[2]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\FloofSkins\\Meshes\\Body7.mesh"),
                        renderer = renderers[3]
                    }
                });
                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = skin;
                // The last catalog update in this pass. After it returns, BodyCatalogInit removes
                // the Awake hook.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = modelSkinController.skins;
            }
            catch (FieldException e)
            {
                InstanceLogger.LogWarning($"Failed to add \"floof gunner\" skin to \"{targetName}\"");
                InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                InstanceLogger.LogError(e.InnerException);
            }
            catch (Exception ex)
            {
                InstanceLogger.LogWarning($"Failed to add \"floof gunner\" skin to \"{targetName}\"");
                InstanceLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Runs one field assignment and turns any exception it throws into a FieldException whose
        /// message is the given label. The builders use this to report which field failed, and the
        /// exception then leaves the builder before the skin is added.
        /// </summary>
        static void TryCatchThrow(string message, Action action)
        {
            try
            {
                // The null-conditional means a null action does nothing and raises no error.
                action?.Invoke();
            }
            catch (Exception e)
            {
                // The original exception becomes the inner exception, so the builders' catch
                // blocks can log both the label and the underlying error.
                throw new FieldException(message, e);
            }
        }
        /// <summary>
        /// A private exception type used only to carry a field label. The builders catch it before
        /// the general Exception catch.
        /// </summary>
        class FieldException : Exception
        {
            /// <summary>
            /// Passes the label and the original exception straight to the base Exception
            /// constructor and adds no state of its own.
            /// </summary>
            public FieldException(string message, Exception innerException) : base(message, innerException)
            {
            }
        }
    }
}

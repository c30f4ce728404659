// A plain stand-in of the game: its body catalog, the components and definitions of a survivor's
// skins, its unlockables and its languages, with only the members that the plug-in, the example
// and the tests call. The host (the example, the tests) loads the catalog and the languages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public enum BodyIndex
    {
        None = -1
    }

    /// <summary>
    /// Runs its callbacks once the resource is ready: at once when it already is.
    /// </summary>
    public class ResourceAvailability
    {
        private Action onAvailable;
        private bool available;

        public void CallWhenAvailable(Action callback)
        {
            if (available)
            {
                callback();
            }
            else
            {
                onAvailable += callback;
            }
        }

        public void MakeAvailable()
        {
            available = true;
            var callbacks = onAvailable;
            onAvailable = null;
            callbacks?.Invoke();
        }
    }

    public static class BodyCatalog
    {
        public static ResourceAvailability availability = new ResourceAvailability();
        public static SkinDef[][] skins = Array.Empty<SkinDef[]>();
        private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

        /// <summary>
        /// The host's side: loads the catalog from the body prefabs, each body's skins taken from
        /// its model's ModelSkinController, and makes it available.
        /// </summary>
        public static void SetBodyPrefabs(GameObject[] newBodyPrefabs)
        {
            bodyPrefabs = newBodyPrefabs;
            skins = bodyPrefabs.Select(prefab =>
                prefab.GetComponent<ModelLocator>()?.modelTransform.gameObject.GetComponent<ModelSkinController>()?.skins ?? Array.Empty<SkinDef>()).ToArray();
            availability.MakeAvailable();
        }

        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(prefab => prefab.name == bodyName);

        public static BodyIndex FindBodyIndex(GameObject bodyPrefab) => (BodyIndex)Array.IndexOf(bodyPrefabs, bodyPrefab);
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = Array.Empty<SkinDef>();
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName;
    }

    public class SkinDef : ScriptableObject
    {
        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public SkinDef[] baseSkins;
        public UnlockableDef unlockableDef;
        public GameObjectActivation[] gameObjectActivations;
        public CharacterModel.RendererInfo[] rendererInfos;
        public MeshReplacement[] meshReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;

        public struct GameObjectActivation
        {
        }

        public struct MeshReplacement
        {
            public Renderer renderer;
            public Mesh mesh;
        }

        public struct MinionSkinReplacement
        {
        }

        public struct ProjectileGhostReplacement
        {
        }

        /// <summary>
        /// Stands in for the game's set-up of a new skin, which reads the skin's fields: it fails
        /// on a skin whose renderer infos are not set yet.
        /// </summary>
        private void Awake()
        {
            rendererInfos = (CharacterModel.RendererInfo[])rendererInfos.Clone();
        }
    }

    public class Language
    {
        private readonly IReadOnlyDictionary<string, string> ownStrings;
        private readonly Dictionary<string, string> stringsByToken = new Dictionary<string, string>();

        public Language(string name, IReadOnlyDictionary<string, string> ownStrings)
        {
            this.name = name;
            this.ownStrings = ownStrings;
        }

        public string name { get; }

        /// <summary>
        /// Fills the language's table with its own strings. Not inlined, so a detour reaches it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadStrings()
        {
            foreach (var pair in ownStrings)
            {
                stringsByToken[pair.Key] = pair.Value;
            }
        }

        public void SetStringByToken(string token, string localizedString) => stringsByToken[token] = localizedString;

        public string GetString(string token) => stringsByToken.TryGetValue(token, out var localizedString) ? localizedString : token;
    }
}

namespace RoR2.ContentManagement
{
    public static class ContentManager
    {
        public static UnlockableDef[] unlockableDefs = Array.Empty<UnlockableDef>();
    }
}

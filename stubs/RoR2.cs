// Stand-in for the game RoR2 and the DynamicBone classes it ships: the types the plug-in touches,
// as plain data that the host fills. No game runs behind them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public class SkinDef : ScriptableObject
    {
        public SkinDefParams skinDefParams;
        public string nameToken;
        public GameObject rootObject;
        public Sprite icon;
        public UnlockableDef unlockableDef;
        public SkinDef[] baseSkins;

        /// <summary>
        /// The game's point for putting a skin on a model, which mods hook. The stand-in has no
        /// renderer to change, so only the hooks do work here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Apply(GameObject modelObject)
        {
        }
    }

    public class SkinDefParams : ScriptableObject
    {
        public CharacterModel.RendererInfo[] rendererInfos;
        public MeshReplacement[] meshReplacements;
        public GameObjectActivation[] gameObjectActivations;
        public CharacterModel.LightInfo[] lightReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;

        public struct MeshReplacement
        {
            public Renderer renderer;
            public Mesh mesh;
        }

        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
            public bool spawnPrefabOnModelObject;
            public GameObject prefab;
            public Vector3 localPosition;
            public Vector3 localRotation;
            public Vector3 localScale;
        }

        public struct MinionSkinReplacement
        {
        }

        public struct ProjectileGhostReplacement
        {
        }
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
            public bool hideOnDeath;
            public bool ignoresMaterialOverrides;
        }

        public struct LightInfo
        {
        }
    }

    public class UnlockableDef : ScriptableObject
    {
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = [];
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
    }

    /// <summary>Runs callbacks once the resource is available; at once after that.</summary>
    public class ResourceAvailability
    {
        private bool available;
        private Action? onAvailable;

        public void CallWhenAvailable(Action callback)
        {
            if (available)
                callback();
            else
                onAvailable += callback;
        }

        public void MakeAvailable()
        {
            if (available)
                return;
            available = true;
            onAvailable?.Invoke();
            onAvailable = null;
        }
    }

    public static class BodyCatalog
    {
        private static GameObject[] bodyPrefabs = [];

        // A field, so that the host can start a new catalog.
        public static ResourceAvailability availability = new();

        public static void SetBodyPrefabs(GameObject[] newBodyPrefabs) => bodyPrefabs = newBodyPrefabs;

        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(p => p.name == bodyName);
    }

    /// <summary>The strings of one language: the game's own, loaded from what the host gives.</summary>
    public class Language(IDictionary<string, string> gameStrings)
    {
        private readonly Dictionary<string, string> strings = [];

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadStrings()
        {
            strings.Clear();
            foreach (var pair in gameStrings)
                strings[pair.Key] = pair.Value;
        }

        public void SetStringByToken(string token, string localizedString) => strings[token] = localizedString;

        // The game shows the token itself where no string is loaded for it.
        public string GetLocalizedStringByToken(string token) => strings.TryGetValue(token, out var text) ? text : token;
    }
}

namespace RoR2.ContentManagement
{
    public static class ContentManager
    {
        public static SurvivorDef[] survivorDefs = [];
    }
}

public class DynamicBone : MonoBehaviour
{
    public List<DynamicBoneCollider> m_Colliders = [];
}

public class DynamicBoneCollider : MonoBehaviour
{
}

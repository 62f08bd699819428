using System.Collections.Generic;
using DemomanEnforcer;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

namespace Example;

/// <summary>
/// The host's part, done here in place of the game and BepInEx: the survivor's prefabs, the
/// catalogs, the plug-in's start and a language.
/// </summary>
public static class ExampleHost
{
    private const string CHEST = "Armature/ROOT/base/stomach/spine/chest";

    private static readonly string[] bonePaths =
    [
        CHEST + "/neck/head",
        CHEST + "/clavicleL/upper_armL/lower_armL/handL/shotgun_prop/shotgun_prop1/MuzzleGun",
        CHEST + "/clavicleR/upper_armR/lower_armR",
    ];

    private static readonly string[] rendererNames = ["Enforcer_geo", "Enforcer_Gun_low", "FootLights", "ShoulderLights"];

    /// <summary>A model with the armature, the renderers and a controller holding one default skin.</summary>
    public static GameObject BuildModel()
    {
        var model = new GameObject("mdlEnforcer");
        foreach (var path in bonePaths)
        {
            var parent = model.transform;
            foreach (var boneName in path.Split('/'))
                parent = parent.Find(boneName) ?? AddChild(parent, boneName);
        }
        foreach (var rendererName in rendererNames)
            AddChild(model.transform, rendererName).gameObject.AddComponent<SkinnedMeshRenderer>();
        var defaultSkin = ScriptableObject.CreateInstance<SkinDef>();
        defaultSkin.name = "skinEnforcerDefault";
        model.AddComponent<ModelSkinController>().skins = [defaultSkin];
        return model;
    }

    /// <summary>
    /// Registers a new Enforcer2Body, its lobby display and its SurvivorDef, in a body catalog
    /// that is not yet available.
    /// </summary>
    public static GameObject RegisterSurvivor()
    {
        var body = new GameObject("Enforcer2Body");
        var model = BuildModel();
        model.transform.SetParent(body.transform);
        body.AddComponent<ModelLocator>().modelTransform = model.transform;

        var display = new GameObject("Enforcer2Display");
        BuildModel().transform.SetParent(display.transform);

        var survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
        survivorDef.bodyPrefab = body;
        survivorDef.displayPrefab = display;

        BodyCatalog.SetBodyPrefabs([body]);
        ContentManager.survivorDefs = [survivorDef];
        BodyCatalog.availability = new ResourceAvailability();
        return body;
    }

    /// <summary>Adds the plug-in to a live GameObject, as BepInEx does; Unity runs Awake and Start.</summary>
    public static DemomanEnforcerPlugin StartPlugin() => new GameObject("BepInEx_Manager").AddComponent<DemomanEnforcerPlugin>();

    /// <summary>A language whose strings the game loads.</summary>
    public static Language LoadLanguage()
    {
        var language = new Language(new Dictionary<string, string> { ["ENFORCER_BODY_NAME"] = "Enforcer" });
        language.LoadStrings();
        return language;
    }

    public static Transform AddChild(Transform parent, string name)
    {
        var child = new GameObject(name).transform;
        child.SetParent(parent);
        return child;
    }
}

/*
 * Drives the whole plug-in through the static example host. Each test registers a fresh survivor,
 * may break one part of it, starts the plug-in and makes the body catalog available. It then
 * inspects the skins on the body model and on the lobby display model. The plug-in's warnings and
 * errors go to the console, which Start captures and returns so tests can match exact messages.
 * The body and lobby model live in static fields set by RegisterSurvivor, so they are read only
 * after registering.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using Xunit;

// The hosts are static: one test at a time, each registering its own survivor.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DemomanEnforcer.Tests;

public class PluginTests
{
    private const string CHEST = "Armature/ROOT/base/stomach/spine/chest";

    private static GameObject body;
    private static Transform lobbyModel;

    private static Transform BodyModel => body.GetComponent<ModelLocator>().modelTransform;

    private static void RegisterSurvivor()
    {
        body = ExampleHost.RegisterSurvivor();
        // The lobby display prefab holds its model as its first child, and that child carries the
        // skin controller.
        lobbyModel = ContentManager.survivorDefs[0].displayPrefab.transform.GetChild(0);
    }

    /// <summary>Registers the survivor, lets the test break the host, starts the plug-in and the catalog; returns the log.</summary>
    private static string Start(Action breakHost = null)
    {
        RegisterSurvivor();
        // The fault goes in after registration but before the plug-in starts, so the plug-in meets
        // the broken host from its first step.
        breakHost?.Invoke();
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try
        {
            ExampleHost.StartPlugin();
            BodyCatalog.availability.MakeAvailable();
        }
        finally
        {
            // Restored in finally so that a plug-in that throws does not leave later tests writing
            // into this log.
            Console.SetOut(console);
        }
        return log.ToString();
    }

    private static string[] SkinNames(Transform model) => model.GetComponent<ModelSkinController>().skins.Select(s => s.name).ToArray();

    [Fact]
    public void StartSwapsTheShadersAndAddsTheSkinsOnceTheCatalogIsAvailable()
    {
        RegisterSurvivor();
        ExampleHost.StartPlugin();
        // Starting the plug-in alone leaves only the default skin; the skins arrive when the
        // catalog becomes available.
        Assert.Single(SkinNames(BodyModel));

        BodyCatalog.availability.MakeAvailable();

        Assert.Equal(3, SkinNames(BodyModel).Length);
        // The plug-in's bundle is the last one loaded. LoadAsset returns the same object for a
        // name every time, so these are the very materials the plug-in assigned shaders to.
        var bundle = AssetBundle.GetAllLoadedAssetBundles().Last();
        foreach (var material in new[] { "matDemomanEnforcerBlue", "matDemomanEnforcerRed", "matGrenadeLauncher" })
            Assert.Equal("RoR2/Base/Shaders/HGStandard.shader", bundle.LoadAsset<Material>($"Assets/SkinAssets/DemomanEnforcer/{material}.mat").shader.name);
        Assert.Equal("RoR2/Base/Shaders/HGCloudRemap.shader", bundle.LoadAsset<Material>("Assets/SkinAssets/DemomanEnforcer/matDemomanVisor.mat").shader.name);
    }

    [Theory]
    [InlineData(1, "DefDemomanEnforcerBlue", "matDemomanEnforcerBlue")]
    [InlineData(2, "DefDemomanEnforcerRed", "matDemomanEnforcerRed")]
    public void SkinIsAppendedToTheBodyAndLobbyModels(int index, string skinName, string material)
    {
        Assert.Empty(Start());

        foreach (var model in new[] { BodyModel, lobbyModel })
        {
            var skins = model.GetComponent<ModelSkinController>().skins;
            var skin = skins[index];
            Transform Child(string name) => model.Find(name);
            Assert.Equal(["skinEnforcerDefault", "DefDemomanEnforcerBlue", "DefDemomanEnforcerRed"], skins.Select(s => s.name));
            // For index 1 this is JALLANOR_SKIN_DEFDEMOMANENFORCERBLUE_NAME: the skin name,
            // upper-cased, between a fixed prefix and suffix.
            Assert.Equal($"JALLANOR_SKIN_{skinName.ToUpperInvariant()}_NAME", skin.nameToken);
            Assert.Equal(skinName + "Icon", skin.icon.name);
            Assert.Same(model.gameObject, skin.rootObject);
            Assert.Same(skins[0], Assert.Single(skin.baseSkins));
            var skinParams = skin.skinDefParams;
            Assert.Equal([(Child("Enforcer_geo"), material), (Child("Enforcer_Gun_low"), "matGrenadeLauncher")],
                skinParams.rendererInfos.Select(i => (i.renderer.transform, i.defaultMaterial.name)));
            Assert.All(skinParams.rendererInfos, i => Assert.Equal("RoR2/Base/Shaders/HGStandard.shader", i.defaultMaterial.shader.name));
            // FootLights has two entries and ShoulderLights one, all without a mesh; the
            // FootLights fault case below reports element 2, the first of them.
            Assert.Equal([(Child("Enforcer_geo"), "DemomanBody"), (Child("Enforcer_Gun_low"), "DemomanGrenadeLauncher"), (Child("FootLights"), null), (Child("FootLights"), null), (Child("ShoulderLights"), null)],
                skinParams.meshReplacements.Select(r => (r.renderer.transform, r.mesh?.name)));
            var activation = Assert.Single(skinParams.gameObjectActivations);
            Assert.Same(Child(CHEST + "/neck/head").gameObject, activation.gameObject);
            Assert.False(activation.shouldActivate);
            Assert.Equal("Visor", activation.prefab.name);
            Assert.False(activation.prefab.activeInHierarchy);
            // The visor must be a clone parked under an inactive holder, not the bundle's prefab
            // itself.
            Assert.NotSame(AssetBundle.GetAllLoadedAssetBundles().Last().LoadAsset<GameObject>("Assets/SkinAssets/DemomanEnforcer/Prefabs/Visor.prefab"), activation.prefab);
            Assert.Empty(skinParams.lightReplacements);
            Assert.Empty(skinParams.minionSkinReplacements);
            Assert.Empty(skinParams.projectileGhostReplacements);
        }
    }

    [Fact]
    public void SkinNamesAreSetAfterTheGameLoadsItsStrings()
    {
        Start();

        var language = ExampleHost.LoadLanguage();

        Assert.Equal("Demoman (Blue)", language.GetLocalizedStringByToken("JALLANOR_SKIN_DEFDEMOMANENFORCERBLUE_NAME"));
        Assert.Equal("Demoman (Red)", language.GetLocalizedStringByToken("JALLANOR_SKIN_DEFDEMOMANENFORCERRED_NAME"));
        Assert.Equal("Enforcer", language.GetLocalizedStringByToken("ENFORCER_BODY_NAME"));
    }

    [Fact]
    public void ApplyingADemomanSkinMovesTheArmsAndMuzzle()
    {
        Start();
        var model = BodyModel;
        var skins = model.GetComponent<ModelSkinController>().skins;
        var upperArmL = model.Find(CHEST + "/clavicleL/upper_armL");
        var lowerArmL = upperArmL.Find("lower_armL");
        var muzzle = lowerArmL.Find("handL/shotgun_prop/shotgun_prop1/MuzzleGun");

        skins[0].Apply(model.gameObject);
        Assert.Equal("clavicleL", upperArmL.parent.name);

        skins[1].Apply(model.gameObject);

        var chest = model.Find(CHEST);
        Assert.Same(chest, upperArmL.parent);
        Assert.Same(chest, model.Find(CHEST + "/upper_armR").parent);
        // Vector3 equality here compares the float fields exactly, so these values must match to
        // the bit.
        Assert.Equal(Vector3.one * 1.59f, upperArmL.localScale);
        Assert.Equal(new Vector3(-0.26f, 0.13f, -0.03f), upperArmL.localPosition);
        // The lower arm is a child of the upper arm, so with Unity's parent-child scaling its
        // overall scale comes to 1.59 × 0.63 ≈ 1.00.
        Assert.Equal(Vector3.one * 0.63f, lowerArmL.localScale);
        Assert.Equal(Vector3.one * 0.63f, model.Find(CHEST + "/upper_armR/lower_armR").localScale);
        Assert.Equal(new Vector3(-0.2f, -0.13f, 0f), muzzle.localPosition);
    }

    [Theory]
    [InlineData("no body", "skin because \"Enforcer2Body\" doesn't exist", 1, 1)]
    [InlineData("no ModelLocator", "skin to \"Enforcer2Body\" because it doesn't have \"ModelLocator\" component", 1, 1)]
    [InlineData("no ModelSkinController", "skin to \"Enforcer2Body\" because it doesn't have \"ModelSkinController\" component", 0, 1)]
    [InlineData("no model", "skin to \"Enforcer2Body\"\n[Error:DemomanEnforcer] System.NullReferenceException", 1, 3)]
    [InlineData("no SurvivorDef", "lobby skin to \"Enforcer2Body\" because SurvivorDef doesn't exist", 3, 1)]
    [InlineData("no lobby ModelSkinController", "lobby skin to \"Enforcer2Body\" because it doesn't have \"ModelSkinController\" component", 3, 0)]
    [InlineData("no FootLights", "skin to \"Enforcer2Body\"\n[Warning:DemomanEnforcer] Field causing issue: MeshReplacements, element: 2\n[Warning:DemomanEnforcer] There is no renderer with the name \"FootLights\"", 1, 3)]
    [InlineData("no skins", "skin to \"Enforcer2Body\"\n[Warning:DemomanEnforcer] Field causing issue: Base Skins, element: 0\n[Warning:DemomanEnforcer] Index 0 is out of bounds of skins array", 0, 3)]
    public void FailuresAreReportedAndTheOtherModelStillGetsItsSkins(string fault, string warning, int bodySkins, int lobbySkins)
    {
        var log = Start(() =>
        {
            switch (fault)
            {
                // With no body prefabs the lookup fails and both models keep only their default
                // skin, so the lobby depends on the body being found too.
                case "no body": BodyCatalog.SetBodyPrefabs([]); break;
                case "no ModelLocator": UnityEngine.Object.Destroy(body.GetComponent<ModelLocator>()); break;
                // The component disappears at once here, so the plug-in finds no controller, and
                // the body count below reads 0.
                case "no ModelSkinController": UnityEngine.Object.Destroy(BodyModel.GetComponent<ModelSkinController>()); break;
                // A locator without a model makes the body step throw. The exception is logged as
                // an error, and the lobby still gets both skins.
                case "no model": body.GetComponent<ModelLocator>().modelTransform = null; break;
                case "no SurvivorDef": ContentManager.survivorDefs = []; break;
                case "no lobby ModelSkinController": UnityEngine.Object.Destroy(lobbyModel.GetComponent<ModelSkinController>()); break;
                // The failure is logged with the element at fault, yet the body still ends with 3
                // skins.
                case "no FootLights": UnityEngine.Object.Destroy(BodyModel.Find("FootLights").gameObject); break;
                // With no skins, base skin index 0 is out of range, so the body controller stays
                // empty while the lobby gets all 3.
                case "no skins": BodyModel.GetComponent<ModelSkinController>().skins = []; break;
            }
        }).Replace(Environment.NewLine, "\n");

        foreach (var skinName in new[] { "DefDemomanEnforcerBlue", "DefDemomanEnforcerRed" })
            Assert.Contains($"[Warning:DemomanEnforcer] Failed to add \"{skinName}\" {warning}", log);
        var bodyController = body.GetComponentInChildren<ModelSkinController>();
        // The implicit bool test counts a missing or destroyed controller as 0 skins.
        Assert.Equal(bodySkins, bodyController ? bodyController.skins.Length : 0);
        var lobbyController = lobbyModel.GetComponent<ModelSkinController>();
        Assert.Equal(lobbySkins, lobbyController ? lobbyController.skins.Length : 0);
    }
}

/*
 * Runs the plug-in against the host and prints what it changed. It registers the survivor, starts
 * the plug-in and then makes the body catalog available, because the skins are only added once
 * that happens. It loads the language after that, so the skin name tokens resolve. It then lists
 * the skins on the body model and the lobby model, details each added skin, applies the first one
 * and prints where the arm bones and muzzle ended up.
 */
using System;
using System.Linq;
using Example;
using RoR2;
using RoR2.ContentManagement;

var body = ExampleHost.RegisterSurvivor();
ExampleHost.StartPlugin();
BodyCatalog.availability.MakeAvailable();
var language = ExampleHost.LoadLanguage();

var model = body.GetComponent<ModelLocator>().modelTransform;
var bodySkins = model.GetComponent<ModelSkinController>().skins;
var lobbySkins = ContentManager.survivorDefs[0].displayPrefab.GetComponentInChildren<ModelSkinController>().skins;
Console.WriteLine("Body skins: " + string.Join(", ", bodySkins.Select(s => s.name)));
Console.WriteLine("Lobby skins: " + string.Join(", ", lobbySkins.Select(s => s.name)));

// Index 0 is the default skin the survivor already had; the added skins follow it.
foreach (var skin in bodySkins.Skip(1))
{
    var skinParams = skin.skinDefParams;
    Console.WriteLine($"{skin.name}: name \"{language.GetLocalizedStringByToken(skin.nameToken)}\", icon {skin.icon.name}, base skin {skin.baseSkins[0].name}");
    foreach (var info in skinParams.rendererInfos)
        Console.WriteLine($"  renderer {info.renderer.name}: material {info.defaultMaterial.name}, shader {info.defaultMaterial.shader.name}");
    foreach (var replacement in skinParams.meshReplacements)
        Console.WriteLine($"  mesh of {replacement.renderer.name}: {(replacement.mesh ? replacement.mesh.name : "none")}");
    foreach (var activation in skinParams.gameObjectActivations)
        Console.WriteLine($"  activation: {activation.gameObject.name} active {activation.shouldActivate}, prefab {activation.prefab.name}");
}

bodySkins[1].Apply(model.gameObject);
Console.WriteLine($"After {bodySkins[1].name} is applied to the body model:");
foreach (var bone in model.gameObject.GetComponentsInChildren<UnityEngine.Transform>(true).Where(t => t.name is "upper_armL" or "lower_armL" or "upper_armR" or "lower_armR" or "MuzzleGun"))
    Console.WriteLine($"  {bone.name}: parent {bone.parent.name}, scale {bone.localScale}, position {bone.localPosition}");

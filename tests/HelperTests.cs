/*
 * Checks the model helper components and extension methods on small hand-built GameObject trees
 * instead of a registered survivor. Each component under test is filled in while its object is
 * inactive and only then activated, so its Awake sees the finished setup. Destroying its object
 * later runs its OnDestroy.
 */
using RoR2;
using static Example.ExampleHost;
using UnityEngine;
using Xunit;

namespace DemomanEnforcer.Tests;

public class HelperTests
{
    /// <summary>A model root with a ModelSkinController, as the components below expect.</summary>
    private static Transform NewModel() => new GameObject("mdl").WithComponent<ModelSkinController>().transform;

    /// <summary>Adds T on an inactive child, lets setup fill it, then activates it so that Awake runs.</summary>
    private static T AddAndWake<T>(Transform parent, string name, System.Action<T> setup) where T : Component
    {
        var holder = AddChild(parent, name).gameObject;
        // Deactivated first so that AddComponent does not wake the component before setup fills
        // its fields; SetActive(true) then wakes the whole subtree.
        holder.SetActive(false);
        var component = holder.AddComponent<T>();
        setup(component);
        holder.SetActive(true);
        return component;
    }

    [Fact]
    public void ClonePrefabKeepsTheNameInAnInactiveHolderAndLaterCopiesLoseTheirCloneSuffix()
    {
        var prefab = new GameObject("Visor");

        var clone = Helpers.ClonePrefab(prefab);

        Assert.NotSame(prefab, clone);
        Assert.Equal("Visor", clone.name);
        Assert.True(clone.activeSelf);
        // The clone is active itself but sits under an inactive holder, so nothing on it wakes.
        Assert.False(clone.activeInHierarchy);
        // Instantiate appends "(Clone)", so this expects a copy made from the clone to end up
        // named plain "Visor".
        Assert.Equal("Visor", Object.Instantiate(clone, NewModel()).name);

        Object.Destroy(clone.transform.parent.gameObject);
        // Once the old holder is destroyed, a fresh clone must sit under a live holder, not the
        // destroyed one.
        Assert.True(Helpers.ClonePrefab(prefab).transform.parent.gameObject);
    }

    [Fact]
    public void ComponentHelpersAddOnlyWhatIsMissing()
    {
        var gameObject = new GameObject("bone");
        var runs = 0;

        gameObject.WithComponent<DynamicBone>(_ => runs++).WithTryComponent<DynamicBone>(_ => runs++);

        // WithTryComponent finds the DynamicBone that WithComponent added, so only the first
        // callback runs.
        Assert.Equal(1, runs);
        Assert.Single(gameObject.GetComponentsInChildren<DynamicBone>(true));
        var child = AddChild(gameObject.transform, "child");
        Assert.Same(child, gameObject.transform.GetChild(0, out var found));
        Assert.Same(child, found);
    }

    [Fact]
    public void InsertBonesInsertsAfterTheNamedBoneAndTakesThemOutOnDestroy()
    {
        var model = NewModel();
        var a = AddChild(model, "A");
        var b = AddChild(a, "B");
        var c = AddChild(model, "C");
        var withB = AddChild(model, "withB").gameObject.AddComponent<SkinnedMeshRenderer>();
        withB.bones = [a, b, c];
        var withoutB = AddChild(model, "withoutB").gameObject.AddComponent<SkinnedMeshRenderer>();
        withoutB.bones = [a, c];
        Transform y = null;

        var insert = AddAndWake<InsertBones>(b, "X", i =>
        {
            y = AddChild(i.transform, "Y");
            i.afterPath = "A/B";
            i.rendererPaths = ["withB", "withoutB", "missing"];
            i.newBones = [i.transform, y];
        });

        // X and Y go right after B, which afterPath names from the model root. withoutB has no B
        // and stays as it was, and the missing renderer path is skipped.
        Assert.Equal([a, b, insert.transform, y, c], withB.bones);
        Assert.Equal([a, c], withoutB.bones);

        Object.Destroy(insert.gameObject);

        // Destroying X runs its OnDestroy, which must take both inserted bones out again.
        Assert.Equal([a, b, c], withB.bones);
    }

    [Fact]
    public void AddDynamicCollidersAddsOnlyWhereBothEndsExist()
    {
        var model = NewModel();
        var collider = AddChild(model, "head").gameObject.AddComponent<DynamicBoneCollider>();
        AddChild(model, "plain");
        DynamicBone bone = null;

        AddAndWake<AddDynamicColliders>(model, "hair", c =>
        {
            bone = AddChild(c.transform, "strand").gameObject.AddComponent<DynamicBone>();
            c.pathPairs =
            [
                new PathPair { path1 = "strand", path2 = "head" },
                new PathPair { path1 = "strand", path2 = "plain" },
                new PathPair { path1 = "strand", path2 = "missing" },
                new PathPair { path1 = "", path2 = "head" },
                new PathPair { path1 = "missing", path2 = "head" },
            ];
        });

        // Only the strand and head pair qualifies: plain has no DynamicBoneCollider, and the empty
        // or missing paths resolve to nothing. Strand lives under the hair object and head under
        // the model root.
        Assert.Equal([collider], bone.m_Colliders);
    }
}

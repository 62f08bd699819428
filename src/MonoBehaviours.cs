/*
 * Two components that patch a model when they wake, both finding the model root through the
 * ModelSkinController above them. InsertBones splices extra transforms into the bone arrays of
 * selected skinned mesh renderers just after a named bone, and records which renderers it changed
 * so OnDestroy can shrink them back. AddDynamicColliders links colliders found under the root to
 * DynamicBone components found relative to itself.
 */
using RoR2;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DemomanEnforcer;

public class InsertBones : MonoBehaviour
{
    public string? afterPath;
    public List<string> rendererPaths = [];
    public List<Transform> newBones = [];
    private readonly List<SkinnedMeshRenderer> modifiedRenderers = [];

    public void Awake()
    {
        var root = GetComponentInParent<ModelSkinController>().transform;
        var after = root.Find(afterPath);
        foreach (var path in rendererPaths)
        {
            if (root.Find(path)?.GetComponent<SkinnedMeshRenderer>() is not SkinnedMeshRenderer renderer)
                continue;
            var bones = renderer.bones;
            // IndexOf returns -1 when the bone is absent, so index 0 means skip. With bones
            // [A,B,C], after=B and two new bones: index is 2, the array grows to 5, C moves to
            // slot 4, and the result is [A,B,N1,N2,C].
            var index = Array.IndexOf(bones, after) + 1;
            if (index == 0)
                continue;
            Array.Resize(ref bones, bones.Length + newBones.Count);
            Array.Copy(bones, index, bones, index + newBones.Count, bones.Length - newBones.Count - index);
            newBones.CopyTo(bones, index);
            renderer.bones = bones;
            modifiedRenderers.Add(renderer);
        }
    }

    public void OnDestroy()
    {
        foreach (var renderer in modifiedRenderers)
        {
            if (!renderer)
                continue;
            var bones = renderer.bones;
            // Removal starts where this object's own transform sits in the array and drops
            // newBones.Count entries from that point.
            var index = Array.IndexOf(bones, transform);
            Array.Copy(bones, index + newBones.Count, bones, index, bones.Length - index - newBones.Count);
            Array.Resize(ref bones, bones.Length - newBones.Count);
            renderer.bones = bones;
        }
        modifiedRenderers.Clear();
    }
}

public class AddDynamicColliders : MonoBehaviour
{
    public List<PathPair> pathPairs = [];

    public void Awake()
    {
        var root = GetComponentInParent<ModelSkinController>().transform;
        foreach (var pair in pathPairs)
        {
            // An empty path1 means this object itself. path1 is resolved from this object, while
            // path2 is resolved from the model root. Pairs with a missing object or component are
            // skipped silently.
            var receiver = pair.path1 == string.Empty ? transform : transform.Find(pair.path1);
            var collider = root.Find(pair.path2);
            if (receiver &&
                collider &&
                receiver.TryGetComponent(out DynamicBone bone) &&
                collider.TryGetComponent(out DynamicBoneCollider dynamicCollider))
            {
                bone.m_Colliders.Add(dynamicCollider);
            }
        }
    }
}

[Serializable]
public struct PathPair
{
    public string path1;
    public string path2;
}

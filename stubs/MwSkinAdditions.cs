// Stand-in for the MwSkinAdditions mod: when one of the given skins is applied to a model, it
// reparents, scales and moves the model's bones, through a hook on SkinDef.Apply.
using System;
using System.Linq;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using UnityEngine;

namespace MwSkinAdditions
{
    public enum TransformContexts
    {
        Default,
        Destination,
    }

    public class BoneTransformation(string path, Vector3 scale, Vector3 position, TransformContexts context = default, string? parent = null)
    {
        public string path = path;
        public Vector3 scale = scale;
        public Vector3 position = position;
        public TransformContexts context = context;
        public string? parent = parent;
    }

    public class EventSubOptions
    {
        public BoneTransformation[] boneTransformations = [];
    }

    public class EventSub
    {
        public EventSubOptions options = new();
        public SkinDef[] skinDefs = [];

        public void Init()
        {
            HookEndpointManager.Add(typeof(SkinDef).GetMethod(nameof(SkinDef.Apply)), (Action<Action<SkinDef, GameObject>, SkinDef, GameObject>)SkinDefApply);
        }

        // Every context is applied to the model the skin is applied to.
        private void SkinDefApply(Action<SkinDef, GameObject> orig, SkinDef self, GameObject modelObject)
        {
            orig(self, modelObject);
            if (!skinDefs.Contains(self))
                return;
            var model = modelObject.transform;
            // All paths are found first: a new parent changes the paths of the bones below it.
            var found = options.boneTransformations
                .Select(t => (transformation: t, bone: model.Find(t.path), parent: t.parent is null ? null : model.Find(t.parent)))
                .ToArray();
            foreach (var (transformation, bone, parent) in found)
            {
                if (!bone)
                    continue;
                if (parent)
                    bone.SetParent(parent);
                bone.localScale = transformation.scale;
                bone.localPosition += transformation.position;
            }
        }
    }
}

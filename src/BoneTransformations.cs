/*
 * Builds slash-separated armature paths for the model's bones and registers a list of bone
 * transformation entries on the options of the given event subscription. Each entry pairs a bone
 * path with a uniform vector and an offset vector. The two upper-arm entries also name CHEST as
 * their parent, and the muzzle entry is tagged with TransformContexts.Destination.
 */
using MwSkinAdditions;
using UnityEngine;

namespace DemomanEnforcer;

public static class BoneTransformations
{
    /// <summary>
    /// Each path extends its parent's path, so HAND_L resolves to
    /// Armature/ROOT/base/stomach/spine/chest/clavicleL/upper_armL/lower_armL/handL.
    /// </summary>
    private const string ROOT = "Armature/ROOT";
    private const string BASE = ROOT + "/base";
    private const string STOMACH = BASE + "/stomach";
    private const string SPINE = STOMACH + "/spine";
    private const string CHEST = SPINE + "/chest";
    private const string CLAVICLE_L = CHEST + "/clavicleL";
    private const string CLAVICLE_R = CHEST + "/clavicleR";
    private const string UPPER_ARM_L = CLAVICLE_L + "/upper_armL";
    private const string UPPER_ARM_R = CLAVICLE_R + "/upper_armR";
    private const string LOWER_ARM_L = UPPER_ARM_L + "/lower_armL";
    private const string LOWER_ARM_R = UPPER_ARM_R + "/lower_armR";
    private const string HAND_L = LOWER_ARM_L + "/handL";
    private const string SHOTGUN_PROP = HAND_L + "/shotgun_prop";
    private const string SHOTGUN_PROP1 = SHOTGUN_PROP + "/shotgun_prop1";
    private const string MUZZLE_GUN = SHOTGUN_PROP1 + "/MuzzleGun";

    public static void Init(EventSub eventSub)
    {
        // Assigns a new list, replacing any list already there. The left and right arms mirror
        // each other: they use the same factors (1.59 for the upper arm, 0.63 for the lower arm),
        // and their offsets differ only in the sign of x (-0.26 against 0.26).
        eventSub.options.boneTransformations =
        [
            new(UPPER_ARM_L, Vector3.one * 1.59f, new(-0.26f, 0.13f, -0.03f), parent: CHEST),
            new(LOWER_ARM_L, Vector3.one * 0.63f, Vector3.zero),
            new(UPPER_ARM_R, Vector3.one * 1.59f, new(0.26f, 0.13f, -0.03f), parent: CHEST),
            new(LOWER_ARM_R, Vector3.one * 0.63f, Vector3.zero),
            new(MUZZLE_GUN, Vector3.one, new(-0.2f, -0.13f, 0f),
                TransformContexts.Destination),
        ];
    }
}

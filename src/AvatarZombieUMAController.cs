/*
 * Adapts the crippled and crawler zombie controller to UMA-built models, which use different bone
 * names and carry physics components on their limbs. SwitchModelAndView picks the model child,
 * resolves bones, sets up the animator and root motion, reattaches the held item, and pushes
 * entity state to the animator. RemoveLimb reuses the inherited flags and gore spawning, but
 * strips joints, rigidbodies and colliders from a limb before scaling it to zero. When the head is
 * removed it also deletes the ExpressionPlayer. Gore is anchored on bone transforms found by name
 * rather than on tagged gore objects.
 */
using UMA.PoseTools;
using UnityEngine;

// When creating an uma model zombie, it will have the controller AvatarZombie01Controller assigned to it
// because Unity treats it as a normal zombie input (because its textures are missing). In order to
// change its input to AvatarZombieUMAController, from Unity you must...
//
// 1. Make sure your model has the right script (AvatarZombieUMAController) attached. If not...
// 2. Select your model in the hierarchy and...
// 3. Right click, select "Replace Component..."
// 4. Then choose "AvatarZombieUMAController"

public class AvatarZombieUMAController : AvatarZombie01Controller
{
    public override void SwitchModelAndView(string _modelName, bool _bFPV, bool _bMale)
    {
        // In first person it first looks for a "_FP" variant. For example, "Zombie" with _bFPV
        // true tries "Zombie_FP", then falls back to "Zombie".
        Transform transform = modelTransform.Find(_modelName + (_bFPV ? "_FP" : ""));

        if (transform == null && _bFPV)
        {
            transform = modelTransform.Find(_modelName);
        }

        bipedTransform = transform;
        // The mesh root is the "Position" child of the chosen model.
        meshTransform = bipedTransform.Find("Position");
        modelName = _modelName;
        bMale = _bMale;
        bFPV = _bFPV;
        // Must come after bipedTransform is assigned, since every bone lookup searches under it.
        assignBodyParts();

        if (anim == null)
        {
            // The animator is fetched once and reused on later model switches.
            anim = entity.GetComponentInChildren<Animator>();
        }
        anim.SetBool("IsMale", _bMale);

        if (entity.RootMotion)
        {
            // The root motion component is added when missing and is initialized on every switch.
            AvatarRootMotion avatarRootMotion = bipedTransform.GetComponent<AvatarRootMotion>();
            if (avatarRootMotion == null)
            {
                avatarRootMotion = bipedTransform.gameObject.AddComponent<AvatarRootMotion>();
            }
            avatarRootMotion.Init(this, anim);
        }

        if (rightHandItemTransform != null)
        {
            // Moves the held item onto the new right hand (the Gunjoint bone). Its final local
            // pose comes from the AnimationGunjointOffset entry for the held item's hold type.
            Vector3 localEulerAngles = rightHandItemTransform.localEulerAngles;
            rightHandItemTransform.parent = rightHand;
            rightHandItemTransform.localPosition = Vector3.zero;
            rightHandItemTransform.localEulerAngles = localEulerAngles;

            Vector3 position = AnimationGunjointOffsetData.AnimationGunjointOffset[entity.inventory.holdingItem.HoldType.Value].position;
            Vector3 rotation = AnimationGunjointOffsetData.AnimationGunjointOffset[entity.inventory.holdingItem.HoldType.Value].rotation;

            rightHandItemTransform.localPosition = position;
            rightHandItemTransform.localEulerAngles = rotation;
        }

        // Syncs walk type, death, view and alive state so the animator matches the entity after
        // the swap.
        SetInt("WalkType", entity.GetWalkType());
        SetBool("IsDead", entity.IsDead());
        SetBool("IsFPV", bFPV);
        SetBool("IsAlive", entity.IsAlive());
    }

    protected override void assignBodyParts()
    {
        pelvis = bipedTransform.FindInChilds("Hips");
        // Transform.Find without a path searches only direct children, so each spine bone must be
        // an immediate child of the previous one, from Hips down to Head.
        spine = pelvis.Find("LowerBack");
        spine1 = spine.Find("Spine");
        spine2 = spine1.Find("Spine1");
        spine3 = spine2.Find("Neck");
        head = spine3.Find("Head");

        #region UMA limb assignments

        // Where 100% of clipped hair and clothes of the UMA are welded to 1 side
        neck = bipedTransform.FindInChilds("Head");
        // The Gunjoint bone serves as the right hand instead of the entity's own hand transform
        // name.
        rightHand = bipedTransform.FindInChilds("Gunjoint");
        leftUpperLeg = bipedTransform.FindInChilds("LeftUpLeg");
        leftLowerLeg = bipedTransform.FindInChilds("LeftLeg");
        rightUpperLeg = bipedTransform.FindInChilds("RightUpLeg");
        rightLowerLeg = bipedTransform.FindInChilds("RightLeg");
        leftUpperArm = bipedTransform.FindInChilds("LeftArm");
        leftLowerArm = bipedTransform.FindInChilds("LeftForeArm");
        rightUpperArm = bipedTransform.FindInChilds("RightArm");
        rightLowerArm = bipedTransform.FindInChilds("RightForeArm");

        // Where 100% of clipped hair and clothes are split into the left and right objects
        neckGore = bipedTransform.FindInChilds("Neck");
        // Each gore anchor is the same bone that RemoveLimb collapses; only the neck gore sits on
        // a bone other than the one removed.
        leftUpperArmGore = bipedTransform.FindInChilds("LeftArm");
        leftLowerArmGore = bipedTransform.FindInChilds("LeftForeArm");
        rightUpperArmGore = bipedTransform.FindInChilds("RightArm");
        rightLowerArmGore = bipedTransform.FindInChilds("RightForeArm");
        leftUpperLegGore = bipedTransform.FindInChilds("LeftUpLeg");
        leftLowerLegGore = bipedTransform.FindInChilds("LeftLeg");
        rightUpperLegGore = bipedTransform.FindInChilds("RightUpLeg");
        rightLowerLegGore = bipedTransform.FindInChilds("RightLeg");

        #endregion
    }

    private void CollapseLimb(Transform t)
    {
        // GetComponentsInChildren includes t itself, so physics parts on the limb and on all bones
        // below it are removed.
        foreach (CharacterJoint joint in t.GetComponentsInChildren<CharacterJoint>())
        {
            // Destroy removes components at the end of the current frame, not immediately.
            Destroy(joint);
        }
        foreach (Rigidbody rigidbody in t.GetComponentsInChildren<Rigidbody>())
        {
            Destroy(rigidbody);
        }
        foreach (Collider collider in t.GetComponentsInChildren<Collider>())
        {
            Destroy(collider);
        }
        // Scaling happens after the physics parts are queued for removal, so no colliders or
        // joints remain on the hidden limb.
        t.localScale = Vector3.zero;
    }

    public override void RemoveLimb(EnumBodyPartHit _bodyPart, bool restoreState)
    {
        // Parts other than the head and the eight limb segments are ignored; each flag makes
        // removal happen once.
        switch (_bodyPart)
        {
            default:
                return;
            case EnumBodyPartHit.Head:
                if (!headDismembered)
                {
                    headDismembered = true;
                    // The ExpressionPlayer on the biped root is removed before the head bone
                    // collapses.
                    ExpressionPlayer expressionPlayer = bipedTransform.GetComponent<ExpressionPlayer>();
                    if (expressionPlayer != null)
                    {
                        Destroy(expressionPlayer);
                    }
                    // Here neck holds the Head bone, so the head collapses while the gore attaches
                    // to the Neck bone above it.
                    CollapseLimb(neck);
                    SpawnLimbGore(neckGore, "Prefabs/HeadGore", restoreState);			
                }
                break;
            case EnumBodyPartHit.LeftUpperLeg:
                if (!leftUpperLegDismembered)
                {
                    leftUpperLegDismembered = true;
                    CollapseLimb(leftUpperLeg);
                    SpawnLimbGore(leftUpperLegGore, "Prefabs/UpperLegGore", restoreState);
                }
                break;
            case EnumBodyPartHit.LeftLowerLeg:
                if (!leftLowerLegDismembered)
                {
                    leftLowerLegDismembered = true;
                    CollapseLimb(leftLowerLeg);
                    SpawnLimbGore(leftLowerLegGore, "Prefabs/LowerLegGore", restoreState);
                }
                break;
            case EnumBodyPartHit.RightUpperLeg:
                if (!rightUpperLegDismembered)
                {
                    rightUpperLegDismembered = true;
                    CollapseLimb(rightUpperLeg);
                    SpawnLimbGore(rightUpperLegGore, "Prefabs/UpperLegGore", restoreState);
                }
                break;
            case EnumBodyPartHit.RightLowerLeg:
                if (!rightLowerLegDismembered)
                {
                    rightLowerLegDismembered = true;
                    CollapseLimb(rightLowerLeg);
                    SpawnLimbGore(rightLowerLegGore, "Prefabs/LowerLegGore", restoreState);
                }
                break;
            case EnumBodyPartHit.LeftUpperArm:
                if (!leftUpperArmDismembered)
                {
                    leftUpperArmDismembered = true;
                    CollapseLimb(leftUpperArm);
                    SpawnLimbGore(leftUpperArmGore, "Prefabs/UpperArmGore", restoreState);
                }
                break;
            case EnumBodyPartHit.LeftLowerArm:
                if (!leftLowerArmDismembered)
                {
                    leftLowerArmDismembered = true;
                    CollapseLimb(leftLowerArm);
                    SpawnLimbGore(leftLowerArmGore, "Prefabs/LowerArmGore", restoreState);
                }
                break;
            case EnumBodyPartHit.RightUpperArm:
                if (!rightUpperArmDismembered)
                {
                    rightUpperArmDismembered = true;
                    CollapseLimb(rightUpperArm);
                    SpawnLimbGore(rightUpperArmGore, "Prefabs/UpperArmGore", restoreState);
                }
                break;
            case EnumBodyPartHit.RightLowerArm:
                if (!rightLowerArmDismembered)
                {
                    rightLowerArmDismembered = true;
                    CollapseLimb(rightLowerArm);
                    SpawnLimbGore(rightLowerArmGore, "Prefabs/LowerArmGore", restoreState);
                }
                break;
        }
    }
}

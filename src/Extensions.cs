/*
 * Holds small shared helpers. It pairs opposite forces on two rigidbodies, interpolates through a
 * midpoint, maps item and style-action enums to display labels, measures joint anchor separation,
 * and finds the far side of a bounding box.
 */
using UnityEngine;

public static class Extensions {
    public static void AddForceNewtonian(this Rigidbody rigidbody, Vector3 force, ForceMode forceMode, Rigidbody other) {
        // The other body receives the same force negated, so the pair's total momentum change is
        // zero.
        rigidbody.AddForce(force, forceMode);
        other.AddForce(-force, forceMode);
    }

    public static float TwoSidedLerp(float min, float midPoint, float max, float t) {
        // The range is split at t = 0.5 and each half is stretched back to 0..1. With min 0, mid
        // 10 and max 30, t = 0.25 gives 5 and t = 0.75 gives 20. Mathf.Lerp clamps, so t below 0
        // yields min and t above 1 yields max.
        if (t < 0.5f) {
            return Mathf.Lerp(min, midPoint, t * 2);
        } else if (t > 0.5f) {
            return Mathf.Lerp(midPoint, max, (t - 0.5f) * 2);
        } else {
            return midPoint;
        }
    }

    public static string ToFanfareString(this PlayerInventoryItem item) {
        switch (item) {
            // Items without an explicit case fall back to the enum member's name.
            default: return item.ToString();
            case (PlayerInventoryItem.None): return "None";
            case (PlayerInventoryItem.Sword): return "Sword";
            case (PlayerInventoryItem.Mace): return "Mace";
            case (PlayerInventoryItem.MorningStar): return "Flail";
            case (PlayerInventoryItem.Shield): return "Throwing Shield";
            case (PlayerInventoryItem.Bow): return "Bow";
            case (PlayerInventoryItem.Spear): return "Spear";
            case (PlayerInventoryItem.Warhammer): return "Warhammer";
            case (PlayerInventoryItem.GiantFlail): return "Giant Flail";
            case (PlayerInventoryItem.Gladius): return "Rapier";
            case (PlayerInventoryItem.ThrowingKnife): return "Throwing Knives";
            case (PlayerInventoryItem.Nunchucks): return "Nunchucks";
            case (PlayerInventoryItem.Axe): return "Axe";
            case (PlayerInventoryItem.Glaive): return "Glaive";
            case (PlayerInventoryItem.ArmorBreaker): return "Armor Breaker";
            case (PlayerInventoryItem.Boulder): return "Boulder";
            case (PlayerInventoryItem.QuarterStaff): return "Quarterstaff";
            case (PlayerInventoryItem.ClawCaestus): return "Claw Caestus";
            case (PlayerInventoryItem.PunchCaestus): return "Power Caestus";
            case (PlayerInventoryItem.GrappleCaestus): return "Grapple Caestus";
            case (PlayerInventoryItem.ThrowingKnifeCaestus): return "Throwing Knife Caestus";
            case (PlayerInventoryItem.MobilityCaestus): return "Mobility Caestus";
            case (PlayerInventoryItem.ChainBlade): return "Chainblade";
            case (PlayerInventoryItem.GreatAxe): return "Greataxe";
            case (PlayerInventoryItem.GreatSword): return "Greatsword";
        }
    }

    internal static void DoNothing(Vector3 foktog) {
        foktog = Vector3.up;
    }

    public static string ToFanfareString(this StyleAction styleAction) {
        switch (styleAction) {
            // Actions without an explicit case fall back to the enum member's name.
            default: return styleAction.ToString();
            case (StyleAction.CleanDecapitation): return "Decapitations";
            case (StyleAction.LimbSevered): return "Limbs Severed";
            case (StyleAction.ArrowHeadshot): return "Arrow Headshots";
            case (StyleAction.MaceKill): return "Mace Kills";
            case (StyleAction.SwordKill): return "Sword Kills";
            case (StyleAction.PunchKill): return "Punch Kills";
            case (StyleAction.MorningStarKill): return "Flail Kills";
            case (StyleAction.WarhammerKill): return "Warhammer Kills";
            case (StyleAction.SpearKill): return "Spear Kills";
            case (StyleAction.LimbKill): return "Limb Kills";
            case (StyleAction.DoubleKill): return "Double Kills";
            case (StyleAction.TripleKill): return "Triple Kills";
            case (StyleAction.BleedOut): return "Bleed Outs";
            case (StyleAction.KnifeHeadshot): return "Knife Headshots";
            case (StyleAction.UndressOpponent): return "Armor Breaks";
            case (StyleAction.DefeatChampion): return "Defeat A Champion";
            case (StyleAction.DefeatBerserker): return "Defeat The Berserker";
            case (StyleAction.DefeatAchilles): return "Defeat Achilles";
            case (StyleAction.DefeatFencer): return "Defeat The Fencer";
            case (StyleAction.DefeatMountain): return "Defeat The Goliath";
            case (StyleAction.DefeatBadgermander): return "Defeat The Badgermancer";
            case (StyleAction.ParryKill): return "Parry Kills";
            case (StyleAction.HeartRemoval): return "Heart Removals";
            case (StyleAction.KillEnemy): return "Kills";
            case (StyleAction.Disarm): return "Disarms";
            case (StyleAction.GuyKnockedOutOfArena): return "Ringout Kills";
        }
    }

    /// <summary>
    /// calculate the diff of a joint.
    /// the difference from connectedHelper's perspective.
    /// </summary>
    public static Vector3 CurrentLinearOffset(this Joint joint, Space space = Space.World) {
        // Both anchors are converted to world points and the connected one is subtracted. This
        // needs connectedBody to be non-null.
        if (space == Space.World) {
            return joint.transform.TransformPoint(joint.anchor) - joint.connectedBody.transform.TransformPoint(joint.connectedAnchor);
        } else {
            // For Space.Self the world difference is rotated and scaled into the joint's local
            // axes. InverseTransformDirection ignores translation, which is correct for a
            // difference vector.
            return joint.transform.InverseTransformDirection(joint.transform.TransformPoint(joint.anchor) - joint.connectedBody.transform.TransformPoint(joint.connectedAnchor));
        }
    }

    public static Vector3 GetFurthestPointOnBounds(this Bounds bounds, Vector3 point) {
        // The direction runs from the point through the center. A target 1000 units beyond the
        // center along it is clamped onto the box. With center at the origin and point (-1, 0, 0),
        // the target is (1000, 0, 0), which clamps to the +x face. If point equals center, the
        // direction is zero and the center itself is returned.
        Vector3 diff = bounds.center - point;

        return bounds.ClosestPoint(bounds.center + diff.normalized * 1000);
    }
}

/*
 * Serializable settings that say when an NPC may use an item: a cooldown, axis and general
 * distance windows, line-of-sight and firing-space flags, and a required target direction. The
 * tooltips say −1 disables a distance bound. The class holds no logic.
 */
namespace Quantum
{
    using Inspector;
    using Photon.Deterministic;

    [System.Serializable]
    public class NPCItemUseData
    {
        [Tooltip("The ID of the difficulty")]
        public HashString ID;

        [Tooltip("Minimun use time between activations")]
        public FP UseCooldownFrame;

        [Tooltip("The max distance from the target to that you can use the items on the X axis, -1 for disable")]
        public int MaxXUseDistance;

        [Tooltip("The min distance from the target to that you can use the item on the X axis, -1 for disable")]
        public int MinXUseDistance;

        [Tooltip("The max distance from the target to that you can use the item on the Y axis, -1 for disable")]
        public int MaxYUseDistance;

        [Tooltip("The min distance from the target to that you can use the item on the Y axis, -1 for disable")]
        public int MinYUseDistance;

        [Tooltip("If the line of sight its needed")]
        public bool NeedsLineOfSight;

        [Tooltip("For items that can't be use close to a wall")]
        public bool NeedsSpaceToFire;

        [Tooltip("The required direction for the target")]
        public TargetDirection TargetDirectionUse;

        /// <summary>
        /// Both general distances default to −1, so they stay disabled unless set in the inspector.
        /// The axis distances default to 0.
        /// </summary>
        [Header("Distance Variables")]
        [Tooltip("The min distance from the target to that you can use the item , -1 for disable")]
        public int MinGeneralDistance = -1;
        [Tooltip("The min distance from the target to that you can use the item, -1 for disable")]
        public int MaxGeneralDistance = -1;

        /// <summary>
        /// The inspector shows SpaceAmount only when NeedsSpaceToFire compares equal to 1, meaning
        /// true. Otherwise the field is hidden and keeps its default of 6.
        /// </summary>
        [DrawIf(nameof(NeedsSpaceToFire), 1, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
        public int SpaceAmount = 6;
    }
}

using System;

namespace Quantum {
	using Photon.Deterministic;
	using Core;
	using static Navigation;
	using Quantum.Inspector;

	public static class AssetRefNavMeshAgentConfigExt {
        /// <summary>
        /// Typed lookup of a NavMeshAgentConfig by the id held in the reference.
        /// </summary>
        public static Quantum.NavMeshAgentConfig FindAsset(this FrameBase f, AssetRefNavMeshAgentConfig assetRef) {
            return f.FindAsset<Quantum.NavMeshAgentConfig>(assetRef.Id);
        }
    }

    /// <summary>
    /// A NavMeshAgentConfig asset describes all parameters of a navmesh steering agent.
    /// It is being referenced by the NavMeshPathfinderAgent component to describe it's behaviour.
    /// </summary>
    [Serializable]
    public class NavMeshAgentConfig : AssetObject, IBuiltInAssetObject {
        /// <summary>
        /// The asset id used when the agent is not referencing an asset (id id == 0).
        /// </summary>
        public const long DEFAULT_ID = 2;

        // sqr cache
        internal long StoppingDistanceSqrRaw;
        /// <summary>
        /// Squared distances are cached in FP raw form, so they can be compared with squared
        /// distances without a square root. Example: 0.5 is raw 32768, and 32768*32768 &gt;&gt; 16
        /// = 16384, which is 0.25.
        /// </summary>
        internal long AutoBrakingDistanceSqrRaw;

        void IBuiltInAssetObject.Dispatch(IAssetObjectVisitor visitor) {
            // Double dispatch to the NavMeshAgentConfig overload of the visitor.
            visitor.Visit(this);
        }

        /// <inheritdoc select="summary" cref="AssetObject.Loaded"/>
        public override void Loaded(IResourceManager assets, Native.Allocator allocator) {
            FP stoppingDistance = this.StoppingDistance;
            // The stopping distance is raised to the minimum before squaring, so the cached value
            // never goes below it. The configured field itself is left as set.
            if ((stoppingDistance) < Navigation.Constants.MinStoppingDistance) stoppingDistance = Navigation.Constants.MinStoppingDistance;
            StoppingDistanceSqrRaw = ((stoppingDistance).RawValue * (stoppingDistance).RawValue) >> 16;
            // AutoBrakingDistance is squared as set, with no minimum applied.
            AutoBrakingDistanceSqrRaw = (AutoBrakingDistance.RawValue * AutoBrakingDistance.RawValue) >> 16;

            // make sure the waypoint count is valid
            if (CachedWaypointCount < 3) CachedWaypointCount = 3;
			// Keeps the waypoint count in the range 3..MaxWaypoints, so out-of-range values in
			// data are corrected on load.
			if (CachedWaypointCount > Navigation.Constants.MaxWaypoints) CachedWaypointCount = Navigation.Constants.MaxWaypoints;
        }

        /// <summary>
		/// The tick interval in which the agent is updated with. The entity index will influence the exact tick the update will happen for each individual entity.
		/// 1 = every tick,
		/// 2 = every other tick, ..
		/// For performance reasons different agents will update at different times although they have the same UpdateInterval.
		/// </summary>
		[Tooltip("The tick interval in which the agent is updated with. The entity index will influence the exact tick the update will happen for each individual entity.\n" +
		"1 = every tick,\n" +
		"2 = every other tick, ..\n" +
		"For performance reasons different agents will update at different times although they have the same UpdateInterval.")]
		public int UpdateInterval = 1;

		/// <summary>
		/// Inspector header only. It attaches to the next field and has no effect on simulation.
		/// </summary>
		[Header("Path Finding")]

		/// <summary>
		/// The quality of the A* heuristic function (Fast = Manhattan Distance, Good = Euclidean Distance). Best is currently not used.
		/// </summary>
		[Tooltip("The quality of the A* heuristic function (Fast = Manhattan Distance, Good = Euclidean Distance). Best is currently not used.")]
		public Navigation.PathQuality PathQuality = Navigation.PathQuality.Good;

		/// <summary>
		/// The range stated here is enforced in Loaded, not by the inspector.
		/// </summary>
		[Tooltip("The number of waypoints stored on the agent. Default is 6.\n" +
		"The first waypoint is generated at the position of the agent. The last waypoint is only used during the re-pathing transition as soon as the one before the last waypoint is reached.\n" +
		"The value is clamped to a minimum of 3 and a maximum of Navigation.Constants.MaxWaypoints")]
		public byte CachedWaypointCount = 6;

		/// <summary>
		/// The agent automatically performs path finding again when not having reaching the current waypoint in the given time frame (sec). Set to 0 to disable.
		/// </summary>
		[Tooltip("The agent automatically performs path finding again when not having reaching the current waypoint in the given time frame (sec). Set to 0 to disable.")]
		public FP MaxRepathTimeout = FP._5;

		/// <summary>
		/// This option makes sure that unnecessary waypoints (mostly due to region edges in the proximity) are removed when they are applied to the agent component.
		/// </summary>
		[Tooltip("This option makes sure that unnecessary waypoints (mostly due to region edges in the proximity) are removed when they are applied to the agent component.")]
		public Boolean LineOfSightFunneling = false;

		/// <summary>
		/// This setting will make the agent perform a line cast each tick to skip unnecessary waypoints. 
		/// </summary>
		[Tooltip("This setting will make the agent perform a line cast each tick to skip unnecessary waypoints.")]
		public Boolean DynamicLineOfSight = false;

		/// <summary>
		/// This is similar to the DynamicLineOfSight option but only triggers when the agent is in a certain range of the waypoint. Disabled when set to 0.
		/// </summary>
		[Tooltip("This is similar to the DynamicLineOfSight option but only triggers when the agent is in a certain range of the waypoint. Disabled when set to 0.")]
		public FP DynamicLineOfSightWaypointRange = FP._0;

		/// <summary>
		/// When an agent destination is selected that is outside the navmesh and if this option is enabled the target position will automatically tried to be corrected and moved to the inside of the navmesh.
		/// </summary>
		[Tooltip("When an agent destination is selected that is outside the navmesh and if this option is enabled the target position will automatically tried to be corrected and moved to the inside of the navmesh.")]
		public Boolean AutomaticTargetCorrection = true;

		/// <summary>
		///  When setting a target off the navmesh this value defines the radius that is searched to find a valid position.
		///  0 = only at the target position
		///  1 = all cells in radius direction around the target position
		///  Careful: Searching too many cells can greatly impact the performance.
		///  If the search fails or the offline generated fallback triangle is used.
		/// </summary>
		[Tooltip(" When setting a target off the navmesh this value defines the radius that is searched to find a valid position.\n" +
		"0 = only at the target position\n" +
		"1 = all cells in radius direction around the target position\n" +
		"Careful: Searching too many cells can greatly impact the performance.\n" +
		"If the search fails or the offline generated fallback triangle is used.")]
		[DrawIf("AutomaticTargetCorrection", 1, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
		public FP AutomaticTargetCorrectionRadius = FP._1;

		/// <summary>
		/// When using agent rotation speed the agent sometimes will struggle to detect if a waypoint is reached. Use this value to create an perpendicular testing axis in front of the waypoint.
		/// </summary>
		[Tooltip("When using agent rotation speed the agent sometimes will struggle to detect if a waypoint is reached. Use this value to create an perpendicular testing axis in front of the waypoint.")]
		public Boolean EnableWaypointDetectionAxis = false;

		/// <summary>
		/// Shown in the inspector only while EnableWaypointDetectionAxis is on. The value is kept
		/// either way.
		/// </summary>
		[DrawIf("EnableWaypointDetectionAxis", 1, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
		public FP WaypointDetectionAxisExtend = FP._0_50;

		[DrawIf("EnableWaypointDetectionAxis", 1, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
		public FP WaypointDetectionAxisOffset = FP._0;

		/// <summary>
		/// Only required when no steering agent is used. The value used to detect if the agent has reached a waypoint in the beginning of the tick. Set this value to agent max speed * delta time.
		/// </summary>
		[Tooltip("Only required when no steering agent is used. The value used to detect if the agent has reached a waypoint in the beginning of the tick. Set this value to agent max speed * delta time.")]
		public FP DefaultWaypointDetectionDistance = FP.EN2;

		/// <summary>
		/// Inspector grouping for the steering fields that follow.
		/// </summary>
		[Header("Steering")]

		/// <summary>
		/// Select how velocity is applied to the agents component. 
		/// </summary>
		[Tooltip("Select how velocity is applied to the agents component.")]
		public MovementType MovementType = MovementType.Transform;

		/// <summary>
		/// Only valid when the agents uses 3D transforms. This defines how it's y-position is calculated. Navmesh is default but it has drawbacks because the navmesh geometry might be too simplified and custom tailored.
		/// For 3D physics the ground has be created by Quantum colliders.
		/// </summary>
		[DrawIf(nameof(MovementType), (int)MovementType.Transform, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
		[Tooltip("Only valid when the agents uses 3D transforms. This defines how it's y-position is calculated. Navmesh is default but it has drawbacks because the navmesh geometry might be too simplified and custom tailored.\n" +
			"For 3D physics the ground has be created by Quantum colliders.")]
		public VerticalPositioningType VerticalPositioning = VerticalPositioningType.Navmesh;

		/// <summary>
		/// The maximum speed of the agent. The value can be changed during run-time via the agent component.
		/// The value is cached on the NavMeshSteeringAgent.
		/// </summary>
		[Tooltip("The maximum speed of the agent. The value can be changed during run-time via the agent component.\n" +
				"The value is cached on the NavMeshSteeringAgent.")]
		public FP Speed = FP.FromFloat_UNSAFE(3.5f);

		/// <summary>
		/// The angular speed of the agent (in Radian/sec).
		/// Set to 0 to disable agent rotation.
		/// Set to 200 or more to make its rotation instant-like.
		/// </summary>
		[Tooltip("The angular speed of the agent (in Radian/sec).\n" +
				"Set to 0 to disable agent rotation.\n" +
				"Set to 200 or more to make its rotation instant-like.")]
		public FP AngularSpeed = FP._10 + FP._10;

		/// <summary>
		/// The acceleration of the agent. The value can be changed during run-time via the agent component.
		/// The value is cached on the NavMeshSteeringAgent.
		/// </summary>
		[Tooltip("The acceleration of the agent. The value can be changed during run-time via the agent component.\n" +
				"The value is cached on the NavMeshSteeringAgent.")]
		public FP Acceleration = FP._10 + FP._10;

		/// <summary>
		/// The stopping distance of the agent when approaching the target position.
		/// The value is cached on the NavMeshPathfinderAgent
		/// </summary>
		[Tooltip("The stopping distance of the agent when approaching the target position.\n" +
				"The value is cached on the NavMeshPathfinderAgent")]
		public FP StoppingDistance = FP.EN2;

		/// <summary>
		/// If active the agent will start breaking when approaching the target.
		/// </summary>
		[Tooltip("If active the agent will start breaking when approaching the target.")]
		public Boolean AutoBraking = false;

		/// <summary>
		/// The distance from the target when the agents starts to brake.
		/// </summary>
		[Tooltip("The distance from the target when the agents starts to brake.")]
		[DrawIf("AutoBraking", 1, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
		public FP AutoBrakingDistance = FP._0_50;

		/// <summary>
		/// The setting makes sure that agents are pushed out of invalid navmesh areas similar to what happens when MovementType.DynamicBody is selected and static colliders push the collider out.
		/// </summary>
		[Tooltip("The setting makes sure that agents are pushed out of invalid navmesh areas similar to what happens when MovementType.DynamicBody is selected and static colliders push the collider out.")]
		[DrawIf(nameof(MovementType), (int)MovementType.Transform, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
		public Boolean ClampAgentToNavmesh = false;

		/// <summary>
		/// This is a percentage how much the agent is corrected each tick.
		/// </summary>
		[Tooltip("This is a percentage how much the agent is corrected each tick.")]
		[DrawIf("ClampAgentToNavmesh", 1, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
		[DrawIf(nameof(MovementType), (int)MovementType.Transform, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
		public FP ClampAgentToNavmeshCorrection = FP._0_25;

		/// <summary>
		/// Inspector grouping for the avoidance fields that follow.
		/// </summary>
		[Header("Avoidance")]

		/// <summary>
		/// Select what type of avoidance procedures are applied to the agent. None will disable the active avoidance but other will still be able to avoid the agent. Remove AvoidanceAgent component to completely disable avoidance.
		/// </summary>
		[Tooltip("Select what type of avoidance procedures are applied to the agent. None will disable the active avoidance but other will still be able to avoid the agent. Remove AvoidanceAgent component to completely disable avoidance.")]
		public AvoidanceType AvoidanceType = AvoidanceType.Internal;

		/// <summary>
		/// Fast: legacy avoidance
		/// Good = reasonable number of candidates are calculated with the best cost-benefit ratio
		/// Best = maximum number of collision free candidates are generated
		/// </summary>
		[Tooltip("Fast: legacy avoidance\n" +
					"Good = reasonable number of candidates are calculated with the best cost-benefit ratio\n" +
					"Best = maximum number of collision free candidates are generated")]
		[DrawIf("AvoidanceType", (int)AvoidanceType.None, DrawIfCompareOperator.Greater, DrawIfHideType.Hide)]
		public AvoidanceQuality AvoidanceQuality = AvoidanceQuality.Good;

		/// <summary>
		/// Agent avoidance priority.
		/// Most important = 0.
		/// Least important = 99.
		/// Default = 50.
		/// The value is cached on the NavMeshAvoidanceAgent.
		/// </summary>
		[Tooltip("Agent avoidance priority.\n" +
					"Most important = 0.\n" +
					"Least important = 99.\n" +
					"Default = 50.\n" +
					"The value is cached on the NavMeshAvoidanceAgent.")]
		public byte Priority = 50;

		/// <summary>
		/// Radius used for avoidance calculation.
		/// </summary>
		[Tooltip("Radius used for avoidance calculation.")]
		public FP AvoidanceRadius = FP._0_50;

		/// <summary>
		/// Mark agent with a layer.
		/// The value is cached on the NavMeshAvoidanceAgent.
		/// </summary>
		[Tooltip("Mark agent with a layer.\n" +
					"The value is cached on the NavMeshAvoidanceAgent.")]
		[Layer]
		public Int32 AvoidanceLayer = 0;

		/// <summary>
		/// Other agents that are not in this mask are ignored.
		/// The value is cached on the NavMeshAvoidanceAgent.
		/// </summary>
		[Tooltip("Other agents that are not in this mask are ignored.\n" +
					"The value is cached on the NavMeshAvoidanceAgent.")]
		public LayerMask AvoidanceMask = unchecked((Int32)~0L);

		/// <summary>
		/// Depending on the quality and number of agents that are influencing each other this value needs to be increased to maintain smooth avoidance.
		/// </summary>
		[Tooltip("Depending on the quality and number of agents that are influencing each other this value needs to be increased to maintain smooth avoidance.")]
		[DrawIf("AvoidanceType", (int)AvoidanceType.Legacy, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
		public Int32 MaxAvoidanceCandidates = 64;
		/// <summary>
		/// This attribute belongs to ReduceAvoidanceAtWaypoints below. Attributes attach to the
		/// next declaration across comments.
		/// </summary>
		[DrawIf("AvoidanceType", (int)AvoidanceType.None, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]

		/// <summary>
		/// Activate this to reduce the agent avoidance when getting close to waypoints. Use this only if you have kinematic agents to mitigate agents going off the navmesh. An alternative to this is still under development. 
		/// Try 'dynamic line of sight' when using physic bodies to mitigate stuck agents on waypoints.
		/// </summary>
		[Tooltip("Activate this to reduce the agent avoidance when getting close to waypoints. Use this only if you have kinematic agents to mitigate agents going off the navmesh. An alternative to this is still under development. \nTry 'dynamic line of sight' when using physic bodies to mitigate stuck agents on waypoints.")]
		public Boolean ReduceAvoidanceAtWaypoints = false;

		/// <summary>
		/// This value is multiplied with the agent radius and represents the distance in which the avoidance influence is reduced quadratically.
		/// </summary>
		[Tooltip("This value is multiplied with the agent radius and represents the distance in which the avoidance influence is reduced quadratically.")]
		[DrawIf("ReduceAvoidanceAtWaypoints", 1, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
		[DrawIf("AvoidanceType", (int)AvoidanceType.None, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
		public FP ReduceAvoidanceFactor = FP._4;

		/// <summary>
		/// This option enables velocity candidates that decrease the agents speed, to make the avoidance maneuvers a bit more natural.
		/// </summary>
		[Tooltip("This option enables velocity candidates that decrease the agents speed, to make the avoidance maneuvers a bit more natural.")]
		public Boolean AvoidanceCanReduceSpeed = false;

		/// <summary>
		/// Inspector grouping for the debug drawing flags.
		/// </summary>
		[Header("Debug")]

		/// <summary>
		/// Show agent waypoints and velocity.
		/// </summary>
		[Tooltip("Show agent waypoints and velocity.")]
		public Boolean ShowDebugSteering = false;

		/// <summary>
		/// Show avoidance information of velocity obstacles and candidates.
		/// </summary>
		[Tooltip("Show avoidance information of velocity obstacles and candidates.")]
		public Boolean ShowDebugAvoidance = false;
    }
}

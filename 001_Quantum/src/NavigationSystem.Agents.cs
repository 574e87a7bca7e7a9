using System;
using Photon.Deterministic;
using Quantum.Core;
using static Quantum.Radix;

namespace Quantum
{
	public partial class Navigation
	{
		internal unsafe partial struct Entry
		{
			public int AvoidanceLayer;
			public int AvoidanceMask;
			public MovementType MovementType;

			/// <summary>
			/// The entry is an agent with an active path (obstacles and idle agents are not).
			/// </summary>
			public bool IsActive => PathfinderAgent != null && PathfinderAgent->IsActive;

			/// <summary>
			/// Stops the horizontal motion of the agent's body.
			/// </summary>
			public void ClearEntityPhysics()
			{
				if (PhysicsBody2D != null)
				{
					PhysicsBody2D->Velocity = default;
				}

				if (PhysicsBody3D != null)
				{
					PhysicsBody3D->Velocity.X.RawValue = 0;
					PhysicsBody3D->Velocity.Z.RawValue = 0;
				}
			}
		}

		private unsafe partial class Updater
		{
			/// <summary>
			/// Entries handed to a worker at once by the threaded stages.
			/// </summary>
			private const int BUCKET_SIZE = 16;

			private Entry* GetNextEntry(FrameBase f, EntityRef entity)
			{
				if (_entriesCount == _entriesCapacity)
				{
					_entries = f.Context.Allocator.ExpandArray(_entries, _entriesCapacity, _entriesCapacity * 2);
					_entriesCapacity *= 2;
				}

				Entry* e = _entries + _entriesCount;
				*e = default;
				e->Entity = entity;
				e->EntryIndex = _entriesCount;

				if (f.Unsafe.TryGetPointer(entity, out e->Transform3D))
				{
					e->Position = e->Transform3D->Position;
					var forward = e->Transform3D->Forward;
					e->Rotation = FPMath.Atan2(forward.X, forward.Z);
				}
				else if (f.Unsafe.TryGetPointer(entity, out e->Transform2D))
				{
					e->Position = f.Unsafe.TryGetPointer(entity, out Transform2DVertical* vertical) ? ToVector3(e->Transform2D->Position, vertical) : e->Transform2D->Position.XOY;
					// 2D rotation turns counter-clockwise from up, the agent's yaw clockwise from Z.
					e->Rotation = -e->Transform2D->Rotation;
				}
				else
				{
					// Without a transform there is nothing to move.
					return null;
				}

				f.Unsafe.TryGetPointer(entity, out e->PhysicsBody2D);
				f.Unsafe.TryGetPointer(entity, out e->PhysicsBody3D);
				f.Unsafe.TryGetPointer(entity, out e->KCC3D);
				_entriesCount++;
				return e;
			}

			private void AddEndPoints(FrameBase f, Entry* e)
			{
				// The same interval the broadphase computes for the opening end point.
				long z = Math.Max(FP.UseableMin.RawValue, Math.Min(FP.UseableMax.RawValue, e->Position.Z.RawValue)) + 1073741823;
				long radius = e->AvoidanceRadius + e->AvoidanceRadius + _config.AvoidanceRange.RawValue;
				long min = Math.Max(0, Math.Min(2147483646, z - radius));
				long max = Math.Max(min + 1, Math.Min(Int32.MaxValue, z + radius));

				EndPoint* point = GetNextRadixEndPoint(f);
				point->Value = (int) min;
				point->Index = e->EntryIndex | int.MinValue;

				point = GetNextRadixEndPoint(f);
				point->Value = (int) max;
				point->Index = e->EntryIndex;
			}

			/// <summary>
			/// One entry per pathfinder agent and per active avoidance obstacle, in component order.
			/// </summary>
			private void CreateEntries(FrameThreadSafe frame, Config config)
			{
				FrameBase f = frame;
				int number = f.Number;

				foreach (var pair in f.Unsafe.GetComponentBlockIterator<NavMeshPathfinder>())
				{
					if (f.IsCulled(pair.Entity))
						continue;

					Entry* e = GetNextEntry(f, pair.Entity);
					if (e == null)
						continue;

					NavMeshPathfinder* agent = pair.Component;
					var agentConfig = f.FindAsset<NavMeshAgentConfig>(agent->_configId);
					e->PathfinderAgent = agent;
					e->MovementType = agentConfig.MovementType;
					e->RegionMask = NavMeshRegionMask.Combine(agent->RegionMask, *f.NavMeshRegionMask);
					f.Unsafe.TryGetPointer(pair.Entity, out e->SteeringAgent);

					var flags = (Entry.AgentFlags) 0;
					// Agents with a longer interval spread their updates over the ticks by entity index.
					if (agentConfig.UpdateInterval <= 1 || (number + pair.Entity.Index) % agentConfig.UpdateInterval == 0)
						flags |= Entry.AgentFlags.UpdateThisTick;
					if (agent->IsOnLink(f))
						flags |= Entry.AgentFlags.IsOnLink;

					if (f.Unsafe.TryGetPointer(pair.Entity, out e->AvoidanceAgent))
					{
						e->AvoidanceRadius = (int) agentConfig.AvoidanceRadius.RawValue;
						e->AvoidanceLayer = e->AvoidanceAgent->_avoidanceLayer;
						e->AvoidanceMask = e->AvoidanceAgent->_avoidanceMask;
						if (agentConfig.AvoidanceType == AvoidanceType.Internal && e->SteeringAgent != null)
							flags |= Entry.AgentFlags.IsAvoidanceInternal;
						if (agentConfig.ShowDebugAvoidance)
							flags |= Entry.AgentFlags.ShowDebugAvoidance;
					}

					e->Flags = flags;
					if (e->SteeringAgent != null)
						e->DesiredVelocity = e->SteeringAgent->_velocity;

					if (e->AvoidanceAgent != null && config.EnableAvoidance)
						AddEndPoints(f, e);
				}

				foreach (var pair in f.Unsafe.GetComponentBlockIterator<NavMeshAvoidanceObstacle>())
				{
					NavMeshAvoidanceObstacle* obstacle = pair.Component;
					if (obstacle->_disabled != 0 || f.IsCulled(pair.Entity) || f.Has<NavMeshPathfinder>(pair.Entity))
						continue;

					Entry* e = GetNextEntry(f, pair.Entity);
					if (e == null)
						continue;

					// A moving obstacle takes its body's velocity.
					if (e->PhysicsBody2D != null)
						obstacle->_velocity = e->PhysicsBody2D->Velocity;
					else if (e->PhysicsBody3D != null)
						obstacle->_velocity = e->PhysicsBody3D->Velocity.XZ;

					e->AvoidanceObstacle = obstacle;
					e->AvoidanceRadius = (int) obstacle->_radius.RawValue;
					e->AvoidanceLayer = obstacle->_avoidanceLayer;
					e->DesiredVelocity = obstacle->_velocity;
					e->Flags = Entry.AgentFlags.UpdateThisTick;

					if (config.EnableAvoidance)
						AddEndPoints(f, e);
				}
			}

			internal EntryPair* GetNextPair(FrameBase f)
			{
				if (_pairsCount == _pairsCapacity)
				{
					_pairs = f.Context.Allocator.ExpandArray(_pairs, _pairsCapacity, _pairsCapacity * 2);
					_pairsCapacity *= 2;
				}

				EntryPair* pair = _pairs + _pairsCount;
				*pair = default;
				pair->Index = _pairsCount++;
				return pair;
			}

			private void Task_PreUpdateAgents(FrameThreadSafe f, int start, int count, void* arg)
			{
				long maxHeightDelta = _config.HeightThresholdForWaypoints.RawValue;
				for (int from = _preUpdateBuckets.IncrementPost() * BUCKET_SIZE; from < _entriesCount; from = _preUpdateBuckets.IncrementPost() * BUCKET_SIZE)
				{
					for (int i = from; i < _entriesCount && i < from + BUCKET_SIZE; i++)
					{
						Entry* e = _entries + i;
						if (e->IsActive == false)
							continue;

						var navmesh = f.FindAsset<NavMesh>(e->PathfinderAgent->_navMeshID);
						var config = f.FindAsset<NavMeshAgentConfig>(e->PathfinderAgent->_configId);
						if (navmesh == null || navmesh.Triangles == null)
							continue;

						if (PreUpdate(f, e, config, navmesh, _deltaTime, maxHeightDelta))
						{
							e->Flags |= Entry.AgentFlags.PreUpdateSuccessful;
							if (e->SteeringAgent != null)
								UpdateDesiredVelocity(f, e);
						}
					}
				}
			}

			/// <summary>
			/// Main thread: reports reached waypoints and failed searches, and moves the agents
			/// on to their next waypoint.
			/// </summary>
			private static void WaypointReachedDetection(FrameThreadSafe f, Updater updater)
			{
				var callbacks = updater._navigationCallbacks;
				for (int i = 0; i < updater._entriesCount; i++)
				{
					Entry* e = updater._entries + i;
					NavMeshPathfinder* agent = e->PathfinderAgent;
					if (agent == null)
						continue;

					if ((e->Flags & Entry.AgentFlags.SearchFailed) != 0)
					{
						bool retry = false;
						callbacks?.OnSearchFailed(e->Entity, ref retry);
						if (retry)
						{
							// Searched again next tick.
							agent->_active = 1;
							agent->ResetWaypoints(f);
						}
						continue;
					}

					if ((e->Flags & Entry.AgentFlags.WaypointReached) == 0)
						continue;

					e->Flags &= ~Entry.AgentFlags.WaypointReached;
					var flags = agent->GetWaypointFlags(f, agent->_waypointIndex);
					bool reset = (flags & (WaypointFlag.RepathWhenReached | WaypointFlag.Retarget)) != 0;
					callbacks?.OnWaypointReached(e->Entity, e->CurrentWaypoint, flags, ref reset);

					agent->_waypointIndex++;
					agent->_ttl = FP._0;
					if (agent->_waypointIndex < agent->_waypointCount)
					{
						e->CurrentWaypoint = agent->GetWaypoint(f, agent->_waypointIndex);
						if (e->SteeringAgent != null)
							UpdateDesiredVelocity(f, e);
					}

					// The last cached waypoint that is not the target only bridges to a new path,
					// which is searched from where the agent is next tick.
					if (reset || agent->_waypointIndex >= agent->_waypointCount - 1 && (agent->_waypointCount == 0 ||
						(agent->GetWaypointFlags(f, agent->_waypointCount - 1) & WaypointFlag.Target) == 0))
					{
						agent->ResetWaypoints(f);
					}
				}
			}

			private void Task_IntegrateAvoidanceData(FrameThreadSafe f, int start, int count, void* arg)
			{
				// Chains each valid obstacle to its agent, in pair order.
				for (int i = 0; i < _pairsCount; i++)
				{
					EntryPair* pair = _pairs + i;
					if (pair->VoA.IsValid)
					{
						pair->VoA.Next = pair->A->VoStart;
						pair->A->VoStart = &pair->VoA;
					}

					if (pair->VoB.IsValid)
					{
						pair->VoB.Next = pair->B->VoStart;
						pair->B->VoStart = &pair->VoB;
					}
				}
			}

			private void Task_UpdateAgents(FrameThreadSafe f, int start, int count, void* arg)
			{
				for (int from = _updateBuckets.IncrementPost() * BUCKET_SIZE; from < _entriesCount; from = _updateBuckets.IncrementPost() * BUCKET_SIZE)
				{
					for (int i = from; i < _entriesCount && i < from + BUCKET_SIZE; i++)
					{
						Entry* e = _entries + i;
						if (e->IsActive && e->SteeringAgent != null && (e->Flags & Entry.AgentFlags.PreUpdateSuccessful) != 0)
						{
							UpdateAgent(f, e, _deltaTime, _config);
						}
					}
				}
			}

			/// <summary>
			/// Main thread: reports reached targets and hands the movement of callback agents to
			/// the game.
			/// </summary>
			private void Task_MoveAgentCallbacks(FrameThreadSafe f, int start, int count, void* arg)
			{
				for (int i = 0; i < _entriesCount; i++)
				{
					Entry* e = _entries + i;
					NavMeshPathfinder* agent = e->PathfinderAgent;
					if (agent == null || (e->Flags & Entry.AgentFlags.PreUpdateSuccessful) == 0)
						continue;

					if ((e->Flags & Entry.AgentFlags.WaypointReached) != 0)
					{
						bool reset = false;
						_navigationCallbacks.OnWaypointReached(e->Entity, agent->_internalTarget, agent->GetWaypointFlags(f, agent->_waypointIndex) | WaypointFlag.Target, ref reset);
						if (reset)
							agent->ResetWaypoints(f);
					}
					else if (e->MovementType == MovementType.Callback && e->SteeringAgent != null && agent->IsActive)
					{
						_navigationCallbacks.OnMoveAgent(e->Entity, e->DesiredDirection);
					}
				}
			}
		}

		/// <summary>
		/// Steers one agent towards its waypoint: avoidance, braking at the target, turning with
		/// the angular speed, accelerating, and moving the entity the way the config says.
		/// </summary>
		private static unsafe void UpdateAgent(FrameThreadSafe f, Entry* e, FP deltaTime, Config navigationConfig)
		{
			NavMeshPathfinder* agent = e->PathfinderAgent;
			NavMeshSteeringAgent* steering = e->SteeringAgent;
			var config = f.FindAsset<NavMeshAgentConfig>(agent->_configId);
			var navmesh = f.FindAsset<NavMesh>(agent->_navMeshID);
			ThreadLocal threadLocal = null;

			FPVector2 position = e->Position.XZ;
			if ((e->Flags & Entry.AgentFlags.Teleport) != 0 && e->MovementType == MovementType.Transform && agent->_waypointCount > 0)
			{
				// The path starts at the position corrected onto the navmesh.
				position = agent->GetWaypoint(f, 0).XZ;
			}

			FP speed = default;
			FPVector2 direction = RunAvoidanceOnAgent(f, e, config, deltaTime, ref speed);

			bool toTarget = agent->CurrentWaypointHasFlag(f, WaypointFlag.Target);
			FP distance = default;
			if (toTarget)
			{
				distance = (agent->_internalTarget.XZ - position).Magnitude;
				if (config.AutoBraking && config.AutoBrakingDistance.RawValue > 0 && distance < config.AutoBrakingDistance)
				{
					speed = speed * distance / config.AutoBrakingDistance;
				}

				// Never step past the target.
				speed = FPMath.Min(speed, distance / deltaTime);
			}

			FPVector2 moveDirection = direction;
			FP rotation = e->Rotation;
			// Callback agents are turned by the game (their rotation is never written here), so
			// they get the direction unturned.
			if (config.AngularSpeed.RawValue > 0 && e->MovementType != MovementType.Callback && (direction.X.RawValue != 0 || direction.Y.RawValue != 0))
			{
				FP wanted = FPMath.Atan2(direction.X, direction.Y);
				if (config.AngularSpeed.RawValue >= AngularSpeedInstantRotationThreshold)
				{
					rotation = wanted;
				}
				else
				{
					// The agent walks where it faces, turning at most AngularSpeed per second.
					FP delta = FPMath.Repeat(wanted - rotation + FP.Pi, FP.PiTimes2) - FP.Pi;
					FP step = config.AngularSpeed * deltaTime;
					rotation += FPMath.Clamp(delta, -step, step);
					moveDirection = new FPVector2(FPMath.Sin(rotation), FPMath.Cos(rotation));
				}
			}

			// Accelerate towards the wanted velocity.
			FPVector2 velocity = steering->_velocity;
			FPVector2 change = moveDirection * speed - velocity;
			FP changeLength = change.Magnitude;
			FP maxChange = steering->Acceleration * deltaTime;
			velocity = changeLength <= maxChange ? velocity + change : velocity + change * (maxChange / changeLength);
			// Braking is bounded by the acceleration too, so the step is cut at the target.
			if (toTarget && velocity.Magnitude > distance / deltaTime)
				velocity = velocity.Normalized * (distance / deltaTime);
			steering->_velocity = velocity;
			e->DesiredDirection = moveDirection;
			// A waypoint within this tick's step counts as reached at the start of the next tick.
			agent->_waypointDetectionDistanceSqr = (velocity * deltaTime).SqrMagnitude;

			FPVector2 newPosition = position + velocity * deltaTime;
			switch (e->MovementType)
			{
				case MovementType.Transform:
					if (config.ClampAgentToNavmesh && navmesh != null)
					{
						threadLocal = GetThreadLocal(f);
						threadLocal.AllocateMailboxBuffer(navmesh);
						newPosition = navmesh.MovePositionIntoNavmesh(position, newPosition, config.ClampAgentToNavmeshCorrection, e->RegionMask, threadLocal.Mailbox);
					}

					e->Position.X = newPosition.X;
					e->Position.Z = newPosition.Y;
					if (e->Transform3D != null)
					{
						if (navmesh != null && TryGetVerticalPositionRaw(f, e, config.VerticalPositioning, e->Position, navigationConfig.HeightThresholdForWaypoints.RawValue, ref navmesh, ref threadLocal, out long height))
							e->Position.Y.RawValue = height;
						e->Transform3D->Position = e->Position;
					}
					else
					{
						e->Transform2D->Position = newPosition;
					}
					break;

				case MovementType.DynamicBody:
					if (e->PhysicsBody2D != null)
						e->PhysicsBody2D->Velocity = velocity;
					else if (e->PhysicsBody3D != null)
						e->PhysicsBody3D->Velocity = new FPVector3(velocity.X, e->PhysicsBody3D->Velocity.Y, velocity.Y);
					break;

				case MovementType.CharacterController3D:
					if (e->KCC3D != null)
						e->KCC3D->Move(f, e->Entity, speed.RawValue > 0 ? moveDirection.XOY : FPVector3.Zero);
					break;
			}

			if (rotation != e->Rotation && e->MovementType != MovementType.Callback && e->MovementType != MovementType.None)
			{
				e->Rotation = rotation;
				if (e->Transform3D != null)
					e->Transform3D->Rotation = FPQuaternion.AngleAxis(rotation * FP.Rad2Deg, FPVector3.Up);
				else
					e->Transform2D->Rotation = -rotation;
			}

			if (toTarget)
			{
				long dx = agent->_internalTarget.X.RawValue - newPosition.X.RawValue;
				long dz = agent->_internalTarget.Z.RawValue - newPosition.Y.RawValue;
				if ((dx * dx >> FP.FRACTIONAL_BITS) + (dz * dz >> FP.FRACTIONAL_BITS) <= config.StoppingDistanceSqrRaw)
				{
					// Target reached: the agent stops and waits for a new target.
					steering->Clear(f, e);
					if (e->MovementType == MovementType.DynamicBody)
						e->ClearEntityPhysics();
					agent->_active = 0;
					e->Flags |= Entry.AgentFlags.WaypointReached;
				}
			}
		}

		/// <summary>
		/// Builds the velocity obstacles of a pair. Each side that avoids the other gets one:
		/// a hybrid reciprocal one when both avoid each other with equal priority or it is the
		/// more important one, else the full obstacle at the other's velocity. Obstacles that do
		/// not move are truncated, so slow approaches stay allowed.
		/// </summary>
		private static unsafe void ComputeHRVO(FrameThreadSafe f, Entry* a, Entry* b, long radius, ref VelocityObstacle voA, ref VelocityObstacle voB,
			FPVector2 velocityA, FPVector2 velocityB, long heightThreshold, long truncationFactor)
		{
			voA.IsValid = false;
			voB.IsValid = false;

			if (Math.Abs(a->Position.Y.RawValue - b->Position.Y.RawValue) > heightThreshold)
				return;

			bool avoidA = Avoids(a, b);
			bool avoidB = Avoids(b, a);
			int priorityA = a->AvoidanceAgent != null ? a->AvoidanceAgent->_priority : 0;
			int priorityB = b->AvoidanceAgent != null ? b->AvoidanceAgent->_priority : 0;

			FPVector2 relative = b->Position.XZ - a->Position.XZ;
			if (avoidA)
				voA = CreateVelocityObstacle(relative, FP.FromRaw(radius), velocityA, velocityB, avoidB && priorityA <= priorityB, truncationFactor);
			if (avoidB)
				voB = CreateVelocityObstacle(-relative, FP.FromRaw(radius), velocityB, velocityA, avoidA && priorityB <= priorityA, truncationFactor);
		}

		private static unsafe bool Avoids(Entry* e, Entry* other)
		{
			return (e->Flags & Entry.AgentFlags.IsAvoidanceInternal) != 0 && e->IsActive && (1 << other->AvoidanceLayer & e->AvoidanceMask) != 0;
		}

		private static VelocityObstacle CreateVelocityObstacle(FPVector2 relative, FP radius, FPVector2 velocity, FPVector2 otherVelocity, bool reciprocal, long truncationFactor)
		{
			VelocityObstacle vo = default;
			FP distance = relative.Magnitude;
			if (distance.RawValue == 0)
				return vo;

			vo.IsValid = true;
			FPVector2 axis = relative / distance;
			if (distance <= radius)
			{
				// Overlapping: every velocity towards the other is blocked, shared by both.
				vo.Apex = (velocity + otherVelocity) * FP._0_50;
				vo.Left = new FPVector2(-axis.Y, axis.X);
				vo.Right = -vo.Left;
				return vo;
			}

			// Left is the counter-clockwise edge, Right the clockwise one.
			FP sin = radius / distance;
			FP cos = FPMath.Sqrt(FP._1 - sin * sin);
			vo.Left = new FPVector2(axis.X * cos - axis.Y * sin, axis.X * sin + axis.Y * cos);
			vo.Right = new FPVector2(axis.X * cos + axis.Y * sin, axis.Y * cos - axis.X * sin);

			if (reciprocal == false)
			{
				vo.Apex = otherVelocity;
				if (otherVelocity.X.RawValue == 0 && otherVelocity.Y.RawValue == 0 && truncationFactor > 0)
					vo.TruncationLength.RawValue = ((distance - radius).RawValue << FP.FRACTIONAL_BITS) / truncationFactor;
				return vo;
			}

			// The apex sits where the reciprocal edge of the side the agent passes on meets the
			// full edge of the other side.
			FPVector2 relativeVelocity = velocity - otherVelocity;
			if (FPVector2.Cross(axis, relativeVelocity).RawValue > 0)
			{
				FP s = FP._0_50 * FPVector2.Cross(relativeVelocity, vo.Left) / FPVector2.Cross(vo.Right, vo.Left);
				vo.Apex = otherVelocity + vo.Right * s;
			}
			else
			{
				FP s = FP._0_50 * FPVector2.Cross(relativeVelocity, vo.Right) / FPVector2.Cross(vo.Left, vo.Right);
				vo.Apex = otherVelocity + vo.Left * s;
			}

			return vo;
		}

		private static unsafe bool IsInside(VelocityObstacle* vo, FPVector2 velocity)
		{
			FPVector2 w = velocity - vo->Apex;
			if (FPVector2.Cross(vo->Right, w).RawValue < 0 || FPVector2.Cross(vo->Left, w).RawValue > 0)
				return false;

			// A cone also needs the point in front of the apex (or the truncation line).
			FPVector2 mid = vo->Left + vo->Right;
			if (mid.X.RawValue == 0 && mid.Y.RawValue == 0)
				return true;

			return FPVector2.Dot(w, mid) > vo->TruncationLength * mid.SqrMagnitude * FP._0_50;
		}

		/// <summary>
		/// Picks the velocity closest to the desired one that lies outside all the agent's
		/// velocity obstacles. The candidate kinds used grow with the avoidance quality. False
		/// when nothing is to be avoided.
		/// </summary>
		private static unsafe bool CalculateAgentAvoidance(FrameThreadSafe f, Entry* entry, NavMeshAgentConfig config, FP deltaTime, FPVector2 desiredVelocity, FP desiredSpeed, ref FPVector2 velocity)
		{
			if (entry->VoStart == null)
				return false;

			velocity = desiredVelocity;
			if (IsFree(entry, velocity, -1, -1))
				return true;

			var threadLocal = GetThreadLocal(f);
			int max = Math.Min(config.MaxAvoidanceCandidates, f.Context.Navigation._updater._config.MaxAvoidanceCandidates);
			if (threadLocal.VelocityCandidates == null || threadLocal.VelocityCandidates.Length < max)
				threadLocal.VelocityCandidates = new VelocityCandidate[max];

			var candidates = threadLocal.VelocityCandidates;
			int count = 0;
			int quality = (int) config.AvoidanceQuality;
			FP distanceSqr = desiredSpeed * desiredSpeed;
			int index = 0;
			for (VelocityObstacle* vo = entry->VoStart; vo != null; vo = vo->Next, index++)
			{
				VelocityObstacle.GetCandidates0(desiredVelocity, desiredSpeed, distanceSqr, index, vo, ref count, candidates, max);
				if (quality >= (int) AvoidanceQuality.Good)
				{
					if (config.AvoidanceCanReduceSpeed)
						VelocityObstacle.GetCandidates1(desiredVelocity, distanceSqr, index, vo, ref count, candidates, max);
					VelocityObstacle.GetCandidates2(desiredVelocity, distanceSqr, index, vo, ref count, candidates, max);
				}

				if (quality >= (int) AvoidanceQuality.Best)
				{
					int otherIndex = index + 1;
					for (VelocityObstacle* other = vo->Next; other != null; other = other->Next, otherIndex++)
						VelocityObstacle.GetCandidates3(desiredVelocity, distanceSqr, index, vo, otherIndex, other, ref count, candidates, max);
				}
			}

			if (count == 0)
				return false;

			Quicksort(candidates, 0, count - 1);
			velocity = candidates[0].Velocity;
			for (int i = 0; i < count; i++)
			{
				if (IsFree(entry, candidates[i].Velocity, candidates[i].Index1, candidates[i].Index2))
				{
					velocity = candidates[i].Velocity;
					break;
				}
			}

			return true;
		}

		/// <summary>
		/// True when the velocity is outside every obstacle except the (one or two) it was built on.
		/// </summary>
		private static unsafe bool IsFree(Entry* entry, FPVector2 velocity, int skip1, int skip2)
		{
			int index = 0;
			for (VelocityObstacle* vo = entry->VoStart; vo != null; vo = vo->Next, index++)
			{
				if (index != skip1 && index != skip2 && IsInside(vo, velocity))
					return false;
			}

			return true;
		}
	}
}

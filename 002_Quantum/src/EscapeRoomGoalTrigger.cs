/*
 * Marks a goal area in escape-room mode. When a body enters, it completes the course through the
 * active EscapeRoomGameMode and its manager.
 */
using System.Runtime.InteropServices;
using Quantum.Core;
using Quantum.Collections;
using static Quantum.BitUtils;
using Photon.Analyzer;
using System;
using Quantum.Inspector;
using static Quantum.Collections.QuantumCollectionUtils;
#pragma warning disable 0109

namespace Quantum
{
	[StructLayout(LayoutKind.Explicit)]
	public struct EscapeRoomGoalTrigger : Quantum.IComponent

	{
		[FieldOffset(0)]
		public Quantum.QString64 GoalID;

		public override Int32 GetHashCode() {
			unchecked { 
				var hash = 719;
				hash = hash * 31 + GoalID.GetHashCode();
				return hash;
			}
		}
		
		/// <summary>
		/// The early return fires only when the entering entity has a GameEntity that is not a
		/// Character, so an entity with no GameEntity passes this filter. The course completes only
		/// if the configured mode is EscapeRoomGameMode and the manager is found.
		/// </summary>
		public unsafe void OnBodyEnter(Frame frame, EntityRef otherEntity) {

			if(EntityUtils.TryGetGameEntity(frame, otherEntity, out GameEntity* gameEntity) &&
			   gameEntity->EntityType != GameEntityType.Character) 
			{
				return;
			}
			
			if(frame.SimulationConfig.TryGetGameMode(frame, out BaseGameMode gameMode)) 
			{
				if(gameMode is EscapeRoomGameMode) 
				{
					EscapeRoomGameMode escapeRoomGameMode = (EscapeRoomGameMode) gameMode;

					if(EscapeRoomGameMode.TryFindManager(frame, out EscapeRoomGameModeManager* manager)) 
					{
						escapeRoomGameMode.CompleteCourse(frame, manager);
					}
				}
			}
		}
	}
}
#pragma warning restore 0109

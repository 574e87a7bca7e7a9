/*
 * Executes a group once when its state executes. In Interval mode it executes the group again
 * every FramesInterval frames after StartFrame. OnEnter enables update logic only when the repeat
 * mode is not None, so OnUpdate matters only for repeating.
 */
using System;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Inspector;
using static Quantum.GameEntityData;
using DrawIfAttribute = Quantum.Inspector.DrawIfAttribute;

namespace Quantum
{
	[Serializable]
	public unsafe partial class ExecuteGroup_Behaviour : StateBehaviourWithEndFrame
	{
		#region Enumerators
		public enum ExecuteGroupRepeatMode
		{
			None,
			Interval,
		}
		#endregion

		#region Public Properties
		[Space(10)]
		public ExecuteGroupEvent GroupToExecute;
		
		[Header("Repeat Properties")]
		public ExecuteGroupRepeatMode RepeatMode;
		[DrawIf(nameof(RepeatMode), (Int32)ExecuteGroupRepeatMode.Interval, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)] public Int32 FramesInterval;
		/// <summary>
		/// A value of -1 repeats without limit, and 0 or any other negative value disables repeats.
		/// </summary>
		[DrawIf(nameof(RepeatMode), (Int32)ExecuteGroupRepeatMode.Interval, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)] public Int32 RepeatNumber;
		#endregion
		
		#region Public Methods
		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			HasUpdateLogic = RepeatMode != ExecuteGroupRepeatMode.None;
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			ExecuteGroup(frame, targetEntityData, GroupToExecute);
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, Int32 currentFrame)
		{
			if (RepeatMode != ExecuteGroupRepeatMode.Interval)
				return;
			
			// The frame the state started on is excluded because OnExecute already ran the group
			// then.
			if (currentFrame <= StartFrame)
				return;
			
			if (FramesInterval <= 0)
				return;
			
			if (RepeatNumber <= 0 && RepeatNumber != -1)
				return;
			
			Int32 frames = currentFrame - StartFrame;
			if ((frames % FramesInterval) != 0)
				return;

			// The count excludes the first run. With FramesInterval 10, RepeatNumber 2 and
			// StartFrame 100, repeats happen at 110 and 120, and at 130 the count of 3 > 2 stops
			// them.
			if (RepeatNumber != -1 && (frames / FramesInterval) > RepeatNumber)
				return;
			
			ExecuteGroup(frame, targetEntityData, GroupToExecute);
		}
		#endregion
	}
}

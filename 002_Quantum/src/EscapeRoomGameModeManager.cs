/*
 * Holds the state of the escape-room game mode: a completion flag, the current race state, the
 * current course ID, a dialogue flag, and several timers and counters stored as FP. The hash folds
 * in every field, with the RaceState enum added as its integer value.
 */
using System.Runtime.InteropServices;
using Quantum.Core;
using Quantum.Collections;
using static Quantum.BitUtils;
using Photon.Analyzer;
using System;
using Photon.Deterministic;
using Quantum.Inspector;
using static Quantum.Collections.QuantumCollectionUtils;
#pragma warning disable 0109

namespace Quantum
{
	[StructLayout(LayoutKind.Explicit)]
	public struct EscapeRoomGameModeManager : Quantum.IComponent

	{
		[FieldOffset(0)]
		public QBoolean CourseCompleted;
		[FieldOffset(16)]
		public Photon.Deterministic.FP CurrentCountdown;
		/// <summary>
		/// QString64 is a string value stored inside the struct, so it sits last, after the 8-byte
		/// FP fields, at the largest offset.
		/// </summary>
		[FieldOffset(56)]
		public Quantum.QString64 CurrentCourseID;
		[FieldOffset(24)]
		public Photon.Deterministic.FP CurrentMatchTimer;
		[FieldOffset(8)]
		public Quantum.RaceState CurrentState;
		[FieldOffset(4)]
		public QBoolean HasDialogue;
		[FieldOffset(32)]
		public Photon.Deterministic.FP InitialDelayFrames;
		[FieldOffset(40)]
		public Photon.Deterministic.FP RemainingTimerFrames;
		[FieldOffset(48)]
		public Photon.Deterministic.FP TotalTimerFrames;

		public override Int32 GetHashCode() {
			unchecked { 
				var hash = 709;
				hash = hash * 31 + CourseCompleted.GetHashCode();
				hash = hash * 31 + CurrentCountdown.GetHashCode();
				hash = hash * 31 + CurrentCourseID.GetHashCode();
				hash = hash * 31 + CurrentMatchTimer.GetHashCode();
				hash = hash * 31 + (Int32) CurrentState;
				hash = hash * 31 + HasDialogue.GetHashCode();
				hash = hash * 31 + InitialDelayFrames.GetHashCode();
				hash = hash * 31 + RemainingTimerFrames.GetHashCode();
				hash = hash * 31 + TotalTimerFrames.GetHashCode();
				return hash;
			}
		}
	}
}
#pragma warning restore 0109

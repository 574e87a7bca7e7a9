/*
 * Holds the state of a boss tongue: its own entity, a target entity, a hooked flag, a last
 * direction, and two frame counters kept as FP. The hash folds in all six fields in declaration
 * order.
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
	public struct FrogmanBossTongue : Quantum.IComponent

	{
		[FieldOffset(8)]
		public Quantum.EntityRef Entity;
		/// <summary>
		/// Frame counts are kept as FP, like the other frame counters in these components, rather
		/// than as integers.
		/// </summary>
		[FieldOffset(24)]
		public Photon.Deterministic.FP FramesWithoutTarget;
		[FieldOffset(0)]
		public QBoolean Hooked;
		[FieldOffset(40)]
		public Photon.Deterministic.FPVector2 LastDirection;
		[FieldOffset(32)]
		public Photon.Deterministic.FP PullFramesCountdown;
		[FieldOffset(16)]
		public Quantum.EntityRef TargetEntity;

		public override Int32 GetHashCode() {
			unchecked { 
				var hash = 733;
				hash = hash * 31 + Entity.GetHashCode();
				hash = hash * 31 + FramesWithoutTarget.GetHashCode();
				hash = hash * 31 + Hooked.GetHashCode();
				hash = hash * 31 + LastDirection.GetHashCode();
				hash = hash * 31 + PullFramesCountdown.GetHashCode();
				hash = hash * 31 + TargetEntity.GetHashCode();
				return hash;
			}
		}
	}
}
#pragma warning restore 0109

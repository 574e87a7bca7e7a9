/*
 * Holds a frame-stepping flag and an FP step amount. The hash folds in both fields with the same
 * seed-and-31 pattern used by the other components.
 */
using System.Runtime.InteropServices;
using Quantum.Core;
using Quantum.Collections;
using static Quantum.BitUtils;
using Photon.Analyzer;
using System;
using Quantum.Inspector;
using Photon.Deterministic;
using static Quantum.Collections.QuantumCollectionUtils;
#pragma warning disable 0109

namespace Quantum
{
	[StructLayout(LayoutKind.Explicit)]
	public struct FrameByFrame : Quantum.IComponent

	{
		[FieldOffset(8)]
		public Photon.Deterministic.FP AdvanceFrameDelta;
		/// <summary>
		/// Placed at offset 0, with the FP field aligned at offset 8.
		/// </summary>
		[FieldOffset(0)]
		public QBoolean AdvancingFrame;

		public override Int32 GetHashCode() {
			unchecked { 
				var hash = 727;
				hash = hash * 31 + AdvanceFrameDelta.GetHashCode();
				hash = hash * 31 + AdvancingFrame.GetHashCode();
				return hash;
			}
		}
	}
}
#pragma warning restore 0109

/*
 * Carries multipliers for the entity it targets. EntityModifierTarget reads ModifierInfo from each
 * listed modifier entity and multiplies the scale and speed factors together.
 */
using System.Runtime.InteropServices;
using Quantum.Core;
using Quantum.Collections;
using static Quantum.BitUtils;
using Photon.Analyzer;
using System;
using Photon.Deterministic;
using static Quantum.Collections.QuantumCollectionUtils;
#pragma warning disable 0109

namespace Quantum
{
	[StructLayout(LayoutKind.Explicit)]
	public struct EntityModifier : Quantum.IComponent

	{
		[FieldOffset(0)]
		public Quantum.EntityRef Entity;
		[FieldOffset(8)]
		public Quantum.EntityModifierInfo ModifierInfo;

		public override Int32 GetHashCode() {
			unchecked { 
				var hash = 683;
				hash = hash * 31 + Entity.GetHashCode();
				hash = hash * 31 + ModifierInfo.GetHashCode();
				return hash;
			}
		}
	}
}
#pragma warning restore 0109

/*
 * Holds an entity's energy together with its cap, and clamps every change.
 */
using System.Runtime.InteropServices;
using Quantum.Core;
using Quantum.Collections;
using static Quantum.BitUtils;
using Photon.Deterministic;
using Photon.Analyzer;
using System;
using Quantum.Inspector;
using static Quantum.Collections.QuantumCollectionUtils;
#pragma warning disable 0109

namespace Quantum
{
	[StructLayout(LayoutKind.Explicit)]
	public struct EnergyBar : Quantum.IComponent

	{
		[FieldOffset(0)]
		[Quantum.Inspector.HideInInspectorAttribute()]
		public Photon.Deterministic.FP CurrentEnergy;
		[FieldOffset(8)]
		[Quantum.Inspector.HideInInspectorAttribute()]
		public Photon.Deterministic.FP MaxEnergy;

		public override Int32 GetHashCode() {
			unchecked { 
				var hash = 677;
				hash = hash * 31 + CurrentEnergy.GetHashCode();
				hash = hash * 31 + MaxEnergy.GetHashCode();
				return hash;
			}
		}
		/// <summary>
		/// A negative amount drains energy. The result is clamped first to MaxEnergy and then to 0.
		/// With 8 of 10, adding 5 gives 10, and adding -12 gives 0. If MaxEnergy is below 0, the
		/// result is 0. The update event fires on every call, even when the value does not change.
		/// </summary>
		public void AddEnergy(Frame frame, EntityRef entity, FP EnergyAmountToChange) 
		{
			CurrentEnergy += EnergyAmountToChange;
			
			if (CurrentEnergy > MaxEnergy) 
			{
				CurrentEnergy = MaxEnergy;
			}
			
			if (CurrentEnergy < 0) 
			{
				CurrentEnergy = 0;
			}

			frame.Events.OnEnergyBarUpdate(entity, CurrentEnergy);
		}
	}
}
#pragma warning restore 0109

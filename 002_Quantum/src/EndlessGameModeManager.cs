/*
 * Holds the state of the endless game mode: distance covered, a dialogue flag, a frame-heap list
 * of platform entities and two counters stored as FP. The list is reached through its pointer, and
 * OnRemoved resets that pointer when the component goes away.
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
	public struct EndlessGameModeManager : Quantum.IComponent
	{
		[FieldOffset(8)]
		public Photon.Deterministic.FP DistanceRunned;
		[FieldOffset(0)]
		public QBoolean HasDialogue;
		[FieldOffset(4)]
		[FramePrinter.PtrQListAttribute(typeof(EntityRef))]
		private Quantum.Ptr PlataformsPtr;
		[FieldOffset(16)]
		[Quantum.Inspector.HideInInspectorAttribute()]
		public Photon.Deterministic.FP RandomPlataformIndex;
		[FieldOffset(24)]
		public Photon.Deterministic.FP SpawnedPlataforms;



		/// <summary>
		/// Each get wraps the current pointer in a new QListPtr. Reading the entries still requires
		/// resolving that handle against a frame.
		/// </summary>
		public QListPtr<Quantum.EntityRef> Plataforms {
			get => new QListPtr<Quantum.EntityRef>(PlataformsPtr);
			set => PlataformsPtr = value.Ptr;
		}

		/// <summary>
		/// PlataformsPtr is hashed as a pointer value, so adding or removing platforms leaves this
		/// hash unchanged.
		/// </summary>
		public override Int32 GetHashCode() {
			unchecked { 
				var hash = 673;
				hash = hash * 31 + DistanceRunned.GetHashCode();
				hash = hash * 31 + HasDialogue.GetHashCode();
				hash = hash * 31 + PlataformsPtr.GetHashCode();
				hash = hash * 31 + RandomPlataformIndex.GetHashCode();
				hash = hash * 31 + SpawnedPlataforms.GetHashCode();
				return hash;
			}
		}
		/// <summary>
		/// Only the handle is reset here. Afterwards the Plataforms property wraps a default
		/// pointer.
		/// </summary>
		public void ClearPointers(Frame f, EntityRef entity) {
			PlataformsPtr = default;
		}
		unsafe public static void OnRemoved(Quantum.Core.FrameBase frame, EntityRef entity, void* ptr) {
			var p = (EndlessGameModeManager*) ptr;
			p->ClearPointers((Frame) frame, entity);
		}

	}
}
#pragma warning restore 0109

/*
 * Defines a component that owns a frame-heap list of GameEntityReference values, reached through a
 * QListPtr wrapper. When the component is removed, OnRemoved resets the list pointer.
 */
using System.Runtime.InteropServices;
using Quantum.Core;
using Quantum.Collections;
using static Quantum.BitUtils;
using Photon.Analyzer;
using System;
using static Quantum.Collections.QuantumCollectionUtils;
#pragma warning disable 0109

namespace Quantum
{
	[StructLayout(LayoutKind.Explicit)]
	public struct EntityReferencesHandler : Quantum.IComponent

	{
		[FieldOffset(0)]
		[FramePrinter.PtrQListAttribute(typeof(GameEntityReference))]
		private Quantum.Ptr EntitiesPtr;

		public QListPtr<Quantum.GameEntityReference> Entities {
			get => new QListPtr<Quantum.GameEntityReference>(EntitiesPtr);
			set => EntitiesPtr = value.Ptr;
		}

		/// <summary>
		/// Only the pointer is hashed, so a change to the entries inside the list does not alter
		/// this hash.
		/// </summary>
		public override Int32 GetHashCode() {
			unchecked { 
				var hash = 701;
				hash = hash * 31 + EntitiesPtr.GetHashCode();
				return hash;
			}
		}
		/// <summary>
		/// Only the handle is reset here. A later read of Entities wraps a default pointer.
		/// </summary>
		public void ClearPointers(Frame f, EntityRef entity) {
			EntitiesPtr = default;
		}
		unsafe public static void OnRemoved(Quantum.Core.FrameBase frame, EntityRef entity, void* ptr) {
			var p = (EntityReferencesHandler*) ptr;
			p->ClearPointers((Frame) frame, entity);
		}

	}
}
#pragma warning restore 0109

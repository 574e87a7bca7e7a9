/*
 * Defines a component that holds one frame-heap pointer to a list of entity references, with an
 * explicit memory layout. The list is reached through a QListPtr wrapper around that pointer. When
 * the component is removed, OnRemoved casts the raw component memory back to this struct and
 * resets the pointer.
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
	public struct DestroyEntitiesManager : Quantum.IComponent

	{
		[FieldOffset(0)]
		[FramePrinter.PtrQListAttribute(typeof(EntityRef))]
		private Quantum.Ptr EntitiesToDestroyPtr;

		public QListPtr<Quantum.EntityRef> EntitiesToDestroy {
			get => new QListPtr<Quantum.EntityRef>(EntitiesToDestroyPtr);
			set => EntitiesToDestroyPtr = value.Ptr;
		}

		/// <summary>
		/// Starts from a fixed seed and folds each field in by multiplying by 31. The unchecked
		/// block lets overflow wrap instead of throwing. The pointer value itself is hashed, not
		/// the list contents.
		/// </summary>
		public override Int32 GetHashCode() {
			unchecked { 
				var hash = 653;
				hash = hash * 31 + EntitiesToDestroyPtr.GetHashCode();
				return hash;
			}
		}
		/// <summary>
		/// Only the stored handle is reset to default, so the component no longer refers to the
		/// list.
		/// </summary>
		public void ClearPointers(Frame f, EntityRef entity) {
			EntitiesToDestroyPtr = default;
		}
		unsafe public static void OnRemoved(Quantum.Core.FrameBase frame, EntityRef entity, void* ptr) {
			var p = (DestroyEntitiesManager*) ptr;
			p->ClearPointers((Frame) frame, entity);
		}

	}
}
#pragma warning restore 0109

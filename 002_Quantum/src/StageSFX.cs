/*
 * Sound component that keeps a list of sound entries and raises one PlaySFX event per entry at the
 * entity's position. OnInit triggers this once when PlayOnStart is set, and PlaySFX can also be
 * called directly. The list lives in frame memory, so it is reached through a raw pointer resolved
 * from the frame, and that pointer is reset when the component is removed.
 */
namespace Quantum {
  using Core;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using System.Runtime.InteropServices;
  using Quantum.Inspector;
	public unsafe partial struct StageSFX : IComponent {
		[FieldOffset(0)]
		public QBoolean PlayOnStart;
		[FieldOffset(4)]
		public QBoolean UpdateSoundPosition;
		[FieldOffset(8)]
		[FramePrinter.PtrQListAttribute(typeof(SFXToExecute))]
		private Ptr EventIDListPtr;
		[FieldOffset(12)]
		public StageExecutionMode ExecutionMode;
		/// <summary>
		/// Only resets the handle to default; no list memory is released here.
		/// </summary>
		public void ClearPointers(Frame f, EntityRef entity) {
			EventIDListPtr = default;
		}
		public static void OnRemoved(Core.FrameBase frame, EntityRef entity, void* ptr) {
			var p = (StageSFX*)ptr;
			p->ClearPointers((Frame)frame, entity);
		}
		/// <summary>
		/// Wraps the stored Ptr as a typed QListPtr; code resolves it with frame.ResolveList before
		/// reading.
		/// </summary>
		public Quantum.Collections.QListPtr<SFXToExecute> EventIDList  {
			get => new Quantum.Collections.QListPtr<SFXToExecute>(EventIDListPtr);
			set => EventIDListPtr = value.Ptr;
		}
		public override int GetHashCode() {
			unchecked {
				var hash = 1051;
				hash = hash * 31 + EventIDListPtr.GetHashCode();
				hash = hash * 31 + (int)ExecutionMode;
				hash = hash * 31 + PlayOnStart.GetHashCode();
				hash = hash * 31 + UpdateSoundPosition.GetHashCode();
				return hash;
			}
		}
	}
	#pragma warning restore 1591
}
namespace Quantum {
  using Core;
  using Photon.Deterministic;
  using Physics2D;
  using Physics3D;
  using Collections;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  #pragma warning disable 3021
  [StructLayout(LayoutKind.Explicit)]
    unsafe public partial struct StageSFX {
    public void PlaySFX(Frame frame, EntityRef entityRef)
    {
	    // An entity without a Transform2D plays nothing, because each event needs a position.
	    if (EntityUtils.TryGetTransform(frame, entityRef, out Transform2D* transform) == false)
	    {
			return;
		}

        var eventList = frame.ResolveList(EventIDList);

	    if (eventList.Count == 0)
	    {
		    return;
	    }

		for (int i = 0; i < eventList.Count; i++)
        {
			// Entries fire in list order, each with its own event ID and delay.
			// UpdateSoundPosition and the entity are passed along with each event.
			frame.Events.PlaySFX(eventList[i].EventID, transform->Position, eventList[i].Delay, UpdateSoundPosition, entityRef);
        }
    }

    /// <summary>
    /// Nothing is played at init unless PlayOnStart is true.
    /// </summary>
    public void OnInit(Frame frame, EntityRef entity) {
      if (PlayOnStart)
      {
        PlaySFX(frame, entity);
      }
	}
  }
    #pragma warning restore 1591
}

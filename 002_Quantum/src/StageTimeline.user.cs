/*
 * Advances a stage frame counter each update and periodically raises a SyncTimeline event carrying
 * it; TryFind locates the timeline component in a frame.
 */
namespace Quantum {
  using Core;
  using Photon.Deterministic;
  using Physics2D;
  using Physics3D;
  using Collections;
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  #pragma warning disable 3021
  [StructLayout(LayoutKind.Explicit)]
    unsafe public partial struct StageTimeline {
    public void Update(Frame frame, EntityRef entity)
    {
	    // While systems are disabled the counter does not advance.
	    if (Utils.SystemsEnabled(frame) == false)
	    {
		    return;
	    }

        StageFrameTime = FrameCountUtils.UpdateFrameCounter(frame, StageFrameTime);

        // For example, a rounded time of 120 with an interval of 60 raises the event.
        if (FrameCountUtils.RoundFrame(StageFrameTime) % FrameCheckInterval == 0)
        {
            frame.Events.SyncTimeline(StageFrameTime);
        }
    }

    public static Boolean TryFind(Frame frame, out StageTimeline* stageTimeline)
    {
        // Returns the first StageTimeline the filter yields; any further ones are ignored.
        var stageTimelineSet = frame.Filter<StageTimeline>();

        if (stageTimelineSet.NextUnsafe(out _, out stageTimeline))
        {
            return true;
        }

        return false;
    }
  }
    #pragma warning restore 1591
}

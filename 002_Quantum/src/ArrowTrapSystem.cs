/*
 * Moves arrow-trap entities through a two-state cycle. State 0 waits WaitTime and then switches to
 * 1; state 1 lasts HitTime and then returns to 0. Each tick the transform eases back toward its
 * rest position in state 0, or toward a point MoveAmount along its up axis in state 1. OnInit
 * records each trap's rest position and, for randomized traps, seeds the timer; OnReset reruns it
 * every round.
 */
using Photon.Deterministic;

namespace Quantum
{
  public unsafe class ArrowTrapSystem : SystemMainThreadFilter<ArrowTraps>, IRoundReset
  {
    public void OnReset(Frame f) {
      OnInit(f);
    }

    public override void OnInit(Frame f)
    {
      foreach (var (entity, arrow) in f.Unsafe.GetComponentBlockIterator<ArrowTrap>())
      {
        if (f.Unsafe.TryGetPointer<ArrowTrap>(entity, out var trap) && f.Unsafe.TryGetPointer<Transform3D>(entity, out var transform))
        {
          trap->OriginalPosition = transform->Position;

          if (trap->Randomize)
          {
            // Randomized traps start partway into the wait, so they fall out of step. For example,
            // WaitTime 2 and RandomizeRange 0.5 give a start timer between 0 and 1, so the first
            // wait lasts 1 to 2 seconds.
            trap->Timer = FPMath.Lerp(FP._0, trap->WaitTime * trap->RandomizeRange, f.RNG->Next());
          }
        }
      }
    }

    public override void Update(Frame f, ref ArrowTraps filter)
    {
      filter.at->Timer += f.DeltaTime;
      if (filter.at->State == 0 && filter.at->Timer >= filter.at->WaitTime)
      {
        filter.at->State = 1;
        filter.at->Timer = FP._0;
      }

      if (filter.at->State == 1 && filter.at->Timer >= filter.at->HitTime)
      {
        filter.at->State = 0;
        filter.at->Timer = FP._0;

        if (filter.at->Randomize)
        {
          // The same random head start is applied after every hit, so each later wait is shortened
          // as well.
          filter.at->Timer = FPMath.Lerp(FP._0, filter.at->WaitTime * filter.at->RandomizeRange, f.RNG->Next());
        }
      }


      if (filter.at->State == 0)
      {
        // Retracting uses half the extension speed. The lerp factor scales with DeltaTime, which
        // gives a per-frame ease rather than a fixed duration.
        filter.t->Position = FPVector3.Lerp(filter.t->Position, filter.at->OriginalPosition, f.DeltaTime * filter.at->Speed * FP._0_50);
      }
      if (filter.at->State == 1)
      {
        filter.t->Position = FPVector3.Lerp(filter.t ->Position, filter.at->OriginalPosition + filter.t->Up * filter.at->MoveAmount, f.DeltaTime * filter.at->Speed);
      }
    }
  }
}

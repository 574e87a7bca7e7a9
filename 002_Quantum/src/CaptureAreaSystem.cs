/*
 * Runs a capture-point tug of war between team 0 (A) and team 1 (B). OnTrigger3D counts each
 * team's player contacts with an area. Update turns the contact difference into progress at 0.5
 * per extra player per second, then zeroes the counts, so contacts must be reported again for the
 * next tick. A team's progress toward captureTime first has to drain the other team's partial
 * progress. A completed capture adds 1 to that team's score, and draining an owned area below 0
 * makes it neutral again and takes the point away.
 */
using Photon.Deterministic;

namespace Quantum
{
  public unsafe class CaptureAreaSystem : SystemMainThreadFilter<CaptureAreas>, IRoundReset, ISignalOnTrigger3D
  {
    /// <summary>
    /// Progress needed to capture. Example: two team A players against none give speed 1, so a
    /// capture takes 4 seconds.
    /// </summary>
    private static int captureTime = 4;

    public void OnReset(Frame f) {
      OnInit(f);
    }

    public override void OnInit(Frame f)
    {
      foreach (var (entity, block) in f.Unsafe.GetComponentBlockIterator<CaptureArea>())
      {
        if(f.Unsafe.TryGetPointer<CaptureArea>(entity, out var area))
        {
          // -1 means no owner and no team building progress.
          area->CurrentTeamID = -1;
          area->ProgressTeamID = -1;
          area->Progress = FP._0;
        }
      }
    }

    public override void Update(Frame f, ref CaptureAreas filter)
    {
      FP capturePower = FP._0_50;

      // Equal contact counts, including none, leave progress unchanged for this tick.
      if (filter.area->TeamAContacts > filter.area->TeamBContacts)
      {
        FP speed = (filter.area->TeamAContacts - filter.area->TeamBContacts) * capturePower;

        if (filter.area->CurrentTeamID < 0)
        {
          // On a neutral area, A builds progress if nobody has started or A already leads.
          // Reaching captureTime makes A the owner and clamps progress.
          if (filter.area->ProgressTeamID < 0 || filter.area->ProgressTeamID == 0)
          {
            filter.area->Progress += f.DeltaTime * speed;
            filter.area->ProgressTeamID = 0;
            if (filter.area->Progress >= captureTime)
            {
              filter.area->CurrentTeamID = 0;
              filter.area->Progress = captureTime;
              f.Global->TeamAScore++;
            }
          }
          else if (filter.area->ProgressTeamID == 1)
          {
            // A first drains B's partial progress. Only once it reaches 0 does ProgressTeamID
            // switch to A, and A's accumulation starts on the next tick.
            filter.area->Progress -= f.DeltaTime * speed;
            if (filter.area->Progress <= 0)
            {
              filter.area->ProgressTeamID = 0;
            }
          }
        }
        else if (filter.area->CurrentTeamID == 0)
        {
          // The owner standing in its own area refills progress up to captureTime.
          filter.area->Progress += f.DeltaTime * speed;
          if (filter.area->Progress >= captureTime)
          {
            filter.area->Progress = captureTime;
          }
        }
        else if (filter.area->CurrentTeamID == 1)
        {
          // B's owned area is drained by A. Once progress is below 0, the area becomes neutral and
          // B loses its point.
          filter.area->Progress -= f.DeltaTime * speed;
          if (filter.area->Progress < 0)
          {
            filter.area->Progress = 0;
            filter.area->CurrentTeamID = -1;
            f.Global->TeamBScore--;
          }
        }
      }
      else if (filter.area->TeamBContacts > filter.area->TeamAContacts)
      {
        // Mirror of the team A branch, with the team IDs and scores swapped.
        FP speed = (filter.area->TeamBContacts - filter.area->TeamAContacts) * capturePower;
        if (filter.area->CurrentTeamID < 0)
        {
          if (filter.area->ProgressTeamID < 0 || filter.area->ProgressTeamID == 1)
          {
            filter.area->Progress += f.DeltaTime * speed;
            filter.area->ProgressTeamID = 1;
            if (filter.area->Progress >= captureTime)
            {
              filter.area->CurrentTeamID = 1;
              filter.area->Progress = captureTime;
              f.Global->TeamBScore++;
            }
          }
          else if (filter.area->ProgressTeamID == 0)
          {
            filter.area->Progress -= f.DeltaTime * speed;
            if (filter.area->Progress <= 0)
            {
              filter.area->ProgressTeamID = 1;
            }
          }
        }
        else if (filter.area->CurrentTeamID == 1)
        {
          filter.area->Progress += f.DeltaTime * speed;
          if (filter.area->Progress >= captureTime)
          {
            filter.area->Progress = captureTime;
          }
        }
        else if (filter.area->CurrentTeamID == 0)
        {
          filter.area->Progress -= f.DeltaTime * speed;
          if (filter.area->Progress < 0)
          {
            filter.area->Progress = 0;
            filter.area->CurrentTeamID = -1;
            f.Global->TeamAScore--;
          }
        }
      }

      // Zeroed so the next tick's trigger signals count contacts from scratch.
      filter.area->TeamAContacts = 0;
      filter.area->TeamBContacts = 0;
    }

    public void OnTrigger3D(Frame frame, TriggerInfo3D info)
    {
      // Counts only a player entity touching a capture-area entity. TeamIDs other than 0 and 1 add
      // nothing.
      if (frame.Unsafe.TryGetPointer<FallGirl>(info.Entity, out var fg) && frame.Unsafe.TryGetPointer<CaptureArea>(info.Other, out var area))
      {
        if (fg->TeamID == 0)
        {
          area->TeamAContacts++;
        }
        else if (fg->TeamID == 1)
        {
          area->TeamBContacts++;
        }
      }
    }
  }
}

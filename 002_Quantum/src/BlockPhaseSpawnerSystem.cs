/*
 * Spawns waves of moving blocks from each spawner while the game has started and not yet ended.
 * When a spawner's timer runs out, it picks a random BlockPhaseDef from the easy, medium or hard
 * list, depending on how many phases it has already spawned. The next delay is the time the wave
 * needs to travel its own depth at the global BlockSpeed, plus a gap. It then instantiates every
 * non-empty cell of the def's grid. Medium and hard phases raise BlockSpeed; OnInit resets it to
 * 2.5 and sets MovingBlockCount.
 */
using System.Collections.Generic;
using Photon.Deterministic;

namespace Quantum
{
  public unsafe class BlockPhaseSpawnerSystem : SystemMainThreadFilter<BlockPhaseSpawners>, IRoundReset
  {
    public void OnReset(Frame f) {
      OnInit(f);
    }

    public override void OnInit(Frame f)
    {
      f.Global->MovingBlockCount = 0;
      f.Global->BlockSpeed = FP._2 + FP._0_50;
      foreach (var (entity, block) in f.Unsafe.GetComponentBlockIterator<BlockPhaseSpawner>())
      {
        if (f.Unsafe.TryGetPointer<BlockPhaseSpawner>(entity, out var spawner))
        {
          // The value is a flag set to 1 when at least one spawner exists, not a count of
          // spawners.
          f.Global->MovingBlockCount = 1;
        }
      }
    }

    public override void Update(Frame f, ref BlockPhaseSpawners filter)
    {
      if (!f.Global->GameStart) return;
      if (f.Global->GameEnd == true) return;
      filter.bp->Timer -= f.DeltaTime;
      if (filter.bp->Timer <= 0)
      {
        BlockPhaseDef defblock = null;
        // Phases 0–5 are easy, 6–13 medium, and 14 onward hard. The gap between waves shrinks from
        // 4 to 3 to 2.5 seconds.
        if (filter.bp->PhaseCount < 6)
        {
          // Scales the 0..1 roll to an index. The clamp keeps it at or below EasyCount-1 if the
          // product reaches EasyCount.
          int randindex = FPMath.Clamp((int) (f.RNG->Next() * filter.bp->EasyCount), 0, filter.bp->EasyCount - 1);
          defblock = f.FindAsset<BlockPhaseDef>(filter.bp->BlockPhasesEasy[randindex]);
          // Example: Depth 4, blockSize 2 and speed 2.5 give a travel time of 3.2 s, so the next
          // easy wave comes 7.2 s later.
          FP ttime = (defblock.Depth * defblock.blockSize) / f.Global->BlockSpeed;
          filter.bp->Timer = 4 + ttime;
        }
        else if (filter.bp->PhaseCount < 14)
        {
          int randindex = FPMath.Clamp((int) (f.RNG->Next() * filter.bp->MediumCount), 0, filter.bp->MediumCount - 1);
          defblock = f.FindAsset<BlockPhaseDef>(filter.bp->BlockPhasesMedium[randindex]);
          FP ttime = (defblock.Depth * defblock.blockSize) / f.Global->BlockSpeed;
          filter.bp->Timer = 3 + ttime;
          // Speed is raised after the delay is computed. The increase therefore affects the next
          // wave's travel time and delay, not this one.
          f.Global->BlockSpeed += FP._0_10;
        }
        else
        {
          int randindex = FPMath.Clamp((int) (f.RNG->Next() * filter.bp->HardCount), 0, filter.bp->HardCount - 1);
          defblock = f.FindAsset<BlockPhaseDef>(filter.bp->BlockPhasesHard[randindex]);
          FP ttime = (defblock.Depth * defblock.blockSize) / f.Global->BlockSpeed;
          filter.bp->Timer = 2 + FP._0_50 + ttime;
          f.Global->BlockSpeed += FP._0_10;
        }

        var blockSize = defblock.blockSize;
        var halfblock = blockSize * FP._0_50;
        int removableCount = defblock.RemovableCount;
        List<int> removableCandidates = new List<int>();

        // Indices are drawn with replacement, so duplicates can leave fewer breakable blocks than
        // RemovableCount.
        for (int i = 0; i < removableCount; i++)
        {
          // These indices refer to the order in which non-spike moving blocks are created (see
          // movingBlockCounter), not to grid cells.
          int randIdx = FPMath.Clamp((int) (f.RNG->Next() * defblock.BlockCount), 0, defblock.BlockCount - 1);
          removableCandidates.Add(randIdx);
        }

        // One colour from 0 to 4 is shared by the whole wave.
        int color = FPMath.Clamp((int) (f.RNG->Next() * 5), 0, 5 - 1);
        var movingBlockCounter = 0;
        // Flips with a 50% chance, but only when the def allows it.
        var canFlip = defblock.CanFlip && FPMath.Clamp((int) (f.RNG->Next() * 2), 0, 2 - 1) == 1;

        for (int x = 0; x < defblock.Width; x++)
        {
          for (int z = 0; z < defblock.Depth; z++)
          {
            for (int y = 0; y < defblock.Height; y++)
            {
              // Reads the flat array with the same layout as BlockPhaseDef. Empty cells have GUIDs
              // that resolve to no prototype and are skipped.
              var guid = defblock.Data[y * defblock.Width * defblock.Depth + z * defblock.Width + x];
              var p = f.FindAsset<EntityPrototype>(guid);
              if (p != null)
              {
                EntityRef blockEntity = f.Create(p);
                if (f.Unsafe.TryGetPointer<Transform3D>(blockEntity, out var blockTr))
                {
                  if (canFlip)
                  {
                    // Mirrors the columns. With Width 5 (Width/2 = 2), column 0 goes to
                    // (4-0-2)*size+half = 2.5 blocks, the slot column 4 takes unflipped.
                    blockTr->Position = filter.t->Position + new FPVector3(
                       ((defblock.Width - 1) - x - (defblock.Width / 2)) * blockSize + halfblock,
                       y * blockSize + halfblock + 10,
                       z * blockSize + halfblock
                     );
                  }
                  else
                  {
                    // Columns are centred on the spawner using integer Width/2, so with Width 5,
                    // column 0 sits at -1.5 blocks. Every block is also lifted 10 units above its
                    // stacked height.
                    blockTr->Position = filter.t->Position + new FPVector3(
                       (x - (defblock.Width / 2)) * blockSize + halfblock,
                       y * blockSize + halfblock + 10,
                       z * blockSize + halfblock
                     );
                  }

                  blockTr->Rotation = filter.t->Rotation;

                  if (f.Unsafe.TryGetPointer<MovingBlock>(blockEntity, out var block))
                  {
                    // OffsetY keeps the stacked height without the 10-unit lift.
                    block->OffsetY = y * blockSize + halfblock;
                    block->ColorID = color;

                    if (!block->IsSpike)
                    {
                      // Only non-spike moving blocks advance the counter, walked in x, then z,
                      // then y order. Spikes can never become breakable.
                      if (removableCandidates.Contains(movingBlockCounter))
                      {
                        block->CanBreak = new QBoolean(true);
                      }

                      movingBlockCounter++;
                    }
                  }
                }
              }
            }
          }
        }

        filter.bp->PhaseCount++;
      }
    }
  }
}

/*
 * Tracks hexagon tiles that break after being stepped on: SetHexagon starts a 1.1-second timer
 * keyed by static collider index the first time a tile is stepped on after game start, and Update
 * counts timers down, disabling the collider and raising HexagonDestroy when one drops below zero.
 */
using Photon.Deterministic;
using Quantum.Collections;
using System.Collections.Generic;

namespace Quantum
{
  public unsafe class HexagonSystem : SystemMainThread, IRoundReset
  {
    public void OnReset(Frame f)
    {
      f.ResolveDictionary(f.Global->HexagonTimers).Clear();
    }
    public override void OnInit(Frame f)
    {
      f.Global->HexagonTimers = f.AllocateDictionary<int, FP>(8);
    }

    /// <summary>
    /// Scratch list reused every frame; expired keys are removed after the loop so the dictionary
    /// does not shrink while it is being enumerated.
    /// </summary>
    List<int> removeList = new List<int>(5);

    public override void Update(Frame f)
    {
      if (f.Global->GameStart == false) return;

      var hexTimers = f.ResolveDictionary(f.Global->HexagonTimers);

      removeList.Clear();

      foreach (var pair in hexTimers)
      {
        int key = pair.Key;
        FP newDuration = pair.Value - f.DeltaTime;
        hexTimers[key] = newDuration;

        if(newDuration < 0)
        {
          f.Physics3D.SceneMesh.DisableStaticCollider(f, key);
          f.Events.HexagonDestroy(key);
          removeList.Add(key);
        }
      }

      for (int i = 0; i < removeList.Count; i++)
        hexTimers.Remove(removeList[i]);
    }

    public static bool SetHexagon(Frame f, int index)
    {
      if (f.Global->GameStart == false) return false;

      var hexTimers = f.ResolveDictionary(f.Global->HexagonTimers);

      if (!hexTimers.ContainsKey(index))
      {
        f.Events.HexagonStep(index);
        hexTimers.Add(index, 1 + FP._0_10);
        return true;
      }
      else return false;
    }
  }
}

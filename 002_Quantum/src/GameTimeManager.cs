/*
 * Keeps one game-speed record on the frame and turns it into the scaled time step that simulation
 * code reads. TryFind looks the component up. If no entity has one, it attaches a default one
 * (speed 1, not paused) to the global managers entity and searches again. Speed modifiers live in
 * a frame-owned list. Adding or removing one recomputes GameSpeed from the whole list and raises
 * an event carrying a separate engine time scale. The frame-by-frame helpers tie a marker entity
 * and a global flag to one configured modifier, so Stop and Advance find something only after
 * Start has run.
 */
using System;
using Photon.Deterministic;
using Quantum.Collections;
using System.Runtime.InteropServices;

#pragma warning disable CS1591
namespace Quantum {
  /// <summary>
  /// Explicit offsets fix the component's byte layout in frame memory: the flag at 0, the list
  /// handle at 4, and the 8-byte fixed-point speed at 8.
  /// </summary>
  [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public struct GameTimeManager : IComponent {
    /// <summary>
    /// Product of the Multiplier of every modifier flagged AlterSimulation. It is rebuilt from 1
    /// whenever the list changes, and DeltaTime multiplies the frame step by it.
    /// </summary>
    [FieldOffset(8)]
    public FP GameSpeed;
    [FieldOffset(0)]
    public QBoolean Paused;
    [FieldOffset(4)]
    [FramePrinter.PtrQListAttribute(typeof(RuntimeGameSpeedModifier))]
    private Ptr SpeedModifiersPtr;
    public Quantum.Collections.QListPtr<RuntimeGameSpeedModifier> SpeedModifiers { get => new Quantum.Collections.QListPtr<RuntimeGameSpeedModifier>(SpeedModifiersPtr); set => SpeedModifiersPtr = value.Ptr; }
    /// <summary>
    /// Folds each field into seed 751 with factor 31; unchecked lets the products wrap instead of
    /// throwing. The list adds its handle to the hash, not its contents.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 751;
        hash = hash * 31 + GameSpeed.GetHashCode();
        hash = hash * 31 + Paused.GetHashCode();
        hash = hash * 31 + SpeedModifiersPtr.GetHashCode();
        return hash;
      }
    }
    public void ClearPointers(Quantum.Frame f, EntityRef entity) {
      SpeedModifiersPtr = default;
    }
    /// <summary>
    /// Removal callback: reinterprets the untyped pointer as this component and resets its list
    /// handle.
    /// </summary>
    public unsafe static void OnRemoved(Quantum.Core.FrameBase frame, EntityRef entity, void* ptr) {
      GameTimeManager* p = (GameTimeManager*)ptr;
      p->ClearPointers((Frame)frame, entity);
    }
    /// <summary>
    /// Returns the filter's first match. On a miss it sets a default component on the managers
    /// entity and calls itself, so the second lookup finds that component.
    /// </summary>
    public static unsafe Boolean TryFind(Quantum.Frame frame, out GameTimeManager* gameTimeManager) {
      var filter = frame.Filter<GameTimeManager>();
      EntityRef entityRef;
      if (filter.NextUnsafe(out entityRef, out gameTimeManager))
      {
        return true;
      }
      else
      {
        GameTimeManager newGameTimeManager = new GameTimeManager();
        // Speed 1 makes DeltaTime equal the raw step until a modifier changes it.
        newGameTimeManager.GameSpeed = 1;
        newGameTimeManager.Paused = false;
        frame.Set((*frame.Global).ManagersEntity, newGameTimeManager);
        return TryFind(frame, out gameTimeManager);
      }
    }
    public static unsafe FP DeltaTime(Quantum.Frame frame) {
      GameTimeManager* gameTimeManager;
      if (TryFind(frame, out gameTimeManager))
      {
        // A paused frame and a frame whose loading has not finished both yield a zero step, so
        // time-driven logic stands still in either case.
        if (gameTimeManager->Paused || !((*frame.Global).LoadingFinished)) {
          return default;
        }
        // Example: a step of 1/60 with GameSpeed 0.5 gives 1/120.
        return frame.DeltaTime * gameTimeManager->GameSpeed;
      }
      return default;
    }
    /// <summary>
    /// Raw frame step, unaffected by pause, loading or modifiers.
    /// </summary>
    public static FP UnscaledDeltaTime(Quantum.Frame frame) {
      return frame.DeltaTime;
    }
    public static unsafe void AddSpeedModifier(Quantum.Frame frame, GameSpeedModifier speedModifier) {
      GameTimeManager* gameTimeManager;
      if (TryFind(frame, out gameTimeManager))
      {
        QList<RuntimeGameSpeedModifier> speedModifiers;
        if (frame.TryResolveList(gameTimeManager->SpeedModifiers, out speedModifiers))
        {
          // IDs stay unique in the list. A modifier already present makes the method return at
          // once, without recomputing the speed.
          for (int i = 0; i < speedModifiers.Count; i++)
          {
            if (speedModifiers[i].ID == speedModifier.ID)
            {
              return;
            }
          }
          speedModifiers.Add(speedModifier.AsRuntimeModifier());
        }
        // Also runs when the list could not be resolved, which resets GameSpeed to 1.
        gameTimeManager->CalculateGameSpeed(frame);
      }
    }
    public static unsafe void RemoveSpeedModifier(Quantum.Frame frame, int speedModifierID) {
      GameTimeManager* gameTimeManager;
      if (TryFind(frame, out gameTimeManager))
      {
        QList<RuntimeGameSpeedModifier> speedModifiers;
        if (frame.TryResolveList(gameTimeManager->SpeedModifiers, out speedModifiers))
        {
          for (int i = 0; i < speedModifiers.Count; i++)
          {
            // Removes only the first entry with that ID. An unknown ID leaves the list as it is,
            // but the speed is still recomputed.
            if (speedModifiers[i].ID == speedModifierID)
            {
              speedModifiers.RemoveAt(i);
              break;
            }
          }
        }
        gameTimeManager->CalculateGameSpeed(frame);
      }
    }
    /// <summary>
    /// Rebuilds both scales from 1 over the whole list; each modifier can count toward the
    /// simulation, the engine or both. Example: entries (2, simulation only) and (0.5, both) give
    /// GameSpeed 2 × 0.5 = 1 and an engine scale of 0.5.
    /// </summary>
    private unsafe void CalculateGameSpeed(Quantum.Frame frame) {
      GameSpeed = 1;
      FP updateTimeScale = 1;
      QList<RuntimeGameSpeedModifier> speedModifiers;
      if (frame.TryResolveList(SpeedModifiers, out speedModifiers))
      {
        for (int i = 0; i < speedModifiers.Count; i++)
        {
          RuntimeGameSpeedModifier* speedModifier = speedModifiers.GetPointer(i);
          if (speedModifier->AlterSimulation)
          {
            GameSpeed *= speedModifier->Multiplier;
          }
          if (speedModifier->AlterEngine)
          {
            updateTimeScale *= speedModifier->Multiplier;
          }
        }
      }
      // The engine scale is not stored on the component. It leaves only through this event, which
      // fires on every recomputation.
      frame.Events.OnUpdateTimeScale(updateTimeScale);
    }
    /// <summary>
    /// Creates the marker entity that Stop and Advance search for, sets the global flag, then
    /// applies the configured frame-by-frame modifier.
    /// </summary>
    public static unsafe void StartFrameByFrame(Quantum.Frame frame) {
      EntityRef entityRef = frame.Create();
      FrameByFrame frameByFrameData = new FrameByFrame();
      frame.Set(entityRef, frameByFrameData);
      (*frame.Global).FrameByFrameActive = true;
      AddSpeedModifier(frame, frame.SimulationConfig.GetGameSpeedModifiersData(frame).FrameByFrameModifier);
    }
    public static unsafe void StopFrameByFrame(Quantum.Frame frame) {
      var filter = frame.Filter<FrameByFrame>();
      EntityRef entityRef; FrameByFrame* frameByFrameData;
      // With no marker entity this does nothing: no modifier is removed and the flag stays as it
      // is.
      if (filter.NextUnsafe(out entityRef, out frameByFrameData))
      {
        RemoveSpeedModifier(frame, frame.SimulationConfig.GetGameSpeedModifiersData(frame).FrameByFrameModifier.ID.Hash);
        (*frame.Global).FrameByFrameActive = false;
        frame.Destroy(entityRef);
      }
    }
    /// <summary>
    /// Flags the marker as advancing and lifts the frame-by-frame modifier. The marker entity is
    /// kept, and the modifier is not re-added here.
    /// </summary>
    public static unsafe void AdvanceFrameByFrame(Quantum.Frame frame) {
      var filter = frame.Filter<FrameByFrame>();
      EntityRef entityRef; FrameByFrame* frameByFrameData;
      if (filter.NextUnsafe(out entityRef, out frameByFrameData))
      {
        (*frameByFrameData).AdvancingFrame = true;
        RemoveSpeedModifier(frame, frame.SimulationConfig.GetGameSpeedModifiersData(frame).FrameByFrameModifier.ID.Hash);
        (*frameByFrameData).AdvanceFrameDelta = FP._0;
      }
    }
  }
}
#pragma warning restore CS1591

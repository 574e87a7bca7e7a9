/*
 * Component with tutorial race flags and the highest lap reached, packed as an Int32 at offset 0
 * and four QBooleans at offsets 4 through 16. The hash folds the fields in alphabetical order from
 * seed 941, so reordering those lines changes the result.
 */
using Photon.Deterministic;
using System;
using System.Runtime.InteropServices;

namespace Quantum {
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct RaceTutorialGameModeManager : IComponent {
    [FieldOffset(4)]
    public QBoolean DisplayedSuddenDeathPrompt;
    [FieldOffset(0)]
    public Int32 HighestLap;
    [FieldOffset(8)]
    public QBoolean IsInitialSection;
    [FieldOffset(12)]
    public QBoolean IsSuddenDeathPromptVisible;
    [FieldOffset(16)]
    public QBoolean StartedFirstLap;
    
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 941;
        hash = hash * 31 + DisplayedSuddenDeathPrompt.GetHashCode();
        hash = hash * 31 + HighestLap.GetHashCode();
        hash = hash * 31 + IsInitialSection.GetHashCode();
        hash = hash * 31 + IsSuddenDeathPromptVisible.GetHashCode();
        hash = hash * 31 + StartedFirstLap.GetHashCode();
        return hash;
      }
    }
  }
}

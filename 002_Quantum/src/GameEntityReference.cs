/*
 * Links an EntityRef to a QString64 output variable ID, and serializes and hashes the pair as a
 * single value.
 */
using Photon.Deterministic;

namespace Quantum {
  using System.Runtime.InteropServices;
  using Quantum.Collections;
  using Quantum.Inspector;
  using Photon.Analyzer;
  using Quantum.Core;
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct GameEntityReference {
    [FieldOffset(0)]
    public EntityRef Entity;
    [FieldOffset(8)]
    public QString64 OutputVariableID;

    /// <summary>
    /// Writes the struct's full byte image, so moving a field offset changes the serialized form.
    /// </summary>
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      serializer.Stream.SerializeBuffer((byte*)ptr, sizeof(GameEntityReference));
    }
    /// <summary>
    /// Combines Entity, then OutputVariableID, from seed 311.
    /// </summary>
    public override int GetHashCode() {
      var hash = 311;
      hash = hash * 31 + Entity.GetHashCode();
      hash = hash * 31 + OutputVariableID.GetHashCode();
      return hash;
    }
  }
}

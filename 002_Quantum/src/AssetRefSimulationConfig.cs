namespace Quantum {
  using System;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  using Quantum;

  /// <summary>
  /// Asset reference.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public struct AssetRefSimulationConfig : IEquatable<AssetRefSimulationConfig> {
    /// <summary>
    /// The size of the data structure in bytes.
    /// </summary>
    public const int SIZE = 8;
    /// <summary>
    /// The GUID of the referenced asset.
    /// </summary>
    [FieldOffset(0)]
    public AssetGuid Id;
    /// <summary>
    /// Converts the asset reference to a string.
    /// </summary>
    /// <returns>The GUID of the referenced asset.</returns>
    public override String ToString() {
      // The string form comes from AssetRef.ToString applied to the GUID alone.
      return AssetRef.ToString(Id);
    }
    /// <summary>
    /// Test for equality.
    /// </summary>
    /// <param name="other">The other asset reference.</param>
    /// <returns>True if equal.</returns>
    public Boolean Equals(AssetRefSimulationConfig other) {
      // Equality uses only Id, so two references with the same GUID are equal. GetHashCode matches
      // this rule.
      return Id.Equals(other.Id);
    }
    /// <summary>
    /// Test for equality.
    /// </summary>
    /// <param name="obj">The other asset reference.</param>
    /// <returns>True if equal.</returns>
    public override Boolean Equals(Object obj) {
      // Any object that is not an AssetRefSimulationConfig, including null, compares as not equal.
      if (obj is AssetRefSimulationConfig) {
        var casted = (AssetRefSimulationConfig)obj;
        return Equals(casted);
      }
      return false;
    }
    /// <summary>
    /// Returns a hashcode of the asset reference.
    /// </summary>
    /// <returns>The hashcode.</returns>
    public override Int32 GetHashCode() {
      // The hash comes from Id alone, which keeps it consistent with Equals.
      return Id.GetHashCode();
    }
  }
}

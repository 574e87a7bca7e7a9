/*
 * Declares typed eight-byte references to entity prototype and entity view assets, plus the two
 * asset classes they point at. Each reference wraps only an AssetGuid, and equality and hashing
 * compare that guid alone.
 */
#pragma warning disable 1591

namespace Quantum {
  using System;
  using System.Runtime.InteropServices;

  [Serializable, StructLayout(LayoutKind.Explicit)]
  public struct AssetRefEntityPrototype : IEquatable<AssetRefEntityPrototype> {
    [FieldOffset(0)]
    public AssetGuid Id;

    public const int SIZE = 8;

    public override String ToString() => AssetRef.ToString(Id);

    #region IEquatable<AssetRefEntityPrototype> interface

    public Boolean Equals(AssetRefEntityPrototype other) => Id.Equals(other.Id);
    public override Boolean Equals(Object obj) => obj is AssetRefEntityPrototype && Equals((AssetRefEntityPrototype)obj);
    public override Int32 GetHashCode() => Id.GetHashCode();

    #endregion
  }

  [Serializable]
  public class EntityPrototype : AssetObject, IBuiltInAssetObject {
    
    /// <summary>
    /// The prototype's own data lies in this container.
    /// </summary>
    public EntityPrototypeContainer Container;

    void IBuiltInAssetObject.Dispatch(IAssetObjectVisitor visitor) => visitor.Visit(this);
  }

  [Serializable, StructLayout(LayoutKind.Explicit)]
  public struct AssetRefEntityView : IEquatable<AssetRefEntityView> {
    [FieldOffset(0)]
    public AssetGuid Id;

    public const int SIZE = 8;

    public override String ToString() => AssetRef.ToString(Id);

    #region IEquatable<AssetRefEntityView> interface

    public Boolean Equals(AssetRefEntityView other) => Id.Equals(other.Id);
    public override Boolean Equals(Object obj) => obj is AssetRefEntityView && Equals((AssetRefEntityView)obj);
    public override Int32 GetHashCode() => Id.GetHashCode();

    #endregion
  }

  [Serializable]
  public class EntityView : AssetObject, IBuiltInAssetObject {
    
    /// <summary>
    /// EntityView declares no fields; it joins asset visiting only through Dispatch, which hands it
    /// to the visitor's Visit overload.
    /// </summary>
    void IBuiltInAssetObject.Dispatch(IAssetObjectVisitor visitor) => visitor.Visit(this);
  }
}

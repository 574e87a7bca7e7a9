/*
 * Defines a 64-bit asset identifier, the typed reference structs that wrap it, and asset classes
 * for raw binary data and for 2D and 3D character controller settings. Each AssetRef struct holds
 * only an AssetGuid at offset 0, so it is eight bytes and takes its equality, hashing and text
 * from the guid's Int64. Implicit conversions from an asset object copy that asset's Guid into a
 * reference. The FindAsset extensions turn a reference back into its asset through a frame. The
 * controller configs derive gravity strength and direction from Gravity in Loaded, so those values
 * are current only after that call.
 */
#pragma warning disable 1591

namespace Quantum {
  using System;
  using System.Diagnostics;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;

  /// <summary>
  /// Strongly typed guid value for an int64.
  /// </summary>
  [Serializable, StructLayout(LayoutKind.Explicit)]
  public struct AssetGuid : IEquatable<AssetGuid>, IComparable<AssetGuid> {
    /// <summary>
    /// Value is the only field and sits at offset 0, so an AssetGuid occupies exactly SIZE bytes
    /// with the same layout as a bare Int64.
    /// </summary>
    [FieldOffset(0)]
    public Int64 Value;

    /// <summary>
    /// The sign bit marks a dynamic guid; IsDynamic tests only this bit, so any negative Value
    /// counts as dynamic.
    /// </summary>
    public const Int64 DynamicBit  = unchecked((Int64)0x8000000000000000);
    /// <summary>
    /// Covers the top two bits, 63 and 62; NewGuid clears both, so its results are never negative
    /// and never dynamic.
    /// </summary>
    public const Int64 ReservedBits = unchecked((Int64)0xC000000000000000);
    public const Int64 Invalid = 0;
    public const Int64 None = 0;
    public const Int64 NumberBase = 16;

    public const int SIZE = sizeof(Int64);

    /// <summary>
    /// Zero is the only invalid value, so default(AssetGuid) and a reference made from a null asset
    /// are both invalid.
    /// </summary>
    public Boolean IsValid => (Value != Invalid);
    public Boolean IsDynamic => (Value & DynamicBit) == DynamicBit;

    /// <summary>
    /// Supports initialization using AssetGuid value.
    /// </summary>
    public AssetGuid(Int64 value) {
      Value = value;
    }
    
    /// <summary>
    /// Draws eight random bytes and reads them as an Int64, drawing again as long as the result
    /// lies in 1 to 255, then masks off the reserved bits. Example: a draw of 200 is rejected,
    /// while a draw of 0xC000000000001234 passes and becomes 0x0000000000001234.
    /// </summary>
    public static AssetGuid NewGuid() {
      var value = new Byte[8];

      Statics.Provider.GetBytes(value);
      var newLong = BitConverter.ToInt64(value, 0);
      while (newLong > 0 && newLong < 256) {
        Statics.Provider.GetBytes(value);
        newLong = BitConverter.ToInt64(value, 0);
      }
      return (AssetGuid)(~ReservedBits & newLong);
    }

    public Boolean Equals(AssetGuid other) {
      return Value == other.Value;
    }

    public Int32 CompareTo(AssetGuid other) {
      return Value.CompareTo(other.Value);
    }

    /// <summary>
    /// Standard override for Object.Equals.
    /// </summary>
    /// <param name="obj">The object to compare to.</param>
    /// <returns>true if obj is an AssetGuid with an equal value.</returns>
    public override Boolean Equals(Object obj) {
      return obj is AssetGuid && Value == ((AssetGuid)obj).Value;
    }

    /// <summary>
    /// Standard override for Object.GetHashCode.
    /// </summary>
    /// <returns>The hash value for an AssetGuid.</returns>
    public override Int32 GetHashCode() {
      return Value.GetHashCode();
    }

    /// <summary>
    /// Hands the stream a pointer to the Value field of the AssetGuid at ptr, so the stream works
    /// on that memory directly; ptr must point at a live AssetGuid.
    /// </summary>
    public static unsafe void Serialize(void* ptr, FrameSerializer serializer) {
      serializer.Stream.Serialize(&((AssetGuid*)ptr)->Value);
    }

    /// <summary>
    /// Standard override for == operator.
    /// </summary>
    /// <param name="a">A is an AssetGuid.</param>
    /// <param name="b">B is an AssetGuid.</param>
    /// <returns>true if a is equal to b, false otherwise.</returns>
    public static Boolean operator ==(AssetGuid a, AssetGuid b) {
      return a.Value == b.Value;
    }

    /// <summary>
    /// Standard override for != operator.
    /// </summary>
    /// <param name="a">A is an AssetGuid.</param>
    /// <param name="b">B is an AssetGuid.</param>
    /// <returns>true if a is not equal to b, false otherwise.</returns>
    public static Boolean operator !=(AssetGuid a, AssetGuid b) {
      return a.Value != b.Value;
    }

    /// <summary>
    /// Constructor helper for asset guid values.
    /// </summary>
    public static implicit operator AssetGuid(Int64 value) {
      // Lets a plain Int64 stand wherever an AssetGuid is expected, as NewGuid's return does; no
      // check is made, so zero or reserved-bit values pass through unchanged.
      AssetGuid id = new AssetGuid {
        Value = value
      };
      return id;
    }
    
    public override String ToString() {
      return ToString(true);
    }

    public String ToString(Boolean includeBrackets) {
      // X16 prints all 64 bits as sixteen upper-case hex digits with leading zeros, e.g. Value 255
      // gives [00000000000000FF] or 00000000000000FF; negative values print their two's-complement
      // bits.
      return includeBrackets ? String.Format("[{0:X16}]", Value) : String.Format("{0:X16}", Value);
    }

    // Internal cryptographic random number generator used to create AssetGuid
    static class Statics {
      /// <summary>
      /// One instance shared by every NewGuid call.
      /// </summary>
      public static readonly System.Security.Cryptography.RNGCryptoServiceProvider Provider = new System.Security.Cryptography.RNGCryptoServiceProvider();
    }
  }

  /// <summary>
  /// ToString joins Path and the bracketed guid with a single space.
  /// </summary>
  [Serializable]
  public struct AssetObjectIdentifier {
    public String Path;
    public AssetGuid Guid;

    public override String ToString() {
      return String.Format("{0} {1}", Path, Guid);
    }
  }

  [Serializable, StructLayout(LayoutKind.Explicit)]
  public struct AssetRefBinaryData : IEquatable<AssetRefBinaryData> {
    [FieldOffset(0)]
    public AssetGuid Id;

    public const int SIZE = 8;

    public override String ToString() => AssetRef.ToString(Id);

    #region IEquatable<AssetRefBinaryData> interface

    public Boolean Equals(AssetRefBinaryData other) => Id.Equals(other.Id);
    public override Boolean Equals(Object obj) => obj is AssetRefBinaryData && Equals((AssetRefBinaryData)obj);
    public override Int32 GetHashCode() => Id.GetHashCode();

    #endregion
  }

  [Serializable]
  public class BinaryData : AssetObject, IBuiltInAssetObject {

    public Boolean IsCompressed;

    void IBuiltInAssetObject.Dispatch(IAssetObjectVisitor visitor) => visitor.Visit(this);

    /// <summary>
    /// Map.Loaded reads static 3D collider triangles through this stream; the GZip step runs only
    /// when IsCompressed is set, so Data must be stored to match that flag.
    /// </summary>
    public ByteStream CreateByteStream() {
      if (IsCompressed) {
        return new ByteStream(Photon.Deterministic.ByteUtils.GZipDecompressBytes(Data));
      } else {
        return new ByteStream(Data);
      }
    }

    /// <summary>
    /// Starts as an empty array, so an unfilled, uncompressed asset yields a stream over zero
    /// bytes.
    /// </summary>
    public Byte[] Data = new Byte[0];
  }

  [Serializable, StructLayout(LayoutKind.Explicit)]
  public struct AssetRefCharacterController2DConfig : IEquatable<AssetRefCharacterController2DConfig> {
    [FieldOffset(0)]
    public AssetGuid Id;

    public const int SIZE = 8;

    // implicit operators
    public static implicit operator AssetRefCharacterController2DConfig(CharacterController2DConfig value) {
      // A null asset yields the default reference, whose Id is zero and so not IsValid; otherwise
      // the asset's Guid is copied.
      return value == null ? default(AssetRefCharacterController2DConfig) : new AssetRefCharacterController2DConfig {
        Id = value.Guid,
      };
    }

    public override String ToString() => AssetRef.ToString(Id);

    #region IEquatable<AssetRefCharacterController2DConfig> interface
    public Boolean Equals(AssetRefCharacterController2DConfig other) => Id.Equals(other.Id);
    public override Boolean Equals(Object obj) => obj is AssetRefCharacterController2DConfig && Equals((AssetRefCharacterController2DConfig)obj);
    public override Int32 GetHashCode() => Id.GetHashCode();

    #endregion
  }


  public static class AssetRefCharacterController2DConfigExt {
    public static CharacterController2DConfig FindAsset(this Quantum.Core.FrameBase f, AssetRefCharacterController2DConfig assetRef) {
      // Resolves the reference's guid through the frame and returns the asset typed as the 2D
      // config.
      return f.FindAsset<CharacterController2DConfig>(assetRef.Id);
    }
  }

  [Serializable]
  public class CharacterController2DConfig : AssetObject, IBuiltInAssetObject {
    void IBuiltInAssetObject.Dispatch(IAssetObjectVisitor visitor) => visitor.Visit(this);

    public FPVector2 Offset = FPVector2.Zero;
    /// <summary>
    /// 0.5 plus 0.2, giving a default radius of 0.7.
    /// </summary>
    public FP Radius = FP._0_50 + FP._0_20;
    public FP MaxPenetration = FP._0_01;
    public FP PenetrationCorrection = (FP)1 / 2;
    public FP Extent = FP._0_20;
    public Int32 MaxContacts = 4;
    /// <summary>
    /// Built from -1, which has every bit set.
    /// </summary>
    public LayerMask LayerMask = (LayerMask)(-1);
    public Boolean UseManifoldNormal = false;
    public Boolean AirControl = true;
    public FP Acceleration = 25;
    public FP Braking = 10;
    public FP BaseJumpImpulse = 7;
    public FP MaxSpeed = 3;
    /// <summary>
    /// Default gravity points straight down with magnitude 10, so Loaded stores strength 10 and
    /// direction (0, -1).
    /// </summary>
    public FPVector2 Gravity = new FPVector2(0, (FP) (-10));
    public FP MaxSlope = 60;
    public FP MaxSlopeSpeed = (FP)5;

    public const long DEFAULT_ID = 3;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private FPVector2 gravityNormalized;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private FP gravityStrength;

    private FP GravityStrength {
      set {
        gravityStrength = value;
      }
    }

    private FPVector2 GravityNormalized {
      set {
        gravityNormalized = value;
      }
    }

    /// <summary>
    /// Recomputes the cached strength and direction from Gravity; if Gravity changes afterwards,
    /// the cached pair stays stale until Loaded runs again.
    /// </summary>
    public override void Loaded(IResourceManager assets, Photon.Deterministic.Native.Allocator allocator) {
      GravityStrength = Gravity.Magnitude;
      GravityNormalized = Gravity.Normalized;
    }
  }

  [Serializable, StructLayout(LayoutKind.Explicit)]
  public struct AssetRefCharacterController3DConfig : IEquatable<AssetRefCharacterController3DConfig> {
    [FieldOffset(0)]
    public AssetGuid Id;

    public const int SIZE = 8;

    // implicit operators
    public static implicit operator AssetRefCharacterController3DConfig(CharacterController3DConfig value) {
      return value == null ? default(AssetRefCharacterController3DConfig) : new AssetRefCharacterController3DConfig {
        Id = value.Guid,
      };
    }

    public override String ToString() => AssetRef.ToString(Id);

    #region IEquatable<AssetRefCharacterController3DConfig> interface
    public Boolean Equals(AssetRefCharacterController3DConfig other) => Id.Equals(other.Id);
    public override Boolean Equals(Object obj) => obj is AssetRefCharacterController3DConfig && Equals((AssetRefCharacterController3DConfig)obj);
    public override Int32 GetHashCode() => Id.GetHashCode();

    #endregion
  }


  public static class AssetRefCharacterController3DConfigExt {
    public static CharacterController3DConfig FindAsset(this Quantum.Core.FrameBase f, AssetRefCharacterController3DConfig assetRef) {
      return f.FindAsset<CharacterController3DConfig>(assetRef.Id);
    }
  }

  [Serializable]
  public class CharacterController3DConfig : AssetObject, IBuiltInAssetObject {
    void IBuiltInAssetObject.Dispatch(IAssetObjectVisitor visitor) => visitor.Visit(this);

    public FPVector3 Offset = new FPVector3(0, (FP)1 / 2, 0);
    public FP Radius = (FP)1 /2 ;
    public FP MaxPenetration = FP._0_05;
    public FP PenetrationCorrection = (FP)1 / 2;
    public FP Extent = FP._0_10;
    public Int32 MaxContacts = 8;
    public LayerMask LayerMask = (LayerMask)(-1);
    public Boolean UseManifoldNormal = false;
    public Boolean AirControl = true;
    public FP Acceleration = 25;
    public FP Braking = 10;
    public FP BaseJumpImpulse = 6;
    public FP MaxSpeed = 3;
    public FPVector3 Gravity = new FPVector3(0, (FP) (-10), 0);
    public FP MaxSlope = 60;
    public FP MaxSlopeSpeed = (FP)5;

    public const long DEFAULT_ID = 4;

    /// <summary>
    /// Set only by Loaded and zero before it; with the default gravity (0, -10, 0) they become 10
    /// and (0, -1, 0).
    /// </summary>
    public FP GravityStrength { get; private set; }
    public FPVector3 GravityNormalized { get; private set; }

    public override void Loaded(IResourceManager assets, Photon.Deterministic.Native.Allocator allocator) {
      GravityStrength = Gravity.Magnitude;
      GravityNormalized = Gravity.Normalized;
    }
  }
}

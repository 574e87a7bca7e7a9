/*
 * Describes one physics query as a 112-byte union. The ShapeOverlap, ShapeCast and Linecast views
 * all start at offset 0, so writing through one view changes what the others read. The shared
 * fields below overlay the same bytes, letting common parts be read without choosing a view.
 */
namespace Quantum.Physics2D {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  using Quantum.Core;

  [StructLayout(LayoutKind.Explicit)]
  internal struct QueryParameters2D {
    public const Int32 SIZE = 112;

    [FieldOffset(0)] [FieldOverlapAttribute(0)] public ShapeOverlapParameters2D ShapeOverlap;
    [FieldOffset(0)] [FieldOverlapAttribute(0)] public ShapeCastParameters2D    ShapeCast;
    [FieldOffset(0)] [FieldOverlapAttribute(0)] public LinecastParameters2D     Linecast;

    /// <summary>
    /// The flag int sits at 0, Transform at 8 lines up with Start or Position, and Shape at 48
    /// lines up with each view's Shape.
    /// </summary>
    [FieldOffset(0 * 4)] [FieldOverlapAttribute(0)] private int _firstHitOnly;
    [FieldOffset(8)] [FieldOverlapAttribute(0)] public Transform2D Transform;
    [FieldOffset(48)] [FieldOverlapAttribute(0)] public Shape2D Shape;

    /// <summary>
    /// True only when the int is exactly 1, so 0, 2 or any other value reads false.
    /// </summary>
    public Boolean FirstHitOnly {
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      get => _firstHitOnly == 1;
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct LinecastParameters2D {
      public const Int32 SIZE = 48;

      [FieldOffset(0)] private Int32 _firstHitOnly;

      [FieldOffset(8)]  public FPVector2 Start;
      [FieldOffset(32)] public FPVector2 End;
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct ShapeCastParameters2D {
      public const Int32 SIZE = QueryParameters2D.SIZE;

      public const Int32 OffsetFho = 0;
      [FieldOffset(0)] private Int32 _firstHitOnly;

      public const Int32 OffsetPosition = 8;
      public const Int32 OffsetTransform = 8;
      [FieldOffset(8)] public FPVector2 Start;

      public const Int32 OffsetRotation = 8 + 4 * 4;
      [FieldOffset(8 + 4 * 4)] public FP Rotation;

      public const Int32 OffsetTranslation = 8 + 6 * 4;
      /// <summary>
      /// The offsets line up across views: Rotation at 24 matches ShapeOverlap's Rotation,
      /// Translation at 32 matches Linecast's End, and Shape at 48 matches QueryParameters2D.Shape.
      /// </summary>
      [FieldOffset(8 + 6 * 4)] public FPVector2 Translation;

      public const Int32 OffsetShape = 8 + 10 * 4;
      [FieldOffset(8 + 10 * 4)] public Shape2D Shape;
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct ShapeOverlapParameters2D {
      public const Int32 SIZE = QueryParameters2D.SIZE;

      /// <summary>
      /// This view declares nothing below offset 8, so its first-hit int is reachable only through
      /// the other views or the outer struct.
      /// </summary>
      [FieldOffset(8)]  public FPVector2 Position;
      [FieldOffset(24)] public FP Rotation;
      
      [FieldOffset(48)] public Shape2D Shape;
    }
  }
}

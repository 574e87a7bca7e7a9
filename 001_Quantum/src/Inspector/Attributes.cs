/*
 * Declares attributes that can be placed only on fields, all derived from the empty abstract
 * PropertyAttribute so they share one base type. Each one just records its constructor arguments
 * in readonly fields and holds no behaviour, so any effect depends on the code that reads them.
 * Only DrawIf, EnumFlags, Header and Space may appear more than once on the same field. Every
 * other attribute here allows one instance per field.
 */
namespace Quantum.Inspector {
  using System;
  using System.Diagnostics;

  /// <summary>
  /// Base class for all asset attributes.
  /// </summary>
  [AttributeUsageAttribute(AttributeTargets.Field, AllowMultiple = false)]
  public abstract class PropertyAttribute : Attribute {

  }

  /// <summary>
  /// Stores an allowed length range for an array field in two private readonly fields hidden from
  /// the debugger's variable view, so nothing here exposes them and only reflection can read them.
  /// </summary>
  [AttributeUsageAttribute(AttributeTargets.Field, AllowMultiple = false)]
  public sealed class ArrayLengthAttribute : PropertyAttribute {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly int MinLength;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly int MaxLength;
    /// <summary>
    /// Both bounds are stored as given, with no check that minLength is at most maxLength.
    /// </summary>
    public ArrayLengthAttribute(int minLength, int maxLength) {
      this.MinLength = minLength;
      this.MaxLength = maxLength;
    }
    /// <summary>
    /// The single-length form chains to the range constructor with the same value twice, so
    /// ArrayLength(3) stores MinLength 3 and MaxLength 3.
    /// </summary>
    public ArrayLengthAttribute(int length) : this(length, length) {
    }
  }

  /// <summary>
  /// Tells <see cref="Quantum.Editor"/> to that this float field is a degree
  /// and should be automatically converted to FP radian by
  /// the code generator. <see cref="Quantum.Profiles"/>
  /// </summary>
  [AttributeUsageAttribute(AttributeTargets.Field, AllowMultiple = false)]
  public sealed class DegreesAttribute : PropertyAttribute {
    public DegreesAttribute() : base() {
    }
  }

  /// <summary>
  /// Forces <see cref="Quantum.Editor"/> to show the name declared in <see cref="Name"/> field.
  /// </summary>
  [AttributeUsageAttribute(AttributeTargets.Field, AllowMultiple = false)]
  public class DisplayNameAttribute : PropertyAttribute {
    public readonly string Name;
    public DisplayNameAttribute(string name) : base() {
      Name = name;
    }
  }


  /// <summary>
  /// Several instances may sit on one field because AllowMultiple is true, and each one records a
  /// single condition against the field named by FieldName.
  /// </summary>
  [AttributeUsageAttribute(AttributeTargets.Field, AllowMultiple = true)]
  public class DrawIfAttribute : PropertyAttribute {
    public readonly string FieldName;
    /// <summary>
    /// Stored as a long so that both constructors feed one comparison value.
    /// </summary>
    public readonly long Value;
    public readonly DrawIfHideType Hide;
    public readonly DrawIfCompareOperator Compare;

    /// <summary>
    /// Omitting the last two arguments gives Compare Equal and Hide ReadOnly, so DrawIf("Mode", 2)
    /// records Mode, 2, Equal and ReadOnly.
    /// </summary>
    public DrawIfAttribute(string fieldName, long value,
      DrawIfCompareOperator compareOperator = DrawIfCompareOperator.Equal, DrawIfHideType hideType = DrawIfHideType.ReadOnly) : base() {
      FieldName = fieldName;
      Value = value;
      Hide = hideType;
      Compare = compareOperator;
    }

    /// <summary>
    /// A bool field is compared as 0 or 1.
    /// </summary>
    public DrawIfAttribute(string fieldName, bool value,
      DrawIfCompareOperator compareOperator = DrawIfCompareOperator.Equal, DrawIfHideType drawHideType = DrawIfHideType.ReadOnly)
      : this(fieldName, value ? 1L : 0L, compareOperator, drawHideType) {
    }
  }

  [AttributeUsageAttribute(AttributeTargets.Field, AllowMultiple = true)]
  public class EnumFlagsAttribute : PropertyAttribute {
    public readonly string Tooltip;

    public EnumFlagsAttribute() : base() {
      Tooltip = string.Empty;
    }
  }

  /// <summary>
  /// Header text may be stacked on one field, since AllowMultiple is true.
  /// </summary>
  [AttributeUsageAttribute(AttributeTargets.Field, AllowMultiple = true)]
  public class HeaderAttribute : PropertyAttribute {
    public readonly string Header;
    public HeaderAttribute(string header) : base() {
      Header = header;
    }
  }

  /// <summary>
  /// Pure marker whose constructor sets nothing, so only its presence on a field carries
  /// information, as with Layer, ReadOnly and ComponentTypeName.
  /// </summary>
  [AttributeUsageAttribute(AttributeTargets.Field, AllowMultiple = false)]
  public class HideInInspectorAttribute : PropertyAttribute {
    public HideInInspectorAttribute() : base() {

    }
  }

  /// <summary>
  /// Keeps the field out of the inspector drawing altogether.
  /// </summary>
  [AttributeUsageAttribute(AttributeTargets.Field, AllowMultiple = false)]
  public class DoNotDrawAttribute : PropertyAttribute {
  }

  [AttributeUsageAttribute(AttributeTargets.Field, AllowMultiple = false)]
  public class LayerAttribute : PropertyAttribute {
    public LayerAttribute() : base() {

    }
  }

  /// <summary>
  /// Keeps the path string exactly as passed, in a private field hidden from the debugger like
  /// ArrayLength's bounds.
  /// </summary>
  [AttributeUsageAttribute(AttributeTargets.Field, AllowMultiple = false)]
  public class OptionalAttribute : PropertyAttribute {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly string EnabledPropertyPath;

    public OptionalAttribute(string enabledPropertyPath) : base() {
      this.EnabledPropertyPath = enabledPropertyPath;
    }
  }

  /// <summary>
  /// The bounds are plain floats, not FP, and are stored without any ordering check, so Range(5, 1)
  /// keeps fMin 5 and fMax 1.
  /// </summary>
  [AttributeUsageAttribute(AttributeTargets.Field, AllowMultiple = false)]
  public class RangeAttribute : PropertyAttribute {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly float fMin;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly float fMax;

    public RangeAttribute(float min, float max) : base() {
      fMin = min;
      fMax = max;
    }
  }

  [AttributeUsageAttribute(AttributeTargets.Field, AllowMultiple = false)]
  public class ReadOnlyAttribute : PropertyAttribute {
    public ReadOnlyAttribute() : base() {
    }
  }

  /// <summary>
  /// Height is 8 when the argument is omitted, and several spaces may be stacked on one field.
  /// </summary>
  [AttributeUsageAttribute(AttributeTargets.Field, AllowMultiple = true)]
  public class SpaceAttribute : PropertyAttribute {
    public readonly float Height;

    public SpaceAttribute(float height = 8f) : base() {
      Height = height;
    }
  }

  [AttributeUsageAttribute(AttributeTargets.Field, AllowMultiple = false)]
  public class TooltipAttribute : PropertyAttribute {
    public readonly string Tooltip;

    public TooltipAttribute(string tooltip) : base() {
      Tooltip = tooltip;
    }
  }
  
  [AttributeUsageAttribute(AttributeTargets.Field, AllowMultiple = false)]
  public sealed class ComponentTypeNameAttribute : PropertyAttribute {
    public ComponentTypeNameAttribute() : base() {
    }
  }

  /// <summary>
  /// Applies to a struct field marking it to be changed to <see cref="DynamicCollection"/>.
  /// This code related to this attribute is generated, the attribute itself is purely cosmetics.
  /// </summary>
  [AttributeUsageAttribute(AttributeTargets.Field, AllowMultiple = false)]
  public sealed class DynamicCollectionAttribute : PropertyAttribute {
    public DynamicCollectionAttribute() : base() {
    }
  }
}

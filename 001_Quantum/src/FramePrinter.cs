namespace Quantum {
  using System;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using System.Text;
  using Core;

  /// <summary>
  /// Builds an indented text dump of frame data. Scopes indent by two spaces; a line may be built
  /// in pieces between LineBegin and LineEnd.
  /// </summary>
  public unsafe class FramePrinter {
    readonly StringBuilder _builder = new StringBuilder();
    Int32 _indent;

    /// <summary>
    /// The frame being printed; heap pointers are resolved through it.
    /// </summary>
    public FrameBase Frame;

    [Flags]
    public enum VerboseOptions {
      None              = 0,
      Header            = 1 << 0,
      Footer            = 1 << 1,
      Heap              = 1 << 2,
      RuntimeConfig     = 1 << 3,
      SimulationConfig  = 1 << 4,
      ReadableDynamicDB = 1 << 5,
      RawFPValues       = 1 << 6,
      CalculateChecksum = 1 << 7,
    }

    public void ScopeBegin() {
      _indent++;
    }

    public void ScopeEnd() {
      _indent--;
    }

    public void AddLine(String line) {
      LineBegin(line);
      LineEnd();
    }

    public void LineBegin(String text = "") {
      _builder.Append(' ', _indent * 2).Append(text);
    }

    public void LineEnd(String text = "") {
      _builder.Append(text).AppendLine();
    }

    public void AddPointer<T>(String name, T* ptr) where T : unmanaged {
      AddPointer(name, ptr, typeof(T));
    }

    /// <summary>
    /// Prints the struct of the given type at ptr, one line per field.
    /// </summary>
    public void AddPointer(String name, void* ptr, Type type) {
      AddLine(name + ":");
      ScopeBegin();
      Object value = null;
      try {
        value = Marshal.PtrToStructure((IntPtr)ptr, type);
      } catch (Exception) {
        // types the marshaler cannot read are printed as raw bytes
      }
      if (value == null) {
        var size = Marshal.SizeOf(type);
        var bytes = new StringBuilder();
        for (Int32 i = 0; i < size; ++i) {
          bytes.Append(((Byte*)ptr)[i].ToString("X2"));
        }
        AddLine(bytes.ToString());
      } else {
        foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
          AddLine(field.Name + ": " + field.GetValue(value));
        }
      }
      ScopeEnd();
    }

    public override String ToString() {
      return _builder.ToString();
    }

    /// <summary>
    /// Keeps a type referenced so the printer can show its values after stripping.
    /// </summary>
    public static void EnsurePrimitiveNotStripped<T>() where T : unmanaged {
      GC.KeepAlive(typeof(T));
    }

    /// <summary>
    /// A Ptr field that points at a single value of the given type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class PtrAttribute : Attribute {
      public readonly Type ElementType;

      public PtrAttribute(Type elementType) {
        ElementType = elementType;
      }
    }

    /// <summary>
    /// A Ptr field that points at a buffer whose item count is in another field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class PtrBufferAttribute : Attribute {
      public readonly Type ElementType;
      public readonly String CountFieldName;
      public String CapacityFieldName;
      public String Label;
      public Int32 Order;

      public PtrBufferAttribute(Type elementType, String countFieldName) {
        ElementType = elementType;
        CountFieldName = countFieldName;
      }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class PtrQListAttribute : Attribute {
      public readonly Type ElementType;

      public PtrQListAttribute(Type elementType) {
        ElementType = elementType;
      }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class PtrQHashSetAttribute : Attribute {
      public readonly Type ElementType;

      public PtrQHashSetAttribute(Type elementType) {
        ElementType = elementType;
      }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class PtrQDictionaryAttribute : Attribute {
      public readonly Type KeyType;
      public readonly Type ValueType;

      public PtrQDictionaryAttribute(Type keyType, Type valueType) {
        KeyType = keyType;
        ValueType = valueType;
      }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class FixedArrayAttribute : Attribute {
      public readonly Type ElementType;
      public readonly Int32 Length;

      public FixedArrayAttribute(Type elementType, Int32 length) {
        ElementType = elementType;
        Length = length;
      }
    }

    /// <summary>
    /// Prints the field only when another field compares to the given value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class PrintIfAttribute : Attribute {
      public enum CompareOperator {
        Equal,
      }

      public readonly String FieldName;
      public readonly Int64 Value;
      public readonly CompareOperator Compare;

      public PrintIfAttribute(String fieldName, Int64 value, CompareOperator compare = CompareOperator.Equal) {
        FieldName = fieldName;
        Value = value;
        Compare = compare;
      }
    }
  }
}

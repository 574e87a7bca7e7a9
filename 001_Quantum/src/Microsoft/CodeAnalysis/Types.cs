namespace Microsoft.CodeAnalysis {
  /// <summary>
  /// Used by the C# compiler to mark symbols for embedding
  ///
  /// This attribute is used to mark an attribute class for embedding. When the attribute
  /// appears on an assembly reference, the compiler will embed that attribute annotated
  /// class into the current compilation. Only types that are marked as embedded, and
  /// reference types (classes, interfaces, delegates) are embedded.
  /// </summary>
  internal sealed class EmbeddedAttribute : System.Attribute {
    public EmbeddedAttribute() { }
  }
}


namespace System.Runtime.CompilerServices {
  /// <summary>
  /// The C# compiler emits these markers for readonly references and the unmanaged constraint.
  /// Declaring them here lets it build on a framework that lacks them.
  /// </summary>
  internal sealed class IsReadOnlyAttribute : Attribute { public IsReadOnlyAttribute() { } }
  internal sealed class IsUnmanagedAttribute : Attribute { public IsUnmanagedAttribute() { } }
}

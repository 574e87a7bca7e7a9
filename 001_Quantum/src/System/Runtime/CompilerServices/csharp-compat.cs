/*
 * Declares, as internal types, attributes that C# features such as readonly members and unmanaged
 * constraints refer to by full name, so code can use those features when the referenced framework
 * does not provide them.
 */
namespace System.Runtime.CompilerServices {
  /// <summary>
  /// Each attribute may appear only once per target and is not inherited.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
  internal sealed class IsReadOnlyAttribute : Attribute {
    public IsReadOnlyAttribute() {
    }
  }

  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Event | AttributeTargets.Method | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
  internal sealed class IsUnmanagedAttribute : Attribute {
    public IsUnmanagedAttribute() {
    }
  }
}

namespace Microsoft.CodeAnalysis {
  using System;

  [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Struct)]
  internal sealed class EmbeddedAttribute : Attribute {
    public EmbeddedAttribute() {
    }
  }
}

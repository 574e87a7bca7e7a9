/*
 * Declares attribute types that attach metadata to classes, structs and fields: a type hint with a
 * generator, required component types, a capacity used when a component is added, derived struct
 * types, and a pointer size with a snippet. AttributeUsage restricts where each may be placed;
 * PtrSizeAttribute declares none, so the default usage applies to it.
 */
using System;

namespace Quantum.Core {
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field)]
  public class ReplaceTypeHintAttribute : Attribute {
    public string Hint { get; private set; }
    public string Generator { get; private set; }
  }
  
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field)]
  public class RequireComponentAttribute : Attribute {
    public Type[] Types { get; private set; }
  }
  
  [AttributeUsage(AttributeTargets.Field)]
  public class AllocateOnComponentAddedAttribute : Attribute {
    public int Capacity { get; }
  }

  [AttributeUsage(AttributeTargets.Struct, AllowMultiple = true)]
  public class DerivedStructAttribute : Attribute {
    public Type[] Types { get; }
  }

  public class PtrSizeAttribute : Attribute {
    public Int32 Size { get; }
    public String Snippet { get; }
  }
}

/*
 * Struct-only attribute that stores a Type given at construction in a private field.
 */
namespace Quantum {
  using System;

  [AttributeUsage(AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
  public class AssetRefAttribute : Attribute {
    private Type _type;

    public AssetRefAttribute(Type type) {
      _type = type;
    }
  }
}

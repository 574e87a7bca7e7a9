namespace Quantum
{
  using System.Collections.Generic;

  /// <summary>
  /// Undefined is the only known status effect.
  /// </summary>
  public static class StatusEffectType
  {
    public static HashString Undefined = new("Undefined");

    /// <summary>
    /// Returns a new list on each call, so callers may change it freely.
    /// </summary>
    public static List<HashString> GetAllStatusEffects()
    {
      // The static field is read once into a local before the list is built.
      var undefined = Undefined;
      List<HashString> types = new()
      {
        undefined
      };

      return types;
    }
  }
}

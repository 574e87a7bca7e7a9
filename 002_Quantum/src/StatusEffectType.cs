/*
 * Registry of status effect identifiers. GetAllStatusEffects returns a new list that holds only
 * Undefined.
 */
namespace Quantum
{
  using System.Collections.Generic;

  public static class StatusEffectType
  {
    public static HashString Undefined = new("Undefined");

    public static List<HashString> GetAllStatusEffects()
    {
      List<HashString> types = new()
      {
        Undefined
      };

      return types;
    }
  }
}

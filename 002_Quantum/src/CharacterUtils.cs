/*
 * Collects the entities that carry a StellarCharacter component in a frame into new lists. One
 * method returns every such entity; the other keeps only those whose PartnerCharacterIndex is
 * zero.
 */
using System.Collections.Generic;
namespace Quantum {
  public static class CharacterUtils {
    public static unsafe List<EntityRef> GetAllPlayableCharacters(Frame frame) {
      List<EntityRef> characters = new List<EntityRef>();
      var stellarCharacters = frame.Filter<StellarCharacter>();
      while (stellarCharacters.NextUnsafe(out EntityRef entity, out StellarCharacter* stellarCharacter)) {
        characters.Add(entity);
      }
      return characters;
    }
    public static unsafe List<EntityRef> GetAllPlayableMainCharacters(Frame frame) {
      List<EntityRef> characters = new List<EntityRef>();
      var stellarCharacters = frame.Filter<StellarCharacter>();
      while (stellarCharacters.NextUnsafe(out EntityRef entity, out StellarCharacter* stellarCharacter)) {
        // Any nonzero partner index is skipped, so the second list is a subset of the first.
        if (stellarCharacter->PartnerCharacterIndex == 0) {
          characters.Add(entity);
        }
      }
      return characters;
    }
  }
}

/*
 * Registry of character identifiers as HashString values, with helpers that map an integer hash
 * back to a string value or to the HashString itself. Each lookup builds a fresh list, Undefined
 * and CharacterBase first and then the 13 entries PopulateCharacterIDs appends, and hands it to
 * HashString's list search. Each of the 15 declared fields appears in that list once.
 */
using System.Collections.Generic;

namespace Quantum
{
	public static class CharacterID
    {
        public static List<HashString> GetAllCharacterIDs()
        {
            List<HashString> list = new List<HashString> { Undefined, CharacterBase };
            PopulateCharacterIDs(list);
            return list;
        }

        /// <summary>
        /// A new character needs both a static field and an entry here, because GetValue and
        /// GetHashString search only this list and not the fields.
        /// </summary>
        private static void PopulateCharacterIDs(List<HashString> list)
        {
            List<HashString> characters = new List<HashString> { SpeedRunner, Hothead, Moonraker, Unic, Cosmonaut, Falcon, Frogman, ManekiNeko, Salem, Skull, Vamp, Secret, Starlight };
            list.AddRange(characters);
        }

        /// <summary>
        /// A new 15-entry list is allocated on every call, so frequent callers pay for building it
        /// each time.
        /// </summary>
        public static string GetValue(int hash)
        {
            List<HashString> allCharacterIDs = GetAllCharacterIDs();
            return HashString.GetValueFromList(allCharacterIDs, hash);
        }

        public static HashString GetHashString(int hash)
        {
            List<HashString> allCharacterIDs = GetAllCharacterIDs();
            return HashString.GetHashStringFromList(allCharacterIDs, hash);
        }

		public static HashString SpeedRunner = new HashString("SpeedRunner");
		public static HashString Hothead = new HashString("Hothead");
		public static HashString Moonraker = new HashString("Moonraker");
		public static HashString Unic = new HashString("Unic");
		public static HashString Cosmonaut = new HashString("Cosmonaut");
		public static HashString Falcon = new HashString("Falcon");
		public static HashString Frogman = new HashString("Frogman");
		public static HashString ManekiNeko = new HashString("ManekiNeko");
		public static HashString Salem = new HashString("Salem");
		public static HashString Skull = new HashString("Skull");
		public static HashString Vamp = new HashString("Vamp");
        public static HashString Secret = new HashString("Secret");
        public static HashString Starlight = new HashString("Starlight");
		/// <summary>
		/// Undefined and CharacterBase are declared last yet placed first in the list that
		/// GetAllCharacterIDs returns.
		/// </summary>
		public static HashString Undefined = new HashString("Undefined");
		public static HashString CharacterBase = new HashString("CharacterBase");
    }
}

/*
 * Defines four audio instance categories as HashString values and answers whether a category may
 * play more than one instance per source. General and UI allow it, while CharacterVoiceOver and
 * Announcer do not.
 */
using System.Collections.Generic;

namespace Quantum
{
	public class AudioInstanceCategoryID
	{
		public static List<HashString> GetAllCategories()
		{
			List<HashString> list = new List<HashString> { General, CharacterVoiceOver, UI };
			PopulateCategories(list);
			return list;
		}
		private static void PopulateCategories(List<HashString> categories)
		{
			// Announcer is appended after General, CharacterVoiceOver and UI, so the returned list
			// has four entries in that order.
			categories.Add(Announcer);
		}

		public static bool AllowsMultipleInstancesPerSource(HashString category)
		{
			if (category == General)
				return true;
			if (category == CharacterVoiceOver)
				return false;
			if (category == UI)
				return true;

			// A category not matched above starts at true, so an unknown category allows multiple
			// instances unless the private overload sets it false, and that overload only does so
			// for Announcer.
			bool result = true;
			AllowsMultipleInstancesPerSource(category, ref result);
			return result;
		}
		private static void AllowsMultipleInstancesPerSource(HashString category, ref bool result)
		{
			if (category == Announcer)
				result = false;
		}

		public static HashString Announcer = new HashString("Announcer");
		public static HashString General = new HashString("General");
		public static HashString CharacterVoiceOver = new HashString("CharacterVoiceOver");
		public static HashString UI = new HashString("UI");
	}
}

/*
 * Pairs a string with a 32-bit hash computed from its characters, so values can be compared and
 * looked up by integer. The constructor and GenerateHash fill Hash through StringToHash, and
 * changing Value afterwards leaves Hash stale until GenerateHash runs again. Comparisons between
 * two HashStrings, Equals and GetHashCode use only Hash, while comparisons against a plain string
 * use only Value.
 */
namespace Quantum
{
    using Photon.Deterministic;
    using System;
    using System.Collections.Generic;
    

    [System.Serializable]
    public struct HashString {
      public string Value;
      public Int32 Hash;

      public HashString(string value) {
        Value = value;
        Hash = 0;
        GenerateHash();
      }

      public void GenerateHash() {
        
        // Null becomes an empty string because StringToHash reads key.Length and would throw on
        // null.
        if (String.IsNullOrEmpty(Value)) {
            Value = "";
        }
        Hash = StringToHash(Value);
      }

      public override string ToString() {
        return Value;
      }

      // Equals operators
      public static bool operator ==(HashString hashString1, HashString hashString2) { 
        // Only hashes are compared, so two different texts whose hashes collide count as equal.
        return hashString1.Hash == hashString2.Hash;
      }
      public static bool operator ==(Int32 intValue, HashString hashString) { 
        return intValue == hashString.Hash;
      }
      public static bool operator ==(HashString hashString, Int32 intValue) { 
        return intValue == hashString.Hash;
      }
      public static bool operator ==(string stringtValue, HashString hashString) { 
        // String overloads ignore Hash, so a stale Hash does not affect them.
        return stringtValue == hashString.Value;
      }
      public static bool operator ==(HashString hashString, string stringtValue) { 
        return stringtValue == hashString.Value;
      }

      // Not Equals operators
      public static bool operator !=(HashString hashString1, HashString hashString2) { 
        return !(hashString1 == hashString2);
      }
      public static bool operator !=(Int32 intValue, HashString hashString) { 
        return !(intValue == hashString);
      }
      public static bool operator !=(HashString hashString, Int32 intValue) { 
        return !(intValue == hashString);
      }
      public static bool operator !=(string stringtValue, HashString hashString) { 
        return !(stringtValue == hashString);
      }
      public static bool operator !=(HashString hashString, string stringtValue) { 
        return !(stringtValue == hashString);
      }

      public override bool Equals(object obj) {
        if (obj is HashString) {
          var hsp = (HashString)obj;
          return this.Hash == hsp.Hash;          
        }
        return false;
      }

      /// <summary>
      /// Using the same field as Equals keeps equal values in the same dictionary bucket.
      /// </summary>
      public override int GetHashCode() {
        return Hash.GetHashCode();
      }

      

      /// <summary>
      /// True for a default struct and for an empty Value once hashed: an empty key skips the loop
      /// and 0 stays 0 through every xor, shift and multiply.
      /// </summary>
      public Boolean IsEmpty() {
        return Hash == 0;
      }

      /// <summary>
      /// Returns the first match found by a linear scan. On a miss it logs and returns a default
      /// HashString, whose Value is null, Hash is 0 and IsEmpty is true.
      /// </summary>
      public static HashString GetHashStringFromList(List<HashString> list, int hash) {
        foreach (var item in list)
        {
          if (item.Hash == hash) {
            return item;
          }
        }
        Log.Error("Error: The HashString for the specified Hash: [" + hash + "] doesn't exist");      
        return new HashString();
      }

      public static string GetValueFromList(List<HashString> list, int hash) {
        foreach (var item in list)
        {
          if (item.Hash == hash) {
            return item.Value;
          }
        }
        Log.Error("Error: The String for the specified Hash: [" + hash + "] doesn't exist");      
        // A miss returns an empty string, which a caller cannot tell apart from a stored empty
        // Value.
        return "";
      }

      public static int StringToHash(string key, UInt32 seed = 0) {
        int len = key.Length;
        uint h = seed;

        uint k;
        // Each UTF-16 char is mixed in as its own 32-bit block. The block is scaled, rotated left
        // 15 and scaled again, then folded into h, which is rotated left 13 and scaled.
        for (int i = 0; i < len; i++) {
          k = key[i];
          k *= 0xcc9e2d51;
          k = (k << 15) | (k >> 17);
          k *= 0x1b873593;
          h ^= k;
          h = ((h << 13) | (h >> 19)) * 5 + 0xe6546b64;
        }

        // Mixing in the length and then alternating shifts and multiplies spreads each input bit
        // across the whole result.
        h ^= (uint)len;
        h ^= h >> 16;
        h *= 0x85ebca6b;
        h ^= h >> 13;
        h *= 0xc2b2ae35;
        h ^= h >> 16;   

        // The cast keeps the bit pattern, so hashes can be negative.
        return (int)h;
      }
    }
}

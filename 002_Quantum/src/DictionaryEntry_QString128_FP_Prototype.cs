/*
 * Serializable form of one dictionary entry that maps a QString128 key to an FP value.
 */
namespace Quantum
{
  using Photon.Deterministic;

  namespace Prototypes
  {
    [PrototypeAttribute(typeof(System.Collections.Generic.KeyValuePair<QString128, FP>))]
    [System.SerializableAttribute()]
    public class DictionaryEntry_QString128_FP_Prototype : DictionaryEntryPrototype
    {
      /// <summary>
      /// The key is edited as a plain string, and the inspector caps it at 126 bytes in Unicode
      /// encoding.
      /// </summary>
      [Quantum.Inspector.MaxStringByteCountAttribute(126, "Unicode")] public System.String Key;
      public FP Value;
    }
  }
}

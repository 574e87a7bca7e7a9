/*
 * Serializable form of one int-keyed dictionary entry whose value is a MoveLimit, kept as its
 * prototype.
 */
namespace Quantum
{
  namespace Prototypes
  {
    [PrototypeAttribute(typeof(System.Collections.Generic.KeyValuePair<int, MoveLimit>))]
    [System.SerializableAttribute()]
    public class DictionaryEntry_Int32_MoveLimit_Prototype : DictionaryEntryPrototype
    {
      public System.Int32 Key;
      public Quantum.Prototypes.MoveLimit_Prototype Value;
    }
  }
}

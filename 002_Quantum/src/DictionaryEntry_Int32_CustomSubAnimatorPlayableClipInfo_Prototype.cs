/*
 * Serializable form of one dictionary entry that maps an int key to a
 * CustomSubAnimatorPlayableClipInfo, with the value kept as its prototype.
 */
namespace Quantum
{
  namespace Prototypes
  {
    [PrototypeAttribute(typeof(System.Collections.Generic.KeyValuePair<int, CustomSubAnimatorPlayableClipInfo>))]
    [System.SerializableAttribute()]
    public class DictionaryEntry_Int32_CustomSubAnimatorPlayableClipInfo_Prototype : DictionaryEntryPrototype
    {
      public System.Int32 Key;
      public Quantum.Prototypes.CustomSubAnimatorPlayableClipInfo_Prototype Value;
    }
  }
}

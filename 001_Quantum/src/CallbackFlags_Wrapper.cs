using System;

namespace Quantum
{
  /// <summary>
  /// Represents <see cref="CallbackFlags"/> as a serializable integer value.
  /// </summary>
  [Serializable]
  [Prototypes.Prototype(typeof(Quantum.CallbackFlags))]
  public struct CallbackFlags_Wrapper  {
    /// <summary>
    /// Raw flag bits. The cast below does no range check, so any int passes through.
    /// </summary>
    public System.Int32 Value;
    
    public static implicit operator Quantum.CallbackFlags(CallbackFlags_Wrapper value) {
      return (Quantum.CallbackFlags)value.Value;
    }
  }
}

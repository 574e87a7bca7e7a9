/*
 * The kind of a sound parameter's value: string or float.
 */
namespace Quantum
{
  public enum SFXParameterType
  {
    String,
    Float
  }
}

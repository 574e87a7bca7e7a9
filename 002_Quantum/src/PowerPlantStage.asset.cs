/*
 * Stage types, with Undefined as 0 and Versus as 1.
 */
namespace Quantum
{
  public enum StageType
  {
    Undefined = 0,
    Versus    = 1
  }
}

/*
 * Selects either the current or the previous ground normal.
 */
namespace Quantum
{
  public enum GroundNormal
  {
    Current,
    Previous
  }
}

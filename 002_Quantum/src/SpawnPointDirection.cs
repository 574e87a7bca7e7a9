/*
 * Facing of a spawn point: Right is 0 and Left is 1.
 */
namespace Quantum
{
  public enum SpawnPointDirection
  {
    Right, Left
  }
}

/*
 * Respawn directions and blastzone edges, where BlastzoneEdge keeps 0 for Undefined.
 */
namespace Quantum
{
  public enum RespawnDirection
  {
    Left,
    Right
  }

  public enum BlastzoneEdge
  {
    Undefined = 0,
    Top,
    Bottom,
    Left,
    Right
  }
}

/*
 * Numbers default asset kinds from 1 upward, with Max fixed at 256.
 */
namespace Quantum {
  public enum DefaultAssetGuids {
    PhysicsMaterial = 1,
    NavMeshAgentConfig,
    CharacterController2DConfig,
    CharacterController3DConfig,
    SimulationConfig,
    Max = 256,
  }
}

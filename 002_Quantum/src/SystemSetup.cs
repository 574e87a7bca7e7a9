/*
 * Builds the ordered array of systems for the simulation; the array order is the order the systems
 * update in each frame, so input buffering runs before animation and state logic, and combat runs
 * after the update system and before objects are destroyed.
 */
using Quantum.Core;

namespace Quantum {
  using Photon.Deterministic;

  public static class SystemSetup {
    public static SystemBase[] CreateSystems(RuntimeConfig gameConfig, SimulationConfig simulationConfig) {
      return new SystemBase[] {
        new InitObjectsSystem(),
        // pre-defined core systems
        new Quantum.Core.CullingSystem3D(),
        new PhysicsSystem2D(),     
        new EntityPrototypeSystem(),
        // Quantum Systems
        new InitSystem(),
        new MatchSystem(),       
        new InputBufferSystem(),
        new CustomAnimatorSystem(),
        new StateMachineSystem(),
        new StageSystem(),
        new PhysicsSystem(),
        new UpdateSystem(),
        new CombatSystem(),
        new DestroyObjectsSystem(),
      };
    }
  }

}

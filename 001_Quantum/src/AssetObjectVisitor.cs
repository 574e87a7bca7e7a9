/*
 * Visitor over the built-in asset types. An asset implementing IBuiltInAssetObject dispatches to
 * the Visit overload for its own type, so a visitor handles each listed kind without type checks.
 */
namespace Quantum {
  public interface IAssetObjectVisitor {
    void Visit(BinaryData asset);
    void Visit(CharacterController2DConfig asset);
    void Visit(CharacterController3DConfig asset);
    void Visit(Map asset);
    void Visit(EntityPrototype asset);
    void Visit(EntityView asset);
    void Visit(NavMesh asset);
    void Visit(NavMeshAgentConfig asset);
    void Visit(PhysicsMaterial asset);
    void Visit(PolygonCollider asset);
    void Visit(TerrainCollider asset);
  }

  public interface IBuiltInAssetObject {
    void Dispatch(IAssetObjectVisitor vistor);
  }
}

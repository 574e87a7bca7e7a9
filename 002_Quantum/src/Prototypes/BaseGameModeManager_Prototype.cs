/*
 * Prototype for the BaseGameModeManager component. AddToEntity builds a default component, fills
 * it through Materialize and sets it on the entity.
 */
namespace Quantum.Prototypes
{
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.BaseGameModeManager))]
  public sealed class BaseGameModeManager_Prototype : ComponentPrototype<BaseGameModeManager>
  {
    public Quantum.QBoolean MatchEnded;
    /// <summary>
    /// Returns true only when Set reports ComponentAdded, and false for any other SetResult.
    /// </summary>
    public override bool AddToEntity(Core.FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var component = new Quantum.BaseGameModeManager();
      Materialize((Frame)f, ref component, in context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.BaseGameModeManager result, in PrototypeMaterializationContext context) {
      // MatchEnded is the only field that gets copied.
      result.MatchEnded = this.MatchEnded;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}

/*
 * Prototypes for two plain settings structs. Each one copies its fields into the runtime struct in
 * Materialize, without allocating anything.
 */
namespace Quantum
{
  using Photon.Deterministic;

  namespace Prototypes
  {
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.ActionData))]
    public sealed class ActionData_Prototype : StructPrototype
    {
      /// <summary>
      /// Flag is turned into an InputFlag through InputFlag_Prototype's implicit cast when
      /// Materialize copies it.
      /// </summary>
      public Quantum.Prototypes.InputFlag_Prototype Flag;
      public FP Frames;
      public Quantum.QBoolean Overriden;
      public FP FrameDelay;
      /// <summary>
      /// Copies the four fields one by one. Flag converts to InputFlag implicitly, and the FP and
      /// QBoolean values are assigned as they are.
      /// </summary>
      public void Materialize(Quantum.Frame frame, ref ActionData result, in PrototypeMaterializationContext context)
      {
        result.Flag = this.Flag;
        result.FrameDelay = this.FrameDelay;
        result.Frames = this.Frames;
        result.Overriden = this.Overriden;
      }
    }
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.AnimationSpeedElement))]
    public sealed class AnimationSpeedElement_Prototype : StructPrototype
    {
      public System.Int32 Frame;
      public FP Speed;
      /// <summary>
      /// Copies Frame and Speed unchanged into the AnimationSpeedElement.
      /// </summary>
      public void Materialize(Quantum.Frame frame, ref AnimationSpeedElement result, in PrototypeMaterializationContext context)
      {
        result.Frame = this.Frame;
        result.Speed = this.Speed;
      }
    }
  }
}

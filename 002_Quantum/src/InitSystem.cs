/*
 * On init, creates one empty entity and stores it in the frame globals as ManagersEntity; Update
 * does nothing.
 */
using Photon.Deterministic;

namespace Quantum {
  public unsafe class InitSystem : SystemMainThread {
    public override void OnInit(Frame frame) {
      base.OnInit(frame);

      frame.Global->ManagersEntity = frame.Create();
    }

    public override void Update(Frame frame) { }
  }
}

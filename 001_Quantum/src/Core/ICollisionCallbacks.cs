namespace Quantum.Core {
#if QUANTUM_XY
#endif
  using Photon.Deterministic;
  using Physics2D;
  using Physics3D;

  public interface ICollisionCallbacks2D {
    void OnCollision2D(FrameBase f, CollisionInfo2D info);
    void OnCollisionEnter2D(FrameBase f, CollisionInfo2D info);
    void OnCollisionExit2D(FrameBase f, ExitInfo2D info);
    void OnTrigger2D(FrameBase f, TriggerInfo2D info);
    void OnTriggerEnter2D(FrameBase f, TriggerInfo2D info);
    void OnTriggerExit2D(FrameBase f, ExitInfo2D info);
  }

  public interface ICollisionCallbacks3D {
    void OnCollision3D(FrameBase f, CollisionInfo3D info);
    void OnCollisionEnter3D(FrameBase f, CollisionInfo3D info);
    void OnCollisionExit3D(FrameBase f, ExitInfo3D info);
    void OnTrigger3D(FrameBase f, TriggerInfo3D info);
    void OnTriggerEnter3D(FrameBase f, TriggerInfo3D info);
    void OnTriggerExit3D(FrameBase f, ExitInfo3D info);
  }
}

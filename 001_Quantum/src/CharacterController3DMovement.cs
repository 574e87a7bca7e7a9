/*
 * Result of a 3D character controller movement step, with the movement type, contact normals,
 * tangents, penetration and correction, plus the callbacks a character receives for collision and
 * trigger hits.
 */
namespace Quantum {
  using System;
  using Core;
  using Photon.Deterministic;
  using Physics3D;

  public struct CharacterController3DMovement {
    public CharacterMovementType Type;
    public FPVector3 NearestNormal;
    public FPVector3 AvgNormal;
    public FPVector3 GroundNormal;
    public FPVector3 Tangent;
    public FPVector3 SlopeTangent;
    public FPVector3 Correction;
    public FP        Penetration;
    public Boolean   Grounded;
    public Int32     Contacts;
  }

  public interface IKCCCallbacks3D {
    Boolean OnCharacterCollision3D(FrameBase f, EntityRef character, Hit3D hit);
    void OnCharacterTrigger3D(FrameBase f, EntityRef character, Hit3D hit);
  }
}

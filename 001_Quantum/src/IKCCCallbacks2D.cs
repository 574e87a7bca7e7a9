/*
 * Declares callbacks that receive the frame, the character entity and a 2D hit, one for collisions
 * and one for triggers.
 */
namespace Quantum {
  using System;
  using Core;
  using Physics2D;

  public interface IKCCCallbacks2D {
    Boolean OnCharacterCollision2D(FrameBase frame, EntityRef character, Hit hit);
    void OnCharacterTrigger2D(FrameBase frame, EntityRef character, Hit hit);
  }
}

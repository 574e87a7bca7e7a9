/*
 * Rotation modes for a simple line's end: static, facing towards or away.
 */
using Photon.Deterministic;
using Quantum.Inspector;

namespace Quantum
{
  public enum SimpleLineEndRotationMode
  {
    Static,
    FaceTowards,
    FaceAway
  }
}

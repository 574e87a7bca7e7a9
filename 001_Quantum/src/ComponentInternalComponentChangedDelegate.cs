/*
 * Callback signature taking a frame, an entity and a raw component pointer.
 */
using System.Runtime.CompilerServices;
using Photon.Deterministic;
using Quantum.Core;

namespace Quantum {
  internal unsafe delegate void ComponentInternalComponentChangedDelegate(FrameBase frame, EntityRef entity, void* component);
}

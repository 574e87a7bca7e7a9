/*
 * Creates a pooled manifold for two entities and queues it for the narrowphase, unless vertical
 * transforms are enabled and both entities' height ranges fail to overlap.
 */
using System;

namespace Quantum.Core {
  public partial class DynamicScene {
     internal unsafe void GenerateCollisionPair(DynamicSceneEntity a, DynamicSceneEntity b, Boolean raiseCollisionEvent) {
      if ((*_settings).UseVerticalTransform) {
        var aVertical = a.Transform2DVertical;
        var bVertical = b.Transform2DVertical;
        if (aVertical != null && bVertical != null) {
          // The ranges [Position, Position + Height] are inclusive, so ranges that only touch
          // still form a pair.
          if (!((*aVertical).Position.RawValue + (*aVertical).Height.RawValue >= (*bVertical).Position.RawValue && (*bVertical).Position.RawValue + (*bVertical).Height.RawValue >= (*aVertical).Position.RawValue)) {
            return;
          }
        }
      }

      
      var m = GetPair();
      m.A = a;
      m.B       = b;
      
      m.RaiseCollisionEvent = raiseCollisionEvent;
      _contextData._pairs.Add(m);
    }
  }
}

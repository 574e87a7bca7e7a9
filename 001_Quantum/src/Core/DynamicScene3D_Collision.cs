using System;
using Photon.Deterministic;

namespace Quantum.Core {
  public unsafe partial class DynamicScene3D {
    
    internal void GenerateManifolds(FrameBase frame, ICollisionCallbacks callbacks) {
      // precalc
      if (_settings->IsMultithreaded) {
        // The delegate is cached so the job processor does not allocate one each frame.
        narrowPhase ??= ProcessPair;
        // Narrow phase only. Callbacks and list changes run afterwards on the calling thread, in
        // pair order, which keeps results deterministic.
        frame.Context.ArrayJobProcessor.Process(narrowPhase, (object[])null, _contextData._pairs3D.Items, _contextData._pairs3D.Count);
      } else {
        for (int i = 0; i < _contextData._pairs3D.Count; i++) {
          ProcessPair(null, _contextData._pairs3D[i]);
        }
      }
      
      // The pair list is cleared after this loop. Every manifold is either released to the pool or moved
      // to _contacts.
      for (int i = 0; i < _contextData._pairs3D.Count; i++) {
        var m = _contextData._pairs3D[i];
        var isTrigger = m.A.DynamicBody->IsTrigger || m.B.DynamicBody->IsTrigger;

        
        if (!m.Ignore) {
          // Triggers raise an event but are never solved, so their manifold is returned to the
          // pool at once.
          if (isTrigger) {
            callbacks.OnTrigger3D(m);
            ReleasePair(m);
          } else {
            if (m.RaiseCollisionEvent) {
              callbacks.OnCollision3D(m);
              // callback can set ignore flag, so check again
              if (m.Ignore) {
                ReleasePair(m);
                continue;
              }
            }

            // Ownership passes to the contact list. PositionCorrection releases these manifolds at
            // the end of the step.
            _contextData._contacts.Add(m);
          }
        } else {
          ReleasePair(m);
        }
      }
      _contextData._pairs3D.Clear();
    }

    // Applies the impulses of all contacts, either per island or over the whole contact list
    internal void SolveManifolds(FrameBase frame) {
      // Parallel solving is only used with islands, because the manifolds of different islands
      // touch different bodies.
      if (_settings->IsMultithreaded && _settings->UseIslandsForSleepDetection) {
        solver ??= ProcessIsland;
        frame.Context.ArrayJobProcessor.Process(solver, (object[])null, _contextData._islands3D.Items, _contextData._islands3D.Count);
        return;
      }

      if (!_settings->UseIslandsForSleepDetection) {
        // A sequential Gauss-Seidel style pass. Each impulse sees the velocities already changed
        // by earlier ones, so iteration order affects the result.
        for (int its = _settings->SolverIterations - 1; its >= 0; its--) {
          for (int i = _contextData._contacts.Count - 1; i >= 0; i--) {
            ApplyImpulse(_contextData._contacts[i], deltaTime);
          }
        }
        return;
      }

      // Single-threaded island path. Contacts that ended up in no island are not solved here.
      for (int i = _contextData._islands3D.Count - 1; i >= 0; i--) {
        ProcessIsland(null, _contextData._islands3D.Items[i]);
      }
    }
    
    // Generates a (new) manifold from two bounding volume scene entries
    internal void GeneratePair(DynamicScene3DEntity a, DynamicScene3DEntity b, bool raiseCollisionEvent) {
      var m = GetPair();
      m.A = a;
      m.B = b;
      m.RaiseCollisionEvent = raiseCollisionEvent;
      _contextData._pairs3D.Add(m);
    }
    
    // Takes a manifold from the pool or creates a new one
    internal Manifold3D GetPair() {
      // An empty pool allocates a new manifold. Released manifolds return through ReleasePair.
      if (_contextData._manifold3DPool.Count == 0) {
        return new Manifold3D();
      }
      return _contextData._manifold3DPool.Pop();
    }
    // Pool the collision data until the next frame
    internal void ReleasePair(Manifold3D m) {
      // Every per-pair field must be reset here. A pooled manifold that keeps old contacts, flags
      // or its island would corrupt the next pair that uses it.
      m.A = null;
      m.B = null;
      m.Ignore = false;
      m.contactPointsSize = 0;
      m.flipped = false;
      // The four slots match the fixed contactPoints capacity.
      m.contactPoints[0] = default;
      m.contactPoints[1] = default;
      m.contactPoints[2] = default;
      m.contactPoints[3] = default;
      m.Island = null;

      _contextData._manifold3DPool.Push(m);
    }
  }
}

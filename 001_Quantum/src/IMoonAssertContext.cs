/*
 * Implementers provide two checks, one for the main thread and one for the simulation thread.
 */
using Photon.Deterministic;
using System;

namespace Quantum {
    public interface IMoonAssertContext {
        void AssertIsMainThread();
        void AssertIsSimThread();
    }
}

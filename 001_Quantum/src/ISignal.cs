/*
 * A signal exposes only a read-only integer, RuntimeIndex, and nothing else.
 */
using System;

namespace Quantum {
    public interface ISignal {
        Int32 RuntimeIndex {
            get;
        }

    }
}

/*
 * Serializable container for the runtime and session configs, per-tick input history, a length,
 * and raw frame bytes with an initial frame number and its data.
 */
namespace Quantum
{
    using System;
    using Photon.Deterministic;

    [Serializable]
    public class ReplayFile
    {
        public RuntimeConfig RuntimeConfig;
        public DeterministicSessionConfig DeterministicConfig;
        public DeterministicTickInputSet[] InputHistory;
        public Int32 Length;
        public Byte[] Frame;
        public Int32 InitialFrame;
        public Byte[] InitialFrameData;
    }
}

/*
 * Extension methods that reset a tick input, fill it from a temporary frame input, and test
 * whether every input in a set has been filled. The reset writes Tick 0, and the completeness test
 * reads that same value as its empty marker.
 */
namespace Quantum
{
    using Photon.Deterministic;

    public static class InputProviderExtensions
    {
        public static void Clear(this DeterministicTickInput input)
        {
            input.Tick = 0;
            input.PlayerIndex = 0;
            input.DataArray = null;
            input.DataLength = 0;
            input.Flags = 0;
            input.Rpc = null;
        }

        public static void Set(this DeterministicTickInput input, DeterministicFrameInputTemp temp)
        {
            input.Tick = temp.Frame;
            input.PlayerIndex = temp.Player;
            // DataArray is taken from temp.CloneData(), and its length is stored separately from
            // temp.DataLength.
            input.DataArray = temp.CloneData();
            input.DataLength = temp.DataLength;
            input.Flags = temp.Flags;
            input.Rpc = temp.Rpc;
        }

        public static bool IsComplete(this DeterministicTickInputSet set)
        {
            for (int i = 0; i < set.Inputs.Length; i++)
            {
                // Any input still at Tick 0 makes the set incomplete. An empty Inputs array has
                // nothing to fail, so it counts as complete.
                if (set.Inputs[i].Tick == 0)
                {
                    return false;
                }
            }

            return true;
        }
    }
}

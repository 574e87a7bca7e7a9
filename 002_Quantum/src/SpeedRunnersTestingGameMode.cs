/*
 * Starts play as soon as loading ends: after the shared base setup, it plays stage music and
 * enables player input and NPCs.
 */
using Photon.Deterministic;
using Quantum.Inspector;

namespace Quantum
{
    [System.Serializable]
    public unsafe class SpeedRunnersTestingGameMode : SpeedRunnersBaseGameMode 
    {
        public override void OnLoadingFinished(Frame frame)
        {
            base.OnLoadingFinished(frame);

            frame.Events.PlayStageMusic();
            EnablePlayersInput(frame);
            // Must stay after the base call, which disables NPCs during its setup.
            EnableNPCs(frame);
        }
    }
}

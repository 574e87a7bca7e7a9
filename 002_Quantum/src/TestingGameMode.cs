/*
 * After base loading, the testing mode calls EnableCharacters with false, enables player input and
 * focuses the camera, in that order.
 */
using Photon.Deterministic;
using System;
using Quantum;
using Quantum.Inspector;

namespace Quantum
{
	// Testing Gamemode
	[Serializable]
	public class TestingGameMode : BaseGameMode
	{
		public override void OnLoadingFinished(Frame frame)
		{
			base.OnLoadingFinished(frame);

			EnableCharacters(frame, false);
			EnablePlayersInput(frame);
			FocusCamera(frame);
		}
	}
}

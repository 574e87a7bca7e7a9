/*
 * Base for behaviours whose end frame is a serialized field that defaults to -1.
 */
namespace Quantum
{
	public abstract class StateBehaviourWithEndFrame : StateBehaviour
	{
		public int EndFrame = -1;

		public override int GetEndFrame()
		{
			return EndFrame;
		}
	}
}

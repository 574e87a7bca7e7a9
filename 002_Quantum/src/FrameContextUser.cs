using Photon.Deterministic;
using Quantum.Core;

namespace Quantum
{
	/// <summary>
	/// The user context object for the simulation that all frames (both predicted and verified) share.
	/// </summary>
	public class FrameContextUser : Quantum.Core.FrameContext
	{
		/// <summary>
		/// Initializes the <see cref="FrameContextUser"/>.
		/// </summary>
		/// <param name="args">The context arguments.</param>
		public FrameContextUser(Quantum.Core.FrameContext.Args args) : base(args)
		{
		}

		/// <summary>
		/// Common disposing used for predicted and verified Frames.
		/// </summary>
		public sealed override void Dispose()
		{
			// Sealed, so no subclass can replace disposal. This one path serves both predicted and
			// verified frames.
			base.Dispose();
		}
	}
}

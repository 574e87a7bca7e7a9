/*
 * Schedules no work: Schedule returns the incoming handle unchanged, so such a system adds no task
 * of its own.
 */
using Quantum.Task;

namespace Quantum;

public class SystemSignalsOnly : SystemBase
{
	protected sealed override TaskHandle Schedule(Frame f, TaskHandle taskHandle)
	{
		return taskHandle;
	}
}

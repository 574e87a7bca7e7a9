/*
 * A system whose Update runs as a main-thread task. On the first schedule it registers its
 * callback under a name of the type plus .Update, then reuses that handle for every later
 * schedule. After each Update it can commit queued commands.
 */
using Quantum.Core;
using Quantum.Task;

namespace Quantum;

public abstract class SystemMainThread : SystemBase
{
	private TaskDelegateHandle _updateHandle;

	private string _update;

	public SystemMainThread()
	{
		_update = GetType().Name + ".Update";
	}

	public abstract void Update(Frame f);

	protected unsafe TaskHandle ScheduleUpdate(Frame f, TaskHandle taskHandle)
	{
		// The handle starts invalid, so registration happens once, on the first ScheduleUpdate.
		if (!_updateHandle.IsValid)
		{
			f.Context.TaskContext.RegisterDelegate(TaskCallback, _update, ref _updateHandle);
		}
		return f.Context.TaskContext.AddMainThreadTask(_updateHandle, null, taskHandle);
	}

	protected override TaskHandle Schedule(Frame f, TaskHandle taskHandle)
	{
		return ScheduleUpdate(f, taskHandle);
	}

	private unsafe void TaskCallback(FrameThreadSafe frame, int start, int count, void* arg)
	{
		// The thread-safe frame is cast back through FrameBase to Frame so that Update receives
		// the full frame type.
		Update((Frame)(FrameBase)frame);
		// When CommitCommandsMode is InBetweenSystems, commands queued during this Update are
		// committed right after it returns.
		if (((FrameBase)frame).CommitCommandsMode == CommitCommandsModes.InBetweenSystems)
		{
			((FrameBase)frame).Unsafe.CommitAllCommands();
		}
	}
}

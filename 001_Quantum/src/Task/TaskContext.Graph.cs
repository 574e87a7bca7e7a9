using System;
using System.Threading;
using Quantum.Profiling;

namespace Quantum.Task {
  public partial class TaskContext {

    /// <summary>
    /// Adds a task of itemsCount items cut into slicesCount slices; each slice is one call of the
    /// delegate with its start and count. Main thread tasks run only on thread 0.
    /// </summary>
    unsafe TaskHandle AddTask(TaskDelegateHandle taskHandle, void* taskArg, int itemsCount, int slicesCount, bool mainThread, bool root) {
      if (_tasksCount == MAX_TASK_DELEGATES) {
        throw new InvalidOperationException("Out of Task slots");
      }

      TaskStruct* task    = &_tasks[_tasksCount++];
      task->Callback      = taskHandle.Id;
      task->Arg           = taskArg;
      task->ItemsCount    = itemsCount;
      task->SlicesCount   = slicesCount;
      task->MainThread    = mainThread;
      task->Root          = root;
      task->ParentsCount  = 0;
      task->ChildrenCount = 0;
      task->ParentsDone.Exchange(0);
      task->SlicesTaken.Exchange(0);
      task->SlicesDone.Exchange(0);
      task->State.Exchange(TASK_CAN_NOT_RUN);
      return new TaskHandle(task);
    }

    /// <summary>
    /// Marks the task done and lets each child whose parents are now all done run. A task is
    /// completed once only; later calls do nothing.
    /// </summary>
    unsafe void CompleteTask(TaskStruct* task) {
      if (task->State.Exchange(TASK_DONE) == TASK_DONE) {
        return;
      }
      for (int c = 0; c < task->ChildrenCount; c++) {
        TaskStruct* child = &_tasks[task->Children[c]];
        if (child->ParentsDone.IncrementPre() == child->ParentsCount) {
          // A child already cleared by ClearAndCompleteTaskRecursive stays done.
          child->State.CompareExchange(TASK_CAN_RUN, TASK_CAN_NOT_RUN);
        }
      }
      MarkDone(task->Id);
    }

    /// <summary>
    /// Marks the task and all tasks below it done without running them.
    /// </summary>
    unsafe void ClearAndCompleteTaskRecursive(int taskIndex) {
      TaskStruct* task = &_tasks[taskIndex];
      task->SlicesCount = 0;
      if (task->State.Exchange(TASK_DONE) == TASK_DONE) {
        return;
      }
      MarkDone(taskIndex);
      for (int c = 0; c < task->ChildrenCount; c++) {
        ClearAndCompleteTaskRecursive(task->Children[c]);
      }
    }

    /// <summary>
    /// True when the task is reached from the simulation root, the first root task added this
    /// frame.
    /// </summary>
    unsafe bool ScanForSimulationRootTask(int taskIndex) {
      int rootIndex = 0;
      while (rootIndex < _tasksCount && _tasks[rootIndex].Root == false) {
        rootIndex++;
      }
      if (rootIndex == _tasksCount) {
        return false;
      }

      // Depth-first walk down the children; each task is pushed at most once.
      bool* visited = stackalloc bool[_tasksCount];
      int*  stack   = stackalloc int[_tasksCount];
      int   count   = 0;
      stack[count++]     = rootIndex;
      visited[rootIndex] = true;
      while (count > 0) {
        TaskStruct* task = &_tasks[stack[--count]];
        for (int c = 0; c < task->ChildrenCount; c++) {
          int child = task->Children[c];
          if (child == taskIndex) {
            return true;
          }
          if (visited[child] == false) {
            visited[child] = true;
            stack[count++] = child;
          }
        }
      }
      return false;
    }

    unsafe void MarkDone(int taskIndex) {
      fixed (int* bits = _tasksDone.Tasks) {
        Interlocked.Or(ref bits[taskIndex >> 5], 1 << (taskIndex & 31));
      }
    }

    unsafe bool IsGraphDone() {
      fixed (int* bits = _tasksDone.Tasks) {
        int full = _tasksCount >> 5;
        for (int w = 0; w < full; w++) {
          if (Volatile.Read(ref bits[w]) != -1) {
            return false;
          }
        }
        int rest = _tasksCount & 31;
        return rest == 0 || Volatile.Read(ref bits[full]) == (1 << rest) - 1;
      }
    }

    private partial class WorkerThread {

      /// <summary>
      /// Runs slices of runnable tasks until every task of the graph is done. Any thread may run
      /// any slice of a threaded task; main thread tasks are left to thread 0. The thread that
      /// finishes a task's last slice completes the task.
      /// </summary>
      internal static unsafe void TaskExecuteGraph(TaskContext context, int threadIndex, Profiler profiler) {
        var frame        = new FrameThreadSafe(context._frame, threadIndex);
        var isMainThread = threadIndex == 0;
        var spinWait     = new SpinWait();

        while (context.IsGraphDone() == false) {
          var didWork = false;
          for (int i = 0; i < context._tasksCount; i++) {
            TaskStruct* task = &context._tasks[i];
            if (task->State.Value != TASK_CAN_RUN || (task->MainThread && isMainThread == false)) {
              continue;
            }

            for (int slice = task->SlicesTaken.IncrementPost(); slice < task->SlicesCount; slice = task->SlicesTaken.IncrementPost()) {
              ref TaskDelegateReference taskDelegate = ref context._taskDelegates[task->Callback];
              task->GetSlice(slice, out var start, out var count);
              profiler.Start(taskDelegate.Sample);
              try {
                taskDelegate.Delegate(frame, start, count, task->Arg);
              }
              catch (Exception e) {
                // Logged so the rest of the graph still runs and no thread waits forever.
                Log.Exception(e);
              }
              profiler.End();
              didWork = true;

              if (task->SlicesDone.IncrementPre() == task->SlicesCount) {
                context.CompleteTask(task);
              }
            }
          }

          if (didWork) {
            spinWait.Reset();
          } else {
            spinWait.SpinOnce(-1);
          }
        }
      }
    }
  }
}

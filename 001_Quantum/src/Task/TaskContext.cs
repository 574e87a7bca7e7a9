/*
 * Schedules a per-frame graph of tasks over native task records and a fixed set of worker threads,
 * one per reported core with a minimum of one. Delegates are registered once into numbered slots,
 * and tasks are added between BeginFrame and EndFrame. EndFrame validates roots and main-thread
 * tasks, hands the worker entries to the frame context's task runner, and runs the graph on the
 * calling thread as thread 0. The calling thread then keeps serving resource manager updates until
 * the runner reports completion. SlicePerThread splits array ranges into slices for threaded work.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Photon.Deterministic;
using Quantum;
using Quantum.Collections;
using Quantum.Core;
using Quantum.Physics2D;
using Quantum.Physics3D;
using Quantum.Profiling;

namespace Quantum.Task {
  public partial class TaskContext {

    const        int TASK_CAN_NOT_RUN = 0;
    const        int TASK_CAN_RUN     = 1;
    const        int TASK_DONE        = 2;
    const        int MAX_TASK_DELEGATES  = 1024;
    public int ThreadCount    => _threads.Length;
    /// <summary>
    /// Upper bound on the number of slices SlicePerThread produces, and therefore the size the
    /// slices buffer must have.
    /// </summary>
    public int SlicePerThreadMaxCount => ThreadCount * 2;
    
    public int TaskCount { get { return _tasksCount; } }

    unsafe          TaskStruct* _tasks;
    int             _tasksCount;
    TasksDone       _tasksDone;
    unsafe          TaskStruct*[] _taskRoots;
    int             _taskRootsCount;
    int             _taskDelegatesCount = 0;
    volatile bool   _running;
    WorkerThread[]  _threads;
    Action[]        _threadsActions;
    ProfilerContext _profilerContext;
    Profiler        _profilerMainThread;
    /// <summary>
    /// Slot 0 is never filled because registered handles start at 1, which leaves Id 0 to mean
    /// unregistered.
    /// </summary>
    TaskDelegateReference[] _taskDelegates = new TaskDelegateReference[MAX_TASK_DELEGATES];

    FrameBase _frame;
    FrameContext _frameContext;

    public unsafe TaskContext(Native.Allocator allocator, DeterministicPlatformInfo platformInfo, ProfilerContext profilerContext, FrameContext frameContext) {
      // Set main thread prio
      System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;

      _profilerContext = profilerContext;

      _frameContext = frameContext;
      _running      = true;
      _tasksDone    = new TasksDone();

      _taskRoots = new TaskStruct*[MAX_TASK_DELEGATES];

      _profilerMainThread = profilerContext.CreateProfilerForTaskThread(0, "Main Thread");

      // One cleared native record for every possible task, each tagged with its own index as Id.
      _tasks = (TaskStruct*)allocator.AllocAndClear(sizeof(TaskStruct) * MAX_TASK_DELEGATES);
      for (int i = 0; i < MAX_TASK_DELEGATES; i++) {
        _tasks[i].Id = i;
      }

      // Thread 0 stands for the calling thread. Only the other threads' ExecuteGraph entries go to
      // the task runner, because EndFrame runs thread 0's share itself.
      _threads = new WorkerThread[Math.Max(1, platformInfo.CoreCount)];
      List<Action> tempThreadActions = new List<Action>();
      for (int i = 0; i < _threads.Length; i++) {
        _threads[i] = new WorkerThread(this, i == 0, i, platformInfo);
        if (i > 0) {
          tempThreadActions.Add(_threads[i].ExecuteGraph);
        }
      }
      _threadsActions = tempThreadActions.ToArray();
    }

    public unsafe TaskSlicer SlicePerThread(int arrayCount, TaskSlice* slices) {
      return SlicePerThread(null, arrayCount, slices);
    }

    public unsafe TaskSlicer SlicePerThread(AtomicInt* arrayIndexer, int arrayCount, TaskSlice* slices) {
      // A single thread gets one slice; otherwise there are twice as many slices as threads, and
      // the remainder adds one extra item to each of the first slices. For 10 items on 4 threads,
      // 8 slices with base size 1 and remainder 2 give ranges 0-2 and 2-4, then single items up to
      // 10.
      int numSlices = (ThreadCount == 1) ? 1 : ThreadCount * 2;

      // slice the workload by threads
      int optimalSliceSize = (arrayCount / numSlices);
      int leftover = arrayCount % numSlices;

      // With fewer items than slices, each item becomes its own slice, so 3 items give 3 slices
      // and 0 items give none.
      if (optimalSliceSize == 0) {
        numSlices = leftover;
        for (int s = 0; s < leftover; ++s) {
          slices[s].StartInclusive = s;
          slices[s].EndExclusive = s + 1;
        }
      } else {
        int n = 0;
        for (int s = 0; s < numSlices; ++s) {
          int leftOverForSlice = (s < leftover) ? 1 : 0;
          int sliceSize = optimalSliceSize + leftOverForSlice;
          slices[s].StartInclusive = n;
          slices[s].EndExclusive = n + sliceSize;
          n += sliceSize;
        }
      }

      return new TaskSlicer(arrayIndexer, slices, numSlices);
    }

    public void BeginFrame(FrameBase frame) {
      _tasksCount    = 0;
      _taskRootsCount = 0;
      _frame         = frame;
      // A new TasksDone zeroes the per-frame completion counters.
      _tasksDone     = new TasksDone();
    }

    public unsafe void EndFrame() {
      if (_tasksCount == 0) {
        // Early out for when no tasks are scheduled
        return;
      }

      HostProfiler.Start("Quantum.TaskContext.EndFrame");

      HostProfiler.Start("Prepare Task Graph");
      for (int i = 0; i < _tasksCount; i++) {

        TaskStruct* task = &_tasks[i];

        // A parentless root task is recorded and completed at once so its children can start. A
        // parentless non-root task is cleared together with its children and reported.
        if (task->ParentsCount == 0) {
          // Check for root tasks with no dependancy
          if (task->Root) {
            _taskRoots[_taskRootsCount++] = task;
            CompleteTask(task);
          } else {
            ClearAndCompleteTaskRecursive(i);
            Log.Error("Task " + _taskDelegates[task->Callback].Name + " scheduled with no dependency. The task and all it's children will not execute.");
          }
        } else {
          if (task->MainThread) {
            // Check that main thread task is a child of the appropriate root task
            if (!ScanForSimulationRootTask(i)) {
              Log.Error("Task " + _taskDelegates[task->Callback].Name + " was scheduled as a Main Thread task outside of the simulation task root. The task and all it's children will not execute.");
              ClearAndCompleteTaskRecursive(i);
            }
          }

          if (task->SlicesCount == 0) {
            // Handle bare tasks with no slices, they must complete here
            CompleteTask(task);
          }
        }
      }
      HostProfiler.End();

      HostProfiler.Start("Schedule Task Runner");
      // Workers start on the runner before the calling thread joins in, so thread 0 works on the
      // same graph.
      _frameContext.TaskRunner.Schedule(_threadsActions);
      HostProfiler.End();

      // Exceptions from the calling thread's share are logged rather than rethrown, so the wait
      // below still runs and the frame reference is still dropped.
      try {
        // Run the queue on main thread too
        HostProfiler.Start("WorkerThread.TaskExecuteGraph");
        WorkerThread.TaskExecuteGraph(this, 0, _profilerMainThread);
        HostProfiler.End();
      }
      catch (Exception e) {
        Log.Exception(e);
      }

      // Wait for the Task graph, meanwhile the resource manager does its main thread work
      while (_frameContext.TaskRunner.PollForComplete() == false) {
        _frameContext.AssetDB.ResourceManager.MainThreadUpdate(_profilerMainThread);
      }

      // The frame reference is dropped only once every task is done.
      _frame = null;

      HostProfiler.End();
    }

    internal void SimulationBegin() {

    }

    internal void SimulationEnd() {
      _frameContext.AssetDB.ResourceManager.MainThreadSimulationEnded();
    }

    internal unsafe void Dispose() {
      // Clears the running flag with a volatile write before freeing the native task records.
      Volatile.Write(ref _running, false);

      _frameContext.Allocator.Free(_tasks);
    }

    public void RegisterDelegate(TaskDelegate taskDelegate, string name, ref TaskDelegateHandle taskDelegateHandle) {
      // A handle with a non-zero Id counts as registered and is left unchanged, so registering
      // again with the same handle does nothing. New Ids run from 1, and the check refuses once
      // the count reaches 1023, so 1023 is the highest Id handed out.
      if (taskDelegateHandle.Id == 0) {
        if ((_taskDelegatesCount + 1 >= MAX_TASK_DELEGATES)) {
          throw new InvalidOperationException("Out of Task Delegate slots");
        }
        taskDelegateHandle = new TaskDelegateHandle(++_taskDelegatesCount);

        // Throws if the slot already holds a delegate.
        if (_taskDelegates[taskDelegateHandle.Id].Delegate != null) {
          throw new InvalidOperationException();
        }

        _taskDelegates[taskDelegateHandle.Id].Delegate = taskDelegate;
        // The profiler sample label is the name with a fixed suffix appended.
        _taskDelegates[taskDelegateHandle.Id].Sample   = name + " #13a0cf";
        _taskDelegates[taskDelegateHandle.Id].Name     = name;
      }
    }

    public unsafe TaskHandle AddSingletonTask(TaskDelegateHandle taskHandle, void* taskArg) {
      return AddTask(taskHandle, taskArg, 1, 1, false, false);
    }

    public unsafe TaskHandle AddSingletonTask(TaskDelegateHandle taskHandle, void* taskArg, TaskHandle dependancy) {
      TaskHandle task = AddSingletonTask(taskHandle, taskArg);
      task.AddDependency(dependancy);
      return task;
    }

    public unsafe TaskHandle AddThreadedTask(TaskDelegateHandle taskHandle, void* taskArg) {
      // Threaded tasks use one unit per thread, capped at 32.
      var taskCount = Math.Min(32, _threads.Length);
      return AddTask(taskHandle, taskArg, taskCount, taskCount, false, false);
    }

    public unsafe TaskHandle AddThreadedTask(TaskDelegateHandle taskHandle, void* taskArg, TaskHandle dependancy) {
      TaskHandle task = AddThreadedTask(taskHandle, taskArg);
      task.AddDependency(dependancy);
      return task;
    }

    public unsafe TaskHandle AddMainThreadTask(TaskDelegateHandle taskHandle, void* taskArg, TaskHandle dependancy) {
      // Main-thread tasks always take a dependency, and EndFrame drops any that do not descend
      // from the simulation root.
      TaskHandle task = AddTask(taskHandle, taskArg, 1, 1, true, false);
      task.AddDependency(dependancy);
      return task;
    }

    public unsafe TaskHandle AddRootTask() {
      // A root has no delegate and no argument; EndFrame completes it while preparing the graph,
      // which releases its dependants.
      return AddTask(new TaskDelegateHandle(), null, 0, 0, true, true);
    }

    private partial class WorkerThread {

      private TaskContext    _context;
      private Profiler       _profiler;
      private int            _threadIndex;

      public WorkerThread(TaskContext context, bool isMainThread, int threadIndex, DeterministicPlatformInfo platformInfo) {
        _context = context;
        _threadIndex = threadIndex;

        // The main thread reuses the context's main profiler; every other thread gets a profiler
        // registered under its own thread index.
        if (isMainThread) {
          _profiler = _context._profilerMainThread;
        } else {
          _profiler = _context._profilerContext.CreateProfilerForTaskThread(_threadIndex, "Worker Thread #" + _threadIndex);
        }
      }

      public void ExecuteGraph() {
        // Each worker clears its samples before running its share of the graph for the frame.
        _profiler.Reset();
        TaskExecuteGraph(_context, _threadIndex, _profiler);
      }

      /// <summary>
      /// Fixed-capacity circular queue over pointer storage supplied by the caller: Push writes at
      /// head and Pop advances tail, both wrapping at capacity. Neither method checks count, so
      /// callers must not push when the queue is full or pop when it is empty.
      /// </summary>
      private struct TaskRingBuffer {
        public int          _head;
        public int          _tail;
        public int          _count;
        public int          _capacity;
        public unsafe TaskStruct** _items;

        public unsafe TaskRingBuffer(TaskStruct** items, int capacity) {
          _items    = items;
          _head     = 0;
          _tail     = 0;
          _count    = 0;
          _capacity = capacity;
        }

        public unsafe void Push(TaskStruct* item) {
          _items[_head] = item;
          _head         = (_head + 1) % _capacity;
          ++_count;
        }

        public void Pop() {
          _tail = (_tail + 1) % _capacity;
          --_count;

        }
      }
    }

    private struct TaskDelegateReference {
      public string       Name;
      public string       Sample;
      public TaskDelegate Delegate;
    }

    unsafe struct TasksDone {
      /// <summary>
      /// 32 counters, zeroed on each BeginFrame by creating a new instance.
      /// </summary>
      public fixed int Tasks[32];
    }
  }
}

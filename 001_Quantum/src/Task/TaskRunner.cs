/*
 * Runs one action per background worker thread and lets the caller poll for completion. Schedule
 * sets a pending count, then hands action i to worker i, starting threads only when there are too
 * few. Each worker decrements the count after its action, even one that threw. Dispose sets the
 * flag and wakes every worker so each thread returns.
 */
namespace Quantum.Task {
  using System;
  using System.Collections.Generic;
  using System.Threading;

  /// <summary>
  /// Runs the worker actions of a task graph (TaskContext.EndFrame), each on its own background
  /// thread; the threads are made on first use and kept for later frames.
  /// </summary>
  public sealed class TaskRunner : IDisposable {
    readonly List<Worker> _workers = new List<Worker>();
    int                   _pending;
    volatile bool         _disposed;

    public void Schedule(Action[] actions) {
      // Written before any worker is woken, so no decrement can come ahead of it; with zero
      // actions PollForComplete is true at once.
      Volatile.Write(ref _pending, actions.Length);
      for (int i = 0; i < actions.Length; i++) {
        if (i == _workers.Count) {
          var worker = new Worker();
          worker.Thread = new Thread(() => Run(worker)) { IsBackground = true, Name = "Quantum Task Runner #" + (i + 1) };
          worker.Thread.Start();
          _workers.Add(worker);
        }
        _workers[i].Action = actions[i];
        _workers[i].Signal.Release();
      }
    }

    public bool PollForComplete() {
      return Volatile.Read(ref _pending) == 0;
    }

    public void Dispose() {
      _disposed = true;
      foreach (var worker in _workers) {
        worker.Signal.Release();
      }
      _workers.Clear();
    }

    void Run(Worker worker) {
      for (;;) {
        worker.Signal.Wait();
        // A wake from Dispose ends the thread instead of running an action.
        if (_disposed) {
          return;
        }
        try {
          worker.Action();
        }
        catch (Exception e) {
          Log.Exception(e);
        }
        Interlocked.Decrement(ref _pending);
      }
    }

    sealed class Worker {
      public readonly SemaphoreSlim Signal = new SemaphoreSlim(0);
      public Thread                 Thread;
      public Action                 Action;
    }
  }
}

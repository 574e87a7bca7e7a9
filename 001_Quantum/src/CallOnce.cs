using System.Runtime.CompilerServices;
using System.Threading;
using System;

namespace Quantum
{
  public static partial class CallOnce<T>
  {
    private static bool _initAcquired;
    private static bool _initFinished;
    
    /// <summary>
    /// Calls <param name="action"></param> exactly once. Waits if another thread already called.
    /// </summary>
    public static void Invoke(Action action)
    {
      // Once the flag is acquired, later callers spin here until the first caller's action has
      // finished, so no caller returns early.
      if (Volatile.Read(ref _initAcquired))
      {
        while (!Volatile.Read(ref _initFinished)) ;
      }
      else
      {
        lock (typeof(Lock))
        {
          if (Volatile.Read(ref _initAcquired))
          {
            while (!Volatile.Read(ref _initFinished)) ;
            return;
          }

          // Acquired is set before action runs; if action throws, _initFinished stays false and
          // later callers keep spinning.
          Volatile.Write(ref _initAcquired, true);

          action();

          Volatile.Write(ref _initFinished, true);
        }
      }
    }
  }
}

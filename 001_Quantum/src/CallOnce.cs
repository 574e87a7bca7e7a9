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
        while (!Volatile.Read(ref _initFinished))
        {
          if (!Volatile.Read(ref _initAcquired))
          {
            Invoke(action);
            return;
          }
        }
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

          // Acquired is set before action runs; if action throws, acquired is cleared again so a
          // later caller runs action.
          Volatile.Write(ref _initAcquired, true);

          try
          {
            action();
          }
          catch
          {
            Volatile.Write(ref _initAcquired, false);
            throw;
          }

          Volatile.Write(ref _initFinished, true);
        }
      }
    }
  }
}

/*
 * Tracks one static asset and its loading state; State changes only by atomic compare-exchange.
 * The state values are ordered so that loading can only move forward: not loaded (0), loading (3),
 * loaded (5), with force-unloading (6) as a side step out of loaded.
 */
using System;
using System.Runtime.CompilerServices;
using Quantum.Task;

namespace Quantum {
  [System.Serializable]
  public class AssetResource {
    internal const Int32 STATE_NOT_LOADED      = 0;
    internal const Int32 STATE_IS_LOADING      = 3;
    internal const Int32 STATE_IS_LOADED       = 5;
    internal const Int32 STATE_FORCE_UNLOADING = 6;

    public  AssetGuid   Guid;
    public  string      Path;
    
    internal AssetObject Asset;
    internal AtomicInt   State;

    public AssetObjectIdentifier Identifier => new AssetObjectIdentifier {
      Guid = Guid,
      Path = Path,
    };

    public Boolean IsLoaded => State.Value == STATE_IS_LOADED;

    internal  Boolean HasPath {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get { return !string.IsNullOrEmpty(Path); }
    }

    /// <summary>
    /// A move to force-unloading starts only from loaded, and a move back to not loaded only from
    /// force-unloading. Any other target fails while a force-unload is pending, after first trying
    /// to put the state back to loaded. Otherwise the state may only rise, and the loop retries
    /// when another thread wins the exchange. For example, going from 0 to 3 succeeds, and a second
    /// caller asking for 3 gets false, or true if allowReentry is set.
    /// </summary>
    internal Boolean TryTransition(Int32 newLoadingState, Boolean allowReentry = false) {
      if (newLoadingState == STATE_FORCE_UNLOADING) {
        return State.CompareExchange(STATE_FORCE_UNLOADING, STATE_IS_LOADED) == STATE_IS_LOADED;
      }
      if (newLoadingState == STATE_NOT_LOADED) {
        return State.CompareExchange(STATE_NOT_LOADED, STATE_FORCE_UNLOADING) == STATE_FORCE_UNLOADING;
      }

      while (true) {
        var currentState = State.Value;
        if (currentState == STATE_FORCE_UNLOADING) {
          var check = State.CompareExchange(STATE_IS_LOADED, STATE_FORCE_UNLOADING);
          Assert.Always(check == STATE_FORCE_UNLOADING || check == STATE_IS_LOADED);
          return false;
        }

        if (currentState >= newLoadingState) {
          return allowReentry && currentState == newLoadingState;
        }

        if (State.CompareExchange(newLoadingState, currentState) == currentState) {
          return true;
        }
      }
    }
  }
}

/*
 * Typed event dispatcher. Each `IDispatchable` type maps to a slot index given at construction.
 * Each slot lazily holds a `DispatchableMeta` with parallel lists of listener, handler, filter,
 * flags and subscription id. Subscribing appends to these lists and returns an id. `InvokeMeta`
 * walks the lists, filters entries, invokes the handlers, prunes dead or once-only entries, and
 * then forwards to `Next`. Handlers may subscribe or unsubscribe while a dispatch runs. In that
 * case a removal only nulls the entry and sets `NeedsCleanup`, and the outermost dispatch compacts
 * the lists when it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Quantum
{
    public abstract class DispatcherBase
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private DispatcherBase _next;

      /// <summary>
      /// If Next doesn't return null, the dispatch will also be propagated to the listeners in the chain of dispatchers.
      /// </summary>
      public DispatcherBase Next => _next;

      /// <summary>
      /// Indices run from 0 to `Count - 1`. `_metaEntries` has the same length, and each entry
      /// stays null until the first subscription to that type.
      /// </summary>
      private readonly Dictionary<Type, int> _typeToIndex;
      private readonly DispatchableMeta[] _metaEntries;

      protected DispatcherBase(Dictionary<Type, int> typeToIndex)
      {
        if (typeToIndex == null)
          throw new ArgumentNullException("typeToIndex");

        // Each value must be in range and unique, so together the values cover 0 to n-1 exactly.
        // For example, ids 0,2,2 throw as duplicates, and ids 0,1,3 throw as out of range.
        var ids = new BitArray(typeToIndex.Count);
        foreach (var pair in typeToIndex)
        {
          if (pair.Key.GetInterface(typeof(IDispatchable).FullName) == null) {
            throw new ArgumentException($"Type {pair.Key} does not implement Quantum.IDispatchable", nameof(typeToIndex));
          }
          if (pair.Value < 0 || pair.Value >= typeToIndex.Count) {
            throw new ArgumentException($"Id out of range for {pair.Key}: {pair.Value}", nameof(typeToIndex));
          }
          if (ids[pair.Value]) {
            throw new ArgumentException($"Duplicate ids: {pair.Value}");
          }
          ids[pair.Value] = true;
        }

        _metaEntries = new DispatchableMeta[typeToIndex.Count];
        _typeToIndex = typeToIndex;
      }

      protected int GetIndex<TDispatchable>() where TDispatchable : IDispatchable
      {
        // The dictionary indexer throws `KeyNotFoundException` for a type that was not in the
        // constructor's map.
        return _typeToIndex[typeof(TDispatchable)];
      }


      /// <summary>
      /// Subscribe to <see cref="TDispatchable"/>. The <paramref name="handler" /> will be invoked if <paramref name="filter"/> is null or <br />
      /// <c>bool</c> returned from from <paramref name="filter"/> == true.<para />
      /// If <paramref name="once"/> is true, <paramref name="handler"/> will be invoked at most once. If <paramref name="filter"/> is not set and <paramref name="once"/> is true, <paramref name="handler"/> will be invoked exactly once.<para />
      /// </summary>
      /// <typeparam name="TDispatchable"></typeparam>
      /// <param name="listener">The subscribing object; the subscription is dropped once the listener is considered dead.</param>
      /// <param name="handler">The callback.</param>
      /// <param name="once"></param>
      /// <param name="filter"></param>
      public DispatcherSubscription Subscribe<TDispatchable>(object listener, DispatchableHandler<TDispatchable> handler, bool once = false, uint flags = 0, DispatchableFilter filter = null) where TDispatchable : IDispatchable {
        // `once` becomes the `Once` bit, ORed into the caller's own flags.
        return SubscribeInternal<TDispatchable>(GetIndex<TDispatchable>(), listener, handler, filter, (once ? DispatcherHandlerFlags.Once : DispatcherHandlerFlags.None) | flags);
      }

      /// <summary>
      /// Removes exactly one subscription.
      /// </summary>
      /// <param name="subscription"></param>
      /// <returns>true if the subscription was removed, false if no matching subscription was found.</returns>
      public bool Unsubscribe(DispatcherSubscription subscription) {
        // A default subscription has id 0, which `UnsubscribeInternal` treats as matching nothing.
        return UnsubscribeInternal(subscription._metaIndex, subscription._subscriptionId);
      }

      /// <summary>
      /// Removes all subscriptions from <paramref name="listener"/>
      /// </summary>
      /// <typeparam name="TDispatchable"></typeparam>
      /// <param name="listener"></param>
      /// <returns>true if anything was removed, false otherwhise</returns>
      public bool UnsubscribeListener<TDispatchable>(object listener) where TDispatchable : IDispatchable
      {
        // The handler is passed as null, so every entry of this listener for this type matches.
        return UnsubscribeInternal(GetIndex<TDispatchable>(), listener, null);
      }

      /// <summary>
      /// Subscribe a handler function to <see cref="TDispatchable"/> without a listener object.
      /// Useful for lambdas or public static methods.
      /// </summary>
      /// <typeparam name="TDispatchable"></typeparam>
      /// <param name="handler"></param>
      /// <param name="once"></param>
      /// <param name="filter"></param>
      public IDisposable SubscribeManual<TDispatchable>(DispatchableHandler<TDispatchable> handler, bool once = false, DispatchableFilter filter = null) where TDispatchable : IDispatchable
      {
        // The dispatcher itself stands in as the listener. It is never null, so the base status
        // check never reports it dead, and only disposing the returned object removes the entry.
        return SubscribeManualInternal(this, GetIndex<TDispatchable>(), handler, filter, once);
      }

      /// <summary>
      /// Subscribe a handler function to <see cref="TDispatchable"/> on behalf of the listener.
      /// </summary>
      public IDisposable SubscribeManual<TDispatchable>(object listener, DispatchableHandler<TDispatchable> handler, bool once = false, DispatchableFilter filter = null) where TDispatchable : IDispatchable
      {
        return SubscribeManualInternal(listener, GetIndex<TDispatchable>(), handler, filter, once);
      }

      protected sealed class HandlerDisposable : IDisposable {
        internal DispatcherSubscription _subscription;
        internal DispatcherBase _dispatcher;

        /// <summary>
        /// Dispose is idempotent: the first call clears `_dispatcher`. The `finally` clears state
        /// even if unsubscribing throws.
        /// </summary>
        public void Dispose() {
          if (_dispatcher == null)
            return;

          try {
            _dispatcher.UnsubscribeInternal(_subscription._metaIndex, _subscription._subscriptionId);
          } finally {
            _dispatcher = null;
            _subscription = default;
          }
        }
      }

      public void Clear()
      {
        // `meta.Clear` asserts that no dispatch is in progress and no cleanup is pending.
        foreach (var meta in _metaEntries) {
          if (meta != null) {
            meta.Clear();
          }
        }
      }

      public void RemoveDeadListners()
      {
        foreach (var meta in _metaEntries) {
          if (meta != null) {
            RemoveDeadListners(meta);
          }
        }
      }

      public bool UnsubscribeListener(object listener) {
        bool found = false;
        foreach (var meta in _metaEntries) {
          if (meta == null) {
            continue;
          }
          // Searches by listener only, across every slot.
          found |= meta.Remove(listener: listener);
        }
        return found;
      }





      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      protected static bool CheckFlag(uint flags, uint flag) => (flags & flag) == flag;

      /// <summary>
      /// In the base class only a null listener counts as dead. An override changes which entries
      /// dispatch and `RemoveDeadListners` prune.
      /// </summary>
      protected virtual ListenerStatus GetListenerStatus(object listener, uint flags) {
        if (listener is null) {
          return ListenerStatus.Dead;
        }
        return ListenerStatus.Active;
      }

      /// <summary>
      /// Returns true if any handler ran here or further along the `Next` chain.
      /// </summary>
      protected bool InvokeMeta(int metaIndex, IDispatchable e)
      {
        var meta = _metaEntries[metaIndex];
        if (meta == null) {
          return false;
        }

        var invoked = false;

        // `count` is the nesting depth for this slot. Only depth 1, the outermost dispatch, may
        // remove entries and shift indices.
        var count = ++meta.InvocationCount;

        try {
          // Entries appended by handlers get indices at or above this value. The loop reads the
          // live `meta.Count`, so they are reached in the same pass.
          var originalListenerCount = meta.Count;
          for (var i = 0; i < meta.Count; i++) {
            var reference = meta.Listeners[i];
            var callFlags = meta.Flags[i];

            var status = reference == null ? ListenerStatus.Dead : GetListenerStatus(reference, callFlags);

            try {
              // A filter returning false makes the entry inactive: skipped this time, but kept.
              if (status == ListenerStatus.Active && meta.Filters[i]?.Invoke(e.Game) == false) {
                status = ListenerStatus.Inactive;
              }

              if (status == ListenerStatus.Active) {
                // skip listeners added during this dispatch if they are flagged so
                if (i >= originalListenerCount) {
                  if (CheckFlag(callFlags, DispatcherHandlerFlags.DontInvokeIfAddedInAHandler)) {
                    // The flag is cleared after skipping, so the entry runs on the next dispatch.
                    meta.SetFlag(i, DispatcherHandlerFlags.DontInvokeIfAddedInAHandler, false);
                    continue;
                  }
                }

                // The entry is marked dead before the call, so the `finally` removes it even if
                // the handler throws.
                if (CheckFlag(callFlags, DispatcherHandlerFlags.Once)) {
                  // stop listening after once (even if dead)
                  status = ListenerStatus.Dead;
                }

                // invoke
                meta.InvokeSingle(meta.Handlers[i], e);

                invoked = true;
              }
            }
            finally {
              // This runs after `continue` and after exceptions too. At depth 1, removal shifts
              // later entries left, so `i` and the boundary step back. For example, with three
              // entries where entry 1 is once-only, `i` returns to 0 and the next pass visits the
              // former entry 2.
              if (status == ListenerStatus.Dead) {
                // if we have a stackframe, we can't cleanup yet
                if (count == 1) {
                  meta.RemoveAt(i);
                  --i;
                  --originalListenerCount;
                }
                else {
                  // Nested dispatches only null the entry, so the indices used by outer loops stay
                  // valid.
                  meta.NeedsCleanup = true;
                  meta.NullifyAt(i);
                }
              }
            }
          }
        }
        finally {
          Assert.Check(count == meta.InvocationCount);
          // Decremented in `finally`, so an exception cannot leave the depth raised.
          --meta.InvocationCount;

          // check for cleanup
          if (count == 1 && meta.NeedsCleanup) {
            meta.NeedsCleanup = false;

            RemoveDeadListners(meta);
          }
        }

        // invoke meta in next dispatcher
        if (Next != null) {
          // This is reached only when this dispatcher has a meta for the slot. The early return
          // above skips the chain otherwise.
          invoked |= Next.InvokeMeta(metaIndex, e);
        }

        return invoked;
      }

      protected DispatcherSubscription SubscribeInternal<TDispatchable>(int metaIndex, object listener, DispatchableHandler<TDispatchable> handler, DispatchableFilter filter, uint flags) where TDispatchable : IDispatchable {
        if (listener == null)
          throw new ArgumentNullException("listener");

        if (handler == null)
          throw new ArgumentNullException("handler");

        if (metaIndex < 0 || metaIndex >= _metaEntries.Length)
          throw new ArgumentOutOfRangeException("metaIndex");

        var meta = _metaEntries[metaIndex];
        if (meta == null) {
          // Created with the concrete type, so `InvokeSingle` can cast back to the typed handler.
          meta = _metaEntries[metaIndex] = DispatchableMeta.Create<TDispatchable>();
        }

        return new DispatcherSubscription {
          _metaIndex = metaIndex,
          _subscriptionId = meta.Add(listener, handler, filter, flags),
        };
      }

      protected IDisposable SubscribeManualInternal<TDispatchable>(object listener, int metaIndex, DispatchableHandler<TDispatchable> handler, DispatchableFilter filter, bool once) where TDispatchable : IDispatchable {
        return new HandlerDisposable() {
          _dispatcher = this,
          _subscription = SubscribeInternal<TDispatchable>(metaIndex, listener, handler, filter, once ? DispatcherHandlerFlags.Once : DispatcherHandlerFlags.None),
        };
      }

      protected bool UnsubscribeInternal(int metaIndex, object listener, Delegate handler) {
        var meta = _metaEntries[metaIndex];
        if (meta == null) {
          return false;
        }
        return meta.Remove(handler, listener);
      }

      protected bool UnsubscribeInternal(int metaIndex, uint subscriptionId) {
        // Id 0 marks a default subscription or a nulled entry, so it never matches.
        if (subscriptionId == 0) {
          return false;
        }
        var meta = _metaEntries[metaIndex];
        if (meta == null) {
          return false;
        }
        return meta.Remove(subscriptionId);
      }

      private void RemoveDeadListners(DispatchableMeta meta) {
        if (meta == null) {
          throw new ArgumentNullException(nameof(meta));
        }

        for (var i = 0; i < meta.Count; i++) {
          // Applies the same dead test as `InvokeMeta`. During a dispatch it only nulls entries,
          // so indices stay stable.
          var status = meta.Listeners[i] == null ? ListenerStatus.Dead : GetListenerStatus(meta.Listeners[i], meta.Flags[i]);

          if (status != ListenerStatus.Dead)
            continue;

          if (meta.InvocationCount == 0) {
            meta.RemoveAt(i--);
          }
          else {
            meta.NullifyAt(i);
          }
        }
      }

      /// <summary>
      /// `Inactive` means skipped for this dispatch but kept. `Dead` means the entry is removed.
      /// </summary>
      public enum ListenerStatus {
        Active,
        Inactive,
        Dead,
      }

      /// <summary>
      /// The five lists are parallel and must stay aligned. Every mutation below touches all of
      /// them at the same index.
      /// </summary>
      protected abstract class DispatchableMeta {
        public readonly List<DispatchableFilter> Filters = new List<DispatchableFilter>();
        public readonly List<uint> Flags = new List<uint>();
        public readonly List<Delegate> Handlers = new List<Delegate>();
        public readonly List<object> Listeners = new List<object>();
        private readonly List<uint> SubscriptionIDs = new List<uint>();

        /// <summary>
        /// `InvocationCount` is the current dispatch nesting depth. `_version` supplies
        /// subscription ids.
        /// </summary>
        public uint InvocationCount = 0;
        public bool NeedsCleanup = false;
        private uint _version = 0;

        public int Count => Listeners.Count;

        public static DispatchableMeta Create<TDispatchable>() where TDispatchable : IDispatchable {
          return new DispatchableMeta<TDispatchable>();
        }

        public uint Add(object listener, Delegate handler, DispatchableFilter filter, uint flags) {
          Assert.Check(Listeners.Count == Handlers.Count);

          if (InvocationCount == 0) {
            // The "added in a handler" flag matters only for entries appended during a dispatch,
            // so it is dropped when nothing is dispatching.
            flags &= ~DispatcherHandlerFlags.DontInvokeIfAddedInAHandler;
          }

          // Pre-increment makes the first id 1, which keeps 0 free to mean "none".
          var id = ++_version;
          Listeners.Add(listener);
          Handlers.Add(handler);
          Filters.Add(filter);
          Flags.Add(flags);
          SubscriptionIDs.Add(id);
          return id;
        }

        public void Clear()
        {
          Assert.Always(!NeedsCleanup);
          Assert.Always(InvocationCount == 0);
          Listeners.Clear();
          Handlers.Clear();
          Flags.Clear();
          Filters.Clear();
          SubscriptionIDs.Clear();
        }

        /// <summary>
        /// A nulled entry has a null listener, so it reads as dead and is skipped by `Remove`. Its
        /// id is 0, so `Remove(uint)` never matches it.
        /// </summary>
        public void NullifyAt(int i) {
          Assert.Check(Listeners.Count == Handlers.Count);
          Listeners[i] = null;
          Handlers[i] = null;
          Flags[i] = 0;
          Filters[i] = null;
          SubscriptionIDs[i] = 0;
        }

        /// <summary>
        /// Ids are unique, so at most one entry is removed.
        /// </summary>
        public bool Remove(uint id) {
          for (int i = 0; i < Count; ++i) {
            if (SubscriptionIDs[i] != id) {
              continue;
            }
            if (InvocationCount == 0) {
              RemoveAt(i--);
            }
            else {
              NeedsCleanup = true;
              NullifyAt(i);
            }
            return true;
          }
          return false;
        }

        /// <summary>
        /// Each filter left null matches anything, so calling with both null removes every live
        /// entry. The listener is compared by reference, and handlers by delegate equality.
        /// </summary>
        public bool Remove(Delegate handler = null, object listener = null) {
          bool found = false;
          for (int i = 0; i < Count; ++i) {
            if (Listeners[i] == null)
              continue;

            if (listener != null && listener != Listeners[i])
              continue;

            if (handler != null && handler != Handlers[i])
              continue;

            found = true;

            if (InvocationCount == 0) {
              RemoveAt(i--);
            }
            else {
              NeedsCleanup = true;
              NullifyAt(i);
            }
          }
          return found;
        }

        public void RemoveAt(int i) {
          Assert.Check(Listeners.Count == Handlers.Count);
          Listeners.RemoveAt(i);
          Handlers.RemoveAt(i);
          Flags.RemoveAt(i);
          Filters.RemoveAt(i);
          SubscriptionIDs.RemoveAt(i);
        }

        public void SetFlag(int i, uint flag, bool value) {
          if (value) {
            Flags[i] |= flag;
          }
          else {
            Flags[i] &= ~flag;
          }
        }

        internal abstract void InvokeSingle(Delegate handler, IDispatchable e);
      }

      private sealed class DispatchableMeta<TDispatchable> : DispatchableMeta where TDispatchable : IDispatchable {
        /// <summary>
        /// The handler must be a `DispatchableHandler&lt;TDispatchable&gt;` and the event a
        /// `TDispatchable`, or the casts throw.
        /// </summary>
        internal override void InvokeSingle(Delegate handler, IDispatchable e) {
          ((DispatchableHandler<TDispatchable>)handler)((TDispatchable)e);
        }
      }
    }
}

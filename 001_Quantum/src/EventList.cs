namespace Quantum
{
  using System.Runtime.CompilerServices;
  using System.Collections.Generic;

  /// <summary>
  /// Represents a doubly linked list of event instances.
  /// </summary>
  public class EventList
  {
    int _count;
    int _version;
    EventBase _head;

    /// <summary>
    /// Count of enlisted events.
    /// </summary>
    public int Count {
      get {
        return _count;
      }
    }

    /// <summary>
    /// Appends the event at the tail, so events pop in the order they were added.
    /// </summary>
    public void Add(EventBase item) {
      Assert.Check(item.List == null);
      if (_head == null) {
        item.Next = item;
        item.Prev = item;
        _head     = item;
      } else {
        var tail = _head.Prev;
        tail.Next  = item;
        item.Prev  = tail;
        item.Next  = _head;
        _head.Prev = item;
      }
      item.List = this;
      _count++;
      _version++;
    }

    /// <summary>
    /// Removes the event from the top of the list and returns it.
    /// </summary>
    public EventBase PopHead() {
      // Precondition: the list is not empty; with a null head the Remove check reads a null item.
      var result = _head;
      Remove(_head);
      return result;
    }

    /// <summary>
    /// Removes the event from the list.
    /// </summary>
    public void Remove(EventBase item) {
      // sanity check
      Assert.Check(item.List == this);

      // The list is circular: with two or more items Prev and Next are never null, so only the
      // single-item case needs special handling.
      if (_count == 1) {
        Assert.Check(item == _head);
        // special case when we remove the only event
        _head = null;
      } else {
        // re-link sorounding events
        var prevItem = item.Prev;
        var itemNext = item.Next;
        prevItem.Next = item.Next;
        itemNext.Prev = item.Prev;

        // move head pointer if we remove the head
        if (_head == item) {
          // Only the head pointer moves; the removed item's Next is still set at this point.
          _head = item.Next;
        }
      }

      // Clearing the links and owner lets the item be enlisted again and makes a second Remove
      // fail the ownership check.
      item.Next = null;
      item.Prev = null;
      item.List = null;
      _count--;
      _version++;  // Invalidate any existing iterators
    }
  }

  /// <summary>
  /// Base event dispatch class.
  /// </summary>
  public abstract class EventBase : IDispatchable {
    internal EventBase Prev;
    internal EventBase Next;
    internal EventList List;

    /// <summary>
    /// Tick of event instance.
    /// </summary>
    public int Tick;

    /// <summary>
    /// Class id of event.
    /// </summary>
    public readonly int Id;
    private readonly EventFlags _flags;

    /// <summary>
    /// Freestanding reference to game/sim.
    /// </summary>
    public Photon.Deterministic.IDeterministicGame Game { get; set; }

    protected EventBase(int id, EventFlags flags) {
      Id     = id;
      _flags = flags;
    }

    /// <summary>
    /// Is this event synced?
    /// </summary>
    public bool Synced {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => (_flags & EventFlags.Synced) == EventFlags.Synced;
    }

    public virtual void OnReleased() {
    }
  }
}

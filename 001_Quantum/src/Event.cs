/*
 * Event routing flags and the dispatcher contract, which publishes an event and returns a Boolean.
 */
namespace Quantum {
  using System;
  using Core;


  [Flags]
  public enum EventFlags {
    None   = 0,
    Synced = 1 << 0,
    Server = 1 << 1,
    Client = 1 << 2,
  }

  public interface IEventDispatcher {
    Boolean Publish(EventBase e);
  }
}

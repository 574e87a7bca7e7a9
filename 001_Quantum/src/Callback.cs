/*
 * Shared types for callback and command dispatch: the dispatcher contract, the points at which
 * commands are committed, and handler and filter delegates over objects that expose their game.
 */
namespace Quantum {
  using System;
  using System.Runtime.InteropServices;
  using Collections;
  using Core;
  using Photon.Deterministic;
  using Physics2D;
  using Physics3D;
  using static Navigation;

  public unsafe interface ICallbackDispatcher {
    Boolean Publish(CallbackBase e);
  }

  public enum CommitCommandsModes {
    OnFrameSimulationBegin,
    OnFrameSimulationEnd,
    InBetweenSystems,
    Manual
  }

  public interface IDispatchable {
    IDeterministicGame Game { get; }
  }

  public delegate void DispatchableHandler<T>(T callback) where T: IDispatchable;
  public delegate Boolean DispatchableFilter(IDeterministicGame game);

  /// <summary>
  /// Handle to a subscription. Its fields are internal, so code outside this assembly can only copy
  /// it and pass it back.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct DispatcherSubscription {
    internal Int32 _metaIndex;
    internal UInt32 _subscriptionId;
  }
}

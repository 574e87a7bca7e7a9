namespace Quantum {
  using System;
  using Photon.Deterministic;

  /// <summary>
  /// Debug drawing from the simulation. Nothing is drawn here: each call is passed to the handler
  /// a view sets, and dropped when none is set.
  /// </summary>
  public static class Draw {
    public static Action<FPVector3, FPVector3, ColorRGBA> LineHandler;
    public static Action<FPVector3, FP, ColorRGBA> CircleHandler;

    public static void Line(FPVector3 start, FPVector3 end, ColorRGBA color) {
      LineHandler?.Invoke(start, end, color);
    }

    public static void Circle(FPVector3 position, FP radius, ColorRGBA color) {
      CircleHandler?.Invoke(position, radius, color);
    }
  }
}

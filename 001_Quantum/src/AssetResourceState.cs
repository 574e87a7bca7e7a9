namespace Quantum {
  /// <summary>
  /// Values run in load order, from 0 when nothing is loaded to 5 when fully loaded, then 6 while
  /// disposing.
  /// </summary>
  public static class AssetResourceState {
    public const int NotLoaded = 0;
    public const int LoadingAsyncQueued = 1;
    public const int LoadingAsync = 2;
    public const int LoadingSync = 3;
    public const int LoadingDoneHandlingCallbacks = 4;
    public const int Loaded = 5;
    public const int Disposing = 6;
  }
}

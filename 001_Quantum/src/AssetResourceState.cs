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
    /// <summary>
    /// Names ResourceManagerDynamic uses for the same states as AssetResource's STATE_ constants:
    /// Unloaded 0, Loading 3, LoadComplete 5 (loaded, callbacks done), DisposePending 6.
    /// </summary>
    public const int Unloaded = NotLoaded;
    public const int Loading = LoadingSync;
    public const int LoadComplete = Loaded;
    public const int DisposePending = Disposing;
  }
}

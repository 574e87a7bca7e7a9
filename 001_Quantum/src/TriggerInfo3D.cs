namespace Quantum {
  /// <summary>
  /// This struct is passed through the signal OnTrigger3D.
  /// </summary>
  public unsafe struct TriggerInfo3D {
    /// <summary>
    /// Map instance where this struct is being used.
    /// </summary>
    private Map _map;

    /// <summary>
    /// Detects if the colliding entity is static or not.
    /// </summary>
    bool _isStatic;

    /// <summary>
    /// Detects if the colliding entities have been swapped or not.
    /// </summary>
    bool _isInverse;

    /// <summary>
    /// Internal pointer from the physics manifold.
    /// </summary>
    Physics3D.ManifoldData3D* _manifold;

    /// <summary>
    /// Internal <see cref="Physics3D.Entry3D"/> pointer from the A entity in the manifold.
    /// </summary>
    Physics3D.Entry3D* _entryA;

    /// <summary>
    /// Internal <see cref="Physics3D.Entry3D"/> pointer from the B entity in the manifold.
    /// </summary>
    Physics3D.Entry3D* _entryB;

    /// <summary>
    /// isInverse records that entries A and B were swapped relative to the manifold order.
    /// </summary>
    internal TriggerInfo3D(Physics3D.ManifoldData3D* manifold, Physics3D.Entry3D* entryA, Physics3D.Entry3D* entryB, Map map, bool isStatic, bool isInverse) {
      _map = map;
      _manifold = manifold;
      _entryA = entryA;
      _entryB = entryB;
      _isStatic = isStatic;
      _isInverse = isInverse;
    }
  }
}

namespace Quantum.Inspector {
  /// <summary>
  /// Values start at 2; keep them unchanged as the numbers themselves may be stored.
  /// </summary>
  public enum DrawIfHideType {
    ReadOnly = 2,
    Hide = 3,
    DontDraw = 4,
    Inline = 5
  }

  public enum DrawIfCompareOperator {
    /// <summary>
    /// ==
    /// </summary>
    Equal,

    /// <summary>
    /// !=
    /// </summary>
    NotEqual,

    /// <summary>
    /// <
    /// </summary>
    Less,

    /// <summary>
    /// <=
    /// </summary>
    LessOrEqual,

    /// <summary>
    /// >=
    /// </summary>
    GreaterOrEqual,

    /// <summary>
    /// >
    /// </summary>
    Greater,

    /// <summary>
    /// (_value_ & compare value) != 0
    /// </summary>
    BitwiseAndNotEqualZero,

    /// <summary>
    /// (_value_ & compare value) == 0
    /// </summary>
    BitwiseAndEqualsZero
  }
}

namespace Quantum {
  using System;

  /// <summary>
  /// A 32-bit set of physics layers; bit n stands for layer n.
  /// </summary>
  [Serializable]
  public struct LayerMask {
    public Int32 BitMask;

    public LayerMask(Int32 bitMask) {
      BitMask = bitMask;
    }

    public static implicit operator Int32(LayerMask mask) => mask.BitMask;
    public static implicit operator LayerMask(Int32 bitMask) => new LayerMask(bitMask);

    public override String ToString() => $"[LayerMask: {BitMask:X8}]";
  }
}

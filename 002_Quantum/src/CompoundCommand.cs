namespace Quantum {
  using System;
  using System.Collections.Generic;
  using Photon.Deterministic;

  /// <summary>
  /// Carries several commands as one. Each travels as its length and the bytes CommandSerializer
  /// packs for it, so every peer must register the same command factories.
  /// </summary>
  public unsafe class CompoundCommand : DeterministicCommand {
    /// <summary>
    /// The serializer built from the game's command factories; the host sets it.
    /// </summary>
    public static DeterministicCommandSerializer CommandSerializer;

    public List<DeterministicCommand> Commands = new List<DeterministicCommand>();

    public override void Serialize(BitStream stream) {
      var count = Commands.Count;
      stream.Serialize(ref count);
      if (stream.Reading) {
        // Pooled instances are reused, so earlier contents are dropped first.
        Commands.Clear();
      }
      for (Int32 i = 0; i < count; ++i) {
        var data = stream.Writing ? CommandSerializer.PackCommand(Commands[i]) : null;
        var length = data?.Length ?? 0;
        stream.Serialize(ref length);
        data = data ?? new Byte[length];
        fixed (Byte* p = data) {
          stream.SerializeBuffer(p, length);
        }
        if (stream.Reading) {
          Commands.Add(CommandSerializer.UnpackCommand(data));
        }
      }
    }
  }
}

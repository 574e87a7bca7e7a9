namespace Quantum {
  using System;
  using System.Runtime.InteropServices;
  using System.Runtime.CompilerServices;
  using System.Collections.Generic;
  using Quantum.Core;

  /// <summary>
  /// A 256 bit integer mask (fixed) for the progressive integer component ids.
  /// </summary>
  [StructLayout(LayoutKind.Explicit, Size = SIZE)]
  public unsafe partial struct ComponentSet {
    public const Int32 SIZE = 32;
    public const Int32 BLOCK_COUNT = 4;
    public const Int32 BITS_PER_BLOCK = 64;
    /// <summary>
    /// 4 × 64 = 256 component ids, held in 32 bytes.
    /// </summary>
    public const Int32 MAX_COMPONENTS = BLOCK_COUNT * BITS_PER_BLOCK;

    [FieldOffset(0)] public fixed UInt64 _set[BLOCK_COUNT];
    
    /// <summary>
    /// Adds a component to the set.
    /// </summary>
    /// <typeparam name="T">The generic component type.</typeparam>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Add<T>() where T : unmanaged, IComponent {
      Add(ComponentTypeId<T>.Id);
    }

    /// <inheritdoc/>
    public override bool Equals(object obj) {
      return obj is ComponentSet set ? Equals(set) : false;
    }

    /// <inheritdoc/>
    public override string ToString() {
      var builder = new List<String>();
      // Starts at 1, since the prototype code treats only component ids above 0 as valid.
      for (int i = 1; i < ComponentTypeId.Type.Length; ++i) {
        if (this.IsSet(i)) {
          builder.Add(ComponentTypeId.Type[i].Name);
        }
      }
      return "[ComponentSet: (" + String.Join(", ", builder.ToArray()) + ")]";
    }
    
    /// <summary>
    /// Factory method to reduce generic parameter clutter.
    /// </summary>
    public static ComponentSet Create<T0, T1>()
    where T0 : unmanaged, IComponent
    where T1 : unmanaged, IComponent {
      // default starts with every bit clear.
      ComponentSet s = default;
      s.Add<T0>();
      s.Add<T1>();
      return s;
    }
  }
}

/*
 * Describes a 3D collider as a 112-byte explicit layout: trigger and disabled bytes, a collision
 * layer, a material reference and a Shape3D at offset 16. Create builds a value and gives a
 * compound shape its own persistent compound copy. OnRemoved frees that copy and asserts that the
 * compound is persistent. OnAdded only checks that the entity has a Transform3D.
 */
namespace Quantum
{
  using System;
  using System.Runtime;
  using System.Runtime.InteropServices;
  using System.Runtime.CompilerServices;
  using Quantum.Core;
  using Quantum.Physics3D;

  [StructLayout(LayoutKind.Explicit)]
  public struct PhysicsCollider3D : IComponent
  {
    public const int SIZE = 112;

    [FieldOffset(0)]
    internal Byte _isTrigger;

    [FieldOffset(1)]
    private Byte _disabled;

    [FieldOffset(2)]
    private Int16 _padding;

    [FieldOffset(4)]
    private Int32 _layer;

    [FieldOffset(8)]
    public AssetRefPhysicsMaterial _material;

    [FieldOffset(16)]
    public Shape3D Shape;

#region Public Properties
    public Int32 Layer
    {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _layer;
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set
      {
        Assert.Check(value >= 0 && value < PhysicsSceneSettings.LAYER_COUNT,
          "Layer '{0}' is out of valid range: [0, {1})", value, PhysicsSceneSettings.LAYER_COUNT);
        // Clamping keeps the stored layer within [0, LAYER_COUNT - 1] even when the assertion does
        // not stop execution; for example, -3 is stored as 0.
        _layer = Photon.Deterministic.FPMath.Clamp(value, 0, PhysicsSceneSettings.LAYER_COUNT - 1);
      }
    }

    public Boolean IsTrigger
    {
      // Only the byte value 1 reads as true, and the setter writes only 0 or 1.
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _isTrigger == 1;
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => _isTrigger = value ? (Byte)1 : (Byte)0;
    }

    public AssetRefPhysicsMaterial Material
    {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _material;
    }

    public Boolean Enabled
    {
      // A zeroed collider counts as enabled, since only a nonzero _disabled byte disables it.
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _disabled == 0;
    }
    #endregion

    #region Public Methods
    public static PhysicsCollider3D Create(FrameBase f, Shape3D shape, PhysicsMaterial material = null, bool isTrigger = false, int layer = 0)
    {
      // A null material falls back to PhysicsMaterial.DEFAULT_ID, and the layer goes through the
      // checking and clamping Layer setter.
      var instance = new PhysicsCollider3D
      {
        IsTrigger = isTrigger,
        Layer = layer,
        _material = new AssetRefPhysicsMaterial { Id = material?.Guid ?? (AssetGuid)PhysicsMaterial.DEFAULT_ID }
      };

      // In a perfect world this would be implemented as a special constructor,
      // and the compiler should just eliminate the stack calls because result is RVO'ed...
      // Right now it's not happening, so it's better to avoid performing internal +400byte copies on stack.
      if (shape._type == Shape3DType.Compound)
      {
        // A compound shape is not copied by value. A new persistent compound is created and filled
        // from the given shape through the frame, so this collider owns memory that OnRemoved
        // later frees.
        instance.Shape = Shape3D.CreatePersistentCompound();
        instance.Shape.Compound.CopyFrom(f, ref shape);
      }
      else
      {
        // Other shape types are copied by value as they are.
        instance.Shape = shape;
      }
      
      return instance;
    }
    #endregion

    #region Internal Methods
    /// <summary>
    /// Streams the trigger and disabled bytes, the layer, the material's Id value and the shape,
    /// and skips the padding.
    /// </summary>
    public static unsafe void Serialize(void* ptr, FrameSerializer serializer)
    {
      var p = (PhysicsCollider3D*)ptr;
      serializer.Stream.Serialize(&p->_isTrigger);
      serializer.Stream.Serialize(&p->_disabled);
      serializer.Stream.Serialize(&p->_layer);
      serializer.Stream.Serialize(&p->_material.Id.Value);
      Shape3D.Serialize(&p->Shape, serializer);
    }

    internal static unsafe void OnAdded(FrameBase f, EntityRef entity, void* component)
    {
      Assert.Check(f.Has<Transform3D>(entity), "Adding a PhysicsCollider3D to {0}, but the entity does not have a Transform3D.", entity);
    }

    internal static unsafe void OnRemoved(FrameBase f, EntityRef entity, void* component)
    {
      var collider = (PhysicsCollider3D*)component;
      if (collider->Shape._type == Shape3DType.Compound) 
      {
        Assert.Check(collider->Shape.Compound._isPersistent == 1);
        // Frees the persistent compound that Create allocated for this collider.
        collider->Shape.Compound.FreePersistent(f, true);
      }
    }
    #endregion
  }
}

/*
 * Links a simulation or query entity to its transform and body through raw pointers. It caches
 * sine and cosine of its rotation and its inverse, and keeps bookkeeping for queries and islands.
 * A sequential, packed struct groups the same three components by value.
 */
using System;
using System.Runtime.InteropServices;
using Photon.Deterministic;

namespace Quantum.Core {
  public unsafe partial class DynamicScene {
    public class DynamicSceneEntity {
      public void*            Entity;
      public Transform2D*     Transform2D;
      public Transform2DVertical* Transform2DVertical;
      public DynamicBody*     DynamicBody;
      public StaticColliderData  StaticData;
      
      internal PolygonCollider PolygonCollider;
      internal FP RotSin;
      internal FP RotCos;
      internal FP RotSinInverse;
      internal FP RotCosInverse;
      internal Int32 MailboxIndex;
      internal UInt64               OverlapSequence;
      internal Island             Island;

      /// <summary>
      /// Must be rerun after the rotation changes, because the solvers read only these cached
      /// values. The inverse pair rotates world vectors into the entity's local frame.
      /// </summary>
      internal void CalculateRotations() {
        RotSin = FPMath.Sin(Transform2D->Rotation);
        RotCos = FPMath.Cos(Transform2D->Rotation);
        RotSinInverse = FPMath.Sin(-Transform2D->Rotation);
        RotCosInverse = FPMath.Cos(-Transform2D->Rotation);
      }
    }

    

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct DynamicSceneEntityStatic {
      public Transform2D     Transform2D;
      public Transform2DVertical Transform2DVertical;
      public DynamicBody DynamicBody;
    } 
  }
}

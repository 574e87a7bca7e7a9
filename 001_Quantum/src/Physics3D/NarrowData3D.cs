using Photon.Deterministic;

namespace Quantum.Physics3D {
  internal unsafe partial struct NarrowData3D {
    /// <summary>
    /// Caches the world position, the rotated axes and, for boxes, the edges and face planes. The
    /// local set is axis aligned; the rotated set is rotated but not moved, so both are relative
    /// to Position. The starts of e_00..e_03 are four corners no two of which are opposite.
    /// </summary>
    public static void Init(NarrowData3D* narrow, Entry3D* entry, FPVector3 position, FPQuaternion rotation) {
      narrow->Position        = position;
      narrow->RotatedRight    = rotation * FPVector3.Right;
      narrow->RotatedUp       = rotation * FPVector3.Up;
      narrow->RotatedForward  = rotation * FPVector3.Forward;
      narrow->RotationInverse = FPQuaternion.Inverse(rotation);

      if (entry->Shape->_type != Shape3DType.Box)
        return;

      var e = entry->Shape->Box._extents;
      InitBox(&narrow->BoxEdges, &narrow->BoxPlanes, e, FPVector3.Right, FPVector3.Up, FPVector3.Forward);
      InitBox(&narrow->BoxEdgesRotated, &narrow->BoxPlanesRotated, e, narrow->RotatedRight, narrow->RotatedUp, narrow->RotatedForward);
    }

    static void InitBox(CustomEdgesBox* edges, CustomPlanesBox* planes, FPVector3 e, FPVector3 right, FPVector3 up, FPVector3 forward) {
      var x = right * e.X;
      var y = up * e.Y;
      var z = forward * e.Z;

      // Corners named by the sign of x, y and z.
      var nnn = -x - y - z;
      var nnp = -x - y + z;
      var npn = -x + y - z;
      var npp = -x + y + z;
      var pnn = x - y - z;
      var pnp = x - y + z;
      var ppn = x + y - z;
      var ppp = x + y + z;

      // Edges along x, then y, then z.
      edges->e_00 = new CustomLine(ref npp, ref ppp);
      edges->e_01 = new CustomLine(ref npn, ref ppn);
      edges->e_02 = new CustomLine(ref nnp, ref pnp);
      edges->e_03 = new CustomLine(ref nnn, ref pnn);
      edges->e_04 = new CustomLine(ref nnn, ref npn);
      edges->e_05 = new CustomLine(ref nnp, ref npp);
      edges->e_06 = new CustomLine(ref pnn, ref ppn);
      edges->e_07 = new CustomLine(ref pnp, ref ppp);
      edges->e_08 = new CustomLine(ref nnn, ref nnp);
      edges->e_09 = new CustomLine(ref npn, ref npp);
      edges->e_10 = new CustomLine(ref pnn, ref pnp);
      edges->e_11 = new CustomLine(ref ppn, ref ppp);

      var nx = -right;
      var ny = -up;
      var nz = -forward;
      var mx = -x;
      var my = -y;
      var mz = -z;
      planes->p_0 = new CustomPlane(ref right, ref x);
      planes->p_1 = new CustomPlane(ref nx, ref mx);
      planes->p_2 = new CustomPlane(ref up, ref y);
      planes->p_3 = new CustomPlane(ref ny, ref my);
      planes->p_4 = new CustomPlane(ref forward, ref z);
      planes->p_5 = new CustomPlane(ref nz, ref mz);
    }
  }
}

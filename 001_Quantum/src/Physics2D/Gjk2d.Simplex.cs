namespace Quantum.Physics2D {
  using System.Runtime.CompilerServices;
  using Photon.Deterministic;

  internal static unsafe partial class Gjk2D {
    /// <summary>
    /// Points the three vertex slots and the lambdas at the given simplex and marks it empty.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ResetPointers(SimplexDataPointers2D* ptrs, SimplexData2D* simplex) {
      ptrs->UsedCount = 0;
      ptrs->Data      = simplex;
      var vertices    = (SimplexVertex2D**)ptrs->VertexPointers;
      vertices[0]     = &simplex->Vertex0;
      vertices[1]     = &simplex->Vertex1;
      vertices[2]     = &simplex->Vertex2;
      ptrs->Lambdas   = &simplex->Lambda0;
    }

    /// <summary>
    /// The witness point on B: the used vertices' B supports weighted by their lambdas.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void GetWitnessPointB(SimplexDataPointers2D* ptrs, out FPVector2 point) {
      point = default;
      var vertices = (SimplexVertex2D**)ptrs->VertexPointers;
      for (int i = 0; i < ptrs->UsedCount; i++) {
        var lambda = ptrs->Lambdas[i].RawValue;
        point.X.RawValue += vertices[i]->SupportB.X.RawValue * lambda >> 16;
        point.Y.RawValue += vertices[i]->SupportB.Y.RawValue * lambda >> 16;
      }
    }
  }
}

namespace Quantum.Core {
  using System.Threading;
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Task;

  public unsafe partial class FrameBase {
    public partial class Culling {
      FPVector2 _area2DCenter;
      FP        _area2DRadius;
      bool      _area2DSet;
      FPVector3 _area3DCenter;
      FP        _area3DRadius;
      bool      _area3DSet;

      /// <summary>
      /// Sets the area predicted frames simulate in 2D: entities with a Transform2D farther than
      /// radius from the center are culled.
      /// </summary>
      public void SetPredictionArea(FPVector2 center, FP radius) {
        _area2DCenter = center;
        _area2DRadius = radius;
        _area2DSet    = true;
      }

      /// <summary>
      /// Sets the area predicted frames simulate in 3D: entities with a Transform3D farther than
      /// radius from the center are culled.
      /// </summary>
      public void SetPredictionArea(FPVector3 center, FP radius) {
        _area3DCenter = center;
        _area3DRadius = radius;
        _area3DSet    = true;
      }

      /// <summary>
      /// Without an area nothing is culled.
      /// </summary>
      public void ClearPredictionArea() {
        _area2DSet = false;
        _area3DSet = false;
      }

      /// <summary>
      /// Verified frames cull nothing; the culled bits were cleared when the frame began.
      /// </summary>
      public TaskHandle Schedule2D(FrameBase f, TaskHandle taskHandle) {
        if (f.IsVerified || _area2DSet == false) {
          return taskHandle;
        }
        _data->Transform2DSliceIndexer.Exchange(0);
        return f.Context.TaskContext.AddThreadedTask(_cull2DTask, null, taskHandle);
      }

      public TaskHandle Schedule3D(FrameBase f, TaskHandle taskHandle) {
        if (f.IsVerified || _area3DSet == false) {
          return taskHandle;
        }
        _data->Transform3DSliceIndexer.Exchange(0);
        return f.Context.TaskContext.AddThreadedTask(_cull3DTask, null, taskHandle);
      }

      static void Task_CullTransform2D(FrameThreadSafe frame, int start, int count, void* arg) {
        FrameBase f       = frame;
        var culling       = f.Context.Culling;
        var buffer        = f.GetDataBuffer(ComponentTypeId<Transform2D>.Id);
        var radiusSqr     = culling._area2DRadius * culling._area2DRadius;
        TaskSlice* slices = stackalloc TaskSlice[f.Context.TaskContext.SlicePerThreadMaxCount];
        var slicer        = f.Context.TaskContext.SlicePerThread(&culling._data->Transform2DSliceIndexer, buffer->Count, slices);
        while (slicer.Next(out var slice)) {
          for (int i = slice.StartInclusive + 1; i <= slice.EndExclusive; i++) {
            var entity = buffer->GetEntityRefByIndex(i);
            if (f.Has(entity, ComponentTypeId<Transform2D>.Id) && (((Transform2D*)buffer->GetDataPointerByIndex(i))->Position - culling._area2DCenter).SqrMagnitude > radiusSqr) {
              Cull(f, entity);
            }
          }
        }
      }

      static void Task_CullTransform3D(FrameThreadSafe frame, int start, int count, void* arg) {
        FrameBase f       = frame;
        var culling       = f.Context.Culling;
        var buffer        = f.GetDataBuffer(ComponentTypeId<Transform3D>.Id);
        var radiusSqr     = culling._area3DRadius * culling._area3DRadius;
        TaskSlice* slices = stackalloc TaskSlice[f.Context.TaskContext.SlicePerThreadMaxCount];
        var slicer        = f.Context.TaskContext.SlicePerThread(&culling._data->Transform3DSliceIndexer, buffer->Count, slices);
        while (slicer.Next(out var slice)) {
          for (int i = slice.StartInclusive + 1; i <= slice.EndExclusive; i++) {
            var entity = buffer->GetEntityRefByIndex(i);
            if (f.Has(entity, ComponentTypeId<Transform3D>.Id) && (((Transform3D*)buffer->GetDataPointerByIndex(i))->Position - culling._area3DCenter).SqrMagnitude > radiusSqr) {
              Cull(f, entity);
            }
          }
        }
      }

      /// <summary>
      /// Sets the entity's culled bit; several threads may set bits of one word at once.
      /// </summary>
      static void Cull(FrameBase f, EntityRef entity) {
        if ((f._info[entity.Index].Flags & EntityFlags.NotCullable) == 0) {
          Interlocked.Or(ref f._culled[entity.Index / CULLED_WORD_BIT_SIZE], 1L << (entity.Index % CULLED_WORD_BIT_SIZE));
        }
      }
    }
  }
}

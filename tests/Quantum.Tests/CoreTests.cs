/*
 * Exercises the engine core on TestFrame instances: frame-heap list, dictionary and hash set
 * through growth and freeing; frame copy, serialization and checksums; entity prototypes and map
 * entity links; the task scheduler's dependency graph on two threads; CallOnce after a throwing
 * action; one static asset looked up by two threads at once; and prediction culling. Each test
 * makes its own frames and disposes them through using declarations, so no frame state passes
 * between tests. The threaded tests wait with ten-second timeouts and then assert, so a hang ends
 * as a failed assertion.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Photon.Deterministic;
using Quantum;
using Quantum.Collections;
using Quantum.Core;
using Quantum.Prototypes;
using Quantum.Task;
using Xunit;
using Heap = Quantum.Allocator.Heap;

namespace Quantum.Tests {
  using Assert = Xunit.Assert;

  public unsafe class CoreTests {
    // collections on the frame heap

    [Fact]
    public void HeapCollectionsGrowAreReadRemovedFromAndFreed() {
      using var t = new TestFrame();
      var f = t.Frame;
      // Heap statistics before any allocation; the end of the test compares them after the three
      // frees to show that every allocation and byte came back.
      var before = Heap.GetStats(f.Heap);

      // Initial capacity 2 against 100 adds forces the list to grow several times.
      var list = f.AllocateList<Int32>(out var listPtr, 2);
      for (Int32 i = 0; i < 100; ++i) {
        list.Add(i);
      }
      // Reads the list back through listPtr after the growth, as code holding only the pointer
      // would.
      list = f.ResolveList(listPtr);
      // RemoveAt(0) drops the value 0; Remove(50) then drops by value, and a second Remove(50)
      // finds nothing, leaving 98 items.
      list.RemoveAt(0);
      Assert.True(list.Remove(50));
      Assert.False(list.Remove(50));
      Assert.Equal(98, list.Count);
      Assert.Equal(1, list[0]);
      // With 0 and 50 gone, indexes 0 to 48 hold 1 to 49, so index 49 holds 51 and the last index,
      // 97, holds 99.
      Assert.Equal(51, list[49]);
      Assert.Equal(99, list[97]);
      var sum = 0;
      foreach (var v in list) {
        sum += v;
      }
      // 0 to 99 sum to 4950; without 0 and 50 the sum is 4900.
      Assert.Equal(4950 - 50, sum);
      // Index 98 equals Count, one past the end.
      Assert.Throws<IndexOutOfRangeException>(() => f.ResolveList(listPtr)[98]);

      // Capacity 4 against 200 keys forces growth; each value i * 2 converts to FP.
      var dict = f.AllocateDictionary<Int32, FP>(out var dictPtr, 4);
      for (Int32 i = 0; i < 200; ++i) {
        dict.Add(i, i * 2);
      }
      // Removing the even keys leaves the 100 odd ones, and key 0 cannot be removed a second time.
      for (Int32 i = 0; i < 200; i += 2) {
        Assert.True(dict.Remove(i));
      }
      Assert.False(dict.Remove(0));
      dict.Add(1000, 7);
      dict = f.ResolveDictionary(dictPtr);
      // 100 odd keys plus key 1000 make 101.
      Assert.Equal(101, dict.Count);
      // TryAdd on an existing key fails and keeps 7, while Add on an existing key throws
      // ArgumentException.
      Assert.False(dict.TryAdd(1000, 8));
      Assert.Throws<ArgumentException>(() => f.ResolveDictionary(dictPtr).Add(1, 0));
      Assert.Equal((FP)7, dict[1000]);
      // The indexer replaces key 3's value 6 with 33, which the loop below expects.
      dict[3] = 33;
      for (Int32 i = 0; i < 200; ++i) {
        Assert.Equal(i % 2 == 1, dict.ContainsKey(i));
      }
      var keys = 0;
      foreach (var pair in dict) {
        // Key 1000 holds 7, key 3 holds 33 and every other odd key holds twice itself; the count
        // of 101 shows that enumeration visits each key once.
        Assert.Equal(pair.Key == 1000 ? 7 : pair.Key == 3 ? 33 : pair.Key * 2, pair.Value.AsInt);
        keys++;
      }
      Assert.Equal(101, keys);

      // Multiples of 7 from 0 to 693; each Add returns true the first time and false for a value
      // already present.
      var set = f.AllocateHashSet<Int32>(out var setPtr, 4);
      for (Int32 i = 0; i < 100; ++i) {
        Assert.True(set.Add(i * 7));
      }
      Assert.False(set.Add(7));
      set = f.ResolveHashSet(setPtr);
      Assert.True(set.Contains(693));
      Assert.False(set.Contains(5));
      // Clear empties the set, after which 7 can be added again.
      set.Clear();
      Assert.False(set.Contains(7));
      Assert.True(set.Add(7));

      f.FreeList(listPtr);
      f.FreeDictionary(dictPtr);
      f.FreeHashSet(setPtr);
      var after = Heap.GetStats(f.Heap);
      Assert.Equal(before.AllocationCount, after.AllocationCount);
      Assert.Equal(before.UsedBytes, after.UsedBytes);
    }

    // copy, serialization, checksum

    [Fact]
    public void CopiedFrameHasTheSameChecksumAndAChangedComponentChangesIt() {
      // Capacity 32 is below the 40 entities created in fa.
      Action<SimulationConfig> small = c => c.Entities.DefaultEntityCapacity = 32;
      using var a = new TestFrame(configure: small);
      using var b = new TestFrame(configure: small);
      var fa = a.Frame;
      var fb = b.Frame;
      var entities = new List<EntityRef>();
      // more entities than the capacity, so the source grows and the copy must grow too
      for (Int32 i = 0; i < 40; ++i) {
        var e = fa.Create();
        fa.Add(e, new Transform2D { Position = new FPVector2(i, -i) });
        // Every third entity (0, 3, and so on up to 39) gets a Checkpoint whose distance is its
        // loop index, so entity 9 has distance 9 and entity 10 has no Checkpoint.
        if (i % 3 == 0) {
          fa.Add(e, new Checkpoint { DistanceToFinish = i });
        }
        entities.Add(e);
      }
      fa.Destroy(entities[5]);
      // Commits the destroy of entity 5 before checksums and existence checks read the frame.
      fa.Unsafe.CommitAllCommands();
      // fb is still empty, so the checksums differ until the copy.
      Assert.NotEqual(fa.CalculateChecksum(), fb.CalculateChecksum());

      // Copies fa into fb, destination first; afterwards fb has fa's checksum and contents,
      // including the missing entity 5.
      FrameBase.Copy(fb, fa);
      Assert.Equal(fa.CalculateChecksum(), fb.CalculateChecksum());
      Assert.False(fb.Exists(entities[5]));
      Assert.Equal(new FPVector2(39, -39), fb.Get<Transform2D>(entities[39]).Position);
      Assert.Equal((FP)9, fb.Get<Checkpoint>(entities[9]).DistanceToFinish);
      Assert.False(fb.Has<Checkpoint>(entities[10]));
      // the copy is a frame of its own: new entities and components land in it only
      var extra = fb.Create();
      fb.Add(extra, new Checkpoint());
      Assert.False(fa.Exists(extra));
      // An entity created and then destroyed in fb, once committed, leaves its checksum equal to
      // fa's again.
      fb.Destroy(extra);
      fb.Unsafe.CommitAllCommands();
      Assert.Equal(fa.CalculateChecksum(), fb.CalculateChecksum());

      // the checksum follows the order of the data: two entities' positions swapped change it
      var p1 = fb.Unsafe.GetPointer<Transform2D>(entities[1]);
      var p2 = fb.Unsafe.GetPointer<Transform2D>(entities[2]);
      (p1->Position, p2->Position) = (p2->Position, p1->Position);
      Assert.NotEqual(fa.CalculateChecksum(), fb.CalculateChecksum());
      (p1->Position, p2->Position) = (p2->Position, p1->Position);
      // Moves entity 20 by one unit on X; only the deserialize below brings it back to (20, -20).
      fb.Unsafe.GetPointer<Transform2D>(entities[20])->Position.X += FP._1;
      Assert.NotEqual(fa.CalculateChecksum(), fb.CalculateChecksum());

      // serialized data read back restores the component and the globals
      fa.RNG->Next();
      fb.Deserialize(fa.Serialize(DeterministicFrameSerializeMode.Serialize));
      Assert.Equal(fa.CalculateChecksum(), fb.CalculateChecksum());
      Assert.Equal(new FPVector2(20, -20), fb.Get<Transform2D>(entities[20]).Position);
      // With one more entity than fa, fb throws InvalidOperationException on fa's data; calling
      // Copy first, as is done with fc below, lets Deserialize succeed.
      fb.Create();
      Assert.Throws<InvalidOperationException>(() => fb.Deserialize(fa.Serialize(DeterministicFrameSerializeMode.Serialize)));

      // a smaller frame copied in shrinks the copy; entities made after that grow it again
      using var c = new TestFrame(configure: small);
      var fc = c.Frame;
      var first = fc.Create();
      fc.Add(first, new Transform2D { Position = new FPVector2(1, 1) });
      fc.Add(first, new Transform2DVertical());
      // Copying the one-entity fc into fb shrinks it, and fc's serialized data then reads into fb
      // without throwing.
      FrameBase.Copy(fb, fc);
      fb.Deserialize(fc.Serialize(DeterministicFrameSerializeMode.Serialize));
      Assert.Equal(fc.CalculateChecksum(), fb.CalculateChecksum());
      Assert.False(fb.Exists(entities[39]));
      // Forty new entities take fb past capacity 32 again; each Add reports ComponentAdded and
      // reads back its own position.
      for (Int32 i = 0; i < 40; ++i) {
        var e = fb.Create();
        Assert.Equal(AddResult.ComponentAdded, fb.Add(e, new Transform2D { Position = new FPVector2(100 + i, 0) }));
        Assert.Equal(new FPVector2(100 + i, 0), fb.Get<Transform2D>(e).Position);
      }
      // The entity copied from fc keeps its position through that growth.
      Assert.Equal(new FPVector2(1, 1), fb.Get<Transform2D>(first).Position);
    }

    // prototypes

    [Fact]
    public void PrototypesMaterializeComponentsAndLinkMapEntities() {
      using var t = new TestFrame();
      var f = t.Frame;
      var prototype = new EntityPrototype {
        Container = new EntityPrototypeContainer {
          Components = new ComponentPrototype[] {
            new Checkpoint_Prototype { DistanceToFinish = 5, Active = true },
            new Transform2D_Prototype { Position = new FPVector2(1, 2), Rotation = 180 },
          }
        }
      };
      var e = f.Create(prototype);
      var transform = f.Get<Transform2D>(e);
      Assert.Equal(new FPVector2(1, 2), transform.Position);
      // The prototype's Rotation of 180 reads back within FP.EN2 of FP.Pi, so the prototype value
      // is in degrees and the component holds radians.
      Assert.True(FPMath.Abs(transform.Rotation - FP.Pi) < FP.EN2);
      Assert.Equal((FP)5, f.Get<Checkpoint>(e).DistanceToFinish);
      Assert.True(f.Get<Checkpoint>(e).Active);

      // Set overwrites the prototype's components and removes the others
      var moved = new EntityPrototype {
        Container = new EntityPrototypeContainer { Components = new ComponentPrototype[] { new Transform2D_Prototype { Position = new FPVector2(3, 4) } } }
      };
      // Set returns ComponentUpdated; the overwritten mask marks Transform2D, which both
      // prototypes have, and not Checkpoint.
      Assert.Equal(SetResult.ComponentUpdated, f.Set(e, moved, out var overwritten));
      Assert.True(overwritten.IsSet(ComponentTypeId<Transform2D>.Id));
      Assert.False(overwritten.IsSet(ComponentTypeId<Checkpoint>.Id));
      Assert.Equal(new FPVector2(3, 4), f.Get<Transform2D>(e).Position);
      // The Checkpoint is gone only after the commit.
      f.Unsafe.CommitAllCommands();
      Assert.False(f.Has<Checkpoint>(e));

      // map entities: the second points at the first by its index in the map
      var map = new Map { Guid = new AssetGuid(9) };
      // Creates one entity per container, each given a MapEntityLink for this map.
      f.Create(new[] {
        new EntityPrototypeContainer { Components = new ComponentPrototype[] { new Transform2D_Prototype { Position = new FPVector2(7, 7) } } },
        new EntityPrototypeContainer { Components = new ComponentPrototype[] { new Checkpoint_Prototype { RespawnPoint = new MapEntityId { Value = 1 } } } },
      }, map);
      // Only the second container has a Checkpoint, so the filter yields exactly one entity.
      var checkpoints = f.Filter<Checkpoint, MapEntityLink>();
      Assert.True(checkpoints.Next(out var entity, out var checkpoint, out var link));
      Assert.False(checkpoints.Next(out _, out _, out _));
      // The checkpoint's link Index is 1, and its RespawnPoint, written as MapEntityId Value 1,
      // resolves to the entity with link Index 0 at (7, 7), so here the stored Value is one above
      // the target's index.
      Assert.Equal(1, link.Index);
      Assert.Equal(new FPVector2(7, 7), f.Get<Transform2D>(checkpoint.RespawnPoint).Position);
      Assert.Equal(0, f.Get<MapEntityLink>(checkpoint.RespawnPoint).Index);
    }

    // task scheduler

    sealed class Graph {
      /// <summary>
      /// State shared by the task delegates and the test thread: Hits counts how often each of the
      /// 1000 sliced items is visited, and the other fields record barrier timeouts, the thread
      /// bits seen and each task's result.
      /// </summary>
      public Int32[]  Hits = new Int32[1000];
      public Int32    BarrierMisses;
      public Int32    Orphans;
      public Int64    ThreadsSeen;
      public Boolean  SumOk, OtherRan, MainOk;
      /// <summary>
      /// Two participants, so the threaded delegate blocks until two threads are inside it.
      /// </summary>
      public Barrier  Barrier = new Barrier(2);
      /// <summary>
      /// Captured when the Graph is built on the test thread, for the main-thread task to compare
      /// against.
      /// </summary>
      public Int32    MainThreadId = Environment.CurrentManagedThreadId;
    }

    [Fact]
    public void TasksRunInDependencyOrderAndSlicesCoverEveryItemOnceOnSeveralThreads() {
      // Two cores, matching the Barrier of two and the expected thread mask 0b11.
      using var t = new TestFrame(cores: 2);
      var tasks = t.Context.TaskContext;
      var g = new Graph();
      TaskDelegateHandle fill = default, sum = default, other = default, main = default, orphan = default;
      tasks.RegisterDelegate((frame, start, count, arg) => {
        // both slices of the threaded task must be inside it at once, so two threads run it
        if (g.Barrier.SignalAndWait(10000) == false) {
          Interlocked.Increment(ref g.BarrierMisses);
        }
        // Sets the bit for this thread's index; with two threads the mask ends at 0b11.
        Interlocked.Or(ref g.ThreadsSeen, 1L << frame.Thread);
        var slices = stackalloc TaskSlice[tasks.SlicePerThreadMaxCount];
        // Every thread takes slices through the AtomicInt passed as arg, a cursor over the 1000
        // items, so each item falls in exactly one slice and each Hits entry should end at 1.
        var slicer = tasks.SlicePerThread((AtomicInt*)arg, g.Hits.Length, slices);
        while (slicer.Next(out var slice)) {
          for (Int32 i = slice.StartInclusive; i < slice.EndExclusive; ++i) {
            Interlocked.Increment(ref g.Hits[i]);
          }
        }
      }, "Test.Fill", ref fill);
      // Sum also checks that a singleton task receives start 0 and count 1.
      tasks.RegisterDelegate((frame, start, count, arg) => g.SumOk = Array.TrueForAll(g.Hits, h => h == 1) && start == 0 && count == 1, "Test.Sum", ref sum);
      tasks.RegisterDelegate((frame, start, count, arg) => g.OtherRan = Array.TrueForAll(g.Hits, h => h == 1), "Test.Other", ref other);
      // Main passes only if both singletons have already finished and it runs on the test thread.
      tasks.RegisterDelegate((frame, start, count, arg) => g.MainOk = g.SumOk && g.OtherRan && frame.IsMainThread && Environment.CurrentManagedThreadId == g.MainThreadId, "Test.Main", ref main);
      tasks.RegisterDelegate((frame, start, count, arg) => Interlocked.Increment(ref g.Orphans), "Test.Orphan", ref orphan);
      // Registering again with a handle already set to fill's id keeps that id.
      var registered = fill;
      tasks.RegisterDelegate((frame, start, count, arg) => { }, "Test.Again", ref registered);
      Assert.Equal(fill.Id, registered.Id);

      // One cursor serves both frames and is reset to 0 before each one.
      var indexer = stackalloc AtomicInt[1];
      // the second frame reuses the task slots of the first
      for (Int32 frame = 0; frame < 2; ++frame) {
        Array.Clear(g.Hits);
        g.SumOk = g.OtherRan = g.MainOk = false;
        indexer->Exchange(0);
        tasks.BeginFrame(t.Frame);
        // The dependencies run root, then fill, then sum and other side by side, then main, which
        // waits on both of them.
        var root     = tasks.AddRootTask();
        var filled   = tasks.AddThreadedTask(fill, indexer, root);
        var summed   = tasks.AddSingletonTask(sum, null, filled);
        var otherRun = tasks.AddSingletonTask(other, null, filled);
        var last     = tasks.AddMainThreadTask(main, null, summed);
        last.AddDependency(otherRun);
        // a task without a dependency never runs, nor do the tasks that wait on it
        var lost = tasks.AddSingletonTask(orphan, null);
        tasks.AddSingletonTask(orphan, null, lost);
        // The assertions straight after EndFrame show that the whole graph has run by the time
        // EndFrame returns.
        tasks.EndFrame();

        Assert.Equal(0, g.BarrierMisses);
        // Both thread bits are set, so fill ran on two threads; the mask is never cleared and
        // builds up over both frames.
        Assert.Equal(0b11, g.ThreadsSeen);
        Assert.True(g.SumOk);
        Assert.True(g.MainOk);
        Assert.Equal(0, g.Orphans);
      }
    }

    // call once

    sealed class CallOnceTag { }

    [Fact]
    public void CallOnceRunsTheActionAgainAfterTheFirstCallThrows() {
      // The exception from the first Invoke reaches the caller.
      Assert.Throws<InvalidOperationException>(() => CallOnce<CallOnceTag>.Invoke(() => throw new InvalidOperationException()));
      var calls = 0;
      // a second caller must neither hang nor skip the action
      Assert.True(System.Threading.Tasks.Task.Run(() => CallOnce<CallOnceTag>.Invoke(() => ++calls)).Wait(10000), "the second call hangs");
      // Once one action has completed, a later call runs nothing more, so calls stays 1.
      CallOnce<CallOnceTag>.Invoke(() => ++calls);
      Assert.Equal(1, calls);
    }

    // static resources

    sealed class SlowAsset : AssetObject {
      /// <summary>
      /// Entered signals that Loaded has begun, and Release keeps Loaded waiting until the test
      /// lets it finish.
      /// </summary>
      public readonly ManualResetEventSlim Entered = new ManualResetEventSlim(), Release = new ManualResetEventSlim();
      public volatile Boolean Done;

      public override void Loaded(IResourceManager resourceManager, Native.Allocator allocator) {
        Entered.Set();
        Release.Wait(10000);
        Done = true;
      }
    }

    /// <summary>
    /// While one thread is inside an asset's Loaded, a second thread finding the same asset waits
    /// until Loaded has run, and then gets the loaded asset.
    /// </summary>
    [Fact]
    public void ASecondLoadOfAStaticResourceWaitsUntilItsLoadedHasRun() {
      var asset = new SlowAsset { Guid = new AssetGuid(5) };
      // An AssetDB over a static resource manager that holds only this asset.
      var db = new AssetDB(new ResourceManagerStatic(new[] { asset }, new Native.HeapAllocator()));
      var first = new Thread(() => db.FindAsset(asset.Guid, false));
      first.Start();
      // The first thread is now inside Loaded, held there by Release.
      Assert.True(asset.Entered.Wait(10000), "Loaded never runs");
      var doneWhenReturned = false;
      var second = new Thread(() => doneWhenReturned = db.FindAsset<SlowAsset>(asset.Guid, false).Done);
      second.Start();
      // A Join that succeeds within 100 ms means the second lookup returned while Loaded was still
      // blocked.
      var returnedEarly = second.Join(100);
      asset.Release.Set();
      Assert.True(first.Join(10000) && second.Join(10000), "a load hangs");
      Assert.False(returnedEarly, "the second load returned while Loaded was still running");
      // The second thread read Done as true, so it received the asset only after Loaded had
      // finished.
      Assert.True(doneWhenReturned);
    }

    // prediction culling

    [Fact]
    public void PredictedFramesCullEntitiesOutsideThePredictionAreaAndVerifiedFramesNone() {
      using var t = new TestFrame(cores: 2);
      var f = t.Frame;
      var near2D = f.Create();
      f.Add(near2D, new Transform2D { Position = new FPVector2(3, 4) });
      var far2D = f.Create();
      f.Add(far2D, new Transform2D { Position = new FPVector2(50, 0) });
      var near3D = f.Create();
      f.Add(near3D, new Transform3D { Position = new FPVector3(0, 0, 9) });
      var far3D = f.Create();
      f.Add(far3D, new Transform3D { Position = new FPVector3(0, 0, 80) });
      // Has no transform, so neither culling system has a position for it and it stays unculled.
      var plain = f.Create();
      // 2D area of radius 5 around the origin: near2D at (3, 4) lies exactly 5 away and stays in,
      // while far2D at 50 is out. In the 3D area of radius 10, z = 9 is in and z = 80 is out.
      f.Context.Culling.SetPredictionArea(FPVector2.Zero, 5);
      f.Context.Culling.SetPredictionArea(FPVector3.Zero, 10);
      var systems = new SystemBase[] { new CullingSystem2D(), new CullingSystem3D() };

      // A predicted frame, where culling applies.
      f.IsVerified = false;
      t.Step(systems);
      Assert.False(f.IsCulled(near2D));
      Assert.True(f.IsCulled(far2D));
      Assert.False(f.IsCulled(near3D));
      Assert.True(f.IsCulled(far3D));
      Assert.False(f.IsCulled(plain));
      // The filter skips culled entities and yields near2D only.
      var visible = f.Filter<Transform2D>();
      Assert.True(visible.Next(out var seen, out _));
      Assert.Equal(near2D, seen);
      Assert.False(visible.Next(out _, out _));

      // A verified frame culls nothing.
      f.IsVerified = true;
      t.Step(systems);
      Assert.False(f.IsCulled(far2D));
      Assert.False(f.IsCulled(far3D));

      f.IsVerified = false;
      // With the area cleared, even a predicted frame culls nothing.
      f.Context.Culling.ClearPredictionArea();
      t.Step(systems);
      Assert.False(f.IsCulled(far2D));
      Assert.False(f.IsCulled(far3D));
    }
  }
}

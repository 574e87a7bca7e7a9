/*
 * Builds a frame over an in-memory asset database and steps it through the task system, for tests
 * that drive systems without a running game. The constructor registers the simulation config under
 * guid 1 along with any extra assets, so callers must use other guids. Step then runs begin,
 * scheduling, end and the reflected SimulationEnd for each frame before it advances the frame
 * number.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Photon.Deterministic;
using Quantum;
using Quantum.Core;
using Quantum.Task;

namespace Quantum.Tests {
  /// <summary>
  /// Builds frames the way QuantumGame does, on an asset database made in code; disposing frees
  /// the frame and its context.
  /// </summary>
  public sealed class TestFrame : IDisposable {
    /// <summary>
    /// SimulationEnd is not public, so it is looked up once by reflection and invoked after each
    /// frame.
    /// </summary>
    static readonly MethodInfo SimulationEnd = typeof(TaskContext).GetMethod("SimulationEnd", BindingFlags.Instance | BindingFlags.NonPublic);

    public readonly Frame            Frame;
    public readonly FrameContextUser Context;

    public TestFrame(IEnumerable<AssetObject> assets = null, SystemBase[] systems = null, Action<SimulationConfig> configure = null, Int32 cores = 1) {
      var config = new SimulationConfig { Guid = new AssetGuid(1) };
      // configure runs before the config enters the database, so its changes are the ones the
      // systems see.
      configure?.Invoke(config);
      var all = new List<AssetObject> { config };
      if (assets != null) {
        all.AddRange(assets);
      }
      Frame.InitStatic();
      var db = new AssetDB(new ResourceManagerStatic(all, new Native.HeapAllocator()));
      Context = new FrameContextUser(new FrameContext.Args {
        AssetDB          = db,
        SimulationConfig = config,
        PlatformInfo     = new DeterministicPlatformInfo { CoreCount = cores },
      });
      // The fixed seed 7 keeps runs repeatable, and the runtime config refers to the simulation
      // config by its guid.
      var runtime = new RuntimeConfig { Seed = 7, SimulationConfig = new AssetRefSimulationConfig { Id = config.Guid } };
      // Delta time is 1/60; the frame starts at number 1 and is marked verified.
      Frame = new Frame(Context, systems ?? new SystemBase[0], new DeterministicSessionConfig(), runtime, config, FP._1 / 60);
      Frame.Number = 1;
      Frame.IsVerified = true;
    }

    /// <summary>
    /// Simulates frames with the given systems the way QuantumGame.OnSimulate does, each with the
    /// next frame number.
    /// </summary>
    public void Step(SystemBase[] systems, Int32 frames = 1) {
      var tasks = Context.TaskContext;
      for (Int32 i = 0; i < frames; ++i) {
        Frame.OnFrameSimulateBegin();
        tasks.BeginFrame(Frame);
        // Each system schedules on the handle the previous one returned, which chains them in
        // array order.
        var handle = tasks.AddRootTask();
        foreach (var system in systems) {
          handle = system.OnSchedule(Frame, handle);
        }
        tasks.EndFrame();
        Frame.OnFrameSimulateEnd();
        SimulationEnd.Invoke(tasks, null);
        Frame.Number++;
      }
    }

    public void Dispose() {
      // The frame is freed before the context it was built on.
      Frame.Free();
      Context.Dispose();
    }
  }
}

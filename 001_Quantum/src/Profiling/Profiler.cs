/*
 * Records begin and end samples with Stopwatch timestamps into a growable array. Report copies the
 * array out up to the current count, and Reset rewinds that count.
 */
namespace Quantum.Profiling {
  using System.Diagnostics;
  using System.Threading;

  public class Profiler {
    private Sample[] _samples;
    private int      _samplesCount;
    private string   _name;

    internal Profiler(string name) {
      _name         = name;
      // Starts at 1024 entries and doubles whenever a sample arrives while the array is full, so
      // the 1025th sample grows it to 2048.
      _samples      = new Sample[1024];
      _samplesCount = 0;
    }

    internal void Reset() {
      // Only the count is rewound; old entries stay in the array and are overwritten by later
      // samples.
      Thread.VolatileWrite(ref _samplesCount, 0);
    }

    internal ProfilerData Report() {
      return new ProfilerData() {
        Name    = _name,
        Samples = ArrayUtils.Slice(_samples, Thread.VolatileRead(ref _samplesCount))
      };
    }

    /// <summary>
    /// Marks the start of a new sample.
    /// </summary>
    [Conditional("QUANTUM_PROFILER_ENABLED")]
    public void Start(string name) {
      // Calls to Start and End are omitted at call sites built without the
      // QUANTUM_PROFILER_ENABLED symbol.
      if (_samplesCount == _samples.Length) {
        ExpandSamples();
      }

      Sample sample;
      sample.Name = name;
      sample.Time = Stopwatch.GetTimestamp();
      sample.Type = SampleType.Begin;
      _samples[_samplesCount] = sample;
      _samplesCount += 1;
    }

    /// <summary>
    /// Marks the end of the current sample.
    /// </summary>
    [Conditional("QUANTUM_PROFILER_ENABLED")]
    public void End() {
      if (_samplesCount == _samples.Length) {
        ExpandSamples();
      }

      Sample sample;
      // End samples carry no name, only the type and a timestamp.
      sample.Name = null;
      sample.Type = SampleType.End;
      sample.Time = Stopwatch.GetTimestamp();
      _samples[_samplesCount] = sample;
      _samplesCount += 1;
    }

    void ExpandSamples() {
      System.Array.Resize(ref _samples, _samples.Length * 2);
    }
  }
}

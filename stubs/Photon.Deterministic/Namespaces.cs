// Stand-in for the deterministic library: the namespaces the project imports but uses nothing from.
namespace Photon.Analyzer {
  /// <summary>
  /// Holds the namespace in the built library; the project only imports it.
  /// </summary>
  public static class AnalyzerNamespace {
  }
}

namespace Photon.Deterministic.Protocol {
  /// <summary>
  /// Holds the namespace in the built library; the project only imports it.
  /// </summary>
  public static class ProtocolNamespace {
  }
}

/*
 * Builds two lookups between physics layer names and their indices from a name array, and keeps
 * the default layer matrix array. Empty or null names are skipped, so their indices get no entry
 * in either dictionary.
 */
namespace Quantum
{
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;
  
  /// <summary>
  /// Holds information about layers and layer-related logics.
  /// </summary>
  public sealed class LayerInfo
  {
    private int[]                 _defaultMatrix;
    private Dictionary<string,int> _nameToIndex = new Dictionary<string, int>();
    private Dictionary<int,string> _indexToName = new Dictionary<int, string>();

    public LayerInfo(string[] layers, int[] defaultMatrix)
    {
      if (_nameToIndex == null)
      {
        _nameToIndex = new Dictionary<string, int>();
      }
      else
      {
        _nameToIndex.Clear();
      }
      
      if (_indexToName == null)
      {
        _indexToName = new Dictionary<int, string>();
      }
      else
      {
        _indexToName.Clear();
      }

      // The array is stored by reference, not copied.
      _defaultMatrix = defaultMatrix;
      if (_defaultMatrix == null || _defaultMatrix.Length == 0)
      {
        // Logging does not stop construction; an invalid matrix is still stored.
        Log.Error("Layer matrix is invalid or empty, make sure your SimulationConfig has valid physics layers");
      }

      if (layers == null || layers.Length == 0)
      {
        Log.Error("Layer list is invalid or empty, make sure your SimulationConfig has valid physics layers");
      }

      // With null layers the error is logged and then this loop throws NullReferenceException. A
      // duplicate name makes Add throw ArgumentException.
      for (int i = 0; i < layers.Length; i++)
      {
        if (string.IsNullOrEmpty(layers[i]) == false)
        {
          _nameToIndex.Add(layers[i], i);
          _indexToName.Add(i, layers[i]);
        }
      }
    }
  }
}

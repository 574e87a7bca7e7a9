namespace Quantum
{
  using System;
  using Photon.Deterministic;

  /// <summary>
  /// Authoring form of a speed modifier; AsRuntimeModifier keeps only the hash of the ID.
  /// </summary>
  [Serializable]
  public struct GameSpeedModifier
  {
    /// <summary>
    /// Use this to uniquely identify your speed modifier. This then cna be used to track it to know 
    /// when it is triggered or to remove it manuallly when needed
    /// </summary>
    public HashString ID;

    /// <summary>
    /// Factor applied to game speed while active, for example 0.5 for half speed.
    /// </summary>
    public FP Multiplier;
    public bool AlterSimulation;
    public bool AlterEngine;

    public GameSpeedModifier(HashString id, FP multiplier, bool alterSimulation, bool alterEngine = false)
    {
      this.ID = id;
      this.Multiplier = multiplier;
      this.AlterSimulation = alterSimulation;
      this.AlterEngine = alterEngine;
    }

    /// <summary>
    /// Only the ID hash survives, so two IDs that hash alike cannot be told apart at runtime.
    /// </summary>
    public RuntimeGameSpeedModifier AsRuntimeModifier()
    {
      RuntimeGameSpeedModifier newModifier = new()
      {
        ID = this.ID.Hash,
        Multiplier = this.Multiplier,
        AlterSimulation = this.AlterSimulation,
        AlterEngine = this.AlterEngine,
      };
      return newModifier;
    }
  }
}

/*
 * Serializable asset of per-map settings: surfaces, start location and optional custom spawns,
 * goals, gravity, fall values, round limits, level type, hexagon and A* grid data, an AI type
 * override defaulting to -1, powerups and AI data.
 */
using Photon.Deterministic;

namespace Quantum
{
  [System.Serializable]
  public class MapConfig : AssetObject
  {
    public AssetRefSurfaceDef defaultSurface;
    public AssetRefSurfaceDef airSurface;

    public int StartLocation;

    public bool UseCustomSpawn;
    public CustomSpawn[] CustomSpawns;

    public bool UseRandomGoal;

    public int[] Goals;

    public FP Gravity;

    public int FallGrid;
    public FP FallResetPosition = -5;
    public FP spawnSize;

    public int HighestRound;
    public int RoundTime;

    public LevelType type;

    public bool HasHexagons;
    public bool HasAstarGrid;
    public int gridWidth;
    public int gridHeight;
    public GridData[] AstarGrid;

    public int OverrideAIType = -1;

    public PowerupEnum[] availablePowerups;
    public AIDataSequence[] AIData;
  }
}

/*
 * Command that resets every state machine built from the given data asset back to that asset's
 * declared variable values. For each matching entity, the value dictionary is cleared and then
 * refilled from RetrieveVariables.
 */
namespace Quantum
{
  using System.Collections.Generic;
  using Photon.Deterministic;

  public class CommandForceReloadStateMachine : BaseCommand
  {
    public AssetRefStateMachineData StateMachineData;

    public override void Serialize(BitStream stream)
    {
      stream.Serialize(ref this.StateMachineData);
    }

    /// <summary>
    /// An entity is skipped when its state machine uses different data, when the asset cannot be
    /// found, or when its value dictionary cannot be resolved.
    /// </summary>
    public unsafe override void Execute(Frame frame)
    {
      var stateMachinesFilter = frame.Filter<StateMachine>();
      while (stateMachinesFilter.NextUnsafe(out var entity, out var stateMachine))
      {
        if (stateMachine->StateMachineData != this.StateMachineData)
          continue;

        if (frame.TryFindAsset(this.StateMachineData, out StateMachineData stateMachineData) == false)
          continue;

        if (frame.TryResolveDictionary(stateMachine->Values, out Collections.QDictionary<QString128, FP> dictionary) == false)
          continue;

        dictionary.Clear();
        List<StateMachineDataVariable> variables = new List<StateMachineDataVariable>();
        stateMachineData.RetrieveVariables(frame, ref variables);
        for (int i = 0; i < variables.Count; i++)
        {
          StateMachineDataVariable variable = variables[i];

          // After Clear the lookup normally misses. If a name appears twice in the variable list,
          // the later value overwrites the earlier one instead of Add being called on an existing
          // key.
          if (dictionary.TryGetValue(variable.Name.Value, out FP value))
            dictionary[variable.Name.Value] = variable.Value;
          else
            dictionary.Add(variable.Name.Value, variable.Value);
        }
      }
    }
  }
}

/*
 * Deterministic command base whose Execute applies the command to a simulation frame.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public abstract class BaseCommand : DeterministicCommand
  {
    public abstract void Execute(Frame frame);
  }
}

/*
 * Selects between the Armor and SuperArmor combat variables.
 */
namespace Quantum
{
  public enum CombatArmorVariable
  {
    Armor,
    SuperArmor
  }
}

/*
 * Special angle presets: None is 0 and the others take explicit values from 361 to 401.
 */
namespace Quantum
{
  public enum SpecialAnglePreset
  {
    None = 0,
    Sakurai_361 = 361,
    Autolink_366 = 366,
    Autolink_367 = 367,
    Bumper = 400,
    InverseBumper = 401,
  }
}

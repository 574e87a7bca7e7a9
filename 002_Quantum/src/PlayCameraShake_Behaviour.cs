/*
 * Raises a camera shake event when its state executes, passing the preset hash and the force and
 * velocity values together with their override flags. It does not read or change the target
 * entity.
 */
using System;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Inspector;
using static Quantum.GameEntityData;

namespace Quantum
{
  [Serializable]
  public unsafe partial class PlayCameraShake_Behaviour : StateBehaviour
  {
	  #region Public Properties
	  public HashString PresetID;
	  /// <summary>
	  /// Force and Velocity are always sent alongside their flags, whatever each flag's value.
	  /// </summary>
	  public Boolean OverrideForce;
	  public FP Force;
	  public Boolean OverrideVelocity;
	  public FPVector3 Velocity;
	  #endregion
	  
	  #region Public Methods
	  protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
	  {
		  
	  }

	  protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
	  {
		  frame.Events.PlayCameraShake(PresetID.Hash, OverrideForce, Force, OverrideVelocity, Velocity);
	  }

	  protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
	  {
			
	  }

	  protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, Int32 currentFrame)
	  {
			
	  }
	  #endregion
  }
}

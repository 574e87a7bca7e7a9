/*
 * Implements a switch that, when a body enters it, changes state together with every switch and
 * trap door that shares its ID hash, and later reverts on a countdown. In Open mode the switch
 * rests off and contact turns it on; in Close mode it rests on and contact turns it off. The
 * touched switch calls Activate or Deactivate with notifyOthers, which updates the linked switches
 * without notifying further and sets the flag of each matching TrapDoor. Update then runs
 * RuntimeFramesToDeactivate down and, when it ends, reverts the group the same way. Init sets the
 * resting IsOn for the mode.
 */
namespace Quantum
{
    using System;
    using Photon.Deterministic;
    using Quantum.Inspector;
    
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public unsafe struct TrapDoorSwitch : Quantum.IComponent
    {
        [System.Runtime.InteropServices.FieldOffsetAttribute(8)]
        public TrapDoorSwitchActivationMode ActivationMode;
        [System.Runtime.InteropServices.FieldOffsetAttribute(16)]
        public EntityRef Entity;
        /// <summary>
        /// This is the configured countdown length. It is copied into RuntimeFramesToDeactivate
        /// whenever a countdown starts.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffsetAttribute(24)]
        public FP FramesToDeactivate;
        [System.Runtime.InteropServices.FieldOffsetAttribute(4)]
        [HideInInspector()]
        public QBoolean IsOn;
        /// <summary>
        /// Update treats a value of -1 as meaning no countdown is running.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffsetAttribute(32)]
        [HideInInspector()]
        public FP RuntimeFramesToDeactivate;
        [System.Runtime.InteropServices.FieldOffsetAttribute(40)]
        public QString64 SwitchID;
        /// <summary>
        /// This hash, not the SwitchID string, is matched against other switches' SwitchIDHash and
        /// against trap doors' SwitchIDToReactHash to decide which ones react.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
        [HideInInspector()]
        public Int32 SwitchIDHash;
        public override Int32 GetHashCode()
        {
            unchecked
            {
                var hash = 1153;
                hash = hash * 31 + (Int32)ActivationMode;
                hash = hash * 31 + Entity.GetHashCode();
                hash = hash * 31 + FramesToDeactivate.GetHashCode();
                hash = hash * 31 + IsOn.GetHashCode();
                hash = hash * 31 + RuntimeFramesToDeactivate.GetHashCode();
                hash = hash * 31 + SwitchID.GetHashCode();
                hash = hash * 31 + SwitchIDHash.GetHashCode();
                return hash;
            }
        }
        public void Init(Frame frame)
        {
            // Any mode other than Open or Close leaves IsOn untouched.
            if(ActivationMode == TrapDoorSwitchActivationMode.Open)
            {
                IsOn = false;            
            }
            else if(ActivationMode == TrapDoorSwitchActivationMode.Close)
            {
                IsOn = true;
            }
        }
        public void Update(Frame frame)
        {
            // Check if the timer is running.
            if(RuntimeFramesToDeactivate != -1 && 
               FrameCountUtils.IsFrameCountDownComplete(RuntimeFramesToDeactivate) == false)
            {
                // The countdown advances only while it is running. Once it completes, Update does
                // nothing until Activate or Deactivate restarts it.
                RuntimeFramesToDeactivate = FrameCountUtils.UpdateFrameCountdown(frame, RuntimeFramesToDeactivate);

                // Ok timer is done, revert the switch.
                if(FrameCountUtils.IsFrameCountDownComplete(RuntimeFramesToDeactivate))
                {
                    // Each branch reverts only from the non-resting state, so a switch that is
                    // already back at rest is not toggled again. Reverting with notifyOthers also
                    // resets the linked switches and trap doors.
                    if(IsOn && ActivationMode == TrapDoorSwitchActivationMode.Open)
                    {
                        Deactivate(frame, notifyOthers: true);
                    }
                    else if(IsOn == false && ActivationMode == TrapDoorSwitchActivationMode.Close)
                    {
                        Activate(frame, notifyOthers: true);
                    }
                }
            }
        }
        public void OnBodyEnter(Frame frame)
        {
            // Any body entering triggers the switch, because nothing here checks what the body is.
            if(ActivationMode == TrapDoorSwitchActivationMode.Open)
            {
                Activate(frame, notifyOthers: true);
            }
            else if(ActivationMode == TrapDoorSwitchActivationMode.Close)
            {
                Deactivate(frame, notifyOthers: true);
            }
        }
        public void Activate(Frame frame, bool notifyOthers = false)
        {
            // Activating a switch that is already on does nothing. This also keeps a linked switch
            // from being re-triggered or having its countdown restarted.
            if(IsOn == false)
            {
                IsOn = true;
                // The countdown restarts on activation, and on deactivation for Close switches.
                RuntimeFramesToDeactivate = FramesToDeactivate;
                
                PlayActivationFX(frame, notifyOthers);

                if(notifyOthers)
                {
                    // Open all my other switches.
                    var otherSwitches = frame.Filter<TrapDoorSwitch>();
                    // Linked switches are activated without notifyOthers, so the change spreads
                    // one level and cannot loop back. Each switch activated here also restarts its
                    // own countdown.
                    while(otherSwitches.NextUnsafe(out var switchEntity, out var otherSwitch))
                    {
                        if(switchEntity == Entity)
                        {
                            continue;
                        }

                        if(otherSwitch->SwitchIDHash == this.SwitchIDHash)
                        {
                            otherSwitch->Activate(frame);
                        }
                    }

                    // Open any trapdoors we are connected to. 
                    var trapDoors = frame.Filter<TrapDoor>();
                    while(trapDoors.NextUnsafe(out var trapDoor, out var trapdoorComponent))
                    {
                        // Trap doors only have their flag set here; their rotation follows in
                        // TrapDoor.Update.
                        if(trapdoorComponent->SwitchIDToReactHash == this.SwitchIDHash)
                        {
                            trapdoorComponent->Activate(frame);
                        }
                    }
                }
            }
        }
        public void Deactivate(Frame frame, bool notifyOthers = false)
        {
            if(IsOn)
            {
                IsOn = false;
                // An Open switch that is turned off is returning to rest, so its countdown is not
                // restarted. A Close switch that is turned off starts the countdown that Update
                // later uses to turn it back on.
                if(ActivationMode == TrapDoorSwitchActivationMode.Close)
                {
                    RuntimeFramesToDeactivate = FramesToDeactivate;
                }
                
                PlayActivationFX(frame, notifyOthers);

                if(notifyOthers)
                {
                    // Turn off all my other switches.
                    var otherSwitches = frame.Filter<TrapDoorSwitch>();
                    while(otherSwitches.NextUnsafe(out var switchEntity, out var otherSwitch))
                    {
                        if(switchEntity == Entity)
                        {
                            continue;
                        }

                        if(otherSwitch->SwitchIDHash == this.SwitchIDHash)
                        {
                            // As in Activate, linked switches are changed without notifying any
                            // further.
                            otherSwitch->Deactivate(frame);
                        }
                    }

                    // Deactivate any trapdoors we are connected to. 
                    var trapDoors = frame.Filter<TrapDoor>();
                    while(trapDoors.NextUnsafe(out var trapDoor, out var trapdoorComponent))
                    {
                        if(trapdoorComponent->SwitchIDToReactHash == this.SwitchIDHash)
                        {
                            trapdoorComponent->Deactivate(frame);
                        }
                    }
                }
            }
        }

        // SFX/VFX FOR SWITCH ACTIVATION/DEACTIVATION.
        private void PlayActivationFX(Frame frame, bool notifyOthers)
        {
            if(!EntityUtils.TryGetTransform(frame, Entity, out var transform))
            {
                return;
            }

            VFXPlayAttributes vfxPlayAttributes = new VFXPlayAttributes();
            vfxPlayAttributes.OverridePosition = true;
            vfxPlayAttributes.Position = transform->Position.ToFPVector3();

            var settings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
            frame.Events.PlayVFX(settings.SwitchActivationVFX_ID.Hash, this.Entity, vfxPlayAttributes);
            // Only the switch that started the change plays the sound. A group that changes
            // together therefore gives one SFX, while each switch still shows its own VFX.
            if(notifyOthers)
            {
                frame.Events.PlaySFX(settings.SwitchActivationSFX_ID, transform->Position, FP._0, false, EntityRef.None);
            }
        }
    }
}

/*
 * Drives force-field triggers: each ForceField gets a target force, either fixed at ForceAmount or
 * picked at random among full, zero and, when Randomize exceeds 1, reversed, with a timer that
 * re-rolls the pick when it runs out. Update eases CurrentForce toward the target, and the trigger
 * callback applies it to bodies inside, by Mode for players. ForceFieldCount, rebuilt on init and
 * round reset, lets triggers exit early on maps without fields.
 */
using Photon.Deterministic;

namespace Quantum
{
  public unsafe class ForceFieldSystem : SystemMainThreadFilter<ForceFields>, ISignalOnTrigger3D, IRoundReset
  {
    public void OnReset(Frame f)
    {
        OnInit(f);
    }
    public override void OnInit(Frame f)
    {
        //to check amount of obstacles with force areas
        f.Global->ForceFieldCount = 0;

        // State indices are shared with Update: 0 is full ForceAmount, 1 is zero, 2 is negated
        // ForceAmount.
        var forceFields = f.Unsafe.GetComponentBlockIterator<ForceField>();
        foreach ((var entity, var forcefield) in forceFields)
        {
          if (f.Unsafe.TryGetPointer(entity, out ForceField* field))
          { 
            f.Global->ForceFieldCount++;

            if (field->Randomize > 0) //random on start
            {
                int i = 0;

                if (field->Randomize == 1)
                {
                  // Next() is scaled and truncated, and the clamp keeps the index in 0..1 at the
                  // top edge; Next() 0.7 gives 1.4, index 1, so the field starts switched off.
                  i = FPMath.Clamp((int)(f.RNG->Next() * 2), 0, 1);

                  if (i == 0) field->ForceTarget = field->ForceAmount;
                  else if (i == 1) field->ForceTarget = 0;
                }
                else
                {
                  i = FPMath.Clamp((int)(f.RNG->Next() * 3), 0, 2);

                  if (i == 0) field->ForceTarget = field->ForceAmount;
                  else if (i == 1) field->ForceTarget = 0;
                  else if (i == 2) field->ForceTarget = -field->ForceAmount;
                }

                // When the pick repeats the stored state the timer is set to -1, so Update
                // re-rolls on its next frame instead of waiting; OldState therefore only changes
                // when the state really changes.
                field->SwitchTimer = FPMath.Lerp(field->MinSwitchTime, field->MaxSwitchTime, f.RNG->Next());                  
                if (i == field->OldState) field->SwitchTimer = -1;
                else field->OldState = i;
            }
            else
            {
                field->ForceTarget = field->ForceAmount;
            }
            
          }
        }
    }

    public override void Update(Frame f, ref ForceFields filter)
    {
        
        if (filter.ff->Randomize > 0) //random update for forcefield
        {
            filter.ff->SwitchTimer -= f.DeltaTime;
            if (filter.ff->SwitchTimer < 0)
            {

                int i = 0;

                if (filter.ff->Randomize == 1)
                {
                    i = FPMath.Clamp((int)(f.RNG->Next() * 2), 0, 1);

                    if (i == 0) filter.ff->ForceTarget = filter.ff->ForceAmount;
                    else if (i == 1) filter.ff->ForceTarget = 0;
                }
                else
                {
                    i = FPMath.Clamp((int)(f.RNG->Next() * 3), 0, 2);

                    if (i == 0) filter.ff->ForceTarget = filter.ff->ForceAmount;
                    else if (i == 1) filter.ff->ForceTarget = 0;
                    else if (i == 2) filter.ff->ForceTarget = -filter.ff->ForceAmount;
                }

                filter.ff->SwitchTimer = FPMath.Lerp(filter.ff->MinSwitchTime, filter.ff->MaxSwitchTime, f.RNG->Next());
                if (i == filter.ff->OldState) filter.ff->SwitchTimer = -1;
                else filter.ff->OldState = i;
            }
        }

        // Eases rather than jumps: with a 60 Hz step the factor is 0.05, so each frame closes 5%
        // of the remaining gap to ForceTarget.
        filter.ff->CurrentForce = FPMath.Lerp(filter.ff->CurrentForce, filter.ff->ForceTarget, f.DeltaTime * 3);
    }
    
    public void OnTrigger3D(Frame frame, TriggerInfo3D info)
    {
        //to check if there are any areas with forcefield, to skip area if not
        if (frame.Global->ForceFieldCount < 1) return; 

        //Get body of obstacle if not nothing to do 
        if (!frame.Unsafe.TryGetPointer(info.Other, out PhysicsBody3D* body)) return;

        //get transform of trigger
        if (!frame.Unsafe.TryGetPointer(info.Entity, out Transform3D* transform)) return;
        
        if (frame.Unsafe.TryGetPointer<ForceField>(info.Entity, out var field))
        {
            // OldState 1 is the zero-force state, so the field is skipped while it holds, even
            // while CurrentForce is still easing down.
            if(field->OldState == 1) return; //stopped, no force

            if (frame.Unsafe.TryGetPointer<FallGirl>(info.Other, out var fallgirl)) //push player
            {
                if (field->Mode == 0) //flat push
                {
                    fallgirl->Sliding = true; //special case
                    fallgirl->CanDash = false;

                    // Flat mode overwrites the player's velocity instead of adding to it, and
                    // flags the player as sliding with dashing disabled.
                    body->Velocity = transform->Forward * field->CurrentForce;
                }

                else if (field->Mode == 1) //radial push
                {
                    if (frame.Unsafe.TryGetPointer<Transform3D>(info.Other, out var playerTransform))
                    {                        
                        if (transform != null && playerTransform != null)
                        {
                            // The vector runs from the player to the field, so a positive force
                            // pulls toward the center and a negative one pushes out; zeroing Y
                            // after normalizing keeps it horizontal and weaker when heights
                            // differ.
                            FPVector3 toPlayer = (transform->Position - playerTransform->Position).Normalized;
                            toPlayer.Y = FP._0;
                            body->Velocity += toPlayer * field->CurrentForce;
                        }
                    }
                }
                else if (field->Mode == 2) //cone push
                {
                    body->Velocity += transform->Forward * field->CurrentForce;
                    fallgirl->MaxSpeedMultiplier = 1+FP._0_50;
                }

            }
            else //any other object
            {
                body->AddForce(transform->Forward * field->CurrentForce, null);
            }
            
        }
    }
  }
}

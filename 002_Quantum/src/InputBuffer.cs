/*
 * Keeps one entity's controller state for the deterministic simulation: current and previous
 * button flags and left-stick axes, a 60-slot ring of past InputValue entries, and frame counters
 * for each button bit and stick direction. UpdateCurrentInput moves current into previous, clamps
 * the new stick values and refreshes the counters. SaveCurrentInputInBuffer appends the current
 * state to the ring, so it must run after UpdateCurrentInput for the saved entry to hold the new
 * input. The history queries walk the ring by relative index through TryGetFromBuffer and use the
 * counters first as a cheap early-out. They can mark a match as spent so the same event is not
 * reported twice. While Active is false, the Is..., Was... and stick queries return false or zero.
 */
namespace Quantum {
  using System;
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;

  [StructLayoutAttribute(LayoutKind.Explicit)]
  public unsafe struct InputBuffer : Quantum.IComponent {
    [FieldOffset(16)]
    public QBoolean Active;
    /// <summary>
    /// Raw storage for 60 InputValue entries of 32 bytes each (60 × 32 = 1920). BufferHistory reads
    /// it through a FixedArray, and ButtonTimersContainer starts right after it at 72 + 1920 =
    /// 1992.
    /// </summary>
    [FieldOffset(72)]
    [Quantum.Inspector.HideInInspectorAttribute()]
    [FramePrinter.FixedArrayAttribute(typeof(InputValue), 60)]
    private fixed Byte _BufferHistory_[1920];
    /// <summary>
    /// Count of entries ever saved. It is not capped at 60, so NormalizedIndex takes Math.Min of it
    /// and the ring length.
    /// </summary>
    [FieldOffset(8)]
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Int32 BufferHistorySize;
    /// <summary>
    /// Frames since each button bit and each stick direction was last pressed or released. Only
    /// UpdateCurrentInput advances these counters.
    /// </summary>
    [FieldOffset(1992)]
    [Quantum.Inspector.HideInInspectorAttribute()]
    public ButtonTimersContainer ButtonTimersContainer;
    [FieldOffset(0)]
    [Quantum.Inspector.HideInInspectorAttribute()]
    public InputFlag CurrentInput;
    [FieldOffset(24)]
    [Quantum.Inspector.HideInInspectorAttribute()]
    public AssetRefInputCheck_Behaviour CurrentInputCheckbehaviour;
    /// <summary>
    /// Already divided by 127 and clamped by StickFromByteToFloat, so its magnitude never exceeds
    /// the stick maximum and is zero below the minimum.
    /// </summary>
    [FieldOffset(40)]
    [Quantum.Inspector.HideInInspectorAttribute()]
    public FP CurrentLeftStickX;
    [FieldOffset(48)]
    [Quantum.Inspector.HideInInspectorAttribute()]
    public FP CurrentLeftStickY;
    [FieldOffset(32)]
    public EntityRef Entity;
    /// <summary>
    /// Slot the next save writes to. Once the ring has wrapped it is also the oldest entry, and
    /// relative index -1 resolves to the newest.
    /// </summary>
    [FieldOffset(12)]
    [Quantum.Inspector.HideInInspectorAttribute()]
    public Int32 LastHistoryElementIndex;
    [FieldOffset(4)]
    [Quantum.Inspector.HideInInspectorAttribute()]
    public InputFlag PreviousInput;
    [FieldOffset(56)]
    [Quantum.Inspector.HideInInspectorAttribute()]
    public FP PreviousLeftStickX;
    [FieldOffset(64)]
    [Quantum.Inspector.HideInInspectorAttribute()]
    public FP PreviousLeftStickY;

    /// <summary>
    /// Wraps the fixed bytes as 60 elements of 32 bytes. Each access builds a new view over this
    /// struct's storage, so writes through it change the stored entries.
    /// </summary>
    public FixedArray<InputValue> BufferHistory {
      get {
        fixed (byte* p = _BufferHistory_) { return new FixedArray<InputValue>(p, 32, 60); }
      }
    }

    /// <summary>
    /// Folds every field, including all 60 history entries, into one value by multiplying by 31 and
    /// adding. unchecked lets the products wrap instead of throwing, and the field order affects
    /// the result.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 787;
        hash = hash * 31 + Active.GetHashCode();
        var bufferHistory = BufferHistory;
        hash = hash * 31 + HashCodeUtils.GetArrayHashCode(ref bufferHistory, 0);
        hash = hash * 31 + BufferHistorySize.GetHashCode();
        hash = hash * 31 + ButtonTimersContainer.GetHashCode();
        hash = hash * 31 + CurrentInput.GetHashCode();
        hash = hash * 31 + CurrentInputCheckbehaviour.GetHashCode();
        hash = hash * 31 + CurrentLeftStickX.GetHashCode();
        hash = hash * 31 + CurrentLeftStickY.GetHashCode();
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + LastHistoryElementIndex.GetHashCode();
        hash = hash * 31 + PreviousInput.GetHashCode();
        hash = hash * 31 + PreviousLeftStickX.GetHashCode();
        hash = hash * 31 + PreviousLeftStickY.GetHashCode();
        return hash;
      }
    }
    internal void Enable() => Active = true;

    /// <summary>
    /// Clears Active, the current stick axes and both flag sets, then empties the slot contents.
    /// PreviousLeftStickX/Y, the timers, BufferHistorySize and LastHistoryElementIndex keep their
    /// values.
    /// </summary>
    internal void Disable() {
      Active                = false;
      CurrentLeftStickX     = 0;
      CurrentLeftStickY     = 0;
      PreviousInput         = InputFlag.None;
      CurrentInput          = InputFlag.None;

      ClearBuffer();
    }
    
    /// <summary>
    /// Returns the normalized value of the left stick X axis according to the stick settings for min and max values.
    /// </summary>
    internal FP NormalizedLeftStickX(Frame frame) {    
      if (!Active) { 
        return 0; 
      }
      
      var gameplayInputSettingsData = frame.SimulationConfig.GetGameplayInputSettingsData(frame);
      // Example with min 0.2 and max 0.8: a stored -0.5 gives sign -1 and InverseLerp(0.2, 0.8,
      // 0.5) = 0.5, so -0.5 is returned.
      return NormalizedStick(CurrentLeftStickX, gameplayInputSettingsData.StickMinValues.X, gameplayInputSettingsData.StickMaxValues.X);
    }
    /// <summary>
    /// Returns the normalized value of the left stick Y axis according to the stick settings for min and max values.
    /// </summary>
    internal FP NormalizedLeftStickY(Frame frame) {
      if (!Active) { 
        return 0; 
      }
      
      var gameplayInputSettingsData = frame.SimulationConfig.GetGameplayInputSettingsData(frame);
      return NormalizedStick(CurrentLeftStickY, gameplayInputSettingsData.StickMinValues.Y, gameplayInputSettingsData.StickMaxValues.Y);
    }
    
    /// <summary>
    /// Forward means the X sign equals the entity's FacingDirection; the magnitude is then rescaled
    /// between the stick minimum and maximum. Returns 0 when TryGetGameEntity fails or the stick
    /// points the other way.
    /// </summary>
    internal FP NormalizedLeftStickForward(Frame frame) { 
      if (!Active) { 
        return 0; 
      }
      
      if (EntityUtils.TryGetGameEntity(frame, Entity, out var gameEntity) &&  FPMath.Sign(CurrentLeftStickX) == gameEntity->FacingDirection) {
        var gameplayInputSettingsData = frame.SimulationConfig.GetGameplayInputSettingsData(frame);
        return NormalizedStick(FPMath.Abs(CurrentLeftStickX), gameplayInputSettingsData.StickMinValues.X, gameplayInputSettingsData.StickMaxValues.X);
      }
      return 0;
    }
    
    /// <summary>
    /// Mirror of the forward case: the X sign must differ from FacingDirection.
    /// </summary>
    internal FP NormalizedLeftStickBack(Frame frame) { 
      if (!Active) { 
        return 0; 
      }
      
      if (EntityUtils.TryGetGameEntity(frame, Entity, out var gameEntity) &&  FPMath.Sign(CurrentLeftStickX) != gameEntity->FacingDirection) {
        var gameplayInputSettingsData = frame.SimulationConfig.GetGameplayInputSettingsData(frame);
        return NormalizedStick(FPMath.Abs(CurrentLeftStickX), gameplayInputSettingsData.StickMinValues.X, gameplayInputSettingsData.StickMaxValues.X);
      }
      return 0;
    }
    
    /// <summary>
    /// Uses the same back test as NormalizedLeftStickBack, but returns the stored magnitude without
    /// rescaling it.
    /// </summary>
    internal FP LeftStickBack(Frame frame) { 
      if (!Active) { 
        return 0; 
      }
      
      if (EntityUtils.TryGetGameEntity(frame, Entity, out var gameEntity) &&  FPMath.Sign(CurrentLeftStickX) != gameEntity->FacingDirection) {
        return FPMath.Abs(CurrentLeftStickX);
      }
      return 0;
    }
    
    /// <summary>
    /// Filters a value by influence type. Sign gives -1, 0 or 1 and Full passes the value through.
    /// PositiveOnly and NegativeOnly keep the value only on their side, as in PositiveOnly(-0.4) =
    /// 0 and NegativeOnly(-0.4) = -0.4. Any other type also gives 0. It reads no instance state and
    /// ignores Active.
    /// </summary>
    internal FP CalculateReferenceStickValue(ImpulseStickInfluence influenceType, FP referenceValue) { 
      switch (influenceType) { 
      case ImpulseStickInfluence.Sign: 
        return FPMath.SignZero(referenceValue); 
      case ImpulseStickInfluence.Full: 
        return referenceValue; 
      case ImpulseStickInfluence.PositiveOnly: 
        if (referenceValue > 0) { 
          return referenceValue; 
        } 

        break;
      case ImpulseStickInfluence.NegativeOnly: 
        if (referenceValue < 0) { 
          return referenceValue; 
        } 

        break;
      } 
      return 0; 
    }
    
    /// <summary>
    /// True when any bit of inputFlag is in CurrentInput and none was in PreviousInput. Example:
    /// for A|B with current A and previous B the second test fails, so a multi-bit flag reports a
    /// press only if all its bits were up before.
    /// </summary>
    internal Boolean IsButtonJustPressed(InputFlag inputFlag) {
      if (!Active) { 
        return false; 
      }

      if ((inputFlag & CurrentInput) != 0 && (inputFlag & PreviousInput) == 0) { 
        return true; 
      }

      return false;
    }
    
    /// <summary>
    /// Mirror of the press test: none of the bits now, at least one before.
    /// </summary>
    internal Boolean IsButtonJustReleased(InputFlag inputFlag) {
      if (!Active) { 
        return false; 
      }

      if ((inputFlag & CurrentInput) == 0 && (inputFlag & PreviousInput) != 0) { 
        return true; 
      }

      return false;
    }
    
    /// <summary>
    /// True if any bit of inputFlag is set in CurrentInput, regardless of the previous state.
    /// </summary>
    internal Boolean IsButtonHold(InputFlag inputFlag) {
      if (!Active) {
        return false;
      }
      
      if ((inputFlag & CurrentInput) != 0) {
        return true;
      }
      
      return false;
    }

    /// <summary>
    /// Reads the direction timer, which UpdateCurrentInput sets to 0 on the update where the stick
    /// crosses into that direction. invertX swaps the Left and Right timers.
    /// </summary>
    internal Boolean IsDirectionJustPressed(InputDirection direction, Boolean invertX = false) {
      if (!Active) {
        return false;
      }
      
      return GetFramesSinceDirectionPress(direction, invertX) == 0;
    }
    
    /// <summary>
    /// Searches back from relative index startFrame (-1 is the newest entry) over framesToCheck
    /// entries for an up-to-down change of the button. outEventIndex gets the relative index of the
    /// match. Entries whose IgnoreFlag holds the bits are skipped, and with spendAction the match's
    /// IgnoreFlag is set so later calls skip it.
    /// </summary>
    internal Boolean WasButtonJustPressed(InputFlag inputFlag, out Int32 outEventIndex, Int32 startFrame = -1, Int32 framesToCheck = 1, Boolean spendAction = true) {
      outEventIndex = -1;
      
      if (!Active) { 
        return false; 
      }
      
      // If the press timer is older than the search window, no press can lie inside it. Example:
      // startFrame -1 and framesToCheck 1 give a bound of 1 + |0| = 1.
      if (GetFramesSinceButtonPress(inputFlag) > framesToCheck + FPMath.Abs(startFrame + 1)) {
        return false; 
      }
     
      for (var i = startFrame - framesToCheck; i < startFrame; i++) {
        // Walks newest to oldest. Trace with startFrame -1 and framesToCheck 3: i runs -4, -3, -2,
        // so frameIndex becomes -1, -2, -3.
        var frameIndex     = startFrame - (i - startFrame + framesToCheck);
        var previousFrame  = frameIndex - 1;
        if (TryGetFromBuffer(frameIndex, out var element)) {
          if ((inputFlag & element->IgnoreFlag) == 0 && (inputFlag & element->InputFlag) != 0) {
            // A button that was also held one entry earlier is not a press here, so the loop goes
            // on to older entries.
            if (TryGetFromBuffer(previousFrame, out var previousElement)) {
              if ((inputFlag & previousElement->InputFlag) == 0) {
                if (spendAction) {
                  // Flag the trigger of this button action
                  element->IgnoreFlag |= inputFlag;
                  SetInBuffer(frameIndex, *element);
                }
                
                outEventIndex = frameIndex;
                return true;
              }
            } else {
              // With no earlier entry, as for the oldest stored entry, a held button counts as a
              // press; this path reports it without spending it.
              outEventIndex = frameIndex;
              return true;
            }
          }
        } else {
          // Stops at the first index outside the stored history.
          break;
        }
      }
      
      return false;
    }
    
    /// <summary>
    /// Works like WasButtonJustPressed, but the match is an entry without the bits whose previous
    /// entry had them. The IgnoreFlag test applies only to the newer entry.
    /// </summary>
    internal Boolean WasButtonJustReleased(InputFlag inputFlag, out Int32 outEventIndex, Int32 startFrame = -1, Int32 framesToCheck = 1, Boolean spendAction = true) {
      outEventIndex = -1;
      
      if (!Active) {
        return false;
      }

      // Uses the release timer as the same early-out against the window size.
      if (GetFramesSinceButtonRelease(inputFlag) > framesToCheck + FPMath.Abs(startFrame + 1)) {
        return false; 
      }
      
      for (var i = startFrame - framesToCheck; i < startFrame; i++) {
        var frameIndex      = startFrame - (i - startFrame + framesToCheck);
        var previousFrame   = frameIndex - 1;
        if (TryGetFromBuffer(frameIndex, out var element)) {
          if ((inputFlag & element->IgnoreFlag) == 0) {
            if (TryGetFromBuffer(previousFrame, out var previousElement)) {
              if ((inputFlag & element->InputFlag) == 0 && (inputFlag & previousElement->InputFlag) != 0) {
                if (spendAction) {
                  // Flag the trigger of this button action
                  element->IgnoreFlag |= inputFlag;
                  SetInBuffer(frameIndex, *element);
                }

                outEventIndex = frameIndex;
                return true;
              }
            } else {
              // A release needs an earlier entry to compare with, so a missing predecessor ends
              // the search; the press search handles this case differently.
              break;
            }
          }
        }
        else {
          break;
        }
      }
      
      return false;
    }
    
    /// <summary>
    /// With framesToCheck 1 it only looks at CurrentInput, ignoring startFrame and leaving
    /// outEventIndex at -1. Otherwise it scans startFrame down to startFrame - framesToCheck + 1
    /// and returns the newest entry holding any bit; IgnoreFlag is not consulted.
    /// </summary>
    internal Boolean WasButtonHeld(InputFlag inputFlag, out Int32 outEventIndex, Int32 startFrame = -1, Int32 framesToCheck = 1) {
      outEventIndex = -1;
      
      if (!Active) { 
        return false; 
      }
      
      if (framesToCheck == 1) {
        return IsButtonHold(inputFlag);
      }
      
      var lastFrame = startFrame - framesToCheck;
      
      for (var i = startFrame; i > lastFrame; i--) {
        if (TryGetFromBuffer(i, out var element)) {
          if ((inputFlag & element->InputFlag) != 0) {
            outEventIndex = i;
            return true;
          }
        } else {
          break;
        }
      }
      
      return false;
    }
    
    /// <summary>
    /// Looks for the stick moving from neutral or the other side into direction, past
    /// detectionThreshold and inside the angle range. multiplier is +1 for Up and Right and -1 for
    /// Down and Left; invertX swaps the Left and Right values.
    /// </summary>
    internal Boolean WasDirectionJustPressed(InputDirection direction, out Int32 outEventIndex, FP deadzone, FP detectionThreshold, FP minAngle, FP maxAngle, Boolean invertX, Int32 startFrame = -1, Int32 framesToCheck = 1, Boolean spendAction = true) {
      outEventIndex = -1;
      
      if (!Active) { 
        return false; 
      }
      
      if (framesToCheck == 1) {
        // A window of 1 becomes 3, so with the default startFrame the loop examines -4 through -1,
        // four entries.
        framesToCheck = 3;
      }
      
      if (GetFramesSinceDirectionPress(direction, invertX) > framesToCheck + FPMath.Abs(startFrame + 1)) {
        return false; 
      }
      
      var lastStickFramesIndex  = new List<Int32>();
      var result                = false;

      FP multiplier = 0;
      switch (direction) {
      case InputDirection.Up:
        multiplier = FPMath.Sign(1);
        break;
      case InputDirection.Down:
        multiplier = FPMath.Sign(-1);
        break;
      case InputDirection.Left:
        multiplier = FPMath.Sign(invertX ? 1 : -1);
        break;
      case InputDirection.Right:
        multiplier = FPMath.Sign(invertX ? -1 : 1);
        break;
      }

      var firstFrame = startFrame - framesToCheck;
      // Scans oldest to newest, unlike the button searches, so a neutral entry is seen before the
      // push that follows it. Missing entries are skipped rather than ending the loop.
      for (var i = firstFrame; i <= startFrame; i++) {
        var frameIndex = i;
        if (TryGetFromBuffer(frameIndex, out var element)) {
          FP stickValue = 0;
          switch (direction) {
          case InputDirection.Up:
          case InputDirection.Down:
            stickValue = element->LeftStickY;
            // A spent entry on this axis anywhere in the window fails the whole query.
            if (element->LeftStickYSpent) {
              return false;
            }
            break;
          case InputDirection.Left:
          case InputDirection.Right:
            stickValue = element->LeftStickX;
            if (element->LeftStickXSpent) {
              return false;
            }
            break;
          }

          // Entries within deadzone or pointing another way, zero included, are recorded as
          // possible start points of the press.
          if (FPMath.Abs(stickValue) <= deadzone || FPMath.SignZero(stickValue) != multiplier) {
            lastStickFramesIndex.Add(frameIndex);
          }

          // A push counts only after a recorded neutral entry. The angle of the full stick vector,
          // in degrees, must also be in range; for example, (0.7, 0.7) gives 45.
          if (lastStickFramesIndex.Count > 0 && FPMath.SignZero(stickValue) == multiplier && FPMath.Abs(stickValue) >= detectionThreshold) {
            var angle = FPMath.Atan2(element->LeftStickY, element->LeftStickX) * FP.Rad2Deg;
            if (MathUtils.IsAngleInRange(angle, minAngle, maxAngle, invertX)) {
              result = true;
              break;
            }
          }
        }
      }

      if (result) {
        // Spending marks the axis on the last neutral entry before the push, not on the push
        // itself, and leaves outEventIndex at -1. Without spending, the caller gets that neutral
        // entry's index.
        if (spendAction) {
          if (lastStickFramesIndex.Count > 0) {
            var activationFrame = lastStickFramesIndex[lastStickFramesIndex.Count - 1];
            SpendDirection(direction, activationFrame);
          }
        }
        else if (lastStickFramesIndex.Count > 0) {
          outEventIndex = lastStickFramesIndex[lastStickFramesIndex.Count - 1];
        }

        return true;
      }

      return false;
    }
    
    /// <summary>
    /// Looks for an entry below deadzone or off the direction whose previous entry was on the
    /// direction at or above detectionThreshold. The scan goes newest to oldest from startFrame to
    /// startFrame - framesToCheck inclusive, and stops where an entry or its predecessor is
    /// missing.
    /// </summary>
    internal Boolean WasDirectionJustReleased(InputDirection direction, out Int32 outEventIndex, FP deadzone, FP detectionThreshold, FP minAngle, FP maxAngle, Boolean invertX, Int32 startFrame = -1, Int32 framesToCheck = 1, Boolean spendAction = true) {
      outEventIndex = -1;
      
      if (!Active) { 
        return false; 
      }
      
      if (GetFramesSinceDirectionRelease(direction, invertX) > framesToCheck + FPMath.Abs(startFrame + 1)) {
        return false; 
      }
      
      FP multiplier = 0;
      switch (direction) {
      case InputDirection.Up:
        multiplier = FPMath.Sign(1);
        break;
      case InputDirection.Down:
        multiplier = FPMath.Sign(-1);
        break;
      case InputDirection.Left:
        multiplier = FPMath.Sign(invertX ? 1 : -1);
        break;
      case InputDirection.Right:
        multiplier = FPMath.Sign(invertX ? -1 : 1);
        break;
      }
      
      var lastFrame = startFrame - framesToCheck;
      for (var i = startFrame; i >= lastFrame; i--) {
        var frameIndex    = i;
        var previousFrame = frameIndex - 1;
        if (TryGetFromBuffer(frameIndex, out var element) && TryGetFromBuffer(previousFrame, out var previousElement)) {
          FP       stickValue       = 0;
          FP       previousStickValue = 0;
          switch (direction) {
          case InputDirection.Up:
          case InputDirection.Down: {
            stickValue         = element->LeftStickY;
            previousStickValue = previousElement->LeftStickY;
            // Spent entries are skipped here, whereas the press search fails on them.
            if (element->LeftStickYSpent) {
              continue;
            }
          }
            break;
          case InputDirection.Left:
          case InputDirection.Right: {
            stickValue         = element->LeftStickX;
            previousStickValue = previousElement->LeftStickX;
            if (element->LeftStickXSpent) {
              continue;
            }
          }
            break;
          }

          // Example for Right with threshold 0.5 and deadzone 0.2: previous 0.6 and current 0.1 is
          // a release, while previous 0.6 and current 0.3 is not.
          if (FPMath.SignZero(previousStickValue) == multiplier && FPMath.Abs(previousStickValue) >= detectionThreshold) {
            var collision = false;
            if (FPMath.Abs(stickValue) < deadzone || FPMath.SignZero(stickValue) != multiplier) {
              collision = true;
            }
            
            if (collision) {
              // Spending marks the axis on the release entry itself so later calls skip it. As in
              // the press search, outEventIndex is set only when not spending.
              if (spendAction) {
                switch (direction) {
                case InputDirection.Up:
                case InputDirection.Down: {
                  element->LeftStickYSpent = true;
                }
                  break;
                case InputDirection.Left:
                case InputDirection.Right: {
                  element->LeftStickXSpent = true;
                }
                  break;
                }
                
                SetInBuffer(frameIndex, *element);
              }
              else {
                outEventIndex = frameIndex;
              }
              
              return true;
            }
          }
        } else  {
          break;
        }
      }
      
      return false;
    }
    
    /// <summary>
    /// True if any entry from startFrame down to startFrame - framesToCheck holds the stick on
    /// direction at or above detectionThreshold with its angle in range. Spent markers are not
    /// checked, and a missing entry ends the scan.
    /// </summary>
    internal Boolean WasDirectionHold(InputDirection direction, FP deadzone, FP detectionThreshold, FP minAngle, FP maxAngle, Boolean invertX, Int32 startFrame = -1, Int32 framesToCheck = 1) {
      if (!Active) { 
        return false; 
      }
      
      FP multiplier = 0;
      switch (direction) {
      case InputDirection.Up:
        multiplier = FPMath.Sign(1);
        break;
      case InputDirection.Down:
        multiplier = FPMath.Sign(-1);
        break;
      case InputDirection.Left:
        multiplier = invertX ? 1 : -1;
        break;
      case InputDirection.Right:
        multiplier = invertX ?  -1 : 1 ;
        break;
      }
      
      var lastFrame = startFrame - framesToCheck;
      for (var i = startFrame; i >= lastFrame; i--) {
        if (TryGetFromBuffer(i, out var element)) {
          FP stickValue = 0;
          switch (direction) {
          case InputDirection.Up:
          case InputDirection.Down:
            stickValue = element->LeftStickY;
            break;
          case InputDirection.Left:
          case InputDirection.Right:
            stickValue = element->LeftStickX;
            break;
          }
          
          if (FPMath.Sign(stickValue) == multiplier && FPMath.Abs(stickValue) >= detectionThreshold) {
            var angle = FPMath.Atan2(element->LeftStickY, element->LeftStickX) * FP.Rad2Deg;
            if (MathUtils.IsAngleInRange(angle, minAngle, maxAngle, invertX)) {
              return true;
            }
          }
        } else {
          break;
        }
      }
      
      return false;
    }

    internal void UpdateCurrentInput(InputFlag inputFlag, FP leftStickX, FP leftStickY, FPVector2 stickMinValues, FPVector2 stickMaxValues) {
      // Previous values must be taken before the new ones are written, because the timer updates
      // below compare current with previous.
      PreviousInput     = CurrentInput;
      PreviousLeftStickX = CurrentLeftStickX;
      PreviousLeftStickY = CurrentLeftStickY;
      CurrentInput      = inputFlag;
      // Raw axis values are scaled and clamped before storing, so all later sign tests see clamped
      // values.
      CurrentLeftStickX = StickFromByteToFloat(leftStickX, stickMinValues.X, stickMaxValues.X);
      CurrentLeftStickY = StickFromByteToFloat(leftStickY, stickMinValues.Y, stickMaxValues.Y);
      
      
      // Visits each single-bit flag below InputFlag.Last, and bit n uses timer slot n; for
      // example, flag 4 = 1 << 2 uses slot 2. IsButtonJustPressed and IsButtonJustReleased return
      // false while inactive, so these timers only count up then.
      var inputFlagValue            = (InputFlag)1;
      var index                     = 0;
      const int lastInputFlagValue  = (int)InputFlag.Last;
      do {
        if (IsButtonJustPressed(inputFlagValue)) {
          ButtonTimersContainer.InputButtonTimers[index].FramesSinceButtonPress = 0;
        } else {
          ButtonTimersContainer.InputButtonTimers[index].FramesSinceButtonPress++;
        }
        if (IsButtonJustReleased(inputFlagValue)) {
          ButtonTimersContainer.InputButtonTimers[index].FramesSinceButtonRelease = 0;
        }
        else {
          ButtonTimersContainer.InputButtonTimers[index].FramesSinceButtonRelease++;
        }

        inputFlagValue = (InputFlag)(1 << ++index);
      } while ((int)inputFlagValue < lastInputFlagValue);
      
      // Update Pressed Actions for RIGHT
      if (CurrentLeftStickX > 0 && PreviousLeftStickX <= 0) {
        // Direction events follow sign changes of the clamped axis, so a value zeroed under the
        // stick minimum counts as neutral. Example for Right: previous -0.3 and current 0.5 resets
        // the press timer.
        ButtonTimersContainer.InputDirectionTimers[(int)InputDirection.Right - 1].FramesSinceButtonPress = 0;
      }
      else {
        ButtonTimersContainer.InputDirectionTimers[(int)InputDirection.Right - 1].FramesSinceButtonPress++;
      }
      
      // Update Released Actions for RIGHT
      if (CurrentLeftStickX <= 0 && PreviousLeftStickX > 0) {
        ButtonTimersContainer.InputDirectionTimers[(int)InputDirection.Right - 1].FramesSinceButtonRelease = 0;
      }
      else {
        ButtonTimersContainer.InputDirectionTimers[(int)InputDirection.Right - 1].FramesSinceButtonRelease++;
      }
      
      // Update Pressed Actions for LEFT
      if (CurrentLeftStickX < 0 && PreviousLeftStickX >= 0) {
        ButtonTimersContainer.InputDirectionTimers[(int)InputDirection.Left - 1].FramesSinceButtonPress = 0;
      }
      else {
        ButtonTimersContainer.InputDirectionTimers[(int)InputDirection.Left - 1].FramesSinceButtonPress++;
      }
      
      // Update Released Actions for LEFT
      if (CurrentLeftStickX >= 0 && PreviousLeftStickX < 0) {
        ButtonTimersContainer.InputDirectionTimers[(int)InputDirection.Left - 1].FramesSinceButtonRelease = 0;
      }
      else {
        ButtonTimersContainer.InputDirectionTimers[(int)InputDirection.Left - 1].FramesSinceButtonRelease++;
      }
      
      // Update Pressed Actions for UP
      if (CurrentLeftStickY > 0 && PreviousLeftStickY <= 0) {
        ButtonTimersContainer.InputDirectionTimers[(int)InputDirection.Up - 1].FramesSinceButtonPress = 0;
      }
      else {
        ButtonTimersContainer.InputDirectionTimers[(int)InputDirection.Up - 1].FramesSinceButtonPress++;
      }
      
      // Update Released Actions for UP
      if (CurrentLeftStickY <= 0 && PreviousLeftStickY > 0) {
        ButtonTimersContainer.InputDirectionTimers[(int)InputDirection.Up - 1].FramesSinceButtonRelease = 0;
      }
      else {
        ButtonTimersContainer.InputDirectionTimers[(int)InputDirection.Up - 1].FramesSinceButtonRelease++;
      }
      
      // Update Pressed Actions for DOWN
      if (CurrentLeftStickY < 0 && PreviousLeftStickY >= 0) {
        ButtonTimersContainer.InputDirectionTimers[(int)InputDirection.Down - 1].FramesSinceButtonPress = 0;
      }
      else {
        ButtonTimersContainer.InputDirectionTimers[(int)InputDirection.Down - 1].FramesSinceButtonPress++;
      }
      
      // Update Released Actions for DOWN
      if (CurrentLeftStickY >= 0 && PreviousLeftStickY < 0) {
        ButtonTimersContainer.InputDirectionTimers[(int)InputDirection.Down - 1].FramesSinceButtonRelease = 0;
      }
      else {
        ButtonTimersContainer.InputDirectionTimers[(int)InputDirection.Down - 1].FramesSinceButtonRelease++;
      }
    }
    
    /// <summary>
    /// Writes the current state into the slot at LastHistoryElementIndex and advances that slot
    /// modulo 60, so once the ring is full the oldest entry is overwritten. The new entry starts
    /// with no IgnoreFlag bits and no spent axes.
    /// </summary>
    internal void SaveCurrentInputInBuffer() {
      BufferHistory[LastHistoryElementIndex] = new InputValue() {
        InputFlag    = CurrentInput, 
        LeftStickX    = CurrentLeftStickX,
        LeftStickY    = CurrentLeftStickY
      };
      LastHistoryElementIndex = (LastHistoryElementIndex + 1) % BufferHistory.Length;
      BufferHistorySize++;
    }
    
    /// <summary>
    /// Marks inputFlag as used at a relative index so the press and release searches skip it there.
    /// An index outside the history does nothing.
    /// </summary>
    internal void SpendAction(InputFlag inputFlag, Int32 index) {
      if (TryGetFromBuffer(index, out var element)) {
        element->IgnoreFlag |= inputFlag;
        SetInBuffer(index, *element);
      }
    }
    
    /// <summary>
    /// Marks the direction's axis as spent at a relative index. Up and Down share the Y marker, and
    /// Left and Right share the X marker.
    /// </summary>
    internal void SpendDirection(InputDirection direction, Int32 index) {
      if (TryGetFromBuffer(index, out var element)) {
        switch (direction) {
        case InputDirection.Up:
        case InputDirection.Down: {
          element->LeftStickYSpent = true;
        }
          break;
        case InputDirection.Left:
        case InputDirection.Right: {
          element->LeftStickXSpent = true;
        }
          break;
        }
        SetInBuffer(index, *element);
      }
    }

    /// <summary>
    /// Maps the relative index through NormalizedIndex and hands back a pointer into that ring
    /// slot, so writes through it change the stored entry. It fails with a null pointer when the
    /// index is outside the stored history.
    /// </summary>
    internal Boolean TryGetFromBuffer(Int32 elementIndex, out InputValue* inputValue) {
      inputValue = null;
      
      var index = NormalizedIndex(elementIndex);
      if (index != -1) {
        inputValue = BufferHistory.GetPointer(index);
        return true;
      }
      
      return false;
    }

    /// <summary>
    /// Silently does nothing when the index is outside the stored history.
    /// </summary>
    internal void SetInBuffer(Int32 elementIndex, InputValue inputValue) {
      var index = NormalizedIndex(elementIndex);
      if (index != -1) {
        BufferHistory[index] = inputValue;
      }
    }
    
    /// <summary>
    /// Only flags and stick values are zeroed. IgnoreFlag, the spent markers, BufferHistorySize and
    /// LastHistoryElementIndex keep their values.
    /// </summary>
    internal void ClearBuffer() {
      for (int i = 0; i < BufferHistory.Length; i++) {
        BufferHistory[i].InputFlag   = InputFlag.None;
        BufferHistory[i].LeftStickX  = 0;
        BufferHistory[i].LeftStickY  = 0;
      }
    }

    /// <summary>
    /// Turns a relative index into a ring slot, or -1 when it is out of range. Non-negative indices
    /// count from the oldest entry and negative ones count back from the newest, with -1 the
    /// newest. Only min(BufferHistorySize, 60) entries can be reached.
    /// </summary>
    private Int32 NormalizedIndex(Int32 elementIndex) {
      var index                 = -1;
      var numberOfMaximumElements = Math.Min(BufferHistorySize, BufferHistory.Length);
      if (elementIndex >= 0) {
        if (elementIndex >= 0) {
          if (elementIndex >= numberOfMaximumElements) {
            return -1;
          }

          // With 10 entries and LastHistoryElementIndex 10, index 3 gives (10 + 3) % 10 = 3. With
          // a full ring and LastHistoryElementIndex 25 it gives 28, the fourth-oldest. An empty
          // history returns -1 before the modulo, so it never divides by zero.
          index = LastHistoryElementIndex + elementIndex;
          index %= numberOfMaximumElements;
        }
      } else {
        if (Math.Abs(elementIndex) > numberOfMaximumElements) {
          return -1;
        }

        // With a full ring and LastHistoryElementIndex 2, index -5 gives -3, which wraps to 57.
        index = LastHistoryElementIndex + elementIndex;
        if (index < 0) {
          index = BufferHistory.Length + index;
        }
      }

      return index;
    }

    /// <summary>
    /// Scales a raw axis by 1/127, caps its magnitude at stickMaxValue keeping the sign, and zeroes
    /// it below stickMinValue. Example with min 0.1 and max 0.9: 127 becomes 0.9, -127 becomes
    /// -0.9, 100 stays about 0.787 and 10 becomes 0.
    /// </summary>
    private FP StickFromByteToFloat(FP stickValue, FP stickMinValue, FP stickMaxValue) {
      var normalizedStickValue = stickValue / 127;
      
      if (FPMath.Abs(normalizedStickValue) > stickMaxValue) {
        normalizedStickValue = stickMaxValue * FPMath.SignZero(normalizedStickValue);
      }
      else {
        if (FPMath.Abs(normalizedStickValue) < stickMinValue) {
          normalizedStickValue = 0;
        }
      }

      return normalizedStickValue;
    }
    
    /// <summary>
    /// Rescales the magnitude between stickMinValue and stickMaxValue with InverseLerp and then
    /// restores the sign. A zero input stays zero because its SignZero is 0.
    /// </summary>
    private FP NormalizedStick(FP stickValue, FP stickMinValue, FP stickMaxValue) {
      var signZero         = FPMath.SignZero(stickValue);
      var normalizedValue = FPMath.Abs(stickValue);
      normalizedValue = FPMath.InverseLerp(stickMinValue, stickMaxValue, normalizedValue);
      return normalizedValue * signZero;
    }
    
    /// <summary>
    /// The timer slot is the result of MathUtils.FindSetBitPosition minus one. A slot outside the
    /// timer array returns 0, which lets the early-out in the press search pass.
    /// </summary>
    private Int32 GetFramesSinceButtonPress(InputFlag input) {
      var index = MathUtils.FindSetBitPosition((int)input) - 1;
      
      if (index >= 0 && index < ButtonTimersContainer.InputButtonTimers.Length) {
        return ButtonTimersContainer.InputButtonTimers[index].FramesSinceButtonPress;
      }
      
      return 0;
    }
    
    /// <summary>
    /// Same slot lookup as the press timer, but it reads the release counter.
    /// </summary>
    private Int32 GetFramesSinceButtonRelease(InputFlag input) {
      var index = MathUtils.FindSetBitPosition((int)input) - 1;
      
      if (index >= 0 && index < ButtonTimersContainer.InputButtonTimers.Length) {
        return ButtonTimersContainer.InputButtonTimers[index].FramesSinceButtonRelease;
      }
      
      return 0;
    }
    
    /// <summary>
    /// invertX swaps the Left and Right timers, and None returns 0 without reading a timer. Other
    /// directions read slot direction - 1, the slot UpdateCurrentInput writes for them.
    /// </summary>
    private Int32 GetFramesSinceDirectionPress(InputDirection direction, Boolean invertX) {
      if (direction == InputDirection.None) {
        return 0;
      }
      
      if (invertX) {
        if (direction == InputDirection.Right) {
          return ButtonTimersContainer.InputDirectionTimers[(int)InputDirection.Left - 1].FramesSinceButtonPress;
        }
        else if (direction == InputDirection.Left) {
          return ButtonTimersContainer.InputDirectionTimers[(int)InputDirection.Right - 1].FramesSinceButtonPress;
        }
      }
      
      return ButtonTimersContainer.InputDirectionTimers[(int)direction - 1].FramesSinceButtonPress;
    }
    
    /// <summary>
    /// Mirror of the press lookup for release counters.
    /// </summary>
    private Int32 GetFramesSinceDirectionRelease(InputDirection direction, Boolean invertX) {
       if (direction == InputDirection.None) {
        return 0;
      }
      
      if (invertX) {
        if (direction == InputDirection.Right) {
          return ButtonTimersContainer.InputDirectionTimers[(int)InputDirection.Left - 1].FramesSinceButtonRelease;
        }
        else if (direction == InputDirection.Left) {
          return ButtonTimersContainer.InputDirectionTimers[(int)InputDirection.Right - 1].FramesSinceButtonRelease;
        }
      }
      
      return ButtonTimersContainer.InputDirectionTimers[(int)direction - 1].FramesSinceButtonRelease;
    }

  }
}

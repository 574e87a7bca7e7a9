#region Assets/Photon/Quantum/Runtime/Generated/Core.cs.User.cs

namespace Quantum {
  using System;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  
  /// <summary>
  /// Keeps track of the current Armor and logs Super Armors
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct CombatArmor : IComponent
  {
    /// <summary>
    /// Keep track of the current Armor
    /// </summary>
    [FieldOffset(16)] 
    [Inspector.HideInInspector]
    public FP Armor;
    /// <summary>
    /// Component reference to the entity 
    /// </summary>
    [FieldOffset(8)] 
    public EntityRef Entity;
    /// <summary>
    /// Logs when we are in a super armor state
    /// </summary>
    [FieldOffset(0)] 
    [Inspector.HideInInspector]
    public QBoolean SuperArmor;
    /// <summary>
    /// Every field is part of the hash. A new field must be added here too, or two states that
    /// differ only in that field will hash alike.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 593;
        hash = hash * 31 + Armor.GetHashCode();
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + SuperArmor.GetHashCode();
        return hash;
      }
    }
    /// <summary>
    /// Used in the lockstep safe Quantum Expression system
    /// </summary>
    public FP GetValue(Frame frame, CombatArmorVariable variable) {
      switch (variable) {
        case CombatArmorVariable.Armor:
          return Armor;
        case CombatArmorVariable.SuperArmor:
          // Booleans are exposed to expressions as 1 or 0. On write, FPUtility.ToBoolean turns the
          // value back into a flag.
          return (FP)((Boolean)SuperArmor ? 1 : 0);
        default:
          // Unknown variables read as zero and are ignored by SetValue, so an unhandled enum
          // member fails silently.
          return default(FP);
      }
    }
    /// <summary>
    /// Used in the lockstep safe Quantum Expression system
    /// </summary>
    public void SetValue(Frame frame, CombatArmorVariable variable, FP value) {
      switch (variable) {
        case CombatArmorVariable.Armor:
          this.Armor = value;
          break;
        case CombatArmorVariable.SuperArmor:
          // The incoming value is reduced to a flag, so the exact number written is not kept. Only
          // its truthiness survives.
          this.SuperArmor = ((QBoolean)FPUtility.ToBoolean(value));
          break;
      }
    }
  }
}
#endregion


#region Assets/Photon/Quantum/Runtime/Generated/Combat.cs.User.cs

namespace Quantum {
  using System;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  
  /// <summary>
  /// Offsets place the 4-byte flag first and align the EntityRef and FP fields on 8-byte
  /// boundaries. A new field must use a free offset, or it will overlap an existing one.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct CombatBlock : IComponent
  {
    [FieldOffset(16)] 
    [Inspector.HideInInspector]
    public FP BlockFrames;
    [FieldOffset(24)] 
    [Inspector.HideInInspector]
    public FP BlockStamina;
    [FieldOffset(0)] 
    [Inspector.HideInInspector]
    public QBoolean Blocking;
    [FieldOffset(8)] 
    public EntityRef Entity;
    [FieldOffset(32)] 
    [Inspector.HideInInspector]
    public FP PerfectBlockBufferFrames;
    [FieldOffset(40)] 
    [Inspector.HideInInspector]
    public FP PerfectBlockLockFrames;
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 599;
        hash = hash * 31 + BlockFrames.GetHashCode();
        hash = hash * 31 + BlockStamina.GetHashCode();
        hash = hash * 31 + Blocking.GetHashCode();
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + PerfectBlockBufferFrames.GetHashCode();
        hash = hash * 31 + PerfectBlockLockFrames.GetHashCode();
        return hash;
      }
    }
    /// <summary>
    /// Used in the lockstep safe Quantum Expression system
    /// </summary>
    public FP GetValue(Frame frame, CombatBlockVariable variable) {
      switch (variable) {
        case CombatBlockVariable.Blocking:
          return (FP)((Boolean)Blocking ? 1 : 0);
        case CombatBlockVariable.BlockFrames:
          return BlockFrames;
        case CombatBlockVariable.BlockStamina:
          return BlockStamina;
        case CombatBlockVariable.PerfectBlockLockFrames:
          return PerfectBlockLockFrames;
        case CombatBlockVariable.PerfectBlockBufferFrames:
          return PerfectBlockBufferFrames;
        default:
          return default(FP);
      }
    }
    /// <summary>
    /// Used in the lockstep safe Quantum Expression system
    /// </summary>
    public void SetValue(Frame frame, CombatBlockVariable variable, FP value) {
      switch (variable) {
        case CombatBlockVariable.Blocking:
          this.Blocking = ((QBoolean)FPUtility.ToBoolean(value));
          break;
        case CombatBlockVariable.BlockFrames:
          this.BlockFrames = value;
          break;
        case CombatBlockVariable.BlockStamina:
          this.BlockStamina = value;
          break;
        case CombatBlockVariable.PerfectBlockLockFrames:
          this.PerfectBlockLockFrames = value;
          break;
        case CombatBlockVariable.PerfectBlockBufferFrames:
          this.PerfectBlockBufferFrames = value;
          break;
      }
    }
  }
}
#endregion


#region Assets/Photon/Quantum/Runtime/Generated/Combat.cs.User.cs

namespace Quantum {
  using System;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  
  /// <summary>
  /// The Int32 at 0 and the flag at 4 share the first 8 bytes. The next free offset after
  /// ChargeAttackPower is 24.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct CombatCharge : IComponent
  {
    /// <summary>
    /// Determines which multiplier ID to pass to the Multiplier For Charge Attack function.
    /// </summary>
    [FieldOffset(0)] 
    [Inspector.HideInInspector]
    public Int32 ChargeAttackMultiplierID;
    /// <summary>
    /// Keeps track of what the charge power is
    /// </summary>
    [FieldOffset(16)] 
    [Inspector.HideInInspector]
    public FP ChargeAttackPower;
    /// <summary>
    /// Component reference to the entity 
    /// </summary>
    [FieldOffset(8)] 
    public EntityRef Entity;
    /// <summary>
    /// Check whether or not to pass a custom multiplier ID to the multipler function when charging.
    /// </summary>
    [FieldOffset(4)] 
    [Inspector.HideInInspector]
    public QBoolean UseChargeMultiplier;
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 601;
        hash = hash * 31 + ChargeAttackMultiplierID.GetHashCode();
        hash = hash * 31 + ChargeAttackPower.GetHashCode();
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + UseChargeMultiplier.GetHashCode();
        return hash;
      }
    }
    /// <summary>
    /// Used in the lockstep safe Quantum Expression system
    /// </summary>
    public FP GetValue(Frame frame, CombatChargeVariable variable) {
      switch (variable) {
        case CombatChargeVariable.UseChargeMultiplier:
          return (FP)((Boolean)UseChargeMultiplier ? 1 : 0);
        case CombatChargeVariable.ChargeAttackMultiplierID:
          return (FP)ChargeAttackMultiplierID;
        case CombatChargeVariable.ChargeAttackPower:
          return ChargeAttackPower;
        default:
          return default(FP);
      }
    }
    /// <summary>
    /// Used in the lockstep safe Quantum Expression system
    /// </summary>
    public void SetValue(Frame frame, CombatChargeVariable variable, FP value) {
      switch (variable) {
        case CombatChargeVariable.UseChargeMultiplier:
          this.UseChargeMultiplier = ((QBoolean)FPUtility.ToBoolean(value));
          break;
        case CombatChargeVariable.ChargeAttackMultiplierID:
          // The fixed-point value is cast to Int32, so a fractional ID is truncated. Example: 3.9
          // stores 3.
          this.ChargeAttackMultiplierID = ((Int32)(value));
          break;
        case CombatChargeVariable.ChargeAttackPower:
          this.ChargeAttackPower = value;
          break;
      }
    }
  }
}
#endregion


#region Assets/Photon/Quantum/Runtime/Generated/CombatDI.cs.cs

namespace Quantum {
  using System;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  
  /// <summary>
  /// TriggeredSDIs and CalculateDI share the first 8 bytes. SDI takes two FP values, at 24 and 32.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct CombatDI : IComponent
  {
    /// <summary>
    /// Determines whether or not to calculate DI.
    /// </summary>
    [FieldOffset(4)] 
    [Inspector.HideInInspector]
    public QBoolean CalculateDI;
    /// <summary>
    /// A calculated DI Angle.
    /// </summary>
    [FieldOffset(16)] 
    [Inspector.HideInInspector]
    public FP DIAngle;
    /// <summary>
    /// Component reference to the entity 
    /// </summary>
    [FieldOffset(8)] 
    public EntityRef Entity;
    /// <summary>
    /// An output to calculate Smash Directional Influence into.
    /// </summary>
    [FieldOffset(24)] 
    [Inspector.HideInInspector]
    public FPVector2 SDI;
    /// <summary>
    /// The amount of SDI Actions that we have Triggered
    /// </summary>
    [FieldOffset(0)] 
    [Inspector.HideInInspector]
    public Int32 TriggeredSDIs;
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 607;
        hash = hash * 31 + CalculateDI.GetHashCode();
        hash = hash * 31 + DIAngle.GetHashCode();
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + SDI.GetHashCode();
        hash = hash * 31 + TriggeredSDIs.GetHashCode();
        return hash;
      }
    }
    /// <summary>
    /// Used in the lockstep safe Quantum Expression system
    /// </summary>
    public FP GetValue(Frame frame, CombatDIVariable variable) {
      switch (variable) {
        case CombatDIVariable.CalculateDI:
          return (FP)((Boolean)CalculateDI ? 1 : 0);
        case CombatDIVariable.DIAngle:
          return DIAngle;
        case CombatDIVariable.SDI_X:
          return SDI.X;
        case CombatDIVariable.SDI_Y:
          return SDI.Y;
        case CombatDIVariable.TriggeredSDIs:
          return (FP)TriggeredSDIs;
        default:
          return default(FP);
      }
    }
    /// <summary>
    /// Used in the lockstep safe Quantum Expression system
    /// </summary>
    public void SetValue(Frame frame, CombatDIVariable variable, FP value) {
      switch (variable) {
        case CombatDIVariable.CalculateDI:
          this.CalculateDI = ((QBoolean)FPUtility.ToBoolean(value));
          break;
        case CombatDIVariable.DIAngle:
          this.DIAngle = value;
          break;
        case CombatDIVariable.SDI_X:
          // Only one axis of SDI changes per call. The other component keeps its previous value,
          // so setting both axes takes two writes.
          this.SDI.X = value;
          break;
        case CombatDIVariable.SDI_Y:
          this.SDI.Y = value;
          break;
        case CombatDIVariable.TriggeredSDIs:
          // The count is truncated to an integer in the same way as other Int32 writes.
          this.TriggeredSDIs = ((Int32)(value));
          break;
      }
    }
  }
}
#endregion


#region Assets/Photon/Quantum/Runtime/Generated/CombatDamage.cs.cs

namespace Quantum {
  using Photon.Deterministic;

  /// <summary>
  /// Controls an entity's damage. 
  /// </summary>
  [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public struct CombatDamage : Quantum.IComponent {
    /// <summary>
    /// The damage that is being calculated. If the value is negative, the damage is actually being applied to healing.
    /// </summary>
    [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
    public Photon.Deterministic.FP Damage;
    public override int GetHashCode() {
      unchecked { 
        int hash = 613;
        hash = hash * 31 + Damage.GetHashCode();
        return hash;
      }
    }
    /// <summary>
    /// The component field is assigned before anyone is notified, so the game mode and the event
    /// both see the new value. The game mode hook is skipped when notifyGameMode is false or no
    /// game mode is configured, but the frame event is always raised.
    /// </summary>
    public void UpdateDamage(Frame frame, EntityRef entity, Photon.Deterministic.FP newDamageValue, bool notifyGameMode = true) {
      Damage = newDamageValue;
      if (notifyGameMode && frame.SimulationConfig.TryGetGameMode(frame, out BaseGameMode gameMode)) {
        gameMode.OnCharacterDamageUpdate(frame, entity, newDamageValue);
      }
      // The event is raised even when the new value equals the old one, so listeners can receive
      // repeated identical updates.
      frame.Events.OnCharacterDamageUpdate(entity, Damage);
    }
    public FP GetValue(Frame frame, CombatDamageVariable variable) {
      switch (variable) {
      case CombatDamageVariable.Damage: return Damage;
      default:
      return (FP)0;
      }
    }
    public void SetValue(Frame frame, EntityRef entity, CombatDamageVariable variable, FP value) {
      switch (variable) {
      // Writes from the expression system always go through UpdateDamage with notification on, so
      // they raise the same game mode callback and event as gameplay code does.
      case CombatDamageVariable.Damage: UpdateDamage(frame,entity, value, true); break;
      }
    }
  }
}
#endregion


#region Assets/Photon/Quantum/Runtime/Generated/CombatDamage.cs.cs

namespace Quantum {
  /// <summary>
  /// Controls the amount of points an entity has.
  /// </summary>
  [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public struct CombatPoints : Quantum.IComponent {
    /// <summary>
    /// The amount of points to add/remove to a character.
    /// </summary>
    [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
    public System.Int32 Points;
    /// <summary>
    /// Points is stored only. No expression accessors or update events are defined for it.
    /// </summary>
    public override int GetHashCode() {
      unchecked { 
        int hash = 617;
        hash = hash * 31 + Points.GetHashCode();
        return hash;
      }
    }
  }
}
#endregion


#region Assets/Photon/Quantum/Runtime/Generated/CombatDamage.cs.cs

namespace Quantum {
  using Photon.Deterministic;

  /// <summary>
  /// Controls an entity's health. Note: in brawler mode this refers to total stamina, furthermore stamina refers to Block Stamina
  /// </summary>
  [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public struct CombatStamina : Quantum.IComponent {
    /// <summary>
    /// Extra damage taken that is taken to the extra damage for knockback calculation.
    /// </summary>
    [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
    public Photon.Deterministic.FP ExtraDamageForKnockback;
    /// <summary>
    /// The number of frames in a row that ExtraDamageForKnockback has been updated.
    /// </summary>
    [System.Runtime.InteropServices.FieldOffsetAttribute(8)]
    public Photon.Deterministic.FP ExtraDamageForKnockbackFrames;
    /// <summary>
    /// In BrawlerMode, this refers to the overall stamina HP. In fighter mode this refers to Block Stamina.
    /// </summary>
    [System.Runtime.InteropServices.FieldOffsetAttribute(16)]
    public Photon.Deterministic.FP Stamina;
    public override int GetHashCode() {
      unchecked { 
        int hash = 619;
        hash = hash * 31 + ExtraDamageForKnockback.GetHashCode();
        hash = hash * 31 + ExtraDamageForKnockbackFrames.GetHashCode();
        hash = hash * 31 + Stamina.GetHashCode();
        return hash;
      }
    }
    /// <summary>
    /// This has the same order as UpdateDamage: the value is stored first, then the optional game
    /// mode hook runs, and the frame event is always raised last.
    /// </summary>
    public void UpdateStamina(Frame frame, EntityRef entity, Photon.Deterministic.FP newStaminaValue, bool notifyGameMode = true) {
      Stamina = newStaminaValue;
      if (notifyGameMode && frame.SimulationConfig.TryGetGameMode(frame, out BaseGameMode gameMode)) {
        gameMode.OnCharacterStaminaUpdate(frame, entity, newStaminaValue);
      }
      frame.Events.OnCharacterStaminaUpdate(entity, Stamina);
    }
    public FP GetValue(Frame frame, CombatStaminaVariable variable) {
      switch (variable) {
      // Any variable other than Stamina reads as zero rather than failing.
      case CombatStaminaVariable.Stamina: return Stamina;
      default:
      return (FP)0;
      }
    }
    public void SetValue(Frame frame, EntityRef entity, CombatStaminaVariable variable, FP value) {
      switch (variable) {
      // Only Stamina is writable from expressions. ExtraDamageForKnockback and its frame count are
      // neither readable nor writable here, and other variables are ignored.
      case CombatStaminaVariable.Stamina: UpdateStamina(frame,entity, value, true); break;
      }
    }
  }
}
#endregion


#region Assets/Photon/Quantum/Runtime/Generated/CombatDamage.cs.cs

namespace Quantum {
  using System;
  using Photon.Deterministic;

  /// <summary>
  /// Controls an entity's stocks.
  /// </summary>
  [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public struct CombatStocks : Quantum.IComponent {
    /// <summary>
    /// The current amount of stocks the entity has.
    /// </summary>
    [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
    public System.Int32 Stocks;
    public override int GetHashCode() {
      unchecked { 
        int hash = 631;
        hash = hash * 31 + Stocks.GetHashCode();
        return hash;
      }
    }
    /// <summary>
    /// Unlike damage and stamina, stocks have no game mode hook. Only the frame event is raised.
    /// </summary>
    public void UpdateStocks(Frame frame, EntityRef entity, Int32 newStocksValue) {
      Stocks = newStocksValue;
      frame.Events.OnCharacterStocksUpdate(entity, Stocks);
    }
    public FP GetValue(Frame frame, CombatStocksVariable variable) {
      switch (variable) {
      case CombatStocksVariable.Stocks: return (FP)Stocks;
      default:
      return (FP)0;
      }
    }
    public void SetValue(Frame frame, EntityRef entity, CombatStocksVariable variable, FP value) {
      switch (variable) {
      // The fixed-point value is cast to Int32, so any fraction is dropped before the stocks are
      // stored. Example: 2.7 becomes 2.
      case CombatStocksVariable.Stocks: UpdateStocks(frame,entity, ((System.Int32)(value))); break;
      }
    }
  }
}
#endregion


#region Assets/Photon/Quantum/Runtime/Generated/Combat.cs.User.cs

namespace Quantum {
  using System;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  
  [StructLayout(LayoutKind.Explicit)]
  public struct CombatTech : IComponent
  {
    [FieldOffset(0)] 
    [Inspector.HideInInspector]
    public QBoolean DetectTechLock;
    /// <summary>
    /// Component reference to the entity 
    /// </summary>
    [FieldOffset(8)] 
    public EntityRef Entity;
    [FieldOffset(16)] 
    [Inspector.HideInInspector]
    public FP TechBufferFrames;
    [FieldOffset(24)] 
    [Inspector.HideInInspector]
    public FP TechLockFrames;
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 641;
        hash = hash * 31 + DetectTechLock.GetHashCode();
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + TechBufferFrames.GetHashCode();
        hash = hash * 31 + TechLockFrames.GetHashCode();
        return hash;
      }
    }
    /// <summary>
    /// Used in the lockstep safe Quantum Expression system
    /// </summary>
    public FP GetValue(Frame frame, CombatTechVariable variable) {
      switch (variable) {
        case CombatTechVariable.DetectTechLock:
          return (FP)((Boolean)DetectTechLock ? 1 : 0);
        case CombatTechVariable.TechLockFrames:
          return TechLockFrames;
        case CombatTechVariable.TechBufferFrames:
          return TechBufferFrames;
        default:
          return default(FP);
      }
    }
    /// <summary>
    /// Used in the lockstep safe Quantum Expression system
    /// </summary>
    public void SetValue(Frame frame, CombatTechVariable variable, FP value) {
      switch (variable) {
        case CombatTechVariable.DetectTechLock:
          this.DetectTechLock = ((QBoolean)FPUtility.ToBoolean(value));
          break;
        case CombatTechVariable.TechLockFrames:
          this.TechLockFrames = value;
          break;
        case CombatTechVariable.TechBufferFrames:
          this.TechBufferFrames = value;
          break;
      }
    }
  }
}
#endregion


#region Assets/Photon/Quantum/Runtime/Generated/Rotation.cs.User.cs

namespace Quantum {
  using System;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  
  /// <summary>
  /// Active, InitialRotation and RotationSpeed are hashed in this order. InitialRotation is not
  /// read by Update.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct ContinuousRotation : IComponent
  {
    [FieldOffset(0)] 
    public QBoolean Active;
    [FieldOffset(8)] 
    public FP InitialRotation;
    [FieldOffset(16)] 
    public FP RotationSpeed;
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 643;
        hash = hash * 31 + Active.GetHashCode();
        hash = hash * 31 + InitialRotation.GetHashCode();
        hash = hash * 31 + RotationSpeed.GetHashCode();
        return hash;
      }
    }
    /// <summary>
    /// Calculates a new angle to rotate the desired entity by. 
    /// </summary>
    public unsafe void Update(Frame frame, EntityRef entity) {
      // When Active is false, nothing is touched, so InitialRotation and the current angle are
      // left exactly as they are.
      if(Active) {
        GameEntity* gameEntity;
        // When the lookup finds no GameEntity, this falls back to the Transform2D. When neither is
        // found, the call does nothing.
        if(EntityUtils.TryGetGameEntity(frame, entity, out gameEntity)) {
          // GameEntity rotation is treated as degrees, so the per-second radian speed is scaled by
          // Rad2Deg before it is integrated. Example: RotationSpeed 1 at a delta time of 1/60 adds
          // about 0.955 degrees per frame. When a GameEntity exists, the Transform2D branch below
          // is never reached for the same call.
          gameEntity->Rotation = MathUtils.NormalizedAngle(gameEntity->Rotation + RotationSpeed * FP.Rad2Deg * GameTimeManager.DeltaTime(frame));
          return;
        }
        Transform2D* transform;
        if(EntityUtils.TryGetTransform(frame, entity, out transform)) {
          // Transform2D rotation is integrated without the Rad2Deg factor, so RotationSpeed is
          // applied here in the transform's own angle unit. The same RotationSpeed therefore turns
          // a GameEntity and a plain transform by different amounts.
          transform->Rotation = MathUtils.NormalizedAngle(transform->Rotation + RotationSpeed * GameTimeManager.DeltaTime(frame));
        }
      }
    }
  }
}
#endregion

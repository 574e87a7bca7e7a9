namespace Quantum
{
    using System;
    using Photon.Deterministic;
    using Quantum.Core;
    using Physics2D;
    #if QUANTUM_UNITY
    using UnityEngine.Scripting;
    #endif
    public class EventCharacterBoostUpdated : EventBase {
        public EntityRef Entity;
        public FP Boost;
        public EventCharacterBoostUpdated() : base(0, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 37;
                hash = hash * 31 + Entity.GetHashCode();
                hash = hash * 31 + Boost.GetHashCode();
                return hash;
            }
        }
    }
    public class EventNotifyVOCharacterEvent : EventBase {
        public EntityRef Entity;
        public GameplayCharacterVOEvent VOEvent;
        public EventNotifyVOCharacterEvent() : base(1, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 41;
                hash = hash * 31 + Entity.GetHashCode();
                hash = hash * 31 + VOEvent.GetHashCode();
                return hash;
            }
        }
    }
    public class EventNotifyVOAnnouncerEvent : EventBase {
        public GameplayAnnouncerVOEvent VOEvent;
        public EventNotifyVOAnnouncerEvent() : base(2, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 43;
                hash = hash * 31 + VOEvent.GetHashCode();
                return hash;
            }
        }
    }
    public class EventOnPickupItem : EventBase {
        public EntityRef Entity;
        public Int32 ItemID;
        public QBoolean IsNewItem;
        public Int32 CurrentUse;
        public EventOnPickupItem() : base(3, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 47;
                hash = hash * 31 + Entity.GetHashCode();
                hash = hash * 31 + ItemID.GetHashCode();
                hash = hash * 31 + IsNewItem.GetHashCode();
                hash = hash * 31 + CurrentUse.GetHashCode();
                return hash;
            }
        }
    }
    public class EventOnUseItem : EventBase {
        public EntityRef Entity;
        public Int32 ItemID;
        public Int32 CurrentUse;
        public EventOnUseItem() : base(4, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 53;
                hash = hash * 31 + Entity.GetHashCode();
                hash = hash * 31 + ItemID.GetHashCode();
                hash = hash * 31 + CurrentUse.GetHashCode();
                return hash;
            }
        }
    }
    public class EventOnDropItem : EventBase {
        public EntityRef Entity;
        public EventOnDropItem() : base(5, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 59;
                hash = hash * 31 + Entity.GetHashCode();
                return hash;
            }
        }
    }
    public class EventShowTutorialStagePrompts : EventBase {
        public EventShowTutorialStagePrompts() : base(6, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 61;
                return hash;
            }
        }
    }
    public class EventShowDialogue : EventBase {
        public QString64 DialogueID;
        public EventShowDialogue() : base(7, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 67;
                hash = hash * 31 + DialogueID.GetHashCode();
                return hash;
            }
        }
    }
    public class EventRaceTutorialLoadedAndReady : EventBase {
        public EventRaceTutorialLoadedAndReady() : base(8, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 71;
                return hash;
            }
        }
    }
    public class EventSaveChapterBestTime : EventBase {
        public FP ChapterTime;
        public EventSaveChapterBestTime() : base(10, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 79;
                hash = hash * 31 + ChapterTime.GetHashCode();
                return hash;
            }
        }
    }
    public class EventCampaignMatchLoadedAndReady : EventBase {
        public EventCampaignMatchLoadedAndReady() : base(11, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 83;
                return hash;
            }
        }
    }
    public class EventPlayCampaignDialogue : EventBase {
        public EventPlayCampaignDialogue() : base(12, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 89;
                return hash;
            }
        }
    }
    public class EventRestartCampaignMatch : EventBase {
        public EventRestartCampaignMatch() : base(13, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 97;
                return hash;
            }
        }
    }
    public class EventCampaignChapterCompleted : EventBase {
        public EventCampaignChapterCompleted() : base(14, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 101;
                return hash;
            }
        }
    }
    public class EventPlayerWrongDirection : EventBase {
        public EntityRef CharacterEntity;
        public EventPlayerWrongDirection() : base(15, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 103;
                hash = hash * 31 + CharacterEntity.GetHashCode();
                return hash;
            }
        }
    }
    public class EventPlayerNearDeath : EventBase {
        public EntityRef CharacterEntity;
        public EventPlayerNearDeath() : base(16, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 107;
                hash = hash * 31 + CharacterEntity.GetHashCode();
                return hash;
            }
        }
    }
    public class EventEscapeRoomStarted : EventBase {
        public EventEscapeRoomStarted() : base(17, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 109;
                return hash;
            }
        }
    }
    public class EventEscapeRoomCompleted : EventBase {
        public EventEscapeRoomCompleted() : base(18, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 113;
                return hash;
            }
        }
    }
    public class EventRestartEscapeRoomCourse : EventBase {
        public EventRestartEscapeRoomCourse() : base(20, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 131;
                return hash;
            }
        }
    }
    public class EventBossFightStarted : EventBase {
        public EventBossFightStarted() : base(21, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 137;
                return hash;
            }
        }
    }
    public class EventBossFightCompleted : EventBase {
        public EventBossFightCompleted() : base(22, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 139;
                return hash;
            }
        }
    }
    public class EventRestartBossFight : EventBase {
        public EventRestartBossFight() : base(23, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 149;
                return hash;
            }
        }
    }
    public class EventUpdateBossHealthPointsHUD : EventBase {
        public QBoolean ReduceHealth;
        public FP NewStamina;
        public EventUpdateBossHealthPointsHUD() : base(24, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 151;
                hash = hash * 31 + ReduceHealth.GetHashCode();
                hash = hash * 31 + NewStamina.GetHashCode();
                return hash;
            }
        }
    }
    public class EventUpdatePlayerHealthPointsHUD : EventBase {
        public QBoolean ReduceHealth;
        public FP NewStamina;
        public EventUpdatePlayerHealthPointsHUD() : base(25, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 157;
                hash = hash * 31 + ReduceHealth.GetHashCode();
                hash = hash * 31 + NewStamina.GetHashCode();
                return hash;
            }
        }
    }
    public class EventResetPlayerHealthPointsHUD : EventBase {
        public EventResetPlayerHealthPointsHUD() : base(26, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 163;
                return hash;
            }
        }
    }
    public class EventResetBossHealthPointsHUD : EventBase {
        public EventResetBossHealthPointsHUD() : base(27, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 167;
                return hash;
            }
        }
    }
    public class EventDisableBossHealthHUD : EventBase {
        public EventDisableBossHealthHUD() : base(28, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 173;
                return hash;
            }
        }
    }
    public class EventSetInitialBossHUDInfo : EventBase {
        public FP InitialHealthPoints;
        public QString64 BossID;
        public EventSetInitialBossHUDInfo() : base(29, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 179;
                hash = hash * 31 + InitialHealthPoints.GetHashCode();
                hash = hash * 31 + BossID.GetHashCode();
                return hash;
            }
        }
    }
    public class EventRestartLapsRace : EventBase {
        public EventRestartLapsRace() : base(31, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 191;
                return hash;
            }
        }
    }
    public class EventRestartHazardsRace : EventBase {
        public EventRestartHazardsRace() : base(32, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 193;
                return hash;
            }
        }
    }
    public class EventMechanicTutorialGoalsUpdated : EventBase {
        public EventMechanicTutorialGoalsUpdated() : base(33, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 197;
                return hash;
            }
        }
    }
    public class EventMechanicTutorialStarted : EventBase {
        public EventMechanicTutorialStarted() : base(34, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 199;
                return hash;
            }
        }
    }
    public class EventMechanicTutorialCompleted : EventBase {
        public EventMechanicTutorialCompleted() : base(35, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 211;
                return hash;
            }
        }
    }
    public class EventTutorialSectionFinished : EventBase {
        public EventTutorialSectionFinished() : base(36, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 223;
                return hash;
            }
        }
    }
    public class EventRestartTutorialSection : EventBase {
        public EventRestartTutorialSection() : base(37, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 227;
                return hash;
            }
        }
    }
    public class EventRestartTrainingMatch : EventBase {
        public EventRestartTrainingMatch() : base(38, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 229;
                return hash;
            }
        }
    }
    public class EventHazardsIncoming : EventBase {
        public HashString HazardType;
        public Int32 Direction;
        public EventHazardsIncoming() : base(39, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 233;
                hash = hash * 31 + HazardType.GetHashCode();
                hash = hash * 31 + Direction.GetHashCode();
                return hash;
            }
        }
    }
    public class EventHideHazardsIndicators : EventBase {
        public EventHideHazardsIndicators() : base(40, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 239;
                return hash;
            }
        }
    }
    public class EventOnCollectorScoreUpdate : EventBase {
        public EntityRef Entity;
        public Int32 Score;
        public EventOnCollectorScoreUpdate() : base(41, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 241;
                hash = hash * 31 + Entity.GetHashCode();
                hash = hash * 31 + Score.GetHashCode();
                return hash;
            }
        }
    }
    public class EventOnLapFinished : EventBase {
        public FP LapTime;
        public EntityRef CharacterEntity;
        public EventOnLapFinished() : base(42, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 251;
                hash = hash * 31 + LapTime.GetHashCode();
                hash = hash * 31 + CharacterEntity.GetHashCode();
                return hash;
            }
        }
    }
    public class EventMatchStarted : EventBase {
        public EventMatchStarted() : base(43, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 257;
                return hash;
            }
        }
    }
    public class EventShowIntroAnimation : EventBase {
        public EventShowIntroAnimation() : base(44, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 263;
                return hash;
            }
        }
    }
    public class EventShowCountdownBannerAnimation : EventBase {
        public EventShowCountdownBannerAnimation() : base(45, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 269;
                return hash;
            }
        }
    }
    public class EventPlayStageMusicPart2 : EventBase {
        public EventPlayStageMusicPart2() : base(46, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 271;
                return hash;
            }
        }
    }
    public class EventCountdownFinished : EventBase {
        public EventCountdownFinished() : base(47, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 277;
                return hash;
            }
        }
    }
    public class EventUpdateBlastzone : EventBase {
        public SimpleAABB BlastzoneRect;
        public QBoolean Reset;
        public EventUpdateBlastzone() : base(48, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 281;
                hash = hash * 31 + BlastzoneRect.GetHashCode();
                hash = hash * 31 + Reset.GetHashCode();
                return hash;
            }
        }
    }
    public class EventCharacterKnockout : EventBase {
        public FPVector2 KnockedCharacterPosition;
        public QBoolean ScreenExplosion;
        public EventCharacterKnockout() : base(49, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 283;
                hash = hash * 31 + KnockedCharacterPosition.GetHashCode();
                hash = hash * 31 + ScreenExplosion.GetHashCode();
                return hash;
            }
        }
    }
    public class EventShowRaceRoundEndMessage : EventBase {
        public EntityRef WinnerEntity;
        public Int32 RoundsWon;
        public EventShowRaceRoundEndMessage() : base(50, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 293;
                hash = hash * 31 + WinnerEntity.GetHashCode();
                hash = hash * 31 + RoundsWon.GetHashCode();
                return hash;
            }
        }
    }
    public class EventRoundStart : EventBase {
        public EventRoundStart() : base(51, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 307;
                return hash;
            }
        }
    }
    public class EventTimeRaceTimer : EventBase {
        public FP Time;
        public EventTimeRaceTimer() : base(52, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 311;
                hash = hash * 31 + Time.GetHashCode();
                return hash;
            }
        }
    }
    public class EventResetRaceTimer : EventBase {
        public EventResetRaceTimer() : base(53, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 313;
                return hash;
            }
        }
    }
    public class EventNotifyRaceEnd : EventBase {
        public Frame Frame;
        public EventNotifyRaceEnd() : base(54, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 317;
                hash = hash * 31 + Frame.GetHashCode();
                return hash;
            }
        }
    }
    public class EventOnResetRaceRound : EventBase {
        public EventOnResetRaceRound() : base(55, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 331;
                return hash;
            }
        }
    }
    public class EventUpdateBlastzoneTimer : EventBase {
        public FP Countdown;
        public EventUpdateBlastzoneTimer() : base(56, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 337;
                hash = hash * 31 + Countdown.GetHashCode();
                return hash;
            }
        }
    }
    public class EventRocketsIncoming : EventBase {
        public FP Time;
        public EventRocketsIncoming() : base(57, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 347;
                hash = hash * 31 + Time.GetHashCode();
                return hash;
            }
        }
    }
    public class EventStayInTheAir : EventBase {
        public PlayerRef PlayerRef;
        public EventStayInTheAir() : base(58, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 349;
                hash = hash * 31 + PlayerRef.GetHashCode();
                return hash;
            }
        }
    }
    public class EventOnSecretRoomDiscovered : EventBase {
        public EntityRef TriggerEntity;
        public EventOnSecretRoomDiscovered() : base(59, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 353;
                hash = hash * 31 + TriggerEntity.GetHashCode();
                return hash;
            }
        }
    }
    public class EventTreasurePickedUp : EventBase {
        public PlayerRef PlayerRef;
        public EventTreasurePickedUp() : base(60, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 359;
                hash = hash * 31 + PlayerRef.GetHashCode();
                return hash;
            }
        }
    }
    public class EventNotifyBlockState : EventBase {
        public EntityRef Entity;
        public QBoolean Blocking;
        public FP BlockStamina;
        public EventNotifyBlockState() : base(61, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 367;
                hash = hash * 31 + Entity.GetHashCode();
                hash = hash * 31 + Blocking.GetHashCode();
                hash = hash * 31 + BlockStamina.GetHashCode();
                return hash;
            }
        }
    }
    public class EventDrawDebugLine : EventBase {
        public FPVector2 Start;
        public FPVector2 End;
        public ColorRGBA Color;
        public EventDrawDebugLine() : base(62, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 373;
                hash = hash * 31 + Start.GetHashCode();
                hash = hash * 31 + End.GetHashCode();
                hash = hash * 31 + Color.GetHashCode();
                return hash;
            }
        }
    }
    public class EventDrawDebugCircle : EventBase {
        public FPVector2 Position;
        public FP Radius;
        public ColorRGBA Color;
        public EventDrawDebugCircle() : base(63, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 379;
                hash = hash * 31 + Position.GetHashCode();
                hash = hash * 31 + Radius.GetHashCode();
                hash = hash * 31 + Color.GetHashCode();
                return hash;
            }
        }
    }
    public class EventDrawDebugAABB : EventBase {
        public SimpleAABB AABB;
        public ColorRGBA Color;
        public EventDrawDebugAABB() : base(64, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 383;
                hash = hash * 31 + AABB.GetHashCode();
                hash = hash * 31 + Color.GetHashCode();
                return hash;
            }
        }
    }
    public class EventDebugAlert : EventBase {
        public System.String Message;
        public EventDebugAlert() : base(66, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 397;
                hash = hash * 31 + Message.GetHashCode();
                return hash;
            }
        }
    }
    public class EventCustomLogMessage : EventBase {
        public System.String Message;
        public EventCustomLogMessage() : base(67, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 401;
                hash = hash * 31 + Message.GetHashCode();
                return hash;
            }
        }
    }
    public class EventOnCharacterActivation : EventBase {
        public EntityRef Entity;
        public CharacterActivationType ActivationType;
        public EventOnCharacterActivation() : base(68, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 409;
                hash = hash * 31 + Entity.GetHashCode();
                hash = hash * 31 + ActivationType.GetHashCode();
                return hash;
            }
        }
    }
    public class EventOnCharacterDeactivation : EventBase {
        public EntityRef Entity;
        public EventOnCharacterDeactivation() : base(69, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 419;
                hash = hash * 31 + Entity.GetHashCode();
                return hash;
            }
        }
    }
    public class EventOnCharacterLoaded : EventBase {
        public EntityRef Entity;
        public EventOnCharacterLoaded() : base(70, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 421;
                hash = hash * 31 + Entity.GetHashCode();
                return hash;
            }
        }
    }
    public class EventPlayCharacterFootstepSFX : EventBase {
        public EntityRef Entity;
        public Int32 EventID;
        public SurfaceType SurfaceType;
        public EventPlayCharacterFootstepSFX() : base(71, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 431;
                hash = hash * 31 + Entity.GetHashCode();
                hash = hash * 31 + EventID.GetHashCode();
                hash = hash * 31 + SurfaceType.GetHashCode();
                return hash;
            }
        }
    }
    public class EventOnCharacterKnockOut : EventBase {
        public EntityRef Entity;
        public EventOnCharacterKnockOut() : base(72, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 433;
                hash = hash * 31 + Entity.GetHashCode();
                return hash;
            }
        }
    }
    public class EventOnCharacterDamageUpdate : EventBase {
        public EntityRef CharacterEntity;
        public FP Damage;
        public EventOnCharacterDamageUpdate() : base(73, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 439;
                hash = hash * 31 + CharacterEntity.GetHashCode();
                hash = hash * 31 + Damage.GetHashCode();
                return hash;
            }
        }
    }
    public class EventOnCharacterStocksUpdate : EventBase {
        public EntityRef CharacterEntity;
        public Int32 Stocks;
        public EventOnCharacterStocksUpdate() : base(74, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 443;
                hash = hash * 31 + CharacterEntity.GetHashCode();
                hash = hash * 31 + Stocks.GetHashCode();
                return hash;
            }
        }
    }
    public class EventOnCharacterStaminaUpdate : EventBase {
        public EntityRef CharacterEntity;
        public FP Stamina;
        public EventOnCharacterStaminaUpdate() : base(75, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 449;
                hash = hash * 31 + CharacterEntity.GetHashCode();
                hash = hash * 31 + Stamina.GetHashCode();
                return hash;
            }
        }
    }
    public class EventPlayStageMusic : EventBase {
        public EventPlayStageMusic() : base(77, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 461;
                return hash;
            }
        }
    }
    public class EventPlaySFX : EventBase {
        public QString256 EventID;
        public FPVector2 Location;
        public FP Delay;
        public QBoolean UpdateSoundPosition;
        public EntityRef EntityRef;
        public EventPlaySFX() : base(78, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 463;
                hash = hash * 31 + EventID.GetHashCode();
                hash = hash * 31 + Location.GetHashCode();
                hash = hash * 31 + Delay.GetHashCode();
                hash = hash * 31 + UpdateSoundPosition.GetHashCode();
                hash = hash * 31 + EntityRef.GetHashCode();
                return hash;
            }
        }
    }
    public class EventSetSFXParameter : EventBase {
        public QString128 EventID;
        public QString128 ParameterID;
        public QString128 ParameterStringValue;
        public FP ParameterFloatValue;
        public EntityRef EntityRef;
        public QBoolean StringParameter;
        public QBoolean GlobalParameters;
        public EventSetSFXParameter() : base(79, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 467;
                hash = hash * 31 + EventID.GetHashCode();
                hash = hash * 31 + ParameterID.GetHashCode();
                hash = hash * 31 + ParameterStringValue.GetHashCode();
                hash = hash * 31 + ParameterFloatValue.GetHashCode();
                hash = hash * 31 + EntityRef.GetHashCode();
                hash = hash * 31 + StringParameter.GetHashCode();
                hash = hash * 31 + GlobalParameters.GetHashCode();
                return hash;
            }
        }
    }
    public class EventStopSFX : EventBase {
        public QString256 EventID;
        public EntityRef EntityRef;
        public EventStopSFX() : base(80, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 479;
                hash = hash * 31 + EventID.GetHashCode();
                hash = hash * 31 + EntityRef.GetHashCode();
                return hash;
            }
        }
    }
    public class EventPlayNonDeterministicAnimation : EventBase {
        public QString128 TriggerID;
        public EntityRef EntityRef;
        public EventPlayNonDeterministicAnimation() : base(81, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 487;
                hash = hash * 31 + TriggerID.GetHashCode();
                hash = hash * 31 + EntityRef.GetHashCode();
                return hash;
            }
        }
    }
    public class EventSyncTimeline : EventBase {
        public FP SyncValue;
        public EventSyncTimeline() : base(82, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 491;
                hash = hash * 31 + SyncValue.GetHashCode();
                return hash;
            }
        }
    }
    public class EventGameEntityVisibilityChanged : EventBase {
        public EntityRef GameEntity;
        public QBoolean Visible;
        public EventGameEntityVisibilityChanged() : base(85, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 509;
                hash = hash * 31 + GameEntity.GetHashCode();
                hash = hash * 31 + Visible.GetHashCode();
                return hash;
            }
        }
    }
    public class EventClearSlots : EventBase {
        public Int32 EntityIndex;
        public EventClearSlots() : base(86, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 521;
                hash = hash * 31 + EntityIndex.GetHashCode();
                return hash;
            }
        }
    }
    public class EventPlayVFX : EventBase {
        public Int32 VFXID;
        public EntityRef Entity;
        public VFXPlayAttributes PlayAttributes;
        public EventPlayVFX() : base(87, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 523;
                hash = hash * 31 + VFXID.GetHashCode();
                hash = hash * 31 + Entity.GetHashCode();
                hash = hash * 31 + PlayAttributes.GetHashCode();
                return hash;
            }
        }
    }
    public class EventStopVFX : EventBase {
        public Int32 VFXID;
        public Int32 EntityIndex;
        public VFXStopAttributes StopAttributes;
        public EventStopVFX() : base(88, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 541;
                hash = hash * 31 + VFXID.GetHashCode();
                hash = hash * 31 + EntityIndex.GetHashCode();
                hash = hash * 31 + StopAttributes.GetHashCode();
                return hash;
            }
        }
    }
    public class EventStopAllVFX : EventBase {
        public Int32 EntityIndex;
        public EventStopAllVFX() : base(89, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 547;
                hash = hash * 31 + EntityIndex.GetHashCode();
                return hash;
            }
        }
    }
    public class EventOnLoadingFinished : EventBase {
        public Frame Frame;
        public EventOnLoadingFinished() : base(90, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 557;
                hash = hash * 31 + Frame.GetHashCode();
                return hash;
            }
        }
    }
    public class EventOnPlayersInputEnabled : EventBase {
        public EventOnPlayersInputEnabled() : base(91, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 563;
                return hash;
            }
        }
    }
    public class EventNotifyMatchFinished : EventBase {
        public EventNotifyMatchFinished() : base(92, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 569;
                return hash;
            }
        }
    }
    public class EventOnUpdateTimeScale : EventBase {
        public FP TimeScale;
        public EventOnUpdateTimeScale() : base(93, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 571;
                hash = hash * 31 + TimeScale.GetHashCode();
                return hash;
            }
        }
    }
    public class EventPlayCameraShake : EventBase {
        public Int32 PresetID;
        public QBoolean OverrideForce;
        public FP Force;
        public QBoolean OverrideVelocity;
        public FPVector3 Velocity;
        public EventPlayCameraShake() : base(94, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 577;
                hash = hash * 31 + PresetID.GetHashCode();
                hash = hash * 31 + OverrideForce.GetHashCode();
                hash = hash * 31 + Force.GetHashCode();
                hash = hash * 31 + OverrideVelocity.GetHashCode();
                hash = hash * 31 + Velocity.GetHashCode();
                return hash;
            }
        }
    }
    public class EventOnCameraUpdateForced : EventBase {
        public SimpleAABB CameraRect;
        public EventOnCameraUpdateForced() : base(95, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 587;
                hash = hash * 31 + CameraRect.GetHashCode();
                return hash;
            }
        }
    }
    public class EventOnEntityStartGrab : EventBase {
        public EntityRef Entity;
        public EventOnEntityStartGrab() : base(96, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 593;
                hash = hash * 31 + Entity.GetHashCode();
                return hash;
            }
        }
    }
    public class EventOnEntityStopGrab : EventBase {
        public EntityRef Entity;
        public EventOnEntityStopGrab() : base(97, EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 599;
                hash = hash * 31 + Entity.GetHashCode();
                return hash;
            }
        }
    }
    public class EventOnEnergyBarUpdate : EventBase {
        public EntityRef Entity;
        public FP EnergyAmount;
        public EventOnEnergyBarUpdate() : base(98, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 601;
                hash = hash * 31 + Entity.GetHashCode();
                hash = hash * 31 + EnergyAmount.GetHashCode();
                return hash;
            }
        }
    }
    public class EventMatchTimerUpdate : EventBase {
        public FP CurrentTime;
        public EventMatchTimerUpdate() : base(100, EventFlags.Server | EventFlags.Client | EventFlags.Synced) {
        }
        public override Int32 GetHashCode() {
            unchecked { 
                var hash = 613;
                hash = hash * 31 + CurrentTime.GetHashCode();
                return hash;
            }
        }
    }
    
    public static class BitStreamExtensions {
        public static void Serialize(this Photon.Deterministic.IBitStream stream, ref Quantum.AssetRefGameEntityData value) {
            stream.Serialize(ref value.Id.Value);
        }
        public static void Serialize(this Photon.Deterministic.IBitStream stream, ref Quantum.AssetRefStateMachineData value) {
            stream.Serialize(ref value.Id.Value);
        }
        public static void Serialize(this Photon.Deterministic.IBitStream stream, ref Quantum.EntityRef value) {
            stream.Serialize(ref value.Index);
            stream.Serialize(ref value.Version);
        }
        public static void Serialize(this Photon.Deterministic.IBitStream stream, ref Quantum.PlayerRef value) {
            stream.Serialize(ref value._index);
        }
    }
}

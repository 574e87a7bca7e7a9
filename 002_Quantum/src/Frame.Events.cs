/*
 * Raising side of the simulation's event set: each FrameEvents method builds one event object from
 * its arguments and passes it to the owning frame's AddEvent, which stamps the event with the
 * frame's Number as its Tick, appends it to that frame's EventList and returns the same object. A
 * FrameEvents instance is bound to one frame for life, so every event it raises goes to that
 * frame's list, in call order. The static half maps numeric ids 0 to 100 to event types. The id
 * order in GetEventType follows the order of the raising methods, with placeholder types filling
 * the gaps between them.
 */
namespace Quantum {
  using System;
  using Photon.Deterministic;

  public unsafe partial class Frame {
    /// <summary>
    /// Raises the events of DeterministicGameplayEvents.cs: each method fills a new event with its
    /// arguments and appends it to the frame's event list (see Frame.AddEvent). Arguments left out
    /// keep their default values.
    /// </summary>
    public class FrameEvents {
      /// <summary>
      /// Frame that receives every event this instance raises; it is set once in the constructor
      /// and never replaced, so events always land in this frame's EventList with this frame's
      /// Number as Tick.
      /// </summary>
      readonly Frame _f;

      /// <summary>
      /// Frame's constructor creates the instance and passes itself, so f is the frame being built;
      /// the constructor only stores the reference and touches nothing else on it.
      /// </summary>
      public FrameEvents(Frame f) {
        _f = f;
      }

      /// <summary>
      /// Pattern shared by every method below: an object initializer copies each argument into the
      /// same-named field, then AddEvent sets Tick and appends. For example, calling this with
      /// Boost 2 on frame 120 returns a new event with Entity and Boost set and Tick 120, already
      /// appended to EventList. Calling it with no arguments still adds an event, carrying a
      /// default EntityRef and a zero FP.
      /// </summary>
      public EventCharacterBoostUpdated CharacterBoostUpdated(EntityRef Entity = default, FP Boost = default) {
        return _f.AddEvent(new EventCharacterBoostUpdated { Entity = Entity, Boost = Boost });
      }
      /// <summary>
      /// The character's entity and the voice event are stored side by side. Leaving VOEvent out
      /// stores that enum's default value, which is its zero value.
      /// </summary>
      public EventNotifyVOCharacterEvent NotifyVOCharacterEvent(EntityRef Entity = default, GameplayCharacterVOEvent VOEvent = default) {
        return _f.AddEvent(new EventNotifyVOCharacterEvent { Entity = Entity, VOEvent = VOEvent });
      }
      /// <summary>
      /// Carries only the announcer voice event and no entity, unlike the character variant above.
      /// </summary>
      public EventNotifyVOAnnouncerEvent NotifyVOAnnouncerEvent(GameplayAnnouncerVOEvent VOEvent = default) {
        return _f.AddEvent(new EventNotifyVOAnnouncerEvent { VOEvent = VOEvent });
      }
      /// <summary>
      /// All four values are copied as given. IsNewItem left out is a false QBoolean, and the Int32
      /// fields left out are 0.
      /// </summary>
      public EventOnPickupItem OnPickupItem(EntityRef Entity = default, Int32 ItemID = default, QBoolean IsNewItem = default, Int32 CurrentUse = default) {
        return _f.AddEvent(new EventOnPickupItem { Entity = Entity, ItemID = ItemID, IsNewItem = IsNewItem, CurrentUse = CurrentUse });
      }
      public EventOnUseItem OnUseItem(EntityRef Entity = default, Int32 ItemID = default, Int32 CurrentUse = default) {
        return _f.AddEvent(new EventOnUseItem { Entity = Entity, ItemID = ItemID, CurrentUse = CurrentUse });
      }
      /// <summary>
      /// Only the entity is recorded. The event carries nothing about which item was dropped.
      /// </summary>
      public EventOnDropItem OnDropItem(EntityRef Entity = default) {
        return _f.AddEvent(new EventOnDropItem { Entity = Entity });
      }
      /// <summary>
      /// Parameterless raisers create an event with no payload. Each call appends a separate
      /// instance, so two calls in one tick put two entries in EventList, both with the same Tick.
      /// </summary>
      public EventShowTutorialStagePrompts ShowTutorialStagePrompts() {
        return _f.AddEvent(new EventShowTutorialStagePrompts());
      }
      /// <summary>
      /// DialogueID is a QString64 value. Leaving it out stores that struct's default value.
      /// </summary>
      public EventShowDialogue ShowDialogue(QString64 DialogueID = default) {
        return _f.AddEvent(new EventShowDialogue { DialogueID = DialogueID });
      }
      public EventRaceTutorialLoadedAndReady RaceTutorialLoadedAndReady() {
        return _f.AddEvent(new EventRaceTutorialLoadedAndReady());
      }
      /// <summary>
      /// ChapterTime is copied unchanged as an FP. This method does not compare it with any earlier
      /// time.
      /// </summary>
      public EventSaveChapterBestTime SaveChapterBestTime(FP ChapterTime = default) {
        return _f.AddEvent(new EventSaveChapterBestTime { ChapterTime = ChapterTime });
      }
      public EventCampaignMatchLoadedAndReady CampaignMatchLoadedAndReady() {
        return _f.AddEvent(new EventCampaignMatchLoadedAndReady());
      }
      public EventPlayCampaignDialogue PlayCampaignDialogue() {
        return _f.AddEvent(new EventPlayCampaignDialogue());
      }
      public EventRestartCampaignMatch RestartCampaignMatch() {
        return _f.AddEvent(new EventRestartCampaignMatch());
      }
      public EventCampaignChapterCompleted CampaignChapterCompleted() {
        return _f.AddEvent(new EventCampaignChapterCompleted());
      }
      /// <summary>
      /// Uses the field name CharacterEntity rather than Entity, as do several events below;
      /// handlers must read the matching field.
      /// </summary>
      public EventPlayerWrongDirection PlayerWrongDirection(EntityRef CharacterEntity = default) {
        return _f.AddEvent(new EventPlayerWrongDirection { CharacterEntity = CharacterEntity });
      }
      public EventPlayerNearDeath PlayerNearDeath(EntityRef CharacterEntity = default) {
        return _f.AddEvent(new EventPlayerNearDeath { CharacterEntity = CharacterEntity });
      }
      public EventEscapeRoomStarted EscapeRoomStarted() {
        return _f.AddEvent(new EventEscapeRoomStarted());
      }
      public EventEscapeRoomCompleted EscapeRoomCompleted() {
        return _f.AddEvent(new EventEscapeRoomCompleted());
      }
      public EventRestartEscapeRoomCourse RestartEscapeRoomCourse() {
        return _f.AddEvent(new EventRestartEscapeRoomCourse());
      }
      public EventBossFightStarted BossFightStarted() {
        return _f.AddEvent(new EventBossFightStarted());
      }
      public EventBossFightCompleted BossFightCompleted() {
        return _f.AddEvent(new EventBossFightCompleted());
      }
      public EventRestartBossFight RestartBossFight() {
        return _f.AddEvent(new EventRestartBossFight());
      }
      /// <summary>
      /// ReduceHealth and NewStamina travel together. With both left out, the event carries a false
      /// flag and a zero FP.
      /// </summary>
      public EventUpdateBossHealthPointsHUD UpdateBossHealthPointsHUD(QBoolean ReduceHealth = default, FP NewStamina = default) {
        return _f.AddEvent(new EventUpdateBossHealthPointsHUD { ReduceHealth = ReduceHealth, NewStamina = NewStamina });
      }
      /// <summary>
      /// Same payload shape as the boss variant above, but a distinct event type with its own id,
      /// so handlers of one do not receive the other.
      /// </summary>
      public EventUpdatePlayerHealthPointsHUD UpdatePlayerHealthPointsHUD(QBoolean ReduceHealth = default, FP NewStamina = default) {
        return _f.AddEvent(new EventUpdatePlayerHealthPointsHUD { ReduceHealth = ReduceHealth, NewStamina = NewStamina });
      }
      public EventResetPlayerHealthPointsHUD ResetPlayerHealthPointsHUD() {
        return _f.AddEvent(new EventResetPlayerHealthPointsHUD());
      }
      public EventResetBossHealthPointsHUD ResetBossHealthPointsHUD() {
        return _f.AddEvent(new EventResetBossHealthPointsHUD());
      }
      public EventDisableBossHealthHUD DisableBossHealthHUD() {
        return _f.AddEvent(new EventDisableBossHealthHUD());
      }
      /// <summary>
      /// InitialHealthPoints and BossID are set together in a single event.
      /// </summary>
      public EventSetInitialBossHUDInfo SetInitialBossHUDInfo(FP InitialHealthPoints = default, QString64 BossID = default) {
        return _f.AddEvent(new EventSetInitialBossHUDInfo { InitialHealthPoints = InitialHealthPoints, BossID = BossID });
      }
      public EventRestartLapsRace RestartLapsRace() {
        return _f.AddEvent(new EventRestartLapsRace());
      }
      public EventRestartHazardsRace RestartHazardsRace() {
        return _f.AddEvent(new EventRestartHazardsRace());
      }
      public EventMechanicTutorialGoalsUpdated MechanicTutorialGoalsUpdated() {
        return _f.AddEvent(new EventMechanicTutorialGoalsUpdated());
      }
      public EventMechanicTutorialStarted MechanicTutorialStarted() {
        return _f.AddEvent(new EventMechanicTutorialStarted());
      }
      public EventMechanicTutorialCompleted MechanicTutorialCompleted() {
        return _f.AddEvent(new EventMechanicTutorialCompleted());
      }
      public EventTutorialSectionFinished TutorialSectionFinished() {
        return _f.AddEvent(new EventTutorialSectionFinished());
      }
      public EventRestartTutorialSection RestartTutorialSection() {
        return _f.AddEvent(new EventRestartTutorialSection());
      }
      public EventRestartTrainingMatch RestartTrainingMatch() {
        return _f.AddEvent(new EventRestartTrainingMatch());
      }
      /// <summary>
      /// HazardType is a HashString and Direction a plain Int32. Both are copied without checks, so
      /// any integer, including negatives, is passed through.
      /// </summary>
      public EventHazardsIncoming HazardsIncoming(HashString HazardType = default, Int32 Direction = default) {
        return _f.AddEvent(new EventHazardsIncoming { HazardType = HazardType, Direction = Direction });
      }
      public EventHideHazardsIndicators HideHazardsIndicators() {
        return _f.AddEvent(new EventHideHazardsIndicators());
      }
      /// <summary>
      /// Score is the value given by the caller. No running total is kept here.
      /// </summary>
      public EventOnCollectorScoreUpdate OnCollectorScoreUpdate(EntityRef Entity = default, Int32 Score = default) {
        return _f.AddEvent(new EventOnCollectorScoreUpdate { Entity = Entity, Score = Score });
      }
      /// <summary>
      /// The parameter order here is LapTime then CharacterEntity, the reverse of most
      /// entity-carrying raisers, so positional calls must follow this order.
      /// </summary>
      public EventOnLapFinished OnLapFinished(FP LapTime = default, EntityRef CharacterEntity = default) {
        return _f.AddEvent(new EventOnLapFinished { LapTime = LapTime, CharacterEntity = CharacterEntity });
      }
      public EventMatchStarted MatchStarted() {
        return _f.AddEvent(new EventMatchStarted());
      }
      public EventShowIntroAnimation ShowIntroAnimation() {
        return _f.AddEvent(new EventShowIntroAnimation());
      }
      public EventShowCountdownBannerAnimation ShowCountdownBannerAnimation() {
        return _f.AddEvent(new EventShowCountdownBannerAnimation());
      }
      public EventPlayStageMusicPart2 PlayStageMusicPart2() {
        return _f.AddEvent(new EventPlayStageMusicPart2());
      }
      public EventCountdownFinished CountdownFinished() {
        return _f.AddEvent(new EventCountdownFinished());
      }
      /// <summary>
      /// The rectangle and the Reset flag are independent fields. Passing Reset true still stores
      /// whatever BlastzoneRect is given.
      /// </summary>
      public EventUpdateBlastzone UpdateBlastzone(SimpleAABB BlastzoneRect = default, QBoolean Reset = default) {
        return _f.AddEvent(new EventUpdateBlastzone { BlastzoneRect = BlastzoneRect, Reset = Reset });
      }
      /// <summary>
      /// Carries a position and no entity, so handlers of this event cannot identify the knocked
      /// character from it.
      /// </summary>
      public EventCharacterKnockout CharacterKnockout(FPVector2 KnockedCharacterPosition = default, QBoolean ScreenExplosion = default) {
        return _f.AddEvent(new EventCharacterKnockout { KnockedCharacterPosition = KnockedCharacterPosition, ScreenExplosion = ScreenExplosion });
      }
      /// <summary>
      /// WinnerEntity left out is a default EntityRef and RoundsWon left out is 0.
      /// </summary>
      public EventShowRaceRoundEndMessage ShowRaceRoundEndMessage(EntityRef WinnerEntity = default, Int32 RoundsWon = default) {
        return _f.AddEvent(new EventShowRaceRoundEndMessage { WinnerEntity = WinnerEntity, RoundsWon = RoundsWon });
      }
      public EventRoundStart RoundStart() {
        return _f.AddEvent(new EventRoundStart());
      }
      /// <summary>
      /// Time is stored as given. Repeated calls each add an event rather than updating one.
      /// </summary>
      public EventTimeRaceTimer TimeRaceTimer(FP Time = default) {
        return _f.AddEvent(new EventTimeRaceTimer { Time = Time });
      }
      public EventResetRaceTimer ResetRaceTimer() {
        return _f.AddEvent(new EventResetRaceTimer());
      }
      /// <summary>
      /// The event keeps a reference to the Frame object passed in, not a copy of its data. With no
      /// argument the field is null, because Frame is a class.
      /// </summary>
      public EventNotifyRaceEnd NotifyRaceEnd(Frame Frame = default) {
        return _f.AddEvent(new EventNotifyRaceEnd { Frame = Frame });
      }
      public EventOnResetRaceRound OnResetRaceRound() {
        return _f.AddEvent(new EventOnResetRaceRound());
      }
      public EventUpdateBlastzoneTimer UpdateBlastzoneTimer(FP Countdown = default) {
        return _f.AddEvent(new EventUpdateBlastzoneTimer { Countdown = Countdown });
      }
      public EventRocketsIncoming RocketsIncoming(FP Time = default) {
        return _f.AddEvent(new EventRocketsIncoming { Time = Time });
      }
      /// <summary>
      /// Identifies a player through PlayerRef rather than an entity; the same applies to
      /// TreasurePickedUp below.
      /// </summary>
      public EventStayInTheAir StayInTheAir(PlayerRef PlayerRef = default) {
        return _f.AddEvent(new EventStayInTheAir { PlayerRef = PlayerRef });
      }
      public EventOnSecretRoomDiscovered OnSecretRoomDiscovered(EntityRef TriggerEntity = default) {
        return _f.AddEvent(new EventOnSecretRoomDiscovered { TriggerEntity = TriggerEntity });
      }
      public EventTreasurePickedUp TreasurePickedUp(PlayerRef PlayerRef = default) {
        return _f.AddEvent(new EventTreasurePickedUp { PlayerRef = PlayerRef });
      }
      /// <summary>
      /// Blocking and BlockStamina are copied side by side, so an event can carry a stamina value
      /// while Blocking is false.
      /// </summary>
      public EventNotifyBlockState NotifyBlockState(EntityRef Entity = default, QBoolean Blocking = default, FP BlockStamina = default) {
        return _f.AddEvent(new EventNotifyBlockState { Entity = Entity, Blocking = Blocking, BlockStamina = BlockStamina });
      }
      /// <summary>
      /// Debug drawing events carry fixed-point geometry and a ColorRGBA. A default Color is that
      /// struct's zero value.
      /// </summary>
      public EventDrawDebugLine DrawDebugLine(FPVector2 Start = default, FPVector2 End = default, ColorRGBA Color = default) {
        return _f.AddEvent(new EventDrawDebugLine { Start = Start, End = End, Color = Color });
      }
      public EventDrawDebugCircle DrawDebugCircle(FPVector2 Position = default, FP Radius = default, ColorRGBA Color = default) {
        return _f.AddEvent(new EventDrawDebugCircle { Position = Position, Radius = Radius, Color = Color });
      }
      /// <summary>
      /// The box is passed as a SimpleAABB value, the same type used by UpdateBlastzone and
      /// OnCameraUpdateForced.
      /// </summary>
      public EventDrawDebugAABB DrawDebugAABB(SimpleAABB AABB = default, ColorRGBA Color = default) {
        return _f.AddEvent(new EventDrawDebugAABB { AABB = AABB, Color = Color });
      }
      /// <summary>
      /// Message is a managed string. With no argument the field is null, not an empty string.
      /// </summary>
      public EventDebugAlert DebugAlert(System.String Message = default) {
        return _f.AddEvent(new EventDebugAlert { Message = Message });
      }
      public EventCustomLogMessage CustomLogMessage(System.String Message = default) {
        return _f.AddEvent(new EventCustomLogMessage { Message = Message });
      }
      /// <summary>
      /// ActivationType left out stores the enum's zero value.
      /// </summary>
      public EventOnCharacterActivation OnCharacterActivation(EntityRef Entity = default, CharacterActivationType ActivationType = default) {
        return _f.AddEvent(new EventOnCharacterActivation { Entity = Entity, ActivationType = ActivationType });
      }
      public EventOnCharacterDeactivation OnCharacterDeactivation(EntityRef Entity = default) {
        return _f.AddEvent(new EventOnCharacterDeactivation { Entity = Entity });
      }
      public EventOnCharacterLoaded OnCharacterLoaded(EntityRef Entity = default) {
        return _f.AddEvent(new EventOnCharacterLoaded { Entity = Entity });
      }
      /// <summary>
      /// Three values are recorded: the entity, an Int32 EventID and the SurfaceType. None is
      /// validated here.
      /// </summary>
      public EventPlayCharacterFootstepSFX PlayCharacterFootstepSFX(EntityRef Entity = default, Int32 EventID = default, SurfaceType SurfaceType = default) {
        return _f.AddEvent(new EventPlayCharacterFootstepSFX { Entity = Entity, EventID = EventID, SurfaceType = SurfaceType });
      }
      public EventOnCharacterKnockOut OnCharacterKnockOut(EntityRef Entity = default) {
        return _f.AddEvent(new EventOnCharacterKnockOut { Entity = Entity });
      }
      /// <summary>
      /// Damage, Stocks and Stamina updates each send one value with the character entity. Each
      /// call adds a new event, so rapid changes produce one event per change.
      /// </summary>
      public EventOnCharacterDamageUpdate OnCharacterDamageUpdate(EntityRef CharacterEntity = default, FP Damage = default) {
        return _f.AddEvent(new EventOnCharacterDamageUpdate { CharacterEntity = CharacterEntity, Damage = Damage });
      }
      public EventOnCharacterStocksUpdate OnCharacterStocksUpdate(EntityRef CharacterEntity = default, Int32 Stocks = default) {
        return _f.AddEvent(new EventOnCharacterStocksUpdate { CharacterEntity = CharacterEntity, Stocks = Stocks });
      }
      public EventOnCharacterStaminaUpdate OnCharacterStaminaUpdate(EntityRef CharacterEntity = default, FP Stamina = default) {
        return _f.AddEvent(new EventOnCharacterStaminaUpdate { CharacterEntity = CharacterEntity, Stamina = Stamina });
      }
      public EventPlayStageMusic PlayStageMusic() {
        return _f.AddEvent(new EventPlayStageMusic());
      }
      /// <summary>
      /// All five fields are copied even when they overlap: both a Location and an EntityRef can be
      /// set, and UpdateSoundPosition is passed through as given. Delay left out is zero.
      /// </summary>
      public EventPlaySFX PlaySFX(QString256 EventID = default, FPVector2 Location = default, FP Delay = default, QBoolean UpdateSoundPosition = default, EntityRef EntityRef = default) {
        return _f.AddEvent(new EventPlaySFX { EventID = EventID, Location = Location, Delay = Delay, UpdateSoundPosition = UpdateSoundPosition, EntityRef = EntityRef });
      }
      /// <summary>
      /// Both ParameterStringValue and ParameterFloatValue are stored on every call.
      /// StringParameter and GlobalParameters are copied as given, and this method does not choose
      /// between the two values.
      /// </summary>
      public EventSetSFXParameter SetSFXParameter(QString128 EventID = default, QString128 ParameterID = default, QString128 ParameterStringValue = default, FP ParameterFloatValue = default, EntityRef EntityRef = default, QBoolean StringParameter = default, QBoolean GlobalParameters = default) {
        return _f.AddEvent(new EventSetSFXParameter { EventID = EventID, ParameterID = ParameterID, ParameterStringValue = ParameterStringValue, ParameterFloatValue = ParameterFloatValue, EntityRef = EntityRef, StringParameter = StringParameter, GlobalParameters = GlobalParameters });
      }
      /// <summary>
      /// Matches PlaySFX on EventID and EntityRef, though EventID here is a QString256 while
      /// SetSFXParameter uses QString128.
      /// </summary>
      public EventStopSFX StopSFX(QString256 EventID = default, EntityRef EntityRef = default) {
        return _f.AddEvent(new EventStopSFX { EventID = EventID, EntityRef = EntityRef });
      }
      public EventPlayNonDeterministicAnimation PlayNonDeterministicAnimation(QString128 TriggerID = default, EntityRef EntityRef = default) {
        return _f.AddEvent(new EventPlayNonDeterministicAnimation { TriggerID = TriggerID, EntityRef = EntityRef });
      }
      /// <summary>
      /// SyncValue is a single FP value passed through unchanged.
      /// </summary>
      public EventSyncTimeline SyncTimeline(FP SyncValue = default) {
        return _f.AddEvent(new EventSyncTimeline { SyncValue = SyncValue });
      }
      public EventGameEntityVisibilityChanged GameEntityVisibilityChanged(EntityRef GameEntity = default, QBoolean Visible = default) {
        return _f.AddEvent(new EventGameEntityVisibilityChanged { GameEntity = GameEntity, Visible = Visible });
      }
      /// <summary>
      /// Identifies the entity by an Int32 index only, with no version, as do StopVFX and
      /// StopAllVFX below; PlayVFX takes a full EntityRef instead.
      /// </summary>
      public EventClearSlots ClearSlots(Int32 EntityIndex = default) {
        return _f.AddEvent(new EventClearSlots { EntityIndex = EntityIndex });
      }
      /// <summary>
      /// VFXPlayAttributes is copied by value into the event.
      /// </summary>
      public EventPlayVFX PlayVFX(Int32 VFXID = default, EntityRef Entity = default, VFXPlayAttributes PlayAttributes = default) {
        return _f.AddEvent(new EventPlayVFX { VFXID = VFXID, Entity = Entity, PlayAttributes = PlayAttributes });
      }
      public EventStopVFX StopVFX(Int32 VFXID = default, Int32 EntityIndex = default, VFXStopAttributes StopAttributes = default) {
        return _f.AddEvent(new EventStopVFX { VFXID = VFXID, EntityIndex = EntityIndex, StopAttributes = StopAttributes });
      }
      public EventStopAllVFX StopAllVFX(Int32 EntityIndex = default) {
        return _f.AddEvent(new EventStopAllVFX { EntityIndex = EntityIndex });
      }
      /// <summary>
      /// Like NotifyRaceEnd, stores a reference to the given Frame object, and null when left out.
      /// </summary>
      public EventOnLoadingFinished OnLoadingFinished(Frame Frame = default) {
        return _f.AddEvent(new EventOnLoadingFinished { Frame = Frame });
      }
      public EventOnPlayersInputEnabled OnPlayersInputEnabled() {
        return _f.AddEvent(new EventOnPlayersInputEnabled());
      }
      public EventNotifyMatchFinished NotifyMatchFinished() {
        return _f.AddEvent(new EventNotifyMatchFinished());
      }
      public EventOnUpdateTimeScale OnUpdateTimeScale(FP TimeScale = default) {
        return _f.AddEvent(new EventOnUpdateTimeScale { TimeScale = TimeScale });
      }
      /// <summary>
      /// Force and Velocity are stored even when their Override flags are false. Velocity is an
      /// FPVector3, while the other positions in this class are FPVector2.
      /// </summary>
      public EventPlayCameraShake PlayCameraShake(Int32 PresetID = default, QBoolean OverrideForce = default, FP Force = default, QBoolean OverrideVelocity = default, FPVector3 Velocity = default) {
        return _f.AddEvent(new EventPlayCameraShake { PresetID = PresetID, OverrideForce = OverrideForce, Force = Force, OverrideVelocity = OverrideVelocity, Velocity = Velocity });
      }
      public EventOnCameraUpdateForced OnCameraUpdateForced(SimpleAABB CameraRect = default) {
        return _f.AddEvent(new EventOnCameraUpdateForced { CameraRect = CameraRect });
      }
      public EventOnEntityStartGrab OnEntityStartGrab(EntityRef Entity = default) {
        return _f.AddEvent(new EventOnEntityStartGrab { Entity = Entity });
      }
      public EventOnEntityStopGrab OnEntityStopGrab(EntityRef Entity = default) {
        return _f.AddEvent(new EventOnEntityStopGrab { Entity = Entity });
      }
      /// <summary>
      /// EnergyAmount is stored as given, with no clamping.
      /// </summary>
      public EventOnEnergyBarUpdate OnEnergyBarUpdate(EntityRef Entity = default, FP EnergyAmount = default) {
        return _f.AddEvent(new EventOnEnergyBarUpdate { Entity = Entity, EnergyAmount = EnergyAmount });
      }
      /// <summary>
      /// CurrentTime is copied unchanged into a new event on each call.
      /// </summary>
      public EventMatchTimerUpdate MatchTimerUpdate(FP CurrentTime = default) {
        return _f.AddEvent(new EventMatchTimerUpdate { CurrentTime = CurrentTime });
      }

      /// <summary>
      /// Every event derives straight from EventBase, so no id has a parent event.
      /// </summary>
      public static Int32 GetParentEventID(Int32 id) {
        // The id is not checked, so out-of-range ids also return -1, unlike GetEventType.
        return -1;
      }

      /// <summary>
      /// Ids are dense from 0 to 100, giving 101 cases. For example, GetEventType(42) returns
      /// EventOnLapFinished, and GetEventType(101) or GetEventType(-1) reaches the default case.
      /// </summary>
      public static Type GetEventType(Int32 id) {
        switch (id) {
          case 0: return typeof(EventCharacterBoostUpdated);
          case 1: return typeof(EventNotifyVOCharacterEvent);
          case 2: return typeof(EventNotifyVOAnnouncerEvent);
          case 3: return typeof(EventOnPickupItem);
          case 4: return typeof(EventOnUseItem);
          case 5: return typeof(EventOnDropItem);
          case 6: return typeof(EventShowTutorialStagePrompts);
          case 7: return typeof(EventShowDialogue);
          case 8: return typeof(EventRaceTutorialLoadedAndReady);
          // Id 9 resolves to the placeholder declared below, whose constructor passes 9 to
          // EventBase, so the id in this table and the id the type reports agree. Each other
          // placeholder id follows the same rule.
          case 9: return typeof(UnusedEvent9);
          case 10: return typeof(EventSaveChapterBestTime);
          case 11: return typeof(EventCampaignMatchLoadedAndReady);
          case 12: return typeof(EventPlayCampaignDialogue);
          case 13: return typeof(EventRestartCampaignMatch);
          case 14: return typeof(EventCampaignChapterCompleted);
          case 15: return typeof(EventPlayerWrongDirection);
          case 16: return typeof(EventPlayerNearDeath);
          case 17: return typeof(EventEscapeRoomStarted);
          case 18: return typeof(EventEscapeRoomCompleted);
          case 19: return typeof(UnusedEvent19);
          case 20: return typeof(EventRestartEscapeRoomCourse);
          case 21: return typeof(EventBossFightStarted);
          case 22: return typeof(EventBossFightCompleted);
          case 23: return typeof(EventRestartBossFight);
          case 24: return typeof(EventUpdateBossHealthPointsHUD);
          case 25: return typeof(EventUpdatePlayerHealthPointsHUD);
          case 26: return typeof(EventResetPlayerHealthPointsHUD);
          case 27: return typeof(EventResetBossHealthPointsHUD);
          case 28: return typeof(EventDisableBossHealthHUD);
          case 29: return typeof(EventSetInitialBossHUDInfo);
          case 30: return typeof(UnusedEvent30);
          case 31: return typeof(EventRestartLapsRace);
          case 32: return typeof(EventRestartHazardsRace);
          case 33: return typeof(EventMechanicTutorialGoalsUpdated);
          case 34: return typeof(EventMechanicTutorialStarted);
          case 35: return typeof(EventMechanicTutorialCompleted);
          case 36: return typeof(EventTutorialSectionFinished);
          case 37: return typeof(EventRestartTutorialSection);
          case 38: return typeof(EventRestartTrainingMatch);
          case 39: return typeof(EventHazardsIncoming);
          case 40: return typeof(EventHideHazardsIndicators);
          case 41: return typeof(EventOnCollectorScoreUpdate);
          case 42: return typeof(EventOnLapFinished);
          case 43: return typeof(EventMatchStarted);
          case 44: return typeof(EventShowIntroAnimation);
          case 45: return typeof(EventShowCountdownBannerAnimation);
          case 46: return typeof(EventPlayStageMusicPart2);
          case 47: return typeof(EventCountdownFinished);
          case 48: return typeof(EventUpdateBlastzone);
          case 49: return typeof(EventCharacterKnockout);
          case 50: return typeof(EventShowRaceRoundEndMessage);
          case 51: return typeof(EventRoundStart);
          case 52: return typeof(EventTimeRaceTimer);
          case 53: return typeof(EventResetRaceTimer);
          case 54: return typeof(EventNotifyRaceEnd);
          case 55: return typeof(EventOnResetRaceRound);
          case 56: return typeof(EventUpdateBlastzoneTimer);
          case 57: return typeof(EventRocketsIncoming);
          case 58: return typeof(EventStayInTheAir);
          case 59: return typeof(EventOnSecretRoomDiscovered);
          case 60: return typeof(EventTreasurePickedUp);
          case 61: return typeof(EventNotifyBlockState);
          case 62: return typeof(EventDrawDebugLine);
          case 63: return typeof(EventDrawDebugCircle);
          case 64: return typeof(EventDrawDebugAABB);
          case 65: return typeof(UnusedEvent65);
          case 66: return typeof(EventDebugAlert);
          case 67: return typeof(EventCustomLogMessage);
          case 68: return typeof(EventOnCharacterActivation);
          case 69: return typeof(EventOnCharacterDeactivation);
          case 70: return typeof(EventOnCharacterLoaded);
          case 71: return typeof(EventPlayCharacterFootstepSFX);
          case 72: return typeof(EventOnCharacterKnockOut);
          case 73: return typeof(EventOnCharacterDamageUpdate);
          case 74: return typeof(EventOnCharacterStocksUpdate);
          case 75: return typeof(EventOnCharacterStaminaUpdate);
          case 76: return typeof(UnusedEvent76);
          case 77: return typeof(EventPlayStageMusic);
          case 78: return typeof(EventPlaySFX);
          case 79: return typeof(EventSetSFXParameter);
          case 80: return typeof(EventStopSFX);
          case 81: return typeof(EventPlayNonDeterministicAnimation);
          case 82: return typeof(EventSyncTimeline);
          case 83: return typeof(UnusedEvent83);
          case 84: return typeof(UnusedEvent84);
          case 85: return typeof(EventGameEntityVisibilityChanged);
          case 86: return typeof(EventClearSlots);
          case 87: return typeof(EventPlayVFX);
          case 88: return typeof(EventStopVFX);
          case 89: return typeof(EventStopAllVFX);
          case 90: return typeof(EventOnLoadingFinished);
          case 91: return typeof(EventOnPlayersInputEnabled);
          case 92: return typeof(EventNotifyMatchFinished);
          case 93: return typeof(EventOnUpdateTimeScale);
          case 94: return typeof(EventPlayCameraShake);
          case 95: return typeof(EventOnCameraUpdateForced);
          case 96: return typeof(EventOnEntityStartGrab);
          case 97: return typeof(EventOnEntityStopGrab);
          case 98: return typeof(EventOnEnergyBarUpdate);
          case 99: return typeof(UnusedEvent99);
          case 100: return typeof(EventMatchTimerUpdate);
          // The exception carries the offending id as its actual value, so a caller can see which
          // id failed.
          default: throw new ArgumentOutOfRangeException(nameof(id), id, "No event has this id");
        }
      }

      // Ids 9, 19, 30, 65, 76, 83, 84 and 99 have no event class in this version, but the
      // event dispatcher needs a distinct type for every id from 0 to 100; these are never raised.
      sealed class UnusedEvent9 : EventBase { UnusedEvent9() : base(9, EventFlags.None) { } }
      /// <summary>
      /// Each placeholder is sealed and has only a private constructor, so no code outside the
      /// class itself can create or derive from it. EventFlags.None sets no flags.
      /// </summary>
      sealed class UnusedEvent19 : EventBase { UnusedEvent19() : base(19, EventFlags.None) { } }
      sealed class UnusedEvent30 : EventBase { UnusedEvent30() : base(30, EventFlags.None) { } }
      sealed class UnusedEvent65 : EventBase { UnusedEvent65() : base(65, EventFlags.None) { } }
      sealed class UnusedEvent76 : EventBase { UnusedEvent76() : base(76, EventFlags.None) { } }
      sealed class UnusedEvent83 : EventBase { UnusedEvent83() : base(83, EventFlags.None) { } }
      sealed class UnusedEvent84 : EventBase { UnusedEvent84() : base(84, EventFlags.None) { } }
      sealed class UnusedEvent99 : EventBase { UnusedEvent99() : base(99, EventFlags.None) { } }
    }
  }
}

/*
 * Animates an entity deterministically from clips in a pool asset, using five channels stored
 * inline in the component plus a frame-memory dictionary of sub-animator clips. PlayClip fills a
 * current channel. StartTransitionBlend, called before the new clips are played, copies the
 * current channels and their speed-change lists into the previous set, so Update fades those out
 * while the new ones fade in. Update advances the clips, caches the highest-weight one for the
 * baked joint and root-motion lookups, then runs any group recorded by a non-looping clip that
 * just finished. Speed lists are allocated on first use and freed by DestroyModifiers.
 */
using System;
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Collections;

namespace Quantum {
  /// <summary>
  /// Playback state of one clip: which clip, where it is, how fast and how heavily it plays, and
  /// the state group to run when it ends.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct CustomAnimatorPlayableClipInfo {
    /// <summary>
    /// Size of the explicit layout: the last field, Weight, starts at 64 and an FP takes 8 bytes,
    /// so 72. The animator's fixed buffers rely on this stride.
    /// </summary>
    public const Int32 SIZE = 72;
    [FieldOffset(0)]
    public Int32 ClipIndex;
    [FieldOffset(4)]
    public StateGroupExecutionMode GroupExecutionMode;
    [FieldOffset(8)]
    public Int32 GroupHash;
    [FieldOffset(12)]
    public QBoolean IsLooping;
    [FieldOffset(16)]
    public QBoolean TriggeredEndEvent;
    [FieldOffset(24)]
    public FP EndTime;
    [FieldOffset(32)]
    public FP RuntimeWeight;
    [FieldOffset(40)]
    public FP Speed;
    [FieldOffset(48)]
    public FP StartTime;
    [FieldOffset(56)]
    public FP Time;
    [FieldOffset(64)]
    public FP Weight;

    /// <summary>
    /// No clip: index -1, since 0 is the first clip of the pool.
    /// </summary>
    public static CustomAnimatorPlayableClipInfo None => new CustomAnimatorPlayableClipInfo { ClipIndex = -1 };

    /// <summary>
    /// Mixes all eleven fields with seed 269 and factor 31. The arithmetic is unchecked, so
    /// overflow wraps instead of throwing.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 269;
        hash = hash * 31 + ClipIndex.GetHashCode();
        hash = hash * 31 + EndTime.GetHashCode();
        hash = hash * 31 + (Int32)GroupExecutionMode;
        hash = hash * 31 + GroupHash.GetHashCode();
        hash = hash * 31 + IsLooping.GetHashCode();
        hash = hash * 31 + RuntimeWeight.GetHashCode();
        hash = hash * 31 + Speed.GetHashCode();
        hash = hash * 31 + StartTime.GetHashCode();
        hash = hash * 31 + Time.GetHashCode();
        hash = hash * 31 + TriggeredEndEvent.GetHashCode();
        hash = hash * 31 + Weight.GetHashCode();
        return hash;
      }
    }

    /// <summary>
    /// Seconds the clip plays at speed 1, from its start to its end frame.
    /// </summary>
    public FP ClipDuration => EndTime - StartTime;

    /// <summary>
    /// Stores the blended weight and advances the time by delta * Speed * speedMultiplier. A
    /// looping clip wraps back past StartTime; any other clip stops at EndTime, and finished is
    /// true on the one update where it gets there.
    /// </summary>
    public void Update(FP deltaTime, FP weight, FP speedMultiplier, out Boolean finished) {
      // finished starts false on every call, so a caller sees true only on the single update that
      // reaches the end.
      finished = false;
      RuntimeWeight = weight;
      // An empty slot still records the blended weight but never advances or finishes.
      if (ClipIndex < 0) {
        return;
      }
      // The clamp stops a negative speed at the start of the clip. For example, Time 0.1 with
      // delta 0.2 and Speed -1 gives -0.1, which is held at StartTime 0. Playing backwards
      // therefore never wraps.
      Time = FPMath.Max(Time + deltaTime * Speed * speedMultiplier, StartTime);
      if (Time < EndTime) {
        return;
      }
      // The loop length matches ClipDuration. Wrapping by modulo handles overshoots of several
      // lengths in one step. For example, with Start 0.5, End 1.5 and Time 3.8, the new Time is
      // 0.5 + (2.3 % 1) = 0.8.
      FP length = EndTime - StartTime;
      if (IsLooping) {
        // A zero-length looping clip would divide by zero in the modulo, so it is pinned to
        // StartTime instead.
        Time = length > FP._0 ? StartTime + (Time - EndTime) % length : StartTime;
        return;
      }
      // A clip that does not loop holds on its last frame. TriggeredEndEvent stays true
      // afterwards, so later updates never report finished again until CreateClip builds a fresh
      // clip.
      Time = EndTime;
      if (TriggeredEndEvent == false) {
        TriggeredEndEvent = true;
        finished = true;
      }
    }

    /// <summary>
    /// Fields go in a fixed order that reader and writer must share. The enum is written through an
    /// Int32 pointer, so it is expected to occupy 4 bytes.
    /// </summary>
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (CustomAnimatorPlayableClipInfo*)ptr;
      serializer.Stream.Serialize(&p->ClipIndex);
      serializer.Stream.Serialize((Int32*)&p->GroupExecutionMode);
      serializer.Stream.Serialize(&p->GroupHash);
      QBoolean.Serialize(&p->IsLooping, serializer);
      QBoolean.Serialize(&p->TriggeredEndEvent, serializer);
      FP.Serialize(&p->EndTime, serializer);
      FP.Serialize(&p->RuntimeWeight, serializer);
      FP.Serialize(&p->Speed, serializer);
      FP.Serialize(&p->StartTime, serializer);
      FP.Serialize(&p->Time, serializer);
      FP.Serialize(&p->Weight, serializer);
    }
  }

  /// <summary>
  /// Deterministic animator: five clip channels now playing and the five being blended out, each
  /// with its list of speed changes, plus the clips of the sub-animators by name hash.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct CustomAnimator : IComponent {
    /// <summary>
    /// 856 is the offset of the last field, TransitionTime at 848, plus its 8 bytes.
    /// </summary>
    public const Int32 SIZE = 856;
    public const Int32 CHANNELS = 5;
    /// <summary>
    /// 360 bytes hold CHANNELS (5) clip infos of 72 bytes each. The previous clips follow directly
    /// at 360.
    /// </summary>
    [FieldOffset(0)]
    [FramePrinter.FixedArray(typeof(CustomAnimatorPlayableClipInfo), 5)]
    private fixed Byte _CurrentClips_[360];
    [FieldOffset(360)]
    [FramePrinter.FixedArray(typeof(CustomAnimatorPlayableClipInfo), 5)]
    private fixed Byte _PreviousClips_[360];
    /// <summary>
    /// The ten speed-list pointers sit 4 bytes apart from 720 to 756, current channels 0 to 4 then
    /// previous 0 to 4. SpeedDataPtr reaches them by pointer arithmetic, so their order and spacing
    /// must not change.
    /// </summary>
    [FieldOffset(720)]
    [FramePrinter.PtrQList(typeof(AnimationSpeedElement))]
    private Ptr CurrentSpeedData0Ptr;
    [FieldOffset(724)]
    [FramePrinter.PtrQList(typeof(AnimationSpeedElement))]
    private Ptr CurrentSpeedData1Ptr;
    [FieldOffset(728)]
    [FramePrinter.PtrQList(typeof(AnimationSpeedElement))]
    private Ptr CurrentSpeedData2Ptr;
    [FieldOffset(732)]
    [FramePrinter.PtrQList(typeof(AnimationSpeedElement))]
    private Ptr CurrentSpeedData3Ptr;
    [FieldOffset(736)]
    [FramePrinter.PtrQList(typeof(AnimationSpeedElement))]
    private Ptr CurrentSpeedData4Ptr;
    [FieldOffset(740)]
    [FramePrinter.PtrQList(typeof(AnimationSpeedElement))]
    private Ptr PreviousSpeedData0Ptr;
    [FieldOffset(744)]
    [FramePrinter.PtrQList(typeof(AnimationSpeedElement))]
    private Ptr PreviousSpeedData1Ptr;
    [FieldOffset(748)]
    [FramePrinter.PtrQList(typeof(AnimationSpeedElement))]
    private Ptr PreviousSpeedData2Ptr;
    [FieldOffset(752)]
    [FramePrinter.PtrQList(typeof(AnimationSpeedElement))]
    private Ptr PreviousSpeedData3Ptr;
    [FieldOffset(756)]
    [FramePrinter.PtrQList(typeof(AnimationSpeedElement))]
    private Ptr PreviousSpeedData4Ptr;
    /// <summary>
    /// Unallocated until PlaySubAnimationClip or prototype data with entries allocates it. Update
    /// skips it while it does not resolve.
    /// </summary>
    [FieldOffset(760)]
    [FramePrinter.PtrQDictionary(typeof(Int32), typeof(CustomSubAnimatorPlayableClipInfo))]
    private Ptr SubAnimatorClipPtr;
    [FieldOffset(764)]
    public QBoolean Active;
    [FieldOffset(768)]
    public QBoolean Blend1DActive;
    [FieldOffset(772)]
    public QBoolean Blend2DActive;
    /// <summary>
    /// Cached by Update. It is -1 when no current channel plays a clip.
    /// </summary>
    [FieldOffset(776)]
    public Int32 HighestWeightClipIndex;
    [FieldOffset(784)]
    public AssetRefAnimationsPoolData AnimationsPool;
    [FieldOffset(792)]
    public AssetRefAnimationBakedJointsData BakedJointsData;
    [FieldOffset(800)]
    public EntityRef Entity;
    [FieldOffset(808)]
    public FP CurrentBlendX;
    [FieldOffset(816)]
    public FP CurrentBlendY;
    /// <summary>
    /// Time of the highest-weight clip within its clip, including StartTime, as cached by the last
    /// Update.
    /// </summary>
    [FieldOffset(824)]
    public FP HighestWeightClipTime;
    [FieldOffset(832)]
    public FP Speed;
    /// <summary>
    /// Length of the crossfade in seconds. Zero means no transition is running, and Update then
    /// uses a blend of 1.
    /// </summary>
    [FieldOffset(840)]
    public FP TransitionDuration;
    [FieldOffset(848)]
    public FP TransitionTime;

    /// <summary>
    /// A view over the inline bytes with a 72-byte stride and 5 elements. Writes through GetPointer
    /// land in this struct's own buffer.
    /// </summary>
    public FixedArray<CustomAnimatorPlayableClipInfo> CurrentClips {
      get {
        fixed (byte* p = _CurrentClips_) { return new FixedArray<CustomAnimatorPlayableClipInfo>(p, 72, 5); }
      }
    }
    public FixedArray<CustomAnimatorPlayableClipInfo> PreviousClips {
      get {
        fixed (byte* p = _PreviousClips_) { return new FixedArray<CustomAnimatorPlayableClipInfo>(p, 72, 5); }
      }
    }
    /// <summary>
    /// These wrappers only read and store the pointer. Nothing is allocated here, and a default
    /// pointer stays unresolved until InitModifiers or ResolveSpeedData runs.
    /// </summary>
    public QListPtr<AnimationSpeedElement> CurrentSpeedData0 {
      get => new QListPtr<AnimationSpeedElement>(CurrentSpeedData0Ptr);
      set => CurrentSpeedData0Ptr = value.Ptr;
    }
    public QListPtr<AnimationSpeedElement> CurrentSpeedData1 {
      get => new QListPtr<AnimationSpeedElement>(CurrentSpeedData1Ptr);
      set => CurrentSpeedData1Ptr = value.Ptr;
    }
    public QListPtr<AnimationSpeedElement> CurrentSpeedData2 {
      get => new QListPtr<AnimationSpeedElement>(CurrentSpeedData2Ptr);
      set => CurrentSpeedData2Ptr = value.Ptr;
    }
    public QListPtr<AnimationSpeedElement> CurrentSpeedData3 {
      get => new QListPtr<AnimationSpeedElement>(CurrentSpeedData3Ptr);
      set => CurrentSpeedData3Ptr = value.Ptr;
    }
    public QListPtr<AnimationSpeedElement> CurrentSpeedData4 {
      get => new QListPtr<AnimationSpeedElement>(CurrentSpeedData4Ptr);
      set => CurrentSpeedData4Ptr = value.Ptr;
    }
    public QListPtr<AnimationSpeedElement> PreviousSpeedData0 {
      get => new QListPtr<AnimationSpeedElement>(PreviousSpeedData0Ptr);
      set => PreviousSpeedData0Ptr = value.Ptr;
    }
    public QListPtr<AnimationSpeedElement> PreviousSpeedData1 {
      get => new QListPtr<AnimationSpeedElement>(PreviousSpeedData1Ptr);
      set => PreviousSpeedData1Ptr = value.Ptr;
    }
    public QListPtr<AnimationSpeedElement> PreviousSpeedData2 {
      get => new QListPtr<AnimationSpeedElement>(PreviousSpeedData2Ptr);
      set => PreviousSpeedData2Ptr = value.Ptr;
    }
    public QListPtr<AnimationSpeedElement> PreviousSpeedData3 {
      get => new QListPtr<AnimationSpeedElement>(PreviousSpeedData3Ptr);
      set => PreviousSpeedData3Ptr = value.Ptr;
    }
    public QListPtr<AnimationSpeedElement> PreviousSpeedData4 {
      get => new QListPtr<AnimationSpeedElement>(PreviousSpeedData4Ptr);
      set => PreviousSpeedData4Ptr = value.Ptr;
    }
    public QDictionaryPtr<Int32, CustomSubAnimatorPlayableClipInfo> SubAnimatorClip {
      get => new QDictionaryPtr<Int32, CustomSubAnimatorPlayableClipInfo>(SubAnimatorClipPtr);
      set => SubAnimatorClipPtr = value.Ptr;
    }

    /// <summary>
    /// Frame of the highest weight clip at 60 frames per second.
    /// </summary>
    public FP HighestWeightClipFrame => HighestWeightClipTime * MathUtils.SecondsToFrame;

    /// <summary>
    /// Leaves the speed lists and sub-animator dictionary unallocated; later calls allocate them on
    /// demand.
    /// </summary>
    public void Initialize(Frame frame, EntityRef entity, AssetRefAnimationsPoolData animationsPool, AssetRefAnimationBakedJointsData bakedJointsData) {
      Active = true;
      Entity = entity;
      AnimationsPool = animationsPool;
      BakedJointsData = bakedJointsData;
      // -1 marks "no clip" so the joint and motion lookups return false until an Update finds a
      // playing clip.
      HighestWeightClipIndex = -1;
      for (Int32 i = 0; i < CHANNELS; i++) {
        *CurrentClips.GetPointer(i) = CustomAnimatorPlayableClipInfo.None;
        *PreviousClips.GetPointer(i) = CustomAnimatorPlayableClipInfo.None;
      }
    }

    /// <summary>
    /// Plays a clip of the pool on a channel from startFrame to endFrame (an end frame not after
    /// the start plays to the clip's end). The group runs on the state machine when a clip that
    /// does not loop finishes. Channels outside 0-4 and unknown clips change nothing.
    /// </summary>
    public void PlayClip(Frame frame, Int32 clipHash, Int32 channel, Int32 startFrame, Int32 endFrame, FP speed, FP weight, Boolean loop, Int32 groupHash, StateGroupExecutionMode executionMode) {
      // The unsigned cast also rejects negative channels: -1 becomes 4294967295. Because of
      // short-circuiting, assets are looked up only for a valid channel.
      if ((UInt32)channel >= CHANNELS || frame.TryFindAsset(AnimationsPool, out AnimationsPoolData pool) == false ||
          pool.TryGetClipFromHash(frame, clipHash, out AnimationClipData clipData) == false) {
        return;
      }
      *CurrentClips.GetPointer(channel) = CreateClip(clipData, startFrame, endFrame, speed, weight, loop, groupHash, executionMode);
      // Speed changes set for the channel's previous clip would otherwise apply to the new one, so
      // the list is allocated if needed and emptied. The previous slot keeps its own copy, so a
      // running fade is unaffected.
      ResolveSpeedData(frame, false, channel).Clear();
    }

    /// <summary>
    /// Plays a clip on the named sub-animator; it keeps playing, unblended, until stopped or
    /// replaced.
    /// </summary>
    public void PlaySubAnimationClip(Frame frame, Int32 subAnimatorHash, Int32 clipHash, Int32 startFrame, Int32 endFrame, FP speed, FP weight, Boolean loop) {
      // The result of this lookup is passed as the last argument of the clip lookup below.
      if (frame.TryFindAsset(AnimationsPool, out AnimationsPoolData pool) == false) {
        return;
      }
      Boolean fullSync = pool.TryGetSubAnimationsClipDatas(frame, subAnimatorHash, true, out _);
      if (pool.TryGetSubAnimClipFromHash(frame, subAnimatorHash, clipHash, out AnimationClipData clipData, fullSync) == false) {
        return;
      }
      // The dictionary is created on first use, and its pointer is stored on the component so
      // later calls and Update find it.
      if (frame.TryResolveDictionary(SubAnimatorClip, out QDictionary<Int32, CustomSubAnimatorPlayableClipInfo> clips) == false) {
        clips = frame.AllocateDictionary<Int32, CustomSubAnimatorPlayableClipInfo>();
        SubAnimatorClip = clips;
      }
      // Group hash 0 and mode None mean these clips carry no group to run.
      var info = new CustomSubAnimatorPlayableClipInfo { ClipInfo = CreateClip(clipData, startFrame, endFrame, speed, weight, loop, 0, StateGroupExecutionMode.None) };
      // Replaces an existing entry in place rather than adding a duplicate key.
      if (clips.TryGetValuePointer(subAnimatorHash, out CustomSubAnimatorPlayableClipInfo* current)) {
        *current = info;
      } else {
        clips.Add(subAnimatorHash, info);
      }
    }

    /// <summary>
    /// Converts frames to seconds by dividing by MathUtils.SecondsToFrame. If that is 60,
    /// startFrame 30 gives StartTime 0.5, and endFrame 0 (not after 30) makes EndTime the clip's
    /// full Duration. Time begins at StartTime and TriggeredEndEvent at false. RuntimeWeight starts
    /// at weight so readers see it before the first Update.
    /// </summary>
    static CustomAnimatorPlayableClipInfo CreateClip(AnimationClipData clipData, Int32 startFrame, Int32 endFrame, FP speed, FP weight, Boolean loop, Int32 groupHash, StateGroupExecutionMode executionMode) {
      FP startTime = (FP)startFrame / MathUtils.SecondsToFrame;
      return new CustomAnimatorPlayableClipInfo {
        ClipIndex = clipData.ClipIndex,
        StartTime = startTime,
        EndTime = endFrame > startFrame ? (FP)endFrame / MathUtils.SecondsToFrame : clipData.Duration,
        Time = startTime,
        Speed = speed,
        Weight = weight,
        RuntimeWeight = weight,
        IsLooping = loop,
        GroupHash = groupHash,
        GroupExecutionMode = executionMode,
      };
    }

    /// <summary>
    /// The channel stops counting for weight, the highest-weight search and group runs. Its speed
    /// list is kept.
    /// </summary>
    public void ClearClipChannel(Int32 channel) {
      *CurrentClips.GetPointer(channel) = CustomAnimatorPlayableClipInfo.None;
    }

    /// <summary>
    /// Only the base weight changes. RuntimeWeight picks it up, scaled by the blend, on the next
    /// Update. Out-of-range channels are ignored.
    /// </summary>
    public void SetClipWeight(Int32 channel, FP weight) {
      if ((UInt32)channel < CHANNELS) {
        CurrentClips.GetPointer(channel)->Weight = weight;
      }
    }

    /// <summary>
    /// This base speed is multiplied by the current speed-change multiplier in the clip's Update.
    /// </summary>
    public void SetClipSpeed(Int32 channel, FP speed) {
      if ((UInt32)channel < CHANNELS) {
        CurrentClips.GetPointer(channel)->Speed = speed;
      }
    }

    /// <summary>
    /// Replaces the speed changes of a channel; each element sets the speed from its frame on,
    /// counted from the clip's start frame.
    /// </summary>
    public void SetAnimationSpeedData(Frame frame, AnimationSpeedElement[] speedData, Int32 layer) {
      // The layer is the channel index. A null array just empties the list. Elements keep their
      // given order, which matters because SpeedMultiplier takes the last reached element in list
      // order, not the one with the highest frame.
      if ((UInt32)layer >= CHANNELS) {
        return;
      }
      var list = ResolveSpeedData(frame, false, layer);
      list.Clear();
      if (speedData != null) {
        for (Int32 i = 0; i < speedData.Length; i++) {
          list.Add(speedData[i]);
        }
      }
    }

    /// <summary>
    /// Appends to the end. With [(frame 10, speed 2)] and then (frame 5, speed 0.5) added, a clip
    /// at frame 12 has reached both, and the later entry, 0.5, wins.
    /// </summary>
    public void AddAnimationSpeedData(Frame frame, AnimationSpeedElement speedElement, Int32 layer) {
      if ((UInt32)layer < CHANNELS) {
        ResolveSpeedData(frame, false, layer).Add(speedElement);
      }
    }

    /// <summary>
    /// The clips now playing fade out over transitionFrames while the ones played next fade in.
    /// </summary>
    public void StartTransitionBlend(Frame frame, FP transitionFrames) {
      // A new call restarts the fade from zero even if one is already running.
      TransitionTime = FP._0;
      TransitionDuration = FPMath.Max(transitionFrames, FP._0) / MathUtils.SecondsToFrame;
      for (Int32 i = 0; i < CHANNELS; i++) {
        var previous = PreviousClips.GetPointer(i);
        // With no duration there is nothing to fade, so the previous slots are emptied and the
        // current clips play at full blend.
        if (TransitionDuration == FP._0) {
          *previous = CustomAnimatorPlayableClipInfo.None;
          continue;
        }
        *previous = *CurrentClips.GetPointer(i);
        // The fade starts from the weight actually shown last update. That weight includes the 1D
        // blend share and any earlier fade factor.
        previous->Weight = previous->RuntimeWeight;
        // Elements are copied rather than sharing the pointer. PlayClip can then clear the current
        // list without changing the speed of the clip fading out.
        var previousSpeedData = ResolveSpeedData(frame, true, i);
        var currentSpeedData = ResolveSpeedData(frame, false, i);
        previousSpeedData.Clear();
        for (Int32 j = 0; j < currentSpeedData.Count; j++) {
          previousSpeedData.Add(currentSpeedData[j]);
        }
      }
    }

    /// <summary>
    /// State changes call this so a clip of the old state does not run its group in the new one.
    /// </summary>
    public void ClearAnimationFinishEvents(Frame frame) {
      // A zero group hash is skipped when groups run, so a clip finishing later raises nothing.
      // Both current and previous slots are cleared.
      for (Int32 i = 0; i < CHANNELS; i++) {
        CurrentClips.GetPointer(i)->GroupHash = 0;
        CurrentClips.GetPointer(i)->GroupExecutionMode = StateGroupExecutionMode.None;
        PreviousClips.GetPointer(i)->GroupHash = 0;
        PreviousClips.GetPointer(i)->GroupExecutionMode = StateGroupExecutionMode.None;
      }
    }

    /// <summary>
    /// Applies clips just played within the same frame without advancing time.
    /// </summary>
    public void ForceUpdate(Frame frame) {
      // With zero delta, clip times stay put but weights, the cached highest-weight clip and sub
      // clips are recomputed. If no transition is running, the previous slots are emptied.
      Update(frame, FP._0);
    }

    public void Update(Frame frame, FP deltaTime) {
      // The blend goes from 0 to 1 over the transition. For example, a duration of 0.5 with
      // TransitionTime 0.2 gives 0.4: previous clips get weight × 0.6 and current clips
      // ChannelWeight × 0.4.
      FP blend = FP._1;
      if (TransitionDuration > FP._0) {
        TransitionTime = FPMath.Min(TransitionTime + deltaTime, TransitionDuration);
        blend = TransitionTime / TransitionDuration;
      }
      for (Int32 i = 0; i < CHANNELS; i++) {
        var previous = PreviousClips.GetPointer(i);
        // Once the blend reaches 1, every previous slot is emptied, including those that were
        // already empty.
        if (blend >= FP._1) {
          *previous = CustomAnimatorPlayableClipInfo.None;
        } else if (previous->ClipIndex >= 0) {
          // The finished flag of a fading clip is discarded, so previous clips never run groups.
          previous->Update(deltaTime, previous->Weight * (FP._1 - blend), SpeedMultiplier(frame, true, i), out _);
        }
      }
      // Resetting both fields ends the transition, so later updates take the blend of 1 without
      // dividing.
      if (blend >= FP._1) {
        TransitionDuration = FP._0;
        TransitionTime = FP._0;
      }

      // Groups run after every clip is updated, since they may play new clips on this animator.
      Int32* groupHashes = stackalloc Int32[CHANNELS];
      // The hashes and modes are snapshots taken before any group runs. A group that plays a new
      // clip on a channel cannot change which groups run in this update.
      StateGroupExecutionMode* groupModes = stackalloc StateGroupExecutionMode[CHANNELS];
      for (Int32 i = 0; i < CHANNELS; i++) {
        var clip = CurrentClips.GetPointer(i);
        clip->Update(deltaTime, ChannelWeight(i) * blend, SpeedMultiplier(frame, false, i), out Boolean finished);
        // A hash is recorded only on the update where the clip finishes. Looping clips never
        // finish.
        groupHashes[i] = finished ? clip->GroupHash : 0;
        groupModes[i] = clip->GroupExecutionMode;
      }

      // Computed after the clips advance, so the cached time is this update's time.
      Int32 highest = GetHighestWeightChannel();
      HighestWeightClipIndex = highest < 0 ? -1 : CurrentClips.GetPointer(highest)->ClipIndex;
      HighestWeightClipTime = highest < 0 ? FP._0 : CurrentClips.GetPointer(highest)->Time;

      // Enumeration yields copies, so each advanced value is written back through a pointer
      // fetched by key. Empty sub clips are skipped.
      if (frame.TryResolveDictionary(SubAnimatorClip, out QDictionary<Int32, CustomSubAnimatorPlayableClipInfo> subClips)) {
        foreach (var entry in subClips) {
          if (entry.Value.ClipInfo.ClipIndex >= 0 && subClips.TryGetValuePointer(entry.Key, out CustomSubAnimatorPlayableClipInfo* subClip)) {
            subClip->Update(frame, deltaTime);
          }
        }
      }

      // Groups run in channel order, 0 to 4. If the entity has no state machine, the recorded
      // groups are dropped.
      for (Int32 i = 0; i < CHANNELS; i++) {
        if (groupHashes[i] != 0 && EntityUtils.TryGetStateMachine(frame, Entity, out StateMachine* stateMachine)) {
          stateMachine->ExecuteGroup(frame, groupHashes[i], groupModes[i]);
        }
      }
    }

    /// <summary>
    /// The clip now playing with the highest weight, and its channel; None and -1 when no
    /// channel plays a clip.
    /// </summary>
    public CustomAnimatorPlayableClipInfo GetHighestWeightClip(out Int32 layer) {
      // Returns a copy; changing it does not affect the channel.
      layer = GetHighestWeightChannel();
      return layer < 0 ? CustomAnimatorPlayableClipInfo.None : *CurrentClips.GetPointer(layer);
    }

    /// <summary>
    /// Uses the values cached by the last Update, so a clip played since then is not seen until
    /// Update or ForceUpdate runs. The frame comes from the absolute clip time, StartTime included.
    /// </summary>
    public Boolean TryGetCurrentJointsKeyFrame(Frame frame, out JointKeyFrame keyFrame) {
      keyFrame = default;
      return HighestWeightClipIndex >= 0 && frame.TryFindAsset(BakedJointsData, out AnimationBakedJointsData jointsData) &&
             jointsData.TryGetAnimationKeyFrameData(HighestWeightClipIndex, HighestWeightClipFrame.RoundFrame(), out keyFrame);
    }

    /// <summary>
    /// Root motion of the highest weight clip from its previous baked frame to the current one.
    /// </summary>
    public Boolean TryGetKinematicMotion(Frame frame, out FPVector2 kinematicMotion) {
      // The vector starts as zero and stays zero when no clip is cached or the joints asset is
      // missing.
      kinematicMotion = FPVector2.Zero;
      return HighestWeightClipIndex >= 0 && frame.TryFindAsset(BakedJointsData, out AnimationBakedJointsData jointsData) &&
             jointsData.TryGetAnimationKinematicMotion(HighestWeightClipIndex, HighestWeightClipFrame.RoundFrame(), out kinematicMotion);
    }

    /// <summary>
    /// Ranks channels by ChannelWeight, so the transition blend is not taken into account. The
    /// first playing channel is taken even at weight 0. Because the comparison is strict, a tie
    /// keeps the lower channel: weights 0.3 on channels 1 and 2 pick channel 1.
    /// </summary>
    Int32 GetHighestWeightChannel() {
      Int32 highest = -1;
      FP highestWeight = FP._0;
      for (Int32 i = 0; i < CHANNELS; i++) {
        if (CurrentClips.GetPointer(i)->ClipIndex < 0) {
          continue;
        }
        FP weight = ChannelWeight(i);
        if (highest < 0 || weight > highestWeight) {
          highest = i;
          highestWeight = weight;
        }
      }
      return highest;
    }

    /// <summary>
    /// The clip's weight, times its share of the 1D blend when that is active: the channels with
    /// a clip sit evenly from -1 to 1 in channel order and CurrentBlendX blends the two nearest.
    /// </summary>
    FP ChannelWeight(Int32 channel) {
      var clip = CurrentClips.GetPointer(channel);
      if (clip->ClipIndex < 0 || Blend1DActive == false) {
        return clip->Weight;
      }
      // position counts the playing channels before this one, and count counts all playing
      // channels, so empty channels take no place on the blend line.
      Int32 count = 0;
      Int32 position = 0;
      for (Int32 i = 0; i < CHANNELS; i++) {
        if (CurrentClips.GetPointer(i)->ClipIndex >= 0) {
          if (i < channel) {
            position++;
          }
          count++;
        }
      }
      // A single clip keeps its full weight. This also avoids dividing by count - 1 = 0 when
      // computing the spacing.
      if (count == 1) {
        return clip->Weight;
      }
      // Worked example with clips on channels 0, 2 and 4: spacing is 1 and their points are -1, 0
      // and 1. At CurrentBlendX 0.25, channel 2 gets share 0.75, channel 4 gets 0.25 and channel 0
      // gets 1 - 1.25, clamped to 0. At X 1.5, channel 4 gets 0.5 and the others 0.
      FP spacing = FP._2 / (count - 1);
      FP share = FP._1 - FPMath.Abs(CurrentBlendX - (-FP._1 + spacing * position)) / spacing;
      return clip->Weight * FPMath.Max(share, FP._0);
    }

    /// <summary>
    /// Speed of the last speed change whose frame the clip has reached, 1 before any.
    /// </summary>
    FP SpeedMultiplier(Frame frame, Boolean previous, Int32 channel) {
      // Returns 1 when the list is unallocated. TryResolveList is used so Update never allocates.
      FP multiplier = FP._1;
      var clip = previous ? PreviousClips.GetPointer(channel) : CurrentClips.GetPointer(channel);
      if (frame.TryResolveList(new QListPtr<AnimationSpeedElement>(*SpeedDataPtr(previous, channel)), out QList<AnimationSpeedElement> speedData)) {
        // Frames are counted from the clip's start frame. After a loop wraps, Time drops back, so
        // speed changes apply again from the beginning.
        Int32 clipFrame = ((clip->Time - clip->StartTime) * MathUtils.SecondsToFrame).RoundFrame();
        for (Int32 i = 0; i < speedData.Count; i++) {
          if (speedData[i].Frame <= clipFrame) {
            multiplier = speedData[i].Speed;
          }
        }
      }
      return multiplier;
    }

    /// <summary>
    /// Index 0 is CurrentSpeedData0Ptr. Previous lists add CHANNELS, so previous channel 2 is first
    /// + 7, offset 720 + 28 = 748, which is PreviousSpeedData2Ptr.
    /// </summary>
    Ptr* SpeedDataPtr(Boolean previous, Int32 channel) {
      fixed (Ptr* first = &CurrentSpeedData0Ptr) {
        return first + (previous ? CHANNELS : 0) + channel;
      }
    }

    /// <summary>
    /// Allocates the list if needed, so the result can always be read and changed. This is used
    /// only by the methods that write speed data.
    /// </summary>
    QList<AnimationSpeedElement> ResolveSpeedData(Frame frame, Boolean previous, Int32 channel) {
      InitModifiers(frame, SpeedDataPtr(previous, channel));
      return frame.ResolveList(new QListPtr<AnimationSpeedElement>(*SpeedDataPtr(previous, channel)));
    }

    /// <summary>
    /// Allocates the current list of a channel ahead of use. An existing list is left with its
    /// contents.
    /// </summary>
    public void InitCurrentModifiers(Frame frame, Int32 channel) {
      InitModifiers(frame, SpeedDataPtr(false, channel));
    }

    public void InitPreviousModifiers(Frame frame, Int32 channel) {
      InitModifiers(frame, SpeedDataPtr(true, channel));
    }

    /// <summary>
    /// A pointer that does not resolve, such as the default, is replaced by a fresh list.
    /// </summary>
    static void InitModifiers(Frame frame, Ptr* speedData) {
      if (frame.TryResolveList(new QListPtr<AnimationSpeedElement>(*speedData), out _) == false) {
        frame.AllocateList(out QListPtr<AnimationSpeedElement> list);
        *speedData = list.Ptr;
      }
    }

    /// <summary>
    /// Indices 5 to 9 run past the current pointers into the previous ones, so one loop covers all
    /// ten lists. Resetting each pointer to default lets later calls allocate again and makes a
    /// repeat call skip lists already freed.
    /// </summary>
    public void DestroyModifiers(Frame frame) {
      for (Int32 i = 0; i < CHANNELS * 2; i++) {
        Ptr* speedData = SpeedDataPtr(false, i);
        if (*speedData != default) {
          frame.FreeList(new QListPtr<AnimationSpeedElement>(*speedData));
          *speedData = default;
        }
      }
    }

    /// <summary>
    /// Speed lists and the sub-animator dictionary contribute their pointer values, not their
    /// contents. The clip arrays are hashed element by element.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 449;
        hash = hash * 31 + Active.GetHashCode();
        hash = hash * 31 + AnimationsPool.GetHashCode();
        hash = hash * 31 + BakedJointsData.GetHashCode();
        hash = hash * 31 + Blend1DActive.GetHashCode();
        hash = hash * 31 + Blend2DActive.GetHashCode();
        hash = hash * 31 + CurrentBlendX.GetHashCode();
        hash = hash * 31 + CurrentBlendY.GetHashCode();
        hash = hash * 31 + HashCodeUtils.GetArrayHashCode(CurrentClips);
        hash = hash * 31 + CurrentSpeedData0Ptr.GetHashCode();
        hash = hash * 31 + CurrentSpeedData1Ptr.GetHashCode();
        hash = hash * 31 + CurrentSpeedData2Ptr.GetHashCode();
        hash = hash * 31 + CurrentSpeedData3Ptr.GetHashCode();
        hash = hash * 31 + CurrentSpeedData4Ptr.GetHashCode();
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + HighestWeightClipIndex.GetHashCode();
        hash = hash * 31 + HighestWeightClipTime.GetHashCode();
        hash = hash * 31 + HashCodeUtils.GetArrayHashCode(PreviousClips);
        hash = hash * 31 + PreviousSpeedData0Ptr.GetHashCode();
        hash = hash * 31 + PreviousSpeedData1Ptr.GetHashCode();
        hash = hash * 31 + PreviousSpeedData2Ptr.GetHashCode();
        hash = hash * 31 + PreviousSpeedData3Ptr.GetHashCode();
        hash = hash * 31 + PreviousSpeedData4Ptr.GetHashCode();
        hash = hash * 31 + Speed.GetHashCode();
        hash = hash * 31 + SubAnimatorClipPtr.GetHashCode();
        hash = hash * 31 + TransitionDuration.GetHashCode();
        hash = hash * 31 + TransitionTime.GetHashCode();
        return hash;
      }
    }
  }

  namespace Prototypes {
    public sealed unsafe partial class CustomAnimator_Prototype {
      /// <summary>
      /// Clip slots left empty in the prototype become None; empty speed lists and an empty
      /// sub-animator map stay unallocated until the component's OnAdded allocates them.
      /// </summary>
      public void Materialize(Frame frame, ref CustomAnimator result, in PrototypeMaterializationContext context) {
        result.Active = this.Active;
        result.AnimationsPool = this.AnimationsPool;
        result.BakedJointsData = this.BakedJointsData;
        result.Blend1DActive = this.Blend1DActive;
        result.Blend2DActive = this.Blend2DActive;
        result.CurrentBlendX = this.CurrentBlendX;
        result.CurrentBlendY = this.CurrentBlendY;
        // Each of the five channel slots is filled, in both the current and previous sets.
        for (Int32 i = 0; i < CustomAnimator.CHANNELS; i++) {
          MaterializeClip(frame, this.CurrentClips, i, result.CurrentClips.GetPointer(i), in context);
          MaterializeClip(frame, this.PreviousClips, i, result.PreviousClips.GetPointer(i), in context);
        }
        // An empty prototype list becomes a default pointer rather than an empty allocation.
        result.CurrentSpeedData0 = MaterializeSpeedData(frame, this.CurrentSpeedData0, in context);
        result.CurrentSpeedData1 = MaterializeSpeedData(frame, this.CurrentSpeedData1, in context);
        result.CurrentSpeedData2 = MaterializeSpeedData(frame, this.CurrentSpeedData2, in context);
        result.CurrentSpeedData3 = MaterializeSpeedData(frame, this.CurrentSpeedData3, in context);
        result.CurrentSpeedData4 = MaterializeSpeedData(frame, this.CurrentSpeedData4, in context);
        result.PreviousSpeedData0 = MaterializeSpeedData(frame, this.PreviousSpeedData0, in context);
        result.PreviousSpeedData1 = MaterializeSpeedData(frame, this.PreviousSpeedData1, in context);
        result.PreviousSpeedData2 = MaterializeSpeedData(frame, this.PreviousSpeedData2, in context);
        result.PreviousSpeedData3 = MaterializeSpeedData(frame, this.PreviousSpeedData3, in context);
        result.PreviousSpeedData4 = MaterializeSpeedData(frame, this.PreviousSpeedData4, in context);
        // The prototype's entity reference is resolved through the materialization context.
        PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
        result.HighestWeightClipIndex = this.HighestWeightClipIndex;
        result.HighestWeightClipTime = this.HighestWeightClipTime;
        result.Speed = this.Speed;
        result.TransitionDuration = this.TransitionDuration;
        result.TransitionTime = this.TransitionTime;
        // With no entries, no dictionary is allocated. PlaySubAnimationClip creates one on first
        // use.
        if (this.SubAnimatorClip.Length == 0) {
          result.SubAnimatorClip = default;
        } else {
          // Capacity is set to the entry count. Each value is materialized from its own prototype
          // before being added under its key.
          var dictionary = frame.AllocateDictionary(out QDictionaryPtr<Int32, CustomSubAnimatorPlayableClipInfo> subAnimatorClip, this.SubAnimatorClip.Length);
          for (Int32 i = 0; i < this.SubAnimatorClip.Length; ++i) {
            CustomSubAnimatorPlayableClipInfo value = default;
            this.SubAnimatorClip[i].Value.Materialize(frame, ref value, in context);
            dictionary.Add(this.SubAnimatorClip[i].Key, value);
          }
          result.SubAnimatorClip = subAnimatorClip;
        }
      }

      /// <summary>
      /// A null array, a short array or a null entry all give None, so missing prototype slots read
      /// as empty channels.
      /// </summary>
      static void MaterializeClip(Frame frame, CustomAnimatorPlayableClipInfo_Prototype[] clips, Int32 index, CustomAnimatorPlayableClipInfo* result, in PrototypeMaterializationContext context) {
        if (clips != null && index < clips.Length && clips[index] != null) {
          clips[index].Materialize(frame, ref *result, in context);
        } else {
          *result = CustomAnimatorPlayableClipInfo.None;
        }
      }

      /// <summary>
      /// The list is allocated with capacity equal to the element count, and elements are added in
      /// prototype order. That order decides which speed change wins in SpeedMultiplier.
      /// </summary>
      static QListPtr<AnimationSpeedElement> MaterializeSpeedData(Frame frame, AnimationSpeedElement_Prototype[] speedData, in PrototypeMaterializationContext context) {
        if (speedData.Length == 0) {
          return default;
        }
        var list = frame.AllocateList(out QListPtr<AnimationSpeedElement> result, speedData.Length);
        for (Int32 i = 0; i < speedData.Length; ++i) {
          AnimationSpeedElement value = default;
          speedData[i].Materialize(frame, ref value, in context);
          list.Add(value);
        }
        return result;
      }
    }
  }
}

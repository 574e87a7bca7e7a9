/*
 * Advances and tests frame counters measured in update frames. Each step adds or subtracts
 * DeltaTime times UpdateFPS, scaled by an optional speed multiplier. Completion checks and
 * progress all round values up to whole frames before comparing.
 */
using Photon.Deterministic;
namespace Quantum {
  public static class FrameCountUtils {
    public static FP FrameTime(Frame frame) {
      return GameTimeManager.DeltaTime(frame) * frame.SessionConfig.UpdateFPS;
    }
    public static FP UpdateFrameCounter(this Frame frame, FP currentValue) {
      return UpdateFrameCounter(frame, currentValue, 1);
    }
    public static FP UpdateFrameCounter(Frame frame, FP currentValue, FP speedMultiplier) {
      return currentValue + (FrameTime(frame) * speedMultiplier);
    }
    public static FP UpdateFrameCountdown(Frame frame, FP currentValue) {
      return UpdateFrameCountdown(frame, currentValue, 1);
    }
    public static FP UpdateFrameCountdown(Frame frame, FP currentValue, FP speedMultiplier) {
      return currentValue - FrameTime(frame) * speedMultiplier;
    }
    public static bool IsFrameCounterComplete(this FP currentFrame, FP target) {
      // A count-up completes one frame before its target: with target 10, it is done once the
      // counter rounds up to 9 or more.
      return RoundFrame(currentFrame) >= RoundFrame(target - 1);
    }
    public static bool IsFrameCountDownComplete(this FP currentFrame) {
      return RoundFrame(currentFrame) <= RoundFrame(0);
    }
    // get the progress 0 to 1 with start 0%, end 100%
    public static FP Progress(FP start, FP end, FP current, bool loop = false) {
      start = (FP)RoundFrame(start);
      end = (FP)RoundFrame(end);
      current = (FP)RoundFrame(current);
      // Example: start 0, end 10, current 4.2 rounds up to 5, giving 0.5. Looping wraps values
      // past 1, otherwise the result is clamped to 0..1. The divisor is at least 1, so start equal
      // to end cannot divide by zero.
      FP value = FPMath.Round(current - start) / FPMath.Max((end - start), 1);
      if (loop) {
        value = FPMath.ModuloClamped(value, 1);
      } else {
        value = FPMath.Clamp(value, 0, 1);
      }
      return value;
    }
    public static int RoundFrame(this FP frame) {
      return FPMath.CeilToInt(frame);
    }
  }
}

/*
 * Defines fixed-layout value types for simulation state, with each field pinned to an explicit
 * byte offset. Several of them serialize by copying their whole memory block into the frame
 * serializer's stream, so the offsets are also the stream format. Hash codes start from a prime
 * seed unique to each struct and fold in every field by multiplying by 31. ButtonTimersContainer
 * keeps two timer arrays as raw byte buffers behind FixedArray views, and
 * CustomSubAnimatorPlayableClipInfo advances or clears the single clip it wraps.
 */
namespace Quantum {
	using System;
	using Photon.Deterministic;
	using Quantum.Inspector;
	using Byte = System.Byte;
	using SByte = System.SByte;
	using Int16 = System.Int16;
	using UInt16 = System.UInt16;
	using Int32 = System.Int32;
	using UInt32 = System.UInt32;
	using Int64 = System.Int64;
	using UInt64 = System.UInt64;
	using Boolean = System.Boolean;
	using String = System.String;
	using Object = System.Object;
	using FlagsAttribute = System.FlagsAttribute;
	using SerializableAttribute = System.SerializableAttribute;
	using MethodImplAttribute = System.Runtime.CompilerServices.MethodImplAttribute;
	using MethodImplOptions = System.Runtime.CompilerServices.MethodImplOptions;
	using FieldOffsetAttribute = System.Runtime.InteropServices.FieldOffsetAttribute;
	using StructLayoutAttribute = System.Runtime.InteropServices.StructLayoutAttribute;
	using LayoutKind = System.Runtime.InteropServices.LayoutKind;
	
	/// <summary>
	/// Flag sits at offset 0 and Overriden at 4, so both 8-byte FP values start on 8-byte
	/// boundaries at 8 and 16.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct ActionData {
		[FieldOffset(4)]
		public QBoolean Overriden;
		[FieldOffset(0)]
		public InputFlag Flag;
		[FieldOffset(8)]
		public FP FrameDelay;
		[FieldOffset(16)]
		public FP Frames;
		public static unsafe void Serialize(void* ptr, FrameSerializer serializer) {
			// The struct is written as one raw block of sizeof(ActionData) bytes, padding
			// included, so moving any offset changes the serialized bytes.
			serializer.Stream.SerializeBuffer((Byte*)ptr, sizeof(ActionData));
		}
		public override Int32 GetHashCode() {
			unchecked { 
				var hash = 241;
				// Fields are hashed in a different order than they are laid out. Because each step
				// multiplies the running value by 31, reordering these lines changes every hash.
				hash = hash * 31 + (Int32) Flag;
				hash = hash * 31 + FrameDelay.GetHashCode();
				hash = hash * 31 + Frames.GetHashCode();
				hash = hash * 31 + Overriden.GetHashCode();
				return hash;
			}
		}
	}
	[Serializable]
	[StructLayout(LayoutKind.Explicit)]
	public unsafe struct AnimationSpeedElement {
		/// <summary>
		/// SIZE is 16 because the Int32 at 0 is followed by 4 bytes of padding before the 8-byte FP
		/// at 8. ALIGNMENT is 8 because of that FP.
		/// </summary>
		public const Int32 SIZE = 16;
		public const Int32 ALIGNMENT = 8;
		[FieldOffset(0)]
		public Int32 Frame;
		[FieldOffset(8)]
		public FP Speed;
		public static void Serialize(void* ptr, FrameSerializer serializer) {
			serializer.Stream.SerializeBuffer((Byte*)ptr, sizeof(AnimationSpeedElement));
		}
		public override Int32 GetHashCode() {
			unchecked { 
				var hash = 251;
				hash = hash * 31 + Frame.GetHashCode();
				hash = hash * 31 + Speed.GetHashCode();
				return hash;
			}
		}
	}
	[StructLayout(LayoutKind.Explicit)]
	public unsafe struct ButtonTimersContainer {
		[FramePrinter.FixedArray(typeof(InputTimer), 6)]
		[FieldOffset(0)]
		private fixed Byte _InputButtonTimers_[48];
		[FramePrinter.FixedArray(typeof(InputTimer), 4)]
		[FieldOffset(48)]
		private fixed Byte _InputDirectionTimers_[32];
		public FixedArray<InputTimer> InputButtonTimers {
			get {
				// Wraps a pointer to the struct's own buffer with an element stride of 8 and a
				// length of 6.
				fixed (byte* p = _InputButtonTimers_) { return new FixedArray<InputTimer>(p, 8, 6); }
			}
		}
		public FixedArray<InputTimer> InputDirectionTimers {
			get {
				fixed (byte* p = _InputDirectionTimers_) { return new FixedArray<InputTimer>(p, 8, 4); }
			}
		}
		public override Int32 GetHashCode() {
			unchecked { 
				var hash = 257;
				hash = hash * 31 + HashCodeUtils.GetArrayHashCode(InputButtonTimers);
				hash = hash * 31 + HashCodeUtils.GetArrayHashCode(InputDirectionTimers);
				return hash;
			}
		}
		public static void Serialize(void* ptr, FrameSerializer serializer) {
			var p = (ButtonTimersContainer*) ptr;
			// Unlike the raw-copy structs, these timers are written one element at a time through
			// the delegate, with the button array first and the direction array second.
			FixedArray.Serialize(p->InputButtonTimers, serializer, StaticDelegates.SerializeInputTimer);
			FixedArray.Serialize(p->InputDirectionTimers, serializer, StaticDelegates.SerializeInputTimer);
		}
	}
	[StructLayout(LayoutKind.Explicit)]
	public struct ChildEntity {
		[FieldOffset(0)]
		public EntityRef Entity;
		[Quantum.Inspector.HideInInspectorAttribute]
		[FieldOffset(8)]
		public FPVector2 InitialPosition;
		public static unsafe void Serialize(void* ptr, FrameSerializer serializer) {
			serializer.Stream.SerializeBuffer((Byte*)ptr, sizeof(ChildEntity));
		}
		public override Int32 GetHashCode() {
			unchecked { 
				var hash = 263;
				hash = hash * 31 + Entity.GetHashCode();
				hash = hash * 31 + InitialPosition.GetHashCode();
				return hash;
			}
		}
	}
	[Serializable]
	[StructLayout(LayoutKind.Explicit)]
	public unsafe struct CustomSubAnimatorPlayableClipInfo {
		[FieldOffset(0)]
		public CustomAnimatorPlayableClipInfo ClipInfo;
		public static void Serialize(void* ptr, FrameSerializer serializer) {
			serializer.Stream.SerializeBuffer((Byte*)ptr, sizeof(CustomSubAnimatorPlayableClipInfo));
		}
		public override Int32 GetHashCode() {
			unchecked { 
				var hash = 271;
				hash = hash * 31 + ClipInfo.GetHashCode();
				return hash;
			}
		}
		public void Update(Frame frame, FP deltaTime) {
			FP weight = ClipInfo.Weight;
			// Max lifts any weight below 1 up to 1, so 0.5 becomes 1 while 2 stays 2.
			weight = FPMath.Max(weight, FP._1);
			Boolean respectIsLooping;
			// Time advances by deltaTime with the clamped weight and a third argument of 1.
			ClipInfo.Update(deltaTime, weight, FP._1, out respectIsLooping);
		}
		public void StopAnimation() {
			ClipInfo.IsLooping = false;
			ClipInfo.Time = ClipInfo.EndTime;
			// Whatever the two assignments above set, ClipInfo ends up equal to
			// CustomAnimatorPlayableClipInfo.None.
			ClipInfo = CustomAnimatorPlayableClipInfo.None;
		}
	}
	[Serializable]
	[StructLayout(LayoutKind.Explicit)]
	public unsafe struct DamageOverride {
		/// <summary>
		/// SIZE is 24 because three Int32 values at 0, 4 and 8 are followed by three QBoolean
		/// fields at 12, 16 and 20, each taking 4 bytes.
		/// </summary>
		public const Int32 SIZE = 24;
		public const Int32 ALIGNMENT = 4;
		[FieldOffset(12)]
		public QBoolean UseSetDamageFromEnemy;
		[FieldOffset(16)]
		public QBoolean UseSetDamageFromOwner;
		[FieldOffset(20)]
		public QBoolean UseSetDamageFromTeam;
		[FieldOffset(0)]
		public Int32 EnemySetDamage;
		[FieldOffset(4)]
		public Int32 OwnerSetDamage;
		[FieldOffset(8)]
		public Int32 TeamSetDamage;
		public override Int32 GetHashCode() {
			unchecked { 
				var hash = 277;
				hash = hash * 31 + EnemySetDamage.GetHashCode();
				hash = hash * 31 + OwnerSetDamage.GetHashCode();
				hash = hash * 31 + TeamSetDamage.GetHashCode();
				hash = hash * 31 + UseSetDamageFromEnemy.GetHashCode();
				hash = hash * 31 + UseSetDamageFromOwner.GetHashCode();
				hash = hash * 31 + UseSetDamageFromTeam.GetHashCode();
				return hash;
			}
		}
	}
	[Serializable]
	[StructLayout(LayoutKind.Explicit)]
	public unsafe struct EntityHitFilter {
		/// <summary>
		/// SIZE is 68: six 4-byte policies fill offsets 0 to 23, five QBoolean fields fill 24 to
		/// 43, and the 24-byte DamageOverride occupies 44 to 67.
		/// </summary>
		public const Int32 SIZE = 68;
		public const Int32 ALIGNMENT = 4;
		[FieldOffset(28)]
		public QBoolean DamageOwner;
		[FieldOffset(32)]
		public QBoolean DamagedByOwner;
		[FieldOffset(24)]
		public QBoolean AlwaysIfTeam;
		[FieldOffset(36)]
		public QBoolean IgnoreEnemy;
		[FieldOffset(40)]
		public QBoolean IsAlwaysEnemy;
		[FieldOffset(0)]
		public CombatInteractionPolicy CharacterInteractionPolicy;
		[FieldOffset(4)]
		public CombatInteractionPolicy HazardInteractionPolicy;
		[FieldOffset(8)]
		public CombatInteractionPolicy ItemInteractionPolicy;
		[FieldOffset(12)]
		public CombatInteractionPolicy ProjectileInteractionPolicy;
		[FieldOffset(16)]
		public CombatInteractionPolicy SameOwnerInteractionPolicy;
		[FieldOffset(20)]
		public CombatInteractionPolicy StageInteractionPolicy;
		/// <summary>
		/// The nested struct's explicit layout and 4-byte alignment let it sit at offset 44 without
		/// padding.
		/// </summary>
		[FieldOffset(44)]
		public DamageOverride DamageOverrideInfo;
		public override Int32 GetHashCode() {
			unchecked { 
				var hash = 281;
				hash = hash * 31 + AlwaysIfTeam.GetHashCode();
				// Enum policies are folded in through their Int32 value. The hash follows the
				// alphabetical order of the field names, not their offsets.
				hash = hash * 31 + (Int32) CharacterInteractionPolicy;
				hash = hash * 31 + DamageOverrideInfo.GetHashCode();
				hash = hash * 31 + DamageOwner.GetHashCode();
				hash = hash * 31 + DamagedByOwner.GetHashCode();
				hash = hash * 31 + (Int32) HazardInteractionPolicy;
				hash = hash * 31 + IgnoreEnemy.GetHashCode();
				hash = hash * 31 + IsAlwaysEnemy.GetHashCode();
				hash = hash * 31 + (Int32) ItemInteractionPolicy;
				hash = hash * 31 + (Int32) ProjectileInteractionPolicy;
				hash = hash * 31 + (Int32) SameOwnerInteractionPolicy;
				hash = hash * 31 + (Int32) StageInteractionPolicy;
				return hash;
			}
		}
	}
	/// <summary>
	/// Both multipliers are 8-byte FP values placed back to back at 0 and 8.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct EntityModifierInfo {
		[FieldOffset(0)]
		public FP ScaleMultiplier;
		[FieldOffset(8)]
		public FP SpeedMultiplier;
		public override Int32 GetHashCode() {
			unchecked { 
				var hash = 283;
				hash = hash * 31 + ScaleMultiplier.GetHashCode();
				hash = hash * 31 + SpeedMultiplier.GetHashCode();
				return hash;
			}
		}
	}
}

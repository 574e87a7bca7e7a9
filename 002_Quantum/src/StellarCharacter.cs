/*
 * Holds one character's identity, ownership and activation data as a fixed 160-byte component, and
 * switches it on and off. Enabling and disabling each raise a frame event carrying the character's
 * Entity and only then set Active, so Entity should already be assigned when either is called.
 */
namespace Quantum
{
    using System;
    using Photon.Deterministic;
    
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public unsafe struct StellarCharacter : Quantum.IComponent
    {
        /// <summary>
        /// SIZE agrees with the offsets: Nickname, the last field, starts at 96, which leaves 64
        /// bytes up to 160.
        /// </summary>
        public const Int32 SIZE = 160;
        public const Int32 ALIGNMENT = 8;
        [System.Runtime.InteropServices.FieldOffsetAttribute(16)]
        public Quantum.QBoolean Active;
        [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
        public Int32 CharacterID;
        [System.Runtime.InteropServices.FieldOffsetAttribute(24)]
        public Quantum.EntityRef Entity;
        [System.Runtime.InteropServices.FieldOffsetAttribute(96)]
        public Quantum.QStringUtf8_64 Nickname;
        [System.Runtime.InteropServices.FieldOffsetAttribute(4)]
        public Int32 PartnerCharacterIndex;
        [System.Runtime.InteropServices.FieldOffsetAttribute(32)]
        public Quantum.QString64 PlayerID;
        [System.Runtime.InteropServices.FieldOffsetAttribute(12)]
        public Quantum.PlayerRef PlayerRef;
        [System.Runtime.InteropServices.FieldOffsetAttribute(8)]
        public Int32 SpawnOrder;
        [System.Runtime.InteropServices.FieldOffsetAttribute(20)]
        public Quantum.QBoolean StartDisabled;
        /// <summary>
        /// Folds every field into a seed of 1097 by multiplying by 31 and adding the next field's
        /// hash. Unchecked lets overflow wrap instead of throwing, so the same field values always
        /// produce the same hash.
        /// </summary>
        public override Int32 GetHashCode()
        {
            unchecked
            {
                var hash = 1097;
                hash = hash * 31 + Active.GetHashCode();
                hash = hash * 31 + CharacterID.GetHashCode();
                hash = hash * 31 + Entity.GetHashCode();
                hash = hash * 31 + Nickname.GetHashCode();
                hash = hash * 31 + PartnerCharacterIndex.GetHashCode();
                hash = hash * 31 + PlayerID.GetHashCode();
                hash = hash * 31 + PlayerRef.GetHashCode();
                hash = hash * 31 + SpawnOrder.GetHashCode();
                hash = hash * 31 + StartDisabled.GetHashCode();
                return hash;
            }
        }
        public void InitializeCharacter(Frame frame)
        {
        }
        public void EnableCharacter(Frame frame, CharacterActivationType activationtype = CharacterActivationType.FullActivation)
        {
            // The event is raised before Active changes, and it is raised even when the character
            // is already active.
            frame.Events.OnCharacterActivation(Entity, activationtype);
            Active = true;
        }
        public void DisableCharacter(Frame frame)
        {
            frame.Events.OnCharacterDeactivation(Entity);
            Active = false;
        }
    }
}

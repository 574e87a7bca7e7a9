/*
 * Sends the section ID, dialogue flag and difficulty to an EscapeRoomGameMode's OnCourseInfoSetup.
 * Any other mode ignores the command.
 */
using Photon.Deterministic;

namespace Quantum
{
    public class CommandSetupEscapeRoomCourse : BaseCommand
    {
        public string SectionID;
        public bool HasDialogue;
        public int Difficulty;

        public override void Execute(Frame frame)
        {
            if (frame.SimulationConfig.TryGetGameMode(frame, out var mode))
            {
                if (mode is EscapeRoomGameMode escaperoom)
                {
                    escaperoom.OnCourseInfoSetup(frame, SectionID, HasDialogue, Difficulty);
                }
            }
        }

        public override void Serialize(BitStream stream)
        {
            // The wire order is HasDialogue, SectionID, Difficulty, which differs from the
            // declaration order. Reading and writing share this method, so only this sequence
            // matters.
            stream.Serialize(ref HasDialogue);
            stream.Serialize(ref SectionID);
            stream.Serialize(ref Difficulty);
        }
    }
}

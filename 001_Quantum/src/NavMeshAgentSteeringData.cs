/*
 * A plain struct holding a 2D waypoint, its waypoint flags and a desired direction.
 */
using Photon.Deterministic;

namespace Quantum {
    public struct NavMeshAgentSteeringData {
        public FPVector2 Waypoint;
        public Navigation.WaypointFlag Flags;
        public FPVector2 DesiredDirection;
    }
}

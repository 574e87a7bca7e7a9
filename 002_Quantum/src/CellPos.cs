/*
 * Mutable struct pairing two public integers, x and y, which is copied on assignment.
 */
namespace Quantum
{
    public struct CellPos
    {
        public int x;
        public int y;

        public CellPos(int nx, int ny)
        {
            this.x = nx;
            this.y = ny;
        }
    }
}

/*
 * Builds and runs a 5 by 10 grid of tiles on maps whose MapConfig names a box collider for it.
 * OnInit carves a random path of real cells from row 0 to row 9, adds 8 random extra real cells,
 * then spawns one platform per cell across the top of the box and marks unchosen cells as fake. A
 * tile opens after a player touches it long enough or while jumping. A fake tile then drops and
 * stuns and knocks the player, while a real tile raises the global HighestCell. Update makes
 * dropped tiles kinematic once they fall below -5.
 */
namespace Quantum
{
    using System.Collections.Generic;
    using Photon.Deterministic;

    public class FallingPlatformSystem : SystemMainThreadFilter<FallingPlatformFilter>, ISignalOnCollision3D, IRoundReset
    {
        /// <summary>
        /// The getters fill filter structs with component pointers in one lookup; OnInit rebuilds
        /// them before the collision handler uses them.
        /// </summary>
        private ComponentGetter<FallingPlatformFilter> fallingPlatformsGetter;
        private ComponentGetter<FallGirlFilter> fallGirlGetter;

        public unsafe void OnReset(Frame f)
        {
            f.Global->HasGrid = false;
            OnInit(f);
        }

        /// <summary>
        /// Returns the unvisited (value 0) neighbours of a cell: left, right and the three cells in
        /// the row above. The walk therefore never moves down. Coordinates are clamped, so at an
        /// edge a neighbour can collapse onto the current cell; at (0, 3), left becomes (0, 3),
        /// which is already 1 and is skipped.
        /// </summary>
        public static List<CellPos> GetPossibleMoves(ref int[,] cells, CellPos current)
        {
            List<CellPos> moves = new List<CellPos>();
            int maxX = 5 - 1;
            int maxY = 10 - 1;

            int cx = current.x;
            int cy = current.y;

            var l = new CellPos(FPMath.Clamp(cx - 1, 0, maxX), cy);
            var r = new CellPos(FPMath.Clamp(cx + 1, 0, maxX), cy);
            var tl = new CellPos(FPMath.Clamp(cx - 1, 0, maxX), FPMath.Clamp(cy + 1, 0, maxY));
            var tc = new CellPos(cx, FPMath.Clamp(cy + 1, 0, maxY));
            var tr = new CellPos(FPMath.Clamp(cx + 1, 0, maxX), FPMath.Clamp(cy + 1, 0, maxY));

            if (cells[l.x, l.y] == 0)
            {
                moves.Add(l);
            }

            if (cells[r.x, r.y] == 0)
            {
                moves.Add(r);
            }

            if (cells[tl.x, tl.y] == 0)
            {
                moves.Add(tl);
            }

            if (cells[tc.x, tc.y] == 0)
            {
                moves.Add(tc);
            }

            if (cells[tr.x, tr.y] == 0)
            {
                moves.Add(tr);
            }

            // When no candidate is free, the walk falls back to the cell straight above, even if
            // it is already marked, so it still advances toward row 9.
            if (moves.Count == 0)
            {
                moves.Add(tc);
            }

            return moves;
        }

        public override unsafe void OnInit(Frame f)
        {
            f.Global->HasGrid = false;
            this.fallingPlatformsGetter = f.Unsafe.ComponentGetter<FallingPlatformFilter>();
            this.fallGirlGetter = f.Unsafe.ComponentGetter<FallGirlFilter>();

            // FallGrid indexes the map's static 3D colliders; a negative value means the map has
            // no grid, and HasGrid stays false.
            var config = f.FindAsset<MapConfig>(f.Map.UserAsset.Id);
            int boxIndex = config.FallGrid;

            if (boxIndex >= 0)
            {
                f.Global->HasGrid = true;
                var staticCollider = f.Map.StaticColliders3D[boxIndex];
                // Position minus extents gives the box's minimum corner. Adding twice the Y extent
                // lifts it to the top face, so the offset is the top face's low X/Z corner.
                var offset = staticCollider.Position - staticCollider.BoxExtents + new FPVector3(0, staticCollider.BoxExtents.Y * 2, 0);

                var cells = new int[5, 10];

                // An RNG roll times 5, truncated and clamped, gives a start column from 0 to 4.
                var startXRoll = f.RNG->Next() * 5;
                var startX = FPMath.Clamp((int)startXRoll, 0, 4);
                var current = new CellPos(startX, 0);
                cells[current.x, current.y] = 1;
                var n = 0;

                // Random walk until a cell in the last row is reached; the 200-step cap bounds the
                // loop even when sideways moves repeat.
                while (current.y != 9 && n <= 200)
                {
                    var moves = GetPossibleMoves(ref cells, current);

                    var moveRoll = f.RNG->Next() * moves.Count;
                    var moveIndex = FPMath.Clamp((int)moveRoll, 0, moves.Count - 1);
                    current = moves[moveIndex];
                    cells[current.x, current.y] = 1;
                    n++;
                }

                // Eight decoy cells land anywhere, possibly on the path itself, adding up to eight
                // real tiles off the path.
                for (int decoy = 0; decoy < 8; decoy++)
                {
                    var decoyXRoll = f.RNG->Next() * 5;
                    var decoyX = FPMath.Clamp((int)decoyXRoll, 0, 4);
                    var decoyYRoll = f.RNG->Next() * 10;
                    var decoyY = FPMath.Clamp((int)decoyYRoll, 0, 9);
                    cells[decoyX, decoyY] = 1;
                }

                var prototype = f.FindAsset<EntityPrototype>(new AssetGuid(920634584220734783));
                // The list starts with capacity 8; all 50 grid platforms are added to it below.
                f.Global->FallingPlatforms = f.AllocateList<EntityRef>(8);
                var fallingPlatforms = f.ResolveList(f.Global->FallingPlatforms);

                for (int j = 0; j < 10; j++)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        var fallingPlatform = f.Create(prototype);
                        var p = new FallingPlatformFilter();
                        // TryGet fills p with pointers to the new platform's components; a
                        // platform lacking any of them is neither placed nor listed.
                        if (this.fallingPlatformsGetter.TryGet(f, fallingPlatform, &p))
                        {
                            // Tile spacing is 2.05 times the half-size: with extents of 1, tile
                            // centres sit 2.05 apart, leaving a 0.05 gap.
                            var tileSize = (*p.c).Shape.Box.Extents * (2 + FP._0_05);
                            // Tile (i, j) is centred half a tile in from the grid corner on X and
                            // Z and lowered by its own half-height, so its top is flush with the
                            // box top.
                            p.t->Position = offset + new FPVector3(i * tileSize.X + (*p.c).Shape.Box.Extents.X, -(*p.c).Shape.Box.Extents.Y, j * tileSize.Z + (*p.c).Shape.Box.Extents.Z);
                            p.fp->IsFalling = false;

                            // Cells set to 1 by the path or the decoys become solid tiles; all
                            // others are fake.
                            if (cells[i, j] > 0)
                            {
                                p.fp->IsFake = false;
                            }
                            else
                            {
                                p.fp->IsFake = true;
                            }

                            p.fp->x = i;
                            p.fp->y = j;

                            fallingPlatforms.Add(fallingPlatform);
                        }
                    }
                }
            }
        }

        public override unsafe void Update(Frame f, ref FallingPlatformFilter filter)
        {
            // A dropped tile below -5 is made kinematic, which stops its physics fall.
            if (filter.t->Position.Y < -5)
            {
                if (!filter.b->IsKinematic)
                {
                    filter.b->IsKinematic = true;
                }
            }
        }

        public unsafe void OnCollision3D(Frame frame, CollisionInfo3D info)
        {
            // Collisions are ignored on maps without a grid.
            if (frame.Global->HasGrid)
            {
                var fp = new FallingPlatformFilter();
                if (this.fallingPlatformsGetter.TryGet(frame, info.Entity, &fp))
                {
                    var fg = new FallGirlFilter();
                    if (this.fallGirlGetter.TryGet(frame, info.Other, &fg))
                    {
                        if (!fp.fp->IsFalling)
                        {
                            // Contact time builds up with each collision callback. A tile opens
                            // after more than 0.3 seconds of contact, or at once while the player
                            // is jumping.
                            fp.fp->timer += frame.DeltaTime;
                            if (fp.fp->timer > (FP._0_05 * 6) || fg.fg->Jumping)
                            {
                                fp.fp->IsFalling = true;
                                // IsFalling is set for real tiles too, so each tile opens only
                                // once; the event reports whether it was fake.
                                frame.Events.TileOpened(info.Entity, fp.fp->IsFake);
                                if (fp.fp->IsFake)
                                {
                                    fp.b->IsKinematic = false;
                                    fp.b->RotationFreeze = RotationFreezeFlags.None;

                                    MovementSystem.SetStun(frame, info.Other, fg.fg, fg.b, true);

                                    // The direction runs from the player toward the tile with its
                                    // vertical part halved. The impulse is 0.2 of the player's
                                    // JumpImpulse along it, applied at a random offset that adds
                                    // spin.
                                    var direction = fp.t->Position - fg.t->Position;
                                    direction.Y *= FP._0_50;

                                    var randomAngle = frame.RNG->Next() * FP.PiTimes2;

                                    fg.b->AddLinearImpulse(direction.Normalized * (fg.fg->JumpImpulse) * FP._0_20, new FPVector3(FPMath.Sin(randomAngle) * FP._0_05, FP._0_33, FPMath.Cos(randomAngle) * FP._0_05));
                                }
                                else
                                {
                                    // HighestCell keeps the largest row index opened on a real
                                    // tile.
                                    if (fp.fp->y > frame.Global->HighestCell)
                                    {
                                        frame.Global->HighestCell = fp.fp->y;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}

/*
 * Holds the race logic that shares CheckpointList order and TotalLapDistance. OnInit links respawn
 * points to checkpoints and stores each checkpoint's distance to the finish. Trigger handlers call
 * UpdateCheckpoint to record whether a character entered a checkpoint forward or backward, then
 * EvaluateCheckpointDirection to advance or hold its target and adjust laps from that flag. Update
 * rebuilds the ranking every tick from each character's laps and distance to finish, assigns Rank,
 * and in the editor draws debug lines.
 */
using System;
using System.Collections.Generic;
using Photon.Deterministic;

namespace Quantum
{
    
    public unsafe partial struct CheckpointManager : IComponent
    {
        /// <summary>
        /// Does nothing unless CheckpointList resolves. The three passes must run in order: clear
        /// links, relink, then accumulate distances.
        /// </summary>
        public unsafe void OnInit(Frame frame)
        {
            if (frame.TryResolveList(CheckpointList, out var checkpointList) == true)
            {
                //Fill respawnpoint reference to next checkpoint
                var respawnPointFilters = frame.Filter<RespawnPoint>(); var rpEntity = new EntityRef(); RespawnPoint* rp;

                // Every respawn point's link is cleared first so the next loop can detect a second
                // checkpoint claiming an already linked point.
                while (respawnPointFilters.NextUnsafe(out rpEntity, out rp))
                {
                    rp->NextCheckPoint = EntityRef.None;
                }

                //Link every respawn point to the checkpoint that uses it
                for (int i = 0; i < checkpointList.Count; i++)
                {
                    var checkpointEntity = checkpointList[i];

                    // The first checkpoint in list order to reach a respawn point keeps it. Any
                    // later checkpoint naming the same point has its RespawnPoint cleared to None.
                    if (EntityUtils.TryGetCheckpoint(frame, checkpointEntity, out var checkpoint) == true && EntityUtils.TryGetRespawnPoint(frame, checkpoint->RespawnPoint, out var respawn))
                    {
                        //Save next checkpoint inside respawn point
                        if (respawn->NextCheckPoint == EntityRef.None)
                        {
                            respawn->NextCheckPoint = checkpointEntity;
                        }
                        else
                        {
                            Log.Error("Error, multiple checkpoints pointing to the same respawn point, assigning closest one. Please check, the system may not be completely accurate");

                            checkpoint->RespawnPoint = EntityRef.None;


                        }


                    }

                }


                //Calculate on init the distance of every checkpoint to the finish line
                FP distanceAccumulated = 0;
                //Update distance to finish for every checkpoint
                for (int i = checkpointList.Count - 1; i > -1; i--)
                {
                    // The list is walked from the end so each checkpoint's value adds its own
                    // segment to everything after it. Example with A(0,0), B(10,0), C(10,10): C→A
                    // adds about 14.14, B→C gives 24.14, A→B gives 34.14.
                    var checkpointEntity = checkpointList[i];
                    EntityRef nextCheckpointEntity;
                    if (i == checkpointList.Count - 1)
                    {
                        // The last checkpoint's next is index 0, so the lap closes on the first
                        // checkpoint.
                        nextCheckpointEntity = checkpointList[0];
                    }
                    else
                    {
                        nextCheckpointEntity = checkpointList[i + 1];
                    }

                    // A checkpoint whose components are missing is skipped, and its segment is not
                    // added to the running total.
                    if (EntityUtils.TryGetCheckpoint(frame, checkpointEntity, out var checkpoint) == true && EntityUtils.TryGetTransform(frame, checkpointEntity, out var checkpointTransform) == true && EntityUtils.TryGetTransform(frame, nextCheckpointEntity, out var nextCheckpointTransform) == true)
                    {
                        distanceAccumulated += FPVector2.Distance(checkpointTransform->Position, nextCheckpointTransform->Position);
                        checkpoint->DistanceToFinish = distanceAccumulated;
                    }



                }

                if (EntityUtils.TryGetCheckpoint(frame, checkpointList[0], out var firstCheckpoint) == true)
                {
                    // The first checkpoint's accumulated value covers the whole loop, so it is the
                    // lap length used by UpdateRanking.
                    TotalLapDistance = firstCheckpoint->DistanceToFinish;
                }


            }

        }
        /// <summary>
        /// Ranking is refreshed before the debug lines, so the line colours reflect this tick's
        /// Rank values.
        /// </summary>
        public void Update(Frame frame)
        {
            UpdateRanking(frame);

            if (frame.RuntimeConfig.IsEditor == true)
            {
                UpdateCheckpointDebugLines(frame);
            }
        }

        /// <summary>
        /// For each living character with a valid target checkpoint, emits a debug line from the
        /// character to that checkpoint, yellow for rank 1. The editor check repeats Update's, so
        /// direct callers are covered too.
        /// </summary>
        public unsafe void UpdateCheckpointDebugLines(Frame frame)
        {
            if (frame.RuntimeConfig.IsEditor == false)
            {
                return;
            }
            var filters = frame.Filter<SpeedRunnersCharacter>();
            var character = new EntityRef();
            SpeedRunnersCharacter* charSR;
            while (filters.NextUnsafe(out character, out charSR))
            {
                if (charSR->Alive == true)
                {
                    if (EntityUtils.TryGetCheckpoint(frame, charSR->TargetCheckpoint, out var checkpoint) == true)
                    {
                        if (EntityUtils.TryGetTransform(frame, charSR->TargetCheckpoint, out var checkpointTransform) == true)
                        {
                            if (EntityUtils.TryGetTransform(frame, character, out var characterTransform) == true)
                            {
                                if (charSR->Rank == 1)
                                {
                                    frame.Events.DrawDebugLine(characterTransform->Position, checkpointTransform->Position, WinningPlayerDistanceColor);
                                }
                                else
                                {
                                    frame.Events.DrawDebugLine(characterTransform->Position, checkpointTransform->Position, PlayerDistanceColor);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts single moves of size direction from start until target is reached, wrapping at
        /// both ends and setting overflow when it wraps. Example with 4 checkpoints, start 3,
        /// target 1: forward goes 3→0→1 (steps 2, overflow true), and backward goes 3→2→1 (steps
        /// 2). Start equal to target gives 0.
        /// </summary>
        private void CalculateStepsToReachCheckpoint(int totalCheckpoints, int target, int start, int direction, out int steps,
        out bool overflow)
        {
            steps = 0;
            overflow = false;
            while (start != target)
            {
                steps++;
                start += direction;
                if (start < 0)
                {
                    start = totalCheckpoints - 1;
                    overflow = true;
                }
                else if (start >= totalCheckpoints)
                {
                    start = 0;
                    overflow = true;
                }
            }
        }
        /// <summary>
        /// Start is the character's current target index and target is the triggered checkpoint, so
        /// the counts measure how far the trigger is from where the character should be next.
        /// </summary>
        public unsafe void UpdateCheckpoint(Frame frame, EntityRef checkpointEntity, EntityRef playerEntity, EntityRef respawnPointEntity)
        {
            if (frame.TryResolveList(CheckpointList, out var checkpointList) == false)
            {
                return;
            }
            if (EntityUtils.TryGetSpeedRunnersCharacter(frame, playerEntity, out var speedRunnersCharacter) == false)
            {
                return;
            }


            int indexOfCheckpointWithTarget = checkpointList.IndexOf(speedRunnersCharacter->TargetCheckpoint);
            int indexOfTriggeredCheckpoint = checkpointList.IndexOf(checkpointEntity);

            // An unlisted checkpoint leaves the character's entry flags unchanged.
            if (indexOfTriggeredCheckpoint == -1)
            {
                Log.Error("Error, the checkpoints might be configured incorrectly, please check that they are assigned in the checkpoint manager list");
                return;
            }

            CalculateStepsToReachCheckpoint(checkpointList.Count, indexOfTriggeredCheckpoint, indexOfCheckpointWithTarget, -1, out int stepsToReachTheTriggeredCheckpointGoingBackwards, out bool overflowGoingBackward);
            CalculateStepsToReachCheckpoint(checkpointList.Count, indexOfTriggeredCheckpoint, indexOfCheckpointWithTarget, 1, out int stepsToReachTheTriggeredCheckpointGoingForward, out bool overflowGoingForward);


            int indexNextCheckpoint = indexOfTriggeredCheckpoint + 1;
            if (indexNextCheckpoint >= checkpointList.Count)
            {
                indexNextCheckpoint = 0;
            }

            // Zero forward steps means the triggered checkpoint is the current target, which
            // counts as a forward entry. Otherwise, with at least one backward step, the entry is
            // marked backward. EvaluateCheckpointDirection reads these flags for lap changes.
            if (stepsToReachTheTriggeredCheckpointGoingForward == 0)
            {
                speedRunnersCharacter->EnteredCheckpointGoingForward = true;
                speedRunnersCharacter->EnteredCheckpointGoingBackward = false;
            }
            else if (stepsToReachTheTriggeredCheckpointGoingBackwards >= 1)
            {
                speedRunnersCharacter->EnteredCheckpointGoingForward = false;
                speedRunnersCharacter->EnteredCheckpointGoingBackward = true;
            }

            //if player is in first position, save its respawnpoint
            if (speedRunnersCharacter->Rank == 1 && respawnPointEntity != EntityRef.None)
            {
                // Stored only while this character leads and a respawn point was supplied, so it
                // tracks the leader's latest respawn point.
                LastRespawnPoint = respawnPointEntity;
            }
        }


        /// <summary>
        /// Decides which side of the checkpoint the character is on, using the previous and next
        /// checkpoints. Example: prev (0,0), checkpoint (5,5), next (10,0) project to (5,0), giving
        /// direction (0,-1) and right (1,0). A character at (7,2) yields a positive dot and counts
        /// as forward; one at (3,2) counts as backward.
        /// </summary>
        public unsafe void EvaluateCheckpointDirection(Frame frame, EntityRef checkpointEntity, EntityRef characterEntity)
        {
            if (frame.TryResolveList(CheckpointList, out var checkpointList) == false)
            {
                return;
            }

            if (EntityUtils.TryGetSpeedRunnersCharacter(frame, characterEntity, out var speedRunnersCharacter) == false)
            {
                return;
            }


            //Detect if the character is in front or behind the checkpoint
            var indexOfCheckpoint = checkpointList.IndexOf(checkpointEntity);

            // Previous and next indices wrap around the list, so the first checkpoint's previous
            // is the last one and vice versa.
            bool isFirstCheckpoint = indexOfCheckpoint == 0;
            bool isLastCheckpoint = indexOfCheckpoint == checkpointList.Count - 1;

            int indexPreviousCheckpoint = indexOfCheckpoint - 1;
            if (indexOfCheckpoint - 1 < 0)
            {
                indexPreviousCheckpoint = checkpointList.Count - 1;
            }


            int indexNextCheckpoint = indexOfCheckpoint + 1;
            if (indexNextCheckpoint >= checkpointList.Count)
            {
                indexNextCheckpoint = 0;
            }



            if (EntityUtils.TryGetTransform(frame, characterEntity, out var characterTransform) == true && EntityUtils.TryGetTransform(frame, checkpointList[indexPreviousCheckpoint], out var previousCheckpointTransform) == true && EntityUtils.TryGetTransform(frame, checkpointList[indexOfCheckpoint], out var checkpointTransform) == true && EntityUtils.TryGetTransform(frame, checkpointList[indexNextCheckpoint], out var nextCheckpointTransform) == true)
            {
                var v1 = previousCheckpointTransform->Position;
                var v2 = checkpointTransform->Position - previousCheckpointTransform->Position;
                var v3 = nextCheckpointTransform->Position - previousCheckpointTransform->Position;
                // Projects the checkpoint onto the line from the previous checkpoint to the next
                // one. The projection is measured from previous, so v1 is added back to get a
                // world position.
                var projectionPoint = FPVector2.Dot(v2, v3) / FPVector2.Dot(v3, v3) * v3;
                projectionPoint += v1;


                FPVector2 direction = (projectionPoint - checkpointTransform->Position).Normalized;

                // The perpendicular to the checkpoint-to-line direction marks the forward side;
                // the dot test below flips it if it points away from the next checkpoint.
                var rightDirection = new FPVector2(-direction.Y, direction.X);


                //CHECK IF IT's IN THE RIGHT SIDE
                var directionToCheckNextCheckpoint = nextCheckpointTransform->Position - projectionPoint;
                var dotProducForward = FPVector2.Dot(rightDirection, directionToCheckNextCheckpoint);


                if (dotProducForward < FP._0)
                {
                    rightDirection = new FPVector2(direction.Y, -direction.X);
                }

                var directionToCheckCharacter = (characterTransform->Position - projectionPoint).Normalized;

                var dotProduct = FPVector2.Dot(rightDirection, directionToCheckCharacter);

                // A dot of exactly zero counts as forward.
                if (dotProduct >= FP._0)
                {
                    //Player is going forward
                    if (isLastCheckpoint == true && speedRunnersCharacter->EnteredCheckpointGoingForward == true)
                    {
                        // The lap count rises when the last checkpoint is passed forward and the
                        // character entered it going forward; it falls on the backward counterpart
                        // below.
                        speedRunnersCharacter->Laps++;
                    }

                    if (isFirstCheckpoint == true)
                    {

                        // Passing the first checkpoint forward reports a lap to the game mode only
                        // if the mode is a SpeedRunnersBaseGameMode.
                        if (frame.SimulationConfig.TryGetGameMode(frame, out var gameMode) == true)
                        {
                            if (gameMode is SpeedRunnersBaseGameMode)
                            {
                                (gameMode as SpeedRunnersBaseGameMode).OnLapCompleted(frame, checkpointEntity, characterEntity);
                            }
                        }

                    }
                    // Forward: the target moves one checkpoint ahead, wrapping to index 0 after
                    // the last.
                    speedRunnersCharacter->TargetCheckpoint = checkpointList[indexNextCheckpoint];
                }
                else
                {
                    if (isLastCheckpoint == true && speedRunnersCharacter->EnteredCheckpointGoingBackward == true)
                    {
                        speedRunnersCharacter->Laps--;
                    }

                    // Backward: the target becomes this checkpoint, so it must be crossed forward
                    // again.
                    speedRunnersCharacter->TargetCheckpoint = checkpointList[indexOfCheckpoint];
                }
            }
        }

        /// <summary>
        /// Switches every listed checkpoint's trigger off and marks it inactive; EnableCheckpoints
        /// reverses both.
        /// </summary>
        public unsafe void DisableCheckpoints(Frame frame)
        {
            if (frame.TryResolveList(CheckpointList, out var checkpointList) == false)
                return;

            for (int i = 0; i < checkpointList.Count; i++)
            {
                if (EntityUtils.TryGetTrigger(frame, checkpointList[i], out var trigger) == true)
                    trigger->Disable(frame);

                if (EntityUtils.TryGetCheckpoint(frame, checkpointList[i], out var checkpoint) == true)
                    checkpoint->Active = false;
            }

        }

        public unsafe void EnableCheckpoints(Frame frame)
        {
            if (frame.TryResolveList(CheckpointList, out var checkpointList) == false)
                return;

            for (int i = 0; i < checkpointList.Count; i++)
            {
                if (EntityUtils.TryGetTrigger(frame, checkpointList[i], out var trigger) == true)
                    trigger->Enable(frame);

                if (EntityUtils.TryGetCheckpoint(frame, checkpointList[i], out var checkpoint) == true)
                    checkpoint->Active = true;
            }

        }



        /// <summary>
        /// Works in three phases: refresh each character's DistanceToFinish, insertion-sort
        /// characters by race progress, then rewrite Ranking and Rank. Returns early if either list
        /// does not resolve.
        /// </summary>
        public unsafe void UpdateRanking(Frame frame)
        {
            if (
                frame.TryResolveList(Ranking, out var rankingList) == false ||
                frame.TryResolveList(CheckpointList, out var checkpointList) == false)
            {
                return;
            }



            // Characters missing a component or a valid target checkpoint keep their previous
            // DistanceToFinish.
            var characters = CharacterUtils.GetAllPlayableCharacters(frame);
            foreach (var entity in characters)
            {
                if (EntityUtils.TryGetSpeedRunnersCharacter(frame, entity, out var srCharacter) == true &&
                    EntityUtils.TryGetTransform(frame, entity, out var charTransform) == true &&
                    EntityUtils.TryGetCheckpoint(frame, srCharacter->TargetCheckpoint, out var checkpoint) == true &&
                    EntityUtils.TryGetTransform(frame, srCharacter->TargetCheckpoint, out var checkpointTransform) == true
                )
                {
                    //calculate distance between last and new checkpoint
                    int indexOfCheckpointWithTarget = checkpointList.IndexOf(srCharacter->TargetCheckpoint);

                    // The previous index wraps to the last checkpoint when the target is index 0.
                    int indexPreviousCheckpoint = indexOfCheckpointWithTarget - 1;
                    if (indexOfCheckpointWithTarget - 1 < 0)
                    {
                        indexPreviousCheckpoint = checkpointList.Count - 1;
                    }

                    if (EntityUtils.TryGetTransform(frame, srCharacter->TargetCheckpoint, out var transformOrigin) == true && EntityUtils.TryGetTransform(frame, checkpointList[indexPreviousCheckpoint], out var transformTarget) == true)
                    {



                        // Projects the character onto the segment between the previous checkpoint
                        // and its target checkpoint.
                        var shortestHorDistancePoint = MathUtils.ProjectPointOnSegment(transformTarget->Position, transformOrigin->Position, charTransform->Position, true);

                        // The projection's distance to the target is added to the target's
                        // remaining distance. Example: target DistanceToFinish 20, segment
                        // (0,0)→(10,0), character at (4,3) projects to (4,0), giving 20+6=26.
                        srCharacter->SetDistanceToFinish(checkpoint->DistanceToFinish + FPVector2.Distance(shortestHorDistancePoint, checkpointTransform->Position));


                        if (frame.RuntimeConfig.IsEditor == true)
                            frame.Events.DrawDebugCircle(shortestHorDistancePoint, FP._0_50, ColorRGBA.White);

                    }




                }
            }



            var sortedCharacters = new List<EntityRef>();
            foreach (var entity in characters)
            {
                // The first character seeds the sorted list unconditionally; later characters
                // without a SpeedRunnersCharacter are left out of the ranking.
                if (entity == characters[0])
                {
                    sortedCharacters.Add(characters[0]);
                    continue;
                }
                else
                {
                    if (EntityUtils.TryGetSpeedRunnersCharacter(frame, entity, out var characterEntity) == false)
                    {
                        continue;
                    }

                    bool added = false;
                    for (var j = 0; j < sortedCharacters.Count; j++)
                    {

                        if (entity == sortedCharacters[j])
                        {
                            continue;
                        }
                        else
                        {
                            if (EntityUtils.TryGetSpeedRunnersCharacter(frame, sortedCharacters[j], out var sortedCharacterEntity) == false)
                            {
                                continue;
                            }


                            // A living character goes ahead of the first dead one it meets. A dead
                            // character meeting a living one matches no case and keeps scanning.
                            if (characterEntity->Alive == true && sortedCharacterEntity->Alive == false)
                            {
                                sortedCharacters.Insert(j, entity);
                                added = true;
                                break;
                            }

                            if (characterEntity->Alive == true && sortedCharacterEntity->Alive == true)
                            {

                                // Progress is completed laps times lap length plus distance
                                // covered this lap, floored at 1. Example with lap 100: Laps 1 and
                                // DistanceToFinish 30 gives 170, beating Laps 0 and 5 at 95.
                                FP lapDistanceCharacter = (characterEntity->Laps * TotalLapDistance) + FPMath.Max(1, TotalLapDistance - characterEntity->DistanceToFinish);

                                FP sortedLapDistanceCharacter = (sortedCharacterEntity->Laps * TotalLapDistance) + FPMath.Max(1, TotalLapDistance - sortedCharacterEntity->DistanceToFinish);

                                if (lapDistanceCharacter > sortedLapDistanceCharacter)
                                {
                                    sortedCharacters.Insert(j, entity);
                                    added = true;
                                    break;
                                }

                                // At equal laps, a smaller or equal remaining distance also
                                // inserts ahead, so ties go to the character being placed.
                                if (characterEntity->Laps == sortedCharacterEntity->Laps && characterEntity->DistanceToFinish <= sortedCharacterEntity->DistanceToFinish)
                                {
                                    sortedCharacters.Insert(j, entity);
                                    added = true;
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            if (characterEntity->Alive == false && sortedCharacterEntity->Alive == false)
                            {
                                // Among dead characters, the one with the smaller or equal
                                // TimeSinceDeath goes ahead.
                                if (characterEntity->TimeSinceDeath <= sortedCharacterEntity->TimeSinceDeath)
                                {
                                    sortedCharacters.Insert(j, entity);
                                    added = true;
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }

                    }

                    //entity was not priority, put at the end
                    if (!added)
                    {
                        // A character that outranks nobody scanned is appended last.
                        sortedCharacters.Add(entity);
                    }
                }
            }



            // Ranking is rebuilt from scratch each tick in sorted order, and Rank is the 1-based
            // position.
            rankingList.Clear();
            for (int i = 0; i < sortedCharacters.Count; i++)
            {
                if (EntityUtils.TryGetSpeedRunnersCharacter(frame, sortedCharacters[i], out var sortedCharacterEntity) == true)
                {
                    var lastPosition = sortedCharacterEntity->Rank;
                    sortedCharacterEntity->Rank = i + 1;

                    if (sortedCharacterEntity->Rank == 1)
                    {
                        if (lastPosition != sortedCharacterEntity->Rank)
                        {
                            // The announcer event fires only when the character now at rank 1 was
                            // not rank 1 before.
                            frame.Events.NotifyVOAnnouncerEvent(GameplayAnnouncerVOEvent.FirstPlaceDisplaced);
                        }

                        CurrentWinningPlayer = sortedCharacters[i];

                    }
                }

                rankingList.Add(sortedCharacters[i]);
            }
        }


        /// <summary>
        /// Returns the first CheckpointManager the filter yields, as a pointer into frame storage,
        /// or false when none exists.
        /// </summary>
        static public bool TryFind(Frame frame, out CheckpointManager* checkpointManager)
        {
            var filters = frame.Filter<CheckpointManager>();
            EntityRef chk;
            if (filters.NextUnsafe(out chk, out checkpointManager) == true)
            {
                return true;
            }
            return false;

        }
    }
}

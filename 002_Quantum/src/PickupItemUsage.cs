/*
 * Describes one action an item performs when used, and Execute carries it out. Execute loads the
 * user's cached entity data. If the user is a SpeedRunnersCharacter, it stores ItemUseActiveFrames
 * on it and takes the facing direction it recorded for item use. It plays every listed sound at
 * the user's position, then branches on Action. The branches spawn a configured entity, change the
 * user's own state, or change the state of the entity the user last spawned. DrawIf attributes
 * show only the fields that apply to the selected Action.
 */
namespace Quantum
{
    using Inspector;
    using Photon.Deterministic;
    using System;
    using System.Security.Principal;

    [Serializable]
    public struct PickupItemUsage
    {
        public PickupItemAction Action;

        public int ItemUseActiveFrames;

        public string[] SFXToPlay;

        /// <summary>
        /// TargetState is shown for every action except SpawnEntity, since only the two
        /// state-change actions read it.
        /// </summary>
        [DrawIf(nameof(Action), (int)PickupItemAction.SpawnEntity, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
        public HashString TargetState;

        [DrawIf(nameof(Action), (int)PickupItemAction.SpawnEntity, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
        public AssetRefGameEntityData GameEntity;

        [DrawIf(nameof(Action), (int)PickupItemAction.SpawnEntity, DrawIfCompareOperator.Equal, DrawIfHideType.Hide), DrawWithLabel()]
        public bool CheckCollisionsInBetween;

        [DrawIf(nameof(Action), (int)PickupItemAction.SpawnEntity, DrawIfCompareOperator.Equal, DrawIfHideType.Hide), DrawWithLabel()]
        public EntityVariable XPosition;

        [DrawIf(nameof(Action), (int)PickupItemAction.SpawnEntity, DrawIfCompareOperator.Equal, DrawIfHideType.Hide), DrawWithLabel()]
        public EntityVariable YPosition;

        [DrawIf(nameof(Action), (int)PickupItemAction.SpawnEntity, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
        public bool PositionRelativeToSpawner;

        [DrawIf(nameof(Action), (int)PickupItemAction.SpawnEntity, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
        public bool UseSpawnerFacingDirection;

        public unsafe void Execute(Frame frame, EntityRef fromEntity)
        {
            CachedEntityData itemEntity = CachedEntityData.Create(frame, fromEntity);

            // The game entity's facing is the default, and it is replaced below when the user is a
            // SpeedRunnersCharacter.
            var facingDirection = itemEntity.GameEntity->FacingDirection;

            if (EntityUtils.TryGetSpeedRunnersCharacter(frame, fromEntity, out SpeedRunnersCharacter* character))
            {
                character->ItemUseActiveFrames = ItemUseActiveFrames;
                facingDirection = character->FacingDirectionOnItemUse;
            }

            // A null sound list is skipped. Each entry is played once at the user's position,
            // before the action runs.
            if (SFXToPlay != null)
            {
                for (int i = 0; i < SFXToPlay.Length; i++)
                {
                    frame.Events.PlaySFX(SFXToPlay[i], itemEntity.Transform->Position, 0, false, EntityRef.None);
                }
            }

            switch (Action)
            {
                case PickupItemAction.SpawnEntity:
                    // If the GameEntity asset cannot be found, nothing is spawned and the action
                    // ends without error.
                    if (frame.TryFindAsset(GameEntity, out GameEntityData gameEntityData))
                    {
                        // XPosition and YPosition are evaluated against the user's cached data
                        // each time the item is used.
                        var position = new FPVector2(XPosition.GetValue(frame, itemEntity), YPosition.GetValue(frame, itemEntity));

                        var entity = SpawnUtils.SpawnEntity(frame, gameEntityData, itemEntity.GameEntity, position, PositionRelativeToSpawner, 0);

                        // The spawner's facing is copied only when the flag is set and the spawned
                        // entity has a game entity component.
                        if (UseSpawnerFacingDirection && EntityUtils.TryGetGameEntity(frame, entity, out var gameEntity))
                        {
                            gameEntity->FacingDirection = facingDirection;
                        }

                        if (CheckCollisionsInBetween && frame.Unsafe.TryGetPointer<Transform2D>(entity, out var transform2D))
                        {
                            // In the editor, a red line shows the path from the spawn point to the
                            // user's ECB centre.
                            if (frame.RuntimeConfig.IsEditor)
                            {
                                frame.Events.DrawDebugLine(transform2D->Position, itemEntity.PhysicsBody->ECB.GlobalCenter(itemEntity.Transform), ColorRGBA.Red);
                            }

                            // The spawned entity is moved from the user's ECB centre to its spawn
                            // point with collisions, so it cannot appear behind a wall. The move
                            // runs in that direction.
                            PhysicsSystem.MoveEntity(frame, entity, transform2D->Position, itemEntity.PhysicsBody->ECB.GlobalCenter(itemEntity.Transform), true);
                        }
                    }
                    break;
                case PickupItemAction.ChangeStateInOwner:
                    // If the user has no state machine, this action does nothing.
                    if (itemEntity.StateMachine != null)
                    {
                        itemEntity.StateMachine->ChangeState(frame, TargetState.Hash, false);
                    }
                    break;
                case PickupItemAction.ChangeStateInLastSpawnedEntity:
                    // The last spawned entity is looked up through the user. If none is found, no
                    // state changes.
                    if (EntityUtils.TryGetTargetEntity(frame, itemEntity, BehaviourTargetEntity.LastSpawned, new HashString(), out var itemOwner))
                    {
                        itemOwner.StateMachine->ChangeState(frame, TargetState.Hash, false);
                    }
                    break;
            }
        }
    }
}

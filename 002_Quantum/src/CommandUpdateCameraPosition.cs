/*
 * Command that recomputes a camera target's focus point from its entity's position, facing and
 * scale, clamps it to the target's bounds and applies it.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public class CommandUpdateCameraPosition : BaseCommand
  {
    public EntityRef EntityRef;

    public override void Serialize(BitStream stream)
		{
			stream.Serialize(ref this.EntityRef);
		}

		public unsafe override void Execute(Frame frame)
		{
			if (EntityUtils.TryGetCameraTarget(frame, this.EntityRef, out CameraTarget* cameraTarget) == true &&
				EntityUtils.TryGetGameEntity(frame, this.EntityRef, out GameEntity* gameEntity) == true)
			{
        // The offset points opposite the facing direction, so subtracting it moves the focus ahead
        // of the entity. With facing 1 and ForwardDistance 2, the offset is (-2, 0) and the focus
        // X becomes position.X + 2.
        FPVector2 directionDistance = new FPVector2(-gameEntity->FacingDirection, 0) * cameraTarget->ForwardDistance;

        if (EntityUtils.TryGetTransform(frame, this.EntityRef, out Transform2D* transform) == true)
        {
          //Update focus character position
          FPVector2 focusPosition = transform->Position - directionDistance;
          // Y is replaced outright: it becomes the entity's height plus VerticalOffset multiplied
          // by the entity's scale.
          focusPosition.Y = transform->Position.Y + (cameraTarget->VerticalOffset * gameEntity->Scale);

          //Clamp this position so it doesnt exceed the current bounds available
          focusPosition = cameraTarget->ClampWithinAABB(focusPosition);

          //Update the focus point with this position
          cameraTarget->UpdateFocusPosition(frame, focusPosition, cameraTarget->Scale);
        }
			}
		}
  }
}

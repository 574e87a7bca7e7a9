/*
 * Static helpers that turn gameplay moments into voice-over events raised on frame.Events. Some
 * raise a character event tied to the given entity, some raise an announcer event, and a few raise
 * both. The parameterless-entity helpers, such as OnRevenge and OnStillAlive, only ever reach the
 * announcer.
 */
namespace Quantum
{
	public class GeneralCharacterEvents
	{
		public static void OnRoundVictory(Frame frame, EntityRef characterEntity)
		{
			frame.Events.NotifyVOCharacterEvent(characterEntity, GameplayCharacterVOEvent.RoundVictory);
		}

		/// <summary>
		/// Match victory is voiced only by the announcer, as MatchFinished, with no character line.
		/// </summary>
		public static void OnMatchVictory(Frame frame, EntityRef characterEntity)
		{
			frame.Events.NotifyVOAnnouncerEvent(GameplayAnnouncerVOEvent.MatchFinished);
		}

		/// <summary>
		/// Super speed, freeze and burn each raise the character event first and the announcer
		/// event second.
		/// </summary>
		public static void OnEnterSuperSpeed(Frame frame, EntityRef characterEntity)
		{
			frame.Events.NotifyVOCharacterEvent(characterEntity, GameplayCharacterVOEvent.EnterSuperSpeed);
			frame.Events.NotifyVOAnnouncerEvent(GameplayAnnouncerVOEvent.CharacterInSuperSpeed);
		}

		public static void OnGetItem(Frame frame, EntityRef characterEntity)
		{
			frame.Events.NotifyVOCharacterEvent(characterEntity, GameplayCharacterVOEvent.GetItem);
		}

		public static void OnFreeze(Frame frame, EntityRef characterEntity)
		{
			frame.Events.NotifyVOCharacterEvent(characterEntity, GameplayCharacterVOEvent.Freeze);
			frame.Events.NotifyVOAnnouncerEvent(GameplayAnnouncerVOEvent.CharacterFreeze);
		}

		public static void OnBurn(Frame frame, EntityRef characterEntity)
		{
			frame.Events.NotifyVOCharacterEvent(characterEntity, GameplayCharacterVOEvent.Burn);
			frame.Events.NotifyVOAnnouncerEvent(GameplayAnnouncerVOEvent.CharacterBurn);
		}

		/// <summary>
		/// Rocket hits, hooks and tackles raise only an announcer event, and the entity argument is
		/// not passed on to it.
		/// </summary>
		public static void OnHitByRocket(Frame frame, EntityRef characterEntity)
		{
			frame.Events.NotifyVOAnnouncerEvent(GameplayAnnouncerVOEvent.CharacterRocket);
		}

		public static void OnCharacterHooked(Frame frame, EntityRef characterEntity)
		{
			frame.Events.NotifyVOAnnouncerEvent(GameplayAnnouncerVOEvent.CharacterHooked);
		}

		public static void OnCharacterTackled(Frame frame, EntityRef characterEntity)
		{
			frame.Events.NotifyVOAnnouncerEvent(GameplayAnnouncerVOEvent.CharacterTackled);
		}

		/// <summary>
		/// The remaining helpers take only the frame, because they raise announcer events alone and
		/// need no character.
		/// </summary>
		public static void OnRevenge(Frame frame)
		{
			frame.Events.NotifyVOAnnouncerEvent(GameplayAnnouncerVOEvent.CharacterRevenge);
		}

		public static void OnDeflected(Frame frame)
		{
			frame.Events.NotifyVOAnnouncerEvent(GameplayAnnouncerVOEvent.CharacterDeflected);
		}

		public static void OnGetBigAir(Frame frame)
		{
			frame.Events.NotifyVOAnnouncerEvent(GameplayAnnouncerVOEvent.CharacterBigAir);
		}

		public static void OnStillAlive(Frame frame)
		{
			frame.Events.NotifyVOAnnouncerEvent(GameplayAnnouncerVOEvent.CharacterStillAlive);
		}
	}
}

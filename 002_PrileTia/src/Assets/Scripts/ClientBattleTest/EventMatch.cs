/*
 * Gives a match whose events come from outside one handler property per battle event args type,
 * twenty-one in all, plus Status and Map. A subclass hands each args object it receives to
 * RaiseEvent. RaiseEvent walks the properties in a fixed order and invokes the first one whose
 * type the object is, with this match as sender. The handlers are plain properties rather than
 * event fields, so outside code can read, replace or clear them, and += combines through the
 * getter and setter.
 */
using System;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;

namespace Assets.Scripts.ClientBattleTest
{
	/// <summary>
	/// The event side of a match that is not simulated on this client, because a game server plays
	/// it or a replay recorded it. Each battle event args that comes in is raised on the IMatch
	/// event of its type.
	/// </summary>
	public abstract class EventMatch
	{
		#region Event

		public EventHandler<BattleHeroSpawnSucceedEventArgs> BattleHeroSpawnSucceed { get; set; }

		public EventHandler<BattleHeroSpawnFailedEventArgs> BattleHeroSpawnFailed { get; set; }

		public EventHandler<BattleHeroUpdateEventArgs> BattleHeroUpdated { get; set; }

		public EventHandler<BattleHeroStateChangeEventArgs> BattleHeroStateChanged { get; set; }

		public EventHandler<BattleReadyEventArgs> BattleReady { get; set; }

		public EventHandler<BattleStartedEventArgs> BattleStarted { get; set; }

		public EventHandler<BattlePausedEventArgs> BattlePaused { get; set; }

		public EventHandler<BattleEndedEventArgs> BattleEnded { get; set; }

		public EventHandler<BattleResetEventArgs> BattleReset { get; set; }

		public EventHandler<BattleMatchUpdateEventArgs> BattleUpdated { get; set; }

		public EventHandler<BattleObjectRemovedEventArgs> BattleObjectRemoved { get; set; }

		public EventHandler<BattleProjectileSpawnedEventArgs> BattleProjectileSpawned { get; set; }

		public EventHandler<BattleProjectileUpdateEventArgs> BattleProjectileUpdated { get; set; }

		public EventHandler<BattleProjectileHitEventArgs> BattleProjectileHit { get; set; }

		public EventHandler<BattleTrapSpawnedEventArgs> BattleTrapSpawned { get; set; }

		public EventHandler<BattleTrapUpdateEventArgs> BattleTrapUpdated { get; set; }

		public EventHandler<BattleEffectAppliedEventArgs> BattleEffectApplied { get; set; }

		public EventHandler<BattleEffectRemovedEventArgs> BattleEffectRemoved { get; set; }

		public EventHandler<BattleArtifactHitEventArgs> BattleArtifactHit { get; set; }

		public EventHandler<BattleHeroHitEventArgs> BattleHeroHit { get; set; }

		public EventHandler<BattleHeroPlayerIndexChangedArgs> BattleHeroPlayerIndexChanged { get; set; }

		#endregion

		#region Fields

		public MatchStatus Status { get; set; }

		public MapInfo Map { get; protected set; }

		#endregion

		/// <summary>
		/// Raises args on the event of its type; false when no event takes that type.
		/// </summary>
		protected bool RaiseEvent(object args)
		{
			// The || chain stops at the first type match, so if one args type derived from
			// another, the handler listed earlier would take it. Null args match no type, so the
			// result is false.
			return Raise(BattleHeroSpawnSucceed, args)
				|| Raise(BattleHeroSpawnFailed, args)
				|| Raise(BattleHeroUpdated, args)
				|| Raise(BattleHeroStateChanged, args)
				|| Raise(BattleReady, args)
				|| Raise(BattleStarted, args)
				|| Raise(BattlePaused, args)
				|| Raise(BattleEnded, args)
				|| Raise(BattleReset, args)
				|| Raise(BattleUpdated, args)
				|| Raise(BattleObjectRemoved, args)
				|| Raise(BattleProjectileSpawned, args)
				|| Raise(BattleProjectileUpdated, args)
				|| Raise(BattleProjectileHit, args)
				|| Raise(BattleTrapSpawned, args)
				|| Raise(BattleTrapUpdated, args)
				|| Raise(BattleEffectApplied, args)
				|| Raise(BattleEffectRemoved, args)
				|| Raise(BattleArtifactHit, args)
				|| Raise(BattleHeroHit, args)
				|| Raise(BattleHeroPlayerIndexChanged, args);
		}

		/// <summary>
		/// The EventArgs constraint makes T a reference type, which the as cast below needs.
		/// </summary>
		private bool Raise<T>(EventHandler<T> handler, object args) where T : EventArgs
		{
			// Args of another type give null here, which sends RaiseEvent on to the next handler.
			T typed = args as T;
			if (typed == null)
			{
				return false;
			}
			if (handler != null)
			{
				handler(this, typed);
			}
			// A matching type counts as handled even with no subscriber, so RaiseEvent returns
			// true and tries no later handler.
			return true;
		}
	}
}

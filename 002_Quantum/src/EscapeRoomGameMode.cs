/*
 * Drives an escape-room course through states held on an EscapeRoomGameModeManager entity:
 * BannerShow, then Countdown, Playing and RaceFinished, and finally Undefined, each advanced from
 * OnUpdate. OnCourseInfoSetup selects the course, arms its optional timer and plays dialogue,
 * after which OnCampaignDialogueFinished calls StartMatch to enter BannerShow. During Playing, a
 * per-course timer counts down after an initial delay and then either completes or restarts the
 * course. Completing the course slows the game, credits the winner and, after a wait, reports the
 * elapsed time and finishes the match.
 */
using System;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Inspector;
using System.Collections.Generic;
using Quantum.SpeedRunners.Classes;

namespace Quantum
{
    [Serializable]
    public unsafe class EscapeRoomGameMode : SpeedRunnersBaseGameMode
    {
        public FP WaitTimeBetweenRounds = 2;

        /// <summary>
        /// Seconds spent in RaceFinished before the elapsed time is saved and the match is reported
        /// finished.
        /// </summary>
        public FP WaitTimeToReturnToMainMenu = 3;

        /// <summary>
        /// Duration of the time spent on RaceState.BannerShow.
        /// </summary>
        public FP WaitTimeToShowBanners = 1;

        /// <summary>
        /// Speed factor of 0 while dialogue plays; it is removed in OnCampaignDialogueFinished.
        /// </summary>
        public GameSpeedModifier DialogueSpeedModifier = new GameSpeedModifier(new HashString("Dialogue"), FP._0, true);

        /// <summary>
        /// Speed factor of 0.20 applied when the course completes; it is removed when the
        /// RaceFinished wait ends.
        /// </summary>
        public GameSpeedModifier EndSlowDownSpeedModifier = new GameSpeedModifier(new HashString("InitialMessage"), FP._0_20, true);

        [Header("EscapeRoom Data")]
        public EscapeRoomCourse[] Courses;

        /// <summary>
        /// When no manager exists, this creates one with default values and searches again, so any
        /// caller can create the manager as a side effect.
        /// </summary>
        public static bool TryFindManager(Frame frame, out EscapeRoomGameModeManager* escapeRoomManager)
        {
            var escapeRoomManagerFilter = frame.Filter<EscapeRoomGameModeManager>();
            if (escapeRoomManagerFilter.NextUnsafe(out EntityRef entity, out escapeRoomManager))
            {
                return true;
            }

            EntityRef newEntity = frame.Create();
            frame.Set(newEntity, default(EscapeRoomGameModeManager));
            return TryFindManager(frame, out escapeRoomManager);
        }

        /// <summary>
        /// Starts the character entrance at load; EndCharactersEntrance runs when the countdown
        /// ends.
        /// </summary>
        public override void OnLoadingFinished(Frame frame)
        {
            base.OnLoadingFinished(frame);
            StartCharactersEntrance(frame);
            frame.Events.EscapeRoomStarted();
        }

        /// <summary>
        /// Enters BannerShow with WaitTimeToShowBanners on the countdown; OnUpdate advances the
        /// state from there.
        /// </summary>
        public virtual void StartMatch(Frame frame)
        {
            frame.Events.ShowCountdownBannerAnimation();
            if (TryFindManager(frame, out var gameMngr))
            {
                gameMngr->CurrentState = RaceState.BannerShow;
                gameMngr->CurrentCountdown = WaitTimeToShowBanners;
            }
        }

        public override void OnUpdate(Frame frame)
        {
            base.OnUpdate(frame);
            if (!TryFindManager(frame, out var escapeRoomManager))
            {
                return;
            }
            // Undefined and RoundWait are idle. Undefined is set once RaceFinished ends, so the
            // mode stops advancing.
            switch (escapeRoomManager->CurrentState)
            {
                
                case RaceState.BannerShow:
                    OnBannerShowUpdate(frame, escapeRoomManager);
                    break;
                case RaceState.Countdown:
                    OnCountdownUpdate(frame, escapeRoomManager);
                    break;
                case RaceState.Playing:
                    OnPlayingUpdate(frame, escapeRoomManager);
                    break;
                case RaceState.RaceFinished:
                    OnRaceFinishedUpdate(frame, escapeRoomManager);
                    break;
                case RaceState.Undefined:
                case RaceState.RoundWait:
                default:
                    break;
            }
        }

        /// <summary>
        /// Does nothing for courses without a timer, or once CourseCompleted is set.
        /// </summary>
        public void OnPlayingUpdate(Frame frame, EscapeRoomGameModeManager* escapeRoomManager)
        {
            EscapeRoomCourse originalCourse;
            originalCourse = new EscapeRoomCourse();
            // The last course whose ID matches is used; if none matches, the newly constructed
            // course is used.
            foreach (EscapeRoomCourse course in Courses)
            {
                if (course.ID == escapeRoomManager->CurrentCourseID)
                {
                    originalCourse = course;
                }
            }
            if (!escapeRoomManager->CourseCompleted && 
                 originalCourse.HasTimer)
            {
                // The timer does not tick until InitialDelayFrames has run out.
                if (!FrameCountUtils.IsFrameCountDownComplete(escapeRoomManager->InitialDelayFrames))
                {
                    escapeRoomManager->InitialDelayFrames = FrameCountUtils.UpdateFrameCountdown(frame, escapeRoomManager->InitialDelayFrames);
                    return;
                }
                if (!FrameCountUtils.IsFrameCountDownComplete(escapeRoomManager->RemainingTimerFrames))
                {                   
                    escapeRoomManager->RemainingTimerFrames = FrameCountUtils.UpdateFrameCountdown(frame, escapeRoomManager->RemainingTimerFrames);
                    // The completion action fires only on the frame the timer runs out, because
                    // the outer check skips a finished timer afterwards.
                    if (FrameCountUtils.IsFrameCountDownComplete(escapeRoomManager->RemainingTimerFrames))
                    {
                        switch (originalCourse.OnTimerCompletion)
                        {
                            case OnTimerCompletion.CompleteCourse:
                                CompleteCourse(frame, escapeRoomManager);
                                break;
                            case OnTimerCompletion.FailCourse:
                                RestartCourse(frame, escapeRoomManager);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decrements the countdown as a side effect, so it must be called once per frame and only
        /// by the current state's handler. It returns true once the value reaches zero or below.
        /// </summary>
        protected bool IsCountdownOver(Frame frame, EscapeRoomGameModeManager* escapeRoomGameModeManager)
        {
            escapeRoomGameModeManager->CurrentCountdown -= GameTimeManager.UnscaledDeltaTime(frame);
            if (escapeRoomGameModeManager->CurrentCountdown <= 0)
            {
                return true;
            }

            return false;
        }

        public virtual void OnRaceFinishedUpdate(Frame frame, EscapeRoomGameModeManager* escapeRoomGameModeManager)
        {
            if (IsCountdownOver(frame, escapeRoomGameModeManager))
            {
                // Clearing LoadingFinished and moving to Undefined stops further RaceFinished
                // updates, so the events below fire once.
                frame.Global->LoadingFinished = false;
                escapeRoomGameModeManager->CurrentState = RaceState.Undefined;
                GameTimeManager.RemoveSpeedModifier(frame, EndSlowDownSpeedModifier.ID.Hash);
                FP time = FP._0;
                // Elapsed course time: for example, TotalTimerFrames 1800, RemainingTimerFrames
                // 600 and SecondsToFrame 60 give 1200 / 60 = 20 seconds. For a course without a
                // timer, both values stay at their defaults.
                time = escapeRoomGameModeManager->TotalTimerFrames - escapeRoomGameModeManager->RemainingTimerFrames;
                time /= MathUtils.SecondsToFrame;
                frame.Events.SaveChapterBestTime(time);
                frame.Events.NotifyMatchFinished();
            }
        }

        public virtual void OnCountdownUpdate(Frame frame, EscapeRoomGameModeManager* escapeRoomGameModeManager)
        {
            if (IsCountdownOver(frame, escapeRoomGameModeManager))
            {
                OnCountdownUpdateOver(frame, escapeRoomGameModeManager);
            }
        }

        public virtual void OnCountdownUpdateOver(Frame frame, EscapeRoomGameModeManager* escapeRoomGameModeManager)
        {
            // Enable Players and NPCs
            EnablePlayersInput(frame);
            // Players and NPCs get control and the entrance ends on the same frame that Playing
            // begins.
            EnableNPCs(frame);
            EndCharactersEntrance(frame);

            escapeRoomGameModeManager->CurrentState = RaceState.Playing;
            frame.Events.CountdownFinished();
        }

        public virtual void OnBannerShowUpdate(Frame frame, EscapeRoomGameModeManager* escapeRoomGameModeManager)
        {
            if (IsCountdownOver(frame, escapeRoomGameModeManager))
            {
                // The countdown is reloaded with the intro animation's duration, which becomes the
                // Countdown state's wait.
                escapeRoomGameModeManager->CurrentCountdown = frame.RuntimeConfig.IntroAnimationDuration;
                frame.Events.MatchStarted();
                frame.Events.ShowIntroAnimation();
                frame.Events.PlayStageMusic();
                escapeRoomGameModeManager->CurrentState = RaceState.Countdown;
            }
        }
        public void OnCourseInfoSetup(Frame frame, string currentCourseID, bool hasDialogue, int difficulty)
        {
            
            if (TryFindManager(frame, out var escapeRoomManager))
            {
                escapeRoomManager->CurrentCourseID = currentCourseID;
                EscapeRoomCourse originalCourse;
                originalCourse = new EscapeRoomCourse();
                foreach (EscapeRoomCourse course in Courses)
                {
                    if (course.ID == currentCourseID)
                    {
                        originalCourse = course;
                    }
                }
                if (originalCourse.HasTimer)
                {
                    // TimerSeconds is keyed by difficulty, so difficulty must be in range. For
                    // example, 30 seconds with SecondsToFrame 60 gives 1800 frames;
                    // TotalTimerFrames keeps this start value for the elapsed-time calculation.
                    escapeRoomManager->RemainingTimerFrames = originalCourse.TimerSeconds[difficulty] * MathUtils.SecondsToFrame;
                    escapeRoomManager->TotalTimerFrames = escapeRoomManager->RemainingTimerFrames;
                    // The delay is UpdateFPS frames, which is one second of simulation at the
                    // session's update rate.
                    escapeRoomManager->InitialDelayFrames = frame.SessionConfig.UpdateFPS;
                }
                
                escapeRoomManager->HasDialogue = hasDialogue;
                Quantum.SpeedRunners.Classes.CampaignUtils.PlayCampaignDialogue(frame, this, hasDialogue, DialogueSpeedModifier);
            }
        }

        public void CompleteCourse(Frame frame, EscapeRoomGameModeManager* escapeRoomManager)
        {
            // CourseCompleted stops a second completion or restart from running on the same
            // course.
            if (escapeRoomManager->CourseCompleted)
            {
                return;
            }
            escapeRoomManager->CourseCompleted = true;
            GameTimeManager.AddSpeedModifier(frame, EndSlowDownSpeedModifier);
            DisablePlayersInput(frame);
            OnMatchEnd(frame);
        }

        protected void RestartCourse(Frame frame, EscapeRoomGameModeManager* escapeRoomManager)
        {
            if (escapeRoomManager->CourseCompleted)
            {
                return;
            }
            // This also sets CourseCompleted, which stops the timer; the state stays Playing, and
            // the restart is left to whatever handles RestartEscapeRoomCourse.
            escapeRoomManager->CourseCompleted = true;
            frame.Events.RestartEscapeRoomCourse();
        }

        public override void OnMatchEnd(Frame frame)
        {
            base.OnMatchEnd(frame);

            // Only the character ranked 1 has the round credited; if none is ranked 1, the winner
            // is EntityRef.None.
            EntityRef winner = GetWinnerCharacter(frame);

            if (EntityUtils.TryGetPlayerStats(frame, winner, out var playerStats))
            {
                playerStats->RoundsWon += 1;
            }

            if (TryFindManager(frame, out var escapeRoomManager))
            {
                escapeRoomManager->CurrentState = RaceState.RaceFinished;
                escapeRoomManager->CurrentCountdown = WaitTimeToReturnToMainMenu;
            }
            frame.Events.NotifyRaceEnd(frame);
            frame.Events.EscapeRoomCompleted();
        }
        public void OnCampaignDialogueFinished(Frame frame)
        {
            if (!TryFindManager(frame, out var gmManager))
            {
                return;
            }
            // TryFindManager creates a manager when needed, so the guard above does not block
            // StartMatch.
            GameTimeManager.RemoveSpeedModifier(frame, DialogueSpeedModifier.ID.Hash);
            StartMatch(frame);
        }

        protected virtual EntityRef GetWinnerCharacter(Frame frame)
        {
            List<EntityRef> list = CharacterUtils.GetAllPlayableCharacters(frame);
            foreach (EntityRef item in list)
            {
                if (EntityUtils.TryGetSpeedRunnersCharacter(frame, item, out var speedRunnersCharacter) && speedRunnersCharacter->Rank == 1)
                {
                    return item;
                }
            }
            return EntityRef.None;
        }
        /// <summary>
        /// Ends the course outside the completion path. It calls the base OnMatchEnd instead of
        /// this class's override, credits the first playable (so at least one must exist) rather
        /// than the rank-1 character, and skips the slowdown and input disable, then sets
        /// RaceFinished the same way OnMatchEnd does.
        /// </summary>
        public void OnCampaignForceWin(Frame frame)
        {

            Log.Info("ON FORCE WIN FUNCTION");

            base.OnMatchEnd(frame);

            var playables = CharacterUtils.GetAllPlayableCharacters(frame);

            if (EntityUtils.TryGetPlayerStats(frame, playables[0], out var playerStats))
            {
                playerStats->RoundsWon += 1;
            }

            if (TryFindManager(frame, out var escapeRoomManager))
            {
                escapeRoomManager->CurrentState = RaceState.RaceFinished;
                escapeRoomManager->CurrentCountdown = WaitTimeToReturnToMainMenu;
            }
            frame.Events.NotifyRaceEnd(frame);
            frame.Events.EscapeRoomCompleted();
        }        
    }

}

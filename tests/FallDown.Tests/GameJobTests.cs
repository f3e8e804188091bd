/*
 * Plays the FallDown game as a player would and checks each screen's job: loading, title,
 * character and difficulty select, play, pause, an unplugged pad, winning, results, the trial and
 * gamer presence. Each fact runs its body through GameThread.Run, opens a GameSession and moves it
 * on with Frames, Until, UntilState, Press, ToCharacterSelect or ToPlaying. Input comes from
 * VirtualPads, whose controls the game reads as gamepads. Assertions read Game1's public fields,
 * MediaPlayer and SoundEffect state, and private fields through GameSession.Peek. Watch registers
 * a callback run after every game update, so counters and sets can gather per-update facts.
 * Guide.SimulateTrialMode is true between facts; the unlock fact turns it off only for its own
 * run.
 */
using System.Collections.Generic;
using System.Linq;
using GamePadStandIn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Xunit;
using eGameState = FallDown.Game1.eGameState;

namespace FallDown.Tests
{
    /// <summary>
    /// The game's jobs, run as a player runs them: pads, frames, screens.
    /// </summary>
    public class GameJobTests
    {
        /// <summary>
        /// Counts the true entries in the game's private unlock array, so three trues and the rest
        /// false gives 3.
        /// </summary>
        static int Unlocked(GameSession lSession)
        {
            return ((bool[])GameSession.Peek(lSession.mGame, "mbCharacterUnlockStatus")).Count(lb => lb);
        }

        [Fact]
        public void StartPreloadsThenLoadsEveryAssetInStagesToTheTitle()
        {
            GameThread.Run(() =>
            {
                using (GameSession lSession = new GameSession(0))
                {
                    // every update's status, after the game's own update
                    RenderObjects lObjects = lSession.mGame.mRenderObjects;
                    HashSet<string> lStatus = new HashSet<string>();
                    // Collects each distinct status text; a status that lasts several updates is
                    // kept once.
                    lSession.Watch(() => lStatus.Add(lObjects.mStatusString));
                    // After a single frame the font and logo are already in place, ahead of the
                    // staged load.
                    lSession.Frames(1);
                    Assert.NotNull(lObjects.mFont);
                    Assert.NotNull(lObjects.mEvilLogo);
                    lSession.UntilState(eGameState.eStateTitle);

                    // The watched set must contain all three load texts; other texts may appear as
                    // well.
                    Assert.Subset(lStatus, new HashSet<string> { "Preparing load...", "Loading...", "Sharpening Blades..." });
                    Assert.Equal(RenderObjects.eLoadStatus.Done, lObjects.meLoadStatus);
                    // A finished load means every sprite, tile and sound slot is filled, not just
                    // the first.
                    Assert.All(lObjects.maPlayerSprites, Assert.NotNull);
                    Assert.All(lObjects.maTiles, Assert.NotNull);
                    Assert.All(lObjects.mSFXDeath, Assert.NotNull);
                    Assert.All(lObjects.mSFXCharLand, Assert.NotNull);
                    Assert.NotNull(lObjects.mTinkerSmall);
                    Assert.NotNull(lObjects.mSFXLevelSpeedup);
                }
            });
        }

        [Fact]
        public void TitleLandsTheLogoWithItsMusicShowsTheTrialTipAndStartsOnAPad()
        {
            GameThread.Run(() =>
            {
                using (GameSession lSession = new GameSession(1))
                {
                    // Index 10 of the start strings holds the trial notice, and the title song
                    // must not be the active song yet.
                    lSession.UntilState(eGameState.eStateTitle);
                    Assert.Equal("Demo mode time limit active! PRESS START!", lSession.mGame.maStartStrings[10]);
                    Assert.NotSame(lSession.mGame.mRenderObjects.mSFXTitle, MediaPlayer.Queue.ActiveSong);

                    // the logo lands at 2 s, while the evil intro still plays
                    lSession.Frames(140);
                    Assert.Same(lSession.mGame.mRenderObjects.mSFXTitle, MediaPlayer.Queue.ActiveSong);

                    // A on pad 1 takes the title straight to character select.
                    lSession.Press(1, "A");
                    Assert.Equal(eGameState.eStateCharacter, lSession.State);
                }
            });
        }

        [Fact]
        public void CharacterSelectRefusesATakenCharacterAndGivesIdleSticksTheirOwn()
        {
            GameThread.Run(() =>
            {
                using (GameSession lSession = new GameSession(2))
                {
                    lSession.ToCharacterSelect();
                    // Five characters are unlocked in this session; Peek hands back the array
                    // reference, not a copy, so laChosen shows later picks without peeking again.
                    Assert.Equal(5, Unlocked(lSession));
                    int[] laChosen = (int[])GameSession.Peek(lSession.mGame, "mnPlayerCharacter");

                    // Up on pad 1's left stick and right on its right stick pick for players 0 and
                    // 1; two frames later both hold different characters.
                    VirtualPads.Set(1, "LeftY", 1);
                    VirtualPads.Set(1, "RightX", 1);
                    lSession.Frames(2);
                    int lnUp = laChosen[0];
                    int lnRight = laChosen[1];
                    Assert.True(lnUp >= 0 && lnRight >= 0 && lnUp != lnRight);

                    // the right stick onto the left stick's character: refused
                    VirtualPads.Set(1, "RightX", 0);
                    VirtualPads.Set(1, "RightY", 1);
                    lSession.Frames(2);
                    // Player 0 keeps its pick and player 1 is left with none, -1.
                    Assert.Equal(lnUp, laChosen[0]);
                    Assert.Equal(-1, laChosen[1]);

                    // Both sticks are released so no player is steering when the countdown ends.
                    VirtualPads.Set(1, "LeftY", 0);
                    VirtualPads.Set(1, "RightY", 0);

                    // the countdown: 300 updates, 5 s
                    int lnLastUpdate = 0;
                    // Records the update counter on each update still in character select; the
                    // last value, 300, is the countdown's length.
                    lSession.Watch(() =>
                    {
                        if (lSession.State == eGameState.eStateCharacter)
                            lnLastUpdate = (int)GameSession.Peek(lSession.mGame, "mnUpdates");
                    });
                    lSession.UntilState(eGameState.eStateDifficulty, 400);
                    Assert.Equal(300, lnLastUpdate);

                    bool[] laUnlocked = (bool[])GameSession.Peek(lSession.mGame, "mbCharacterUnlockStatus");
                    Assert.Equal(lnUp, laChosen[0]);
                    // The first four picks are distinct and all unlocked, and player 0 kept its
                    // own, so players with idle sticks were given characters of their own.
                    Assert.Equal(4, laChosen.Take(4).Distinct().Count());
                    Assert.All(laChosen.Take(4), lnChar => Assert.True(laUnlocked[lnChar]));
                }
            });
        }

        [Fact]
        public void DifficultyGoesToTheMostVotesFirstOnATieThenPlays()
        {
            GameThread.Run(() =>
            {
                using (GameSession lSession = new GameSession(2))
                {
                    lSession.ToCharacterSelect();
                    lSession.UntilState(eGameState.eStateDifficulty, 400);

                    // nobody votes: a tie at nothing, the first wins
                    lSession.Frames(2);
                    Assert.Equal(Game1.eDifficulty.eHard, lSession.mGame.meDifficulty);

                    // Medium (right) against Easy (up): the first wins
                    VirtualPads.Set(1, "LeftX", 1);
                    VirtualPads.Set(1, "RightY", 1);
                    lSession.Frames(2);
                    Assert.Equal(Game1.eDifficulty.eMedium, lSession.mGame.meDifficulty);

                    // two for Extreme (left) against one for Easy
                    VirtualPads.Set(1, "LeftX", -1);
                    // Pad 1's right stick is still up from the step before, which is the one vote
                    // for Easy.
                    VirtualPads.Set(2, "LeftX", -1);
                    lSession.Frames(2);
                    Assert.Equal(Game1.eDifficulty.eExtreme, lSession.mGame.meDifficulty);

                    // The vote carries into play: Extreme gives a maximum speed of 4 and its own
                    // song two frames in.
                    lSession.UntilState(eGameState.eStatePlaying, 400);
                    Assert.Equal(Game1.eDifficulty.eExtreme, lSession.mGame.meDifficulty);
                    Assert.Equal(4f, lSession.mGame.GetMaxSpeed());
                    lSession.Frames(2);
                    Assert.Same(lSession.mGame.mRenderObjects.mSFX_Extreme_Music, MediaPlayer.Queue.ActiveSong);
                }
            });
        }

        [Fact]
        public void PlayScrollsFasterMovesPlayersAndTheSawsTakeThem()
        {
            GameThread.Run(() =>
            {
                using (GameSession lSession = new GameSession(1))
                {
                    // In this session players 0 and 4 play and player 1 does not.
                    lSession.ToPlaying();
                    Game1 lGame = lSession.mGame;
                    lSession.Frames(2);
                    Assert.Same(lGame.mRenderObjects.mSFX_Hard_Music, MediaPlayer.Queue.ActiveSong);
                    Assert.True(lGame.maPlayers[0].IsAlive() && lGame.maPlayers[4].IsAlive());
                    Assert.False(lGame.maPlayers[1].IsAlive());

                    // Speed, score and both X positions are taken before the sticks move, so each
                    // can be compared after 20 frames.
                    float lrSpeed = lGame.mLevel.mrSpeed;
                    int lnScore = lGame.mLevel.mnScore;
                    // both sticks right: a row has one hole, so one of the two at least is on a block and runs
                    float lrX0 = ((Vector2)GameSession.Peek(lGame.maPlayers[0], "mPos")).X;
                    float lrX4 = ((Vector2)GameSession.Peek(lGame.maPlayers[4], "mPos")).X;
                    VirtualPads.Set(1, "LeftX", 1);
                    VirtualPads.Set(1, "RightX", 1);
                    lSession.Frames(20);
                    Assert.True(lGame.mLevel.mrSpeed > lrSpeed);
                    Assert.True(lGame.mLevel.mnScore > lnScore);
                    Assert.True(((Vector2)GameSession.Peek(lGame.maPlayers[0], "mPos")).X > lrX0
                                || ((Vector2)GameSession.Peek(lGame.maPlayers[4], "mPos")).X > lrX4);

                    // the rows carry them up into the saws
                    lSession.Until(() => !lGame.maPlayers[0].IsAlive() || !lGame.maPlayers[4].IsAlive(), 1500);
                    // Each dead player accounts for four bloody saws: one death gives 4, both give
                    // 8.
                    Assert.Equal(4 * new[] { 0, 4 }.Count(n => !lGame.maPlayers[n].IsAlive()), lGame.mnNumBloodySaws);
                }
            });
        }

        [Fact]
        public void PauseLowersTheSoundHoldsTheRoundAndHoldingYQuits()
        {
            GameThread.Run(() =>
            {
                using (GameSession lSession = new GameSession(1))
                {
                    lSession.ToPlaying();
                    lSession.Frames(20);
                    // Start pauses: music and sound effects both drop to a quarter, and the score
                    // stays put over 20 frames.
                    lSession.Press(1, "Start");
                    Assert.Equal(0.25f, MediaPlayer.Volume);
                    Assert.Equal(0.25f, SoundEffect.MasterVolume);
                    int lnScore = lSession.mGame.mLevel.mnScore;
                    lSession.Frames(20);
                    Assert.Equal(lnScore, lSession.mGame.mLevel.mnScore);

                    // X while paused prints a text containing marketplace, caught from the
                    // console.
                    string lSaid = lSession.Console(() => lSession.Press(1, "X"));
                    Assert.Contains("marketplace", lSaid);

                    // B resumes: the music returns to full volume and the score climbs again.
                    lSession.Press(1, "B");
                    Assert.Equal(1f, MediaPlayer.Volume);
                    lSession.Frames(20);
                    Assert.True(lSession.mGame.mLevel.mnScore > lnScore);

                    // held for 5 s: 313 updates of 16 ms
                    lSession.Press(1, "Start");
                    int lnUpdates = 0;
                    lSession.Watch(() => lnUpdates++);
                    VirtualPads.Set(1, "Y", 1);
                    lSession.Until(() => lSession.HasExited, 400);
                    // 5 s over 16 ms is 312.5 updates, so a range of 312 to 316 is accepted rather
                    // than one value.
                    Assert.InRange(lnUpdates, 312, 316);
                }
            });
        }

        [Fact]
        public void AnUnpluggedPadHoldsTheRoundUntilItIsBack()
        {
            GameThread.Run(() =>
            {
                using (GameSession lSession = new GameSession(2))
                {
                    lSession.ToPlaying();
                    lSession.Frames(5);

                    // Unplugging pad 2 flags player 1 as disconnected within three frames and
                    // stops the score for 30 frames.
                    VirtualPads.Detach(2);
                    lSession.Frames(3);
                    Assert.True(lSession.mGame.maPlayers[1].mbJoystickDisconnected);
                    int lnScore = lSession.mGame.mLevel.mnScore;
                    lSession.Frames(30);
                    Assert.Equal(lnScore, lSession.mGame.mLevel.mnScore);

                    // Plugging it back clears the flag and the round carries on; Attach works
                    // again because Detach cleared the pad's slot.
                    VirtualPads.Attach(2);
                    lSession.Frames(3);
                    Assert.False(lSession.mGame.maPlayers[1].mbJoystickDisconnected);
                    lSession.Frames(10);
                    Assert.True(lSession.mGame.mLevel.mnScore > lnScore);
                }
            });
        }

        [Fact]
        public void TheLastAliveWinsAllDeadIsADrawAndResultsFollowFiveSecondsLater()
        {
            GameThread.Run(() =>
            {
                using (GameSession lSession = new GameSession(1))
                {
                    lSession.ToPlaying();
                    Game1 lGame = lSession.mGame;
                    lSession.Frames(5);

                    // The counter starts before the first death, so its 312 to 316 updates measure
                    // from there to the results screen.
                    int lnUpdates = 0;
                    lSession.Watch(() => lnUpdates++);
                    // With player 4 dead, player 0 is the last alive: winner 0 and the win song.
                    lGame.maPlayers[4].Murder();
                    lSession.Frames(2);
                    Assert.Equal(0, GameSession.Peek(lGame, "mnWinnerID"));
                    Assert.Same(lGame.mRenderObjects.mSFXWin, MediaPlayer.Queue.ActiveSong);

                    // Killing the last one too turns the result into a draw, winner -1, with the
                    // draw song.
                    lGame.maPlayers[0].Murder();
                    lSession.Frames(2);
                    Assert.Equal(-1, GameSession.Peek(lGame, "mnWinnerID"));
                    Assert.Same(lGame.mRenderObjects.mSFXDraw, MediaPlayer.Queue.ActiveSong);

                    lSession.UntilState(eGameState.eStateResults, 400);
                    Assert.InRange(lnUpdates, 312, 316);
                }
            });
        }

        [Fact]
        public void ResultsUnlockACharacterForTheHighScoreThenTheFullGamePlaysOn()
        {
            GameThread.Run(() =>
            {
                // Full game rather than trial for this fact only; finally puts the trial back even
                // when an assertion fails.
                Guide.SimulateTrialMode = false;
                try
                {
                    using (GameSession lSession = new GameSession(1))
                    {
                        lSession.ToPlaying();
                        Game1 lGame = lSession.mGame;
                        // Three characters are unlocked at the start; 30 frames of play earn the
                        // score that unlocks a fourth at the results.
                        Assert.Equal(3, Unlocked(lSession));
                        lSession.Frames(30);
                        lGame.maPlayers[0].Murder();
                        lGame.maPlayers[4].Murder();

                        lSession.UntilState(eGameState.eStateResults, 400);
                        Assert.Equal(4, Unlocked(lSession));
                        Assert.NotEqual(-1, GameSession.Peek(lGame, "mnLastCharUnlocked"));
                        Assert.Same(lGame.mRenderObjects.mSFXUnlock, MediaPlayer.Queue.ActiveSong);

                        // After the results the full game returns to character select instead of
                        // exiting.
                        lSession.UntilState(eGameState.eStateCharacter, 400);
                        Assert.False(lSession.HasExited);
                    }
                }
                finally
                {
                    Guide.SimulateTrialMode = true;
                }
            });
        }

        [Fact]
        public void TheTrialOffersTheMarketplaceAndExitsAfterTheFirstResults()
        {
            GameThread.Run(() =>
            {
                using (GameSession lSession = new GameSession(1))
                {
                    lSession.ToPlaying();
                    // This session starts in trial mode.
                    Assert.True((bool)GameSession.Peek(lSession.mGame, "mbIsDemo"));
                    lSession.mGame.maPlayers[0].Murder();
                    lSession.mGame.maPlayers[4].Murder();
                    lSession.UntilState(eGameState.eStateResults, 400);

                    // The marketplace offer is printed while waiting for the exit, and the game
                    // exits still on the results screen.
                    string lSaid = lSession.Console(() => lSession.Until(() => lSession.HasExited, 400));
                    Assert.Contains("marketplace offer shown to player One", lSaid);
                    Assert.Equal(eGameState.eStateResults, lSession.State);
                }
            });
        }

        [Fact]
        public void EachStateSetsTheGamersPresence()
        {
            GameThread.Run(() =>
            {
                using (GameSession lSession = new GameSession(1))
                {
                    // Fetched once from player one's signed-in gamer; each assertion reads the
                    // mode the current state has set on it.
                    GamerPresence lPresence = Gamer.SignedInGamers[PlayerIndex.One].Presence;
                    lSession.UntilState(eGameState.eStateTitle);
                    // One frame after each state change lets the new state set its presence.
                    lSession.Frames(1);
                    Assert.Equal(GamerPresenceMode.AtMenu, lPresence.PresenceMode);

                    lSession.Press(1, "Start");
                    Assert.Equal(GamerPresenceMode.CustomizingPlayer, lPresence.PresenceMode);

                    lSession.UntilState(eGameState.eStateDifficulty, 400);
                    lSession.Frames(1);
                    Assert.Equal(GamerPresenceMode.ConfiguringSettings, lPresence.PresenceMode);

                    lSession.UntilState(eGameState.eStatePlaying, 400);
                    lSession.Frames(30);
                    // In play the presence shows the score, which is positive after 30 frames.
                    Assert.Equal(GamerPresenceMode.Score, lPresence.PresenceMode);
                    Assert.True(lPresence.PresenceValue > 0);

                    lSession.mGame.maPlayers[0].Murder();
                    lSession.mGame.maPlayers[4].Murder();
                    lSession.UntilState(eGameState.eStateResults, 400);
                    lSession.Frames(1);
                    Assert.Equal(GamerPresenceMode.GameOver, lPresence.PresenceMode);
                }
            });
        }
    }
}

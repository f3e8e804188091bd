/*
 * Checks the game's rules by driving real game objects on the shared game thread. The level is
 * read back tile by tile through IsTileHere, players are stepped frame by frame against the loaded
 * game's level, and the difficulty getters are read directly. Each test builds a GameSession
 * inside GameThread.Run and disposes it before the test ends. Player tests first wait for the
 * title state and then use the game's own level, particle system and sprite batch.
 */
using System.Linq;
using GamePadStandIn;
using Microsoft.Xna.Framework;
using Xunit;

namespace FallDown.Tests
{
    /// <summary>
    /// The rules the game's jobs rest on: the level's rows, the players' falls and walls, the difficulties.
    /// </summary>
    public class GameRuleTests
    {
        /// <summary>
        /// Block edge in pixels; Row samples column centres at n * 128 + 64.
        /// </summary>
        const int V_BLOCK = 128;

        // Row y of the level as the player sees it: true where a block stands.
        static bool[] Row(Level lLevel, int lnRow)
        {
            // Subtracting mrScroll makes a row index follow the screen as the level scrolls; at
            // scroll 0, row 4 is sampled at y = 4 * 128 + 64 = 576.
            return Enumerable.Range(0, 10)
                .Select(x => lLevel.IsTileHere(new Vector2(x * V_BLOCK + 64, lnRow * V_BLOCK + 64 - lLevel.mrScroll)))
                .ToArray();
        }

        /// <summary>
        /// Over rows 0 to 39, columns 0 and 9 must be solid walls; even rows have exactly one hole,
        /// and odd rows have 8 empty cells, so only the walls stand.
        /// </summary>
        static void AssertRowsWellFormed(Level lLevel)
        {
            for (int y = 0; y < 40; y++)
            {
                bool[] laRow = Row(lLevel, y);
                Assert.True(laRow[0] && laRow[9], "walls on row " + y);
                int lnEmpty = laRow.Count(lb => !lb);
                Assert.Equal(y % 2 == 0 ? 1 : 8, lnEmpty);
            }
        }

        [Fact]
        public void EveryOtherRowIsFullButOneHoleBetweenWallsAndOutsideIsSolid()
        {
            GameThread.Run(() =>
            {
                using (GameSession lSession = new GameSession(0))
                {
                    Level lLevel = new Level(lSession.mGame);
                    AssertRowsWellFormed(lLevel);

                    // Points just beyond each edge (left of x = 0, above y = 0, past 20 blocks
                    // across, past 60 blocks down) all read as solid.
                    Assert.True(lLevel.IsTileHere(new Vector2(-1, 300)));
                    Assert.True(lLevel.IsTileHere(new Vector2(300, -1)));
                    Assert.True(lLevel.IsTileHere(new Vector2(20 * V_BLOCK + 1, 300)));
                    Assert.True(lLevel.IsTileHere(new Vector2(300, 60 * V_BLOCK + 1)));
                }
            });
        }

        [Fact]
        public void ScrollingRegeneratesTheRowsAndTheScoreCarriesOn()
        {
            GameThread.Run(() =>
            {
                using (GameSession lSession = new GameSession(0))
                {
                    Level lLevel = new Level(lSession.mGame);
                    // Rows 20 to 39 before any scrolling, to compare after the wrap.
                    bool[][] laOldRows = Enumerable.Range(20, 20).Select(y => Row(lLevel, y)).ToArray();

                    float lrSpeed = lLevel.mrSpeed;
                    float lrScroll;
                    do
                    {
                        // the score is the scroll until the rows are regenerated
                        Assert.Equal((int)lLevel.mrScroll, lLevel.mnScore);
                        lrScroll = lLevel.mrScroll;
                        // Half-second steps go on until mrScroll stops growing, which marks the
                        // update where the scroll fell back and the rows were regenerated.
                        lLevel.Update(0.5f);
                    }
                    while (lLevel.mrScroll > lrScroll);

                    // the rows that were below are now on top, and new ones below them
                    Assert.True(lLevel.mrSpeed > lrSpeed);
                    // The score keeps the 20 rows scrolled away, 20 * 2 * 64 = 2560 pixels, plus
                    // the new scroll, so it does not drop back with mrScroll.
                    Assert.Equal(20 * 2 * 64 + (int)lLevel.mrScroll, lLevel.mnScore);
                    for (int y = 0; y < 20; y++)
                    {
                        Assert.Equal(laOldRows[y], Row(lLevel, y));
                    }
                    AssertRowsWellFormed(lLevel);
                }
            });
        }

        // A player of pad 1 on the loaded game's level, stepped as the game steps it.
        sealed class LonePlayer
        {
            public readonly Player mPlayer;
            readonly Game1 mGame;

            public LonePlayer(Game1 lGame, int lnColumn, float lrY)
            {
                mGame = lGame;
                // x is lnColumn * 128, the column's left edge, not its centre.
                mPlayer = new Player(mGame, PlayerIndex.One, Player.eLeftOrRight.Left, 0, new Vector2(lnColumn * V_BLOCK, lrY), 0);
            }

            public Vector2 Pos { get { return (Vector2)GameSession.Peek(mPlayer, "mPos"); } }

            /// <summary>
            /// Per frame: optional level scroll, a 1/60 s player update, a particle update, then
            /// Render between spriteBatch.Begin and End.
            /// </summary>
            public void Frames(int lnFrames, bool lbScroll = false)
            {
                for (int i = 0; i < lnFrames; i++)
                {
                    if (lbScroll)
                        mGame.mLevel.Update(1 / 60f);
                    mPlayer.Update(1 / 60f, 1, true);
                    mGame.mParticleSystem.Update(new GameTime(), Vector2.Zero);
                    mGame.spriteBatch.Begin();
                    mPlayer.Render();
                    mGame.spriteBatch.End();
                }
            }
        }

        static Game1 LoadedGame(GameSession lSession)
        {
            lSession.UntilState(Game1.eGameState.eStateTitle);
            return lSession.mGame;
        }

        [Fact]
        public void APlayerLandsInSmokeOnABlockAndFallsThroughAHole()
        {
            GameThread.Run(() =>
            {
                using (GameSession lSession = new GameSession(1))
                {
                    Game1 lGame = LoadedGame(lSession);
                    // Row 4 is even, so it has exactly one hole.
                    int lnHole = System.Array.IndexOf(Row(lGame.mLevel, 4), false);

                    // above row 4 (top at 512), beside its hole
                    LonePlayer lLone = new LonePlayer(lGame, lnHole == 1 ? 2 : 1, 300);
                    lLone.Frames(60);
                    // Pos.Y + 112 is the point compared with block tops; after 60 frames it must
                    // rest within 4 pixels of row 4's top at 512, and the landing must leave
                    // particles active.
                    Assert.InRange(lLone.Pos.Y + 112, 4 * V_BLOCK, 4 * V_BLOCK + 4);
                    Assert.True(lGame.mParticleSystem.mnNumActiveParticles > 0);

                    lLone = new LonePlayer(lGame, lnHole, 300);
                    lLone.Frames(60);
                    // Started over the hole, it must pass the bottom of row 4, 5 * 128 = 640.
                    Assert.True(lLone.Pos.Y + 112 > 5 * V_BLOCK);
                }
            });
        }

        [Fact]
        public void TheWallStopsAPlayerAndTheSawsKillOneCarriedToTheTop()
        {
            GameThread.Run(() =>
            {
                using (GameSession lSession = new GameSession(1))
                {
                    Game1 lGame = LoadedGame(lSession);
                    // y + 112 = 256, the top of row 2.
                    LonePlayer lLone = new LonePlayer(lGame, 1, 2 * V_BLOCK - 112);
                    VirtualPads.Set(1, "LeftX", -1);
                    lLone.Frames(120);
                    VirtualPads.Set(1, "LeftX", 0);
                    // Column 0 is the wall, so after 120 frames pushing left x must stop between
                    // 64 and 128.
                    Assert.InRange(lLone.Pos.X, V_BLOCK / 2, V_BLOCK);

                    // standing on a block of row 2, the scroll takes it past the top
                    int lnSolid = System.Array.IndexOf(Row(lGame.mLevel, 2), true, 1);
                    lLone = new LonePlayer(lGame, lnSolid, 2 * V_BLOCK - 112);
                    lLone.Frames(30);
                    Assert.True(lLone.mPlayer.IsAlive());
                    // 120 scrolled frames must carry the player past the top, kill it and count 4
                    // bloody saws.
                    lLone.Frames(120, true);
                    Assert.False(lLone.mPlayer.IsAlive());
                    Assert.Equal(4, lGame.mnNumBloodySaws);
                }
            });
        }

        [Fact]
        public void EachDifficultySetsItsOwnAccelerationFrictionGravityAndTopSpeed()
        {
            GameThread.Run(() =>
            {
                using (GameSession lSession = new GameSession(0))
                {
                    Game1 lGame = lSession.mGame;
                    // Rows follow the enum values 0 to 3: acceleration, friction, gravity, top
                    // speed.
                    float[][] laExpected =
                    {
                        new float[] { 2.05f, 0.9f, 0.75f, 16f },    // Hard
                        new float[] { 0.75f, 0.975f, 0.2f, 9f },    // Medium
                        new float[] { 0.4f, 0.96f, 0.097f, 8f },    // Easy
                        new float[] { 1.75f, 0.975f, 0.2f, 4f },    // Extreme
                    };
                    for (int i = 0; i < 4; i++)
                    {
                        lGame.meDifficulty = (Game1.eDifficulty)i;
                        Assert.Equal(laExpected[i], new[] { lGame.GetAccel(), lGame.GetFriction(), lGame.GetGravity(), lGame.GetMaxSpeed() });
                    }
                }
            });
        }
    }
}

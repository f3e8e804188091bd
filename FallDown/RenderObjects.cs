/*
 * Loads the game's font, textures, sound effects and songs through the game's content manager, in
 * small steps, so a caller can spread loading over many calls. Preload fetches the font and one
 * logo. Each later call to Load then moves an eLoadStatus state machine forward. mnNextPlayer is
 * the shared cursor, first over the 21 player sprites and then over the 8 tile and death-sound
 * pairs. Each asset lands in a public field for other code to read, and mStatusString holds text
 * for the current stage.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace FallDown
{
    /// <summary>
    /// Holds references to every loaded asset; each field stays null until the Load stage that
    /// fills it has run.
    /// </summary>
    public class RenderObjects
    {
        /// <summary>
        /// Load stages in the order Load visits them; the state only ever moves forward, and Other4
        /// loads nothing.
        /// </summary>
        public enum eLoadStatus
        {
            PreLoadDone,
            Players, 
            Other1,
            Other2,
            Other3,
            Other4,
            Other5,
            Other6,
            Other7,
            Other8,
            Other9,
            Other99,
            Done
        }

        /// <summary>
        /// Source of the Content manager used for every load; set once in the constructor.
        /// </summary>
        private Game1 mGame = null;

        public Texture2D mTitleScreenTop = null;
        public Texture2D mTitleScreenBot = null;
        /// <summary>
        /// Indexed by player number 0 to 20, filled one entry per Load call during the Players
        /// stage.
        /// </summary>
        public Texture2D[] maPlayerSprites = null;
        /// <summary>
        /// Eight tile textures named Blokkie_0 to Blokkie_7, loaded during Other2 at the same index
        /// as the matching death sound.
        /// </summary>
        public Texture2D[] maTiles = null;
        public Texture2D mLevelTiles = null;

        public Texture2D mCollideTile = null;
        public Texture2D mBackTile = null;
        public Texture2D mSaws = null;
        public Texture2D mBloodySaws = null;
        public Texture2D mVeryBloodySaws = null;

        public Texture2D mGoodLogo = null;
        public Texture2D mEvilLogo = null;
        public Texture2D mTinkerLogo = null;
        public Texture2D mPGLogo = null;

        public Texture2D mChooseBackD = null;

        public Texture2D mTutorial = null;

        public Texture2D mDifficultyBack = null;
        public Texture2D mDifficultyEasy = null;
        public Texture2D mDifficultyMedium = null;
        public Texture2D mDifficultyHard = null;
        public Texture2D mDifficultyExtreme = null;

        public Texture2D mLeftThumb = null;
        public Texture2D mRightThumb = null;
        public Texture2D mYButton = null;
        public Texture2D mXButton = null;
        public Texture2D mSmoke = null;
        public Texture2D mTinkerSmall = null;
        public Texture2D mXboxLights = null;

        public Texture2D mSpeedLines = null;

        public SoundEffect mSFXSawIntro = null;
        public Song mSFX120BPMMusic = null;
        public Song mSFX_Easy_Music = null;
        public Song mSFX_Medium_Music = null;
        public Song mSFX_Hard_Music = null;
        public Song mSFX_Extreme_Music = null;
        public Song mSFX170BPMMusic = null;

        public Song mSFXDraw = null;
        public Song mSFXTitle = null;
        public Song mSFXCharSel = null;

        public SoundEffect mSFXSelect = null;
        public SoundEffect mSFXCharHighlight = null;

        /// <summary>
        /// Not allocated until the Other8 stage, so these arrays are null before then, unlike the
        /// arrays created in the constructor.
        /// </summary>
        public SoundEffect[] mSFXCharFall;
        public SoundEffect[] mSFXCharLand;

        public SoundEffect mSFXSplat = null;
        public SoundEffect mQuitSound = null;
        public SoundEffect mTicker = null;

        public SoundEffect mEvilIntro = null;
        public SoundEffect mSawBladeIntro = null;
        public SoundEffect mSFXSHING = null;

        /// <summary>
        /// Eight death sounds, index-matched to maTiles because the same cursor value loads both.
        /// </summary>
        public SoundEffect[] mSFXDeath = null;
        public SoundEffect mSFXLevelSpeedup = null;
        public SoundEffect mCymbal = null;

        public Song mSFXWin = null;
        public Song mSFXUnlock = null;

        /// <summary>
        /// Text for the current stage; it reads "Sharpening Blades..." from stage Other1 until
        /// loading ends and is not changed afterwards.
        /// </summary>
        public string mStatusString = null;
        public SpriteFont mFont = null;

        /// <summary>
        /// Sizes maPlayerSprites and bounds the Players stage; the if chain in Load covers only
        /// indices 0 to 20, so both must agree with 21.
        /// </summary>
        public int mNumPlayers = 21;
        /// <summary>
        /// Cursor shared by two stages: player sprite index during Players, then reset to 0 and
        /// used as tile and death-sound index during Other2.
        /// </summary>
        private int mnNextPlayer = 0;

        /// <summary>
        /// Defaults to PreLoadDone, the enum's first and zero-valued member, so Load starts at the
        /// right stage even if Preload was never called, though mFont and mEvilLogo would then stay
        /// null.
        /// </summary>
        public eLoadStatus meLoadStatus;

        /// <summary>
        /// Allocates the fixed-size arrays and the status text but loads nothing; all loading waits
        /// for Preload and Load.
        /// </summary>
        public RenderObjects(Game1 lGame)
        {
            mGame = lGame;
            maPlayerSprites = new Texture2D[mNumPlayers];
            maTiles = new Texture2D[8];
            mSFXDeath = new SoundEffect[8];

            mnNextPlayer = 0;
            mStatusString = "Preparing Load";
        }

        /// <summary>
        /// Loads the font and one logo in a single call and marks the machine ready for the first
        /// Load step.
        /// </summary>
        public void Preload()
        {
            mFont = mGame.Content.Load<SpriteFont>("Impact");
            mEvilLogo = mGame.Content.Load<Texture2D>("Sprites//FalldownLogo_Evil");
            meLoadStatus = eLoadStatus.PreLoadDone;
        }

        /// <summary>
        /// Performs one step per call and returns true only on a call that finds loading already
        /// Done. Traced: call 1 loads the PG logo; calls 2 to 22 load one player sprite each. Call
        /// 23 loads the Tinker logo and runs Other1. Calls 24 to 31 load one tile and death sound
        /// each. Call 32 runs Other3 through Other99 together, ending at Done, but still returns
        /// false. Call 33 is the first to return true.
        /// </summary>
        public bool Load()
        {
            // The first stages form an else-if chain, so at most one of PreLoadDone and Players
            // runs per call.
            if (meLoadStatus == eLoadStatus.PreLoadDone)
            {
                mPGLogo = mGame.Content.Load<Texture2D>("Sprites//PG_720p");
                mStatusString = "Preparing load...";
                meLoadStatus = eLoadStatus.Players;
            }
            else if (meLoadStatus == eLoadStatus.Players)
            {
                // While the cursor is below 21, one sprite is loaded per call; the call that finds
                // the cursor at 21 moves on to the next stage instead.
                if (mnNextPlayer < mNumPlayers)
                {
                    if (mnNextPlayer == 0)
                    {
                        maPlayerSprites[0] = mGame.Content.Load<Texture2D>("Players//Builder");
                    }
                    if (mnNextPlayer == 1)
                    {
                        maPlayerSprites[1] = mGame.Content.Load<Texture2D>("Players//Burglar");
                    }
                    if (mnNextPlayer == 2)
                    {
                        maPlayerSprites[2] = mGame.Content.Load<Texture2D>("Players//Trooper");
                    }
                    if (mnNextPlayer == 3)
                    {
                        maPlayerSprites[3] = mGame.Content.Load<Texture2D>("Players//Chef");
                    }
                    if (mnNextPlayer == 4)
                    {
                        maPlayerSprites[4] = mGame.Content.Load<Texture2D>("Players//ER Doctor");
                    }
                    if (mnNextPlayer == 5)
                    {
                        maPlayerSprites[5] = mGame.Content.Load<Texture2D>("Players//Executioner");
                    }
                    if (mnNextPlayer == 6)
                    {
                        maPlayerSprites[6] = mGame.Content.Load<Texture2D>("Players//Geek");
                    }
                    if (mnNextPlayer == 7)
                    {
                        maPlayerSprites[7] = mGame.Content.Load<Texture2D>("Players//Green Alien");
                    }
                    if (mnNextPlayer == 8)
                    {
                        maPlayerSprites[8] = mGame.Content.Load<Texture2D>("Players//Hippie");
                    }
                    if (mnNextPlayer == 9)
                    {
                        maPlayerSprites[9] = mGame.Content.Load<Texture2D>("Players//Medieval Knight");
                    }
                    if (mnNextPlayer == 10)
                    {
                        maPlayerSprites[10] = mGame.Content.Load<Texture2D>("Players//Monkey");
                    }
                    if (mnNextPlayer == 11)
                    {
                        maPlayerSprites[11] = mGame.Content.Load<Texture2D>("Players//Motorcycle Cop");
                    }
                    if (mnNextPlayer == 12)
                    {
                        maPlayerSprites[12] = mGame.Content.Load<Texture2D>("Players//PirateBoy");
                    }
                    if (mnNextPlayer == 13)
                    {
                        maPlayerSprites[13] = mGame.Content.Load<Texture2D>("Players//Punk");
                    }
                    if (mnNextPlayer == 14)
                    {
                        maPlayerSprites[14] = mGame.Content.Load<Texture2D>("Players//Robin Hood");
                    }
                    if (mnNextPlayer == 15)
                    {
                        maPlayerSprites[15] = mGame.Content.Load<Texture2D>("Players//Robot");
                    }
                    if (mnNextPlayer == 16)
                    {
                        maPlayerSprites[16] = mGame.Content.Load<Texture2D>("Players//Robot_Silver");
                    }
                    if (mnNextPlayer == 17)
                    {
                        maPlayerSprites[17] = mGame.Content.Load<Texture2D>("Players//SkullyTom");
                    }
                    if (mnNextPlayer == 18)
                    {
                        maPlayerSprites[18] = mGame.Content.Load<Texture2D>("Players//Soldier");
                    }
                    if (mnNextPlayer == 19)
                    {
                        maPlayerSprites[19] = mGame.Content.Load<Texture2D>("Players//Stormtrooper");
                    }
                    if (mnNextPlayer == 20)
                    {
                        maPlayerSprites[20] = mGame.Content.Load<Texture2D>("Players//Trekkie");
                    }
                    // The status text changes only on the first pass through this branch but is
                    // reassigned on every sprite call.
                    mStatusString = "Loading...";
                    // Advanced after the load, so the cursor always names the next sprite to
                    // fetch.
                    mnNextPlayer++;
                }
                else
                {
                    // Setting Other1 here lets the separate if below run the Other1 stage in this
                    // same call.
                    mTinkerLogo = mGame.Content.Load<Texture2D>("Sprites//SyraNoLogo");
                    meLoadStatus = eLoadStatus.Other1;
                }
            }

            // This starts a new if chain rather than continuing the one above, which is what lets
            // the Players-to-Other1 handoff fall straight through.
            if (meLoadStatus == eLoadStatus.Other1)
            {
                mStatusString = "Sharpening Blades...";
                mLevelTiles = mGame.Content.Load<Texture2D>("Sprites//tiles");
                mCollideTile = mGame.Content.Load<Texture2D>("Sprites//collidetile");
                mBackTile = mGame.Content.Load<Texture2D>("Sprites//backgtile");
                mSaws = mGame.Content.Load<Texture2D>("Sprites//circularsaw");
                mBloodySaws = mGame.Content.Load<Texture2D>("Sprites//circularsaw_bloody");
                meLoadStatus = eLoadStatus.Other2;
                // Resets the cursor so the Other2 stage can reuse it as a 0-based index into
                // maTiles and mSFXDeath.
                mnNextPlayer = 0;
            }
            else if (meLoadStatus == eLoadStatus.Other2)
            {
                // The cursor is appended to the asset name; for example, cursor 3 loads
                // "tiles//Blokkie_3" into maTiles[3] and "sfx//death_3" into mSFXDeath[3].
                string sFileName = "tiles//Blokkie_" + mnNextPlayer;
                maTiles[mnNextPlayer] = mGame.Content.Load<Texture2D>(sFileName);

                sFileName = "sfx//death_" + mnNextPlayer;
                mSFXDeath[mnNextPlayer] = mGame.Content.Load<SoundEffect>(sFileName);

                mnNextPlayer++;
                // After index 7 the cursor reaches 8, the size of both arrays, so the cymbal is
                // loaded and the stage ends before any out-of-range index is used.
                if (mnNextPlayer >= 8)
                {
                    mCymbal = mGame.Content.Load<SoundEffect>("SFX//Cymbal");

                    meLoadStatus = eLoadStatus.Other3;
                }
                // Returning here keeps each Other2 call to one tile and sound pair and stops the
                // fall-through below, so Other3 waits for the next call.
                return false;
            }
            else if (meLoadStatus == eLoadStatus.Other3)
            {
                // This block loads assets but leaves the state at Other3; the separate if just
                // below, run in the same call, loads more and advances to Other4.
                mSFXSawIntro = mGame.Content.Load<SoundEffect>(@"SFX\SawIntro2");
                mEvilIntro = mGame.Content.Load<SoundEffect>(@"SFX\Evil_Layer_2");
                mSawBladeIntro = mGame.Content.Load<SoundEffect>(@"SFX\SawBladeAttack");
                mSFXSHING = mGame.Content.Load<SoundEffect>(@"SFX\Syna_Max_shing_filtered");


                mSFX_Easy_Music = mGame.Content.Load<Song>(@"SFX\IngameEasy115bpm");
                mSFX_Medium_Music = mGame.Content.Load<Song>(@"SFX\IngameMedium125");
                mSFX_Hard_Music = mGame.Content.Load<Song>(@"SFX\IngameHard140bpm");
                mSFX_Extreme_Music = mGame.Content.Load<Song>(@"SFX\IngameExtreme160bpm");
            }

            if (meLoadStatus == eLoadStatus.Other3)
            {
                mGoodLogo = mGame.Content.Load<Texture2D>("Sprites//FalldownLogo_Nice");
                mChooseBackD = mGame.Content.Load<Texture2D>("Sprites//ChooseSaw2");

                mSFXWin = mGame.Content.Load<Song>("SFX//Win");
                mSFXUnlock = mGame.Content.Load<Song>("SFX//Unlock");

                meLoadStatus = eLoadStatus.Other4;
            }

            // Other4 loads nothing and passes straight to Other5 in the same call.
            if (meLoadStatus == eLoadStatus.Other4)
            {
                meLoadStatus = eLoadStatus.Other5;
            }
            
            // Each stage from here on is a separate if that advances the state, so one call
            // cascades through Other5 to Other99 in sequence.
            if (meLoadStatus == eLoadStatus.Other5)
            {
                mSpeedLines = mGame.Content.Load<Texture2D>(@"Sprites\speedlines");
                mSmoke = mGame.Content.Load<Texture2D>(@"Sprites\smoke");

                mSFXDraw = mGame.Content.Load<Song>(@"SFX\Draw");
                mSFXTitle = mGame.Content.Load<Song>(@"SFX\Title");
                mSFXCharSel = mGame.Content.Load<Song>(@"SFX\CharSel");

                meLoadStatus = eLoadStatus.Other6;
            }

            if (meLoadStatus == eLoadStatus.Other6)
            {
                mDifficultyBack = mGame.Content.Load<Texture2D>("Sprites//Difficulty_Back");
                mDifficultyEasy = mGame.Content.Load<Texture2D>("Sprites//Difficulty_Easy");
                mDifficultyMedium = mGame.Content.Load<Texture2D>("Sprites//Difficulty_Med");
                mDifficultyHard = mGame.Content.Load<Texture2D>("Sprites//Difficulty_Hard");
                mDifficultyExtreme = mGame.Content.Load<Texture2D>("Sprites//Difficulty_Extreme");
                meLoadStatus = eLoadStatus.Other7;
            }

            if (meLoadStatus == eLoadStatus.Other7)
            {
                mTitleScreenTop = mGame.Content.Load<Texture2D>("sprites//titletop");
                mTitleScreenBot = mGame.Content.Load<Texture2D>("sprites//titlebot");

                meLoadStatus = eLoadStatus.Other8;
            }

            if (meLoadStatus == eLoadStatus.Other8)
            {
                mSFXSelect = mGame.Content.Load<SoundEffect>("Sfx//HUD_Select2");
                mSFXCharHighlight = mGame.Content.Load<SoundEffect>("Sfx//HUD_Select");

                // The arrays are created here, sized to match the seven landing sounds and two
                // falling sounds loaded just below.
                mSFXCharFall = new SoundEffect[2];
                mSFXCharLand = new SoundEffect[7];

                mSFXCharFall[0] = mGame.Content.Load<SoundEffect>("Sfx//player_leave_platform_01");
                mSFXCharFall[1] = mGame.Content.Load<SoundEffect>("Sfx//player_leave_platform_02");

                mSFXCharLand[0] = mGame.Content.Load<SoundEffect>("Sfx//player_land_01");
                mSFXCharLand[1] = mGame.Content.Load<SoundEffect>("Sfx//player_land_02");
                mSFXCharLand[2] = mGame.Content.Load<SoundEffect>("Sfx//player_land_03");
                mSFXCharLand[3] = mGame.Content.Load<SoundEffect>("Sfx//player_land_04");
                mSFXCharLand[4] = mGame.Content.Load<SoundEffect>("Sfx//player_land_05");
                mSFXCharLand[5] = mGame.Content.Load<SoundEffect>("Sfx//player_land_06");
                mSFXCharLand[6] = mGame.Content.Load<SoundEffect>("Sfx//player_land_07");

                mSFXSplat = mGame.Content.Load<SoundEffect>("Sfx//ingame_player_splice_blood");
                mQuitSound = mGame.Content.Load<SoundEffect>("Sfx//HUD_QUIT");
                mTicker = mGame.Content.Load<SoundEffect>("SFX//HUD_TICKER");

                mVeryBloodySaws = mGame.Content.Load<Texture2D>("Sprites//circularsaw_really_bloody");

                meLoadStatus = eLoadStatus.Other9;
            }

            if (meLoadStatus == eLoadStatus.Other9)
            {
                mLeftThumb = mGame.Content.Load<Texture2D>("Sprites\\LeftThumbstick");
                mRightThumb = mGame.Content.Load<Texture2D>("Sprites\\RightThumbstick");
                mXboxLights = mGame.Content.Load<Texture2D>(@"Sprites\xboxcontrollerlights");

                mYButton = mGame.Content.Load<Texture2D>(@"Sprites\ButtonY");
                mXButton = mGame.Content.Load<Texture2D>(@"Sprites\ButtonX");

                meLoadStatus = eLoadStatus.Other99;
            }

            // Last stage; once it sets Done, no earlier block can match again.
            if (meLoadStatus == eLoadStatus.Other99)
            {
                mTutorial = mGame.Content.Load<Texture2D>(@"sprites\Tutorial2");

                mSFXLevelSpeedup = mGame.Content.Load<SoundEffect>(@"sfx\Tractorbeam2");

                mTinkerSmall = mGame.Content.Load<Texture2D>(@"sprites\Tinker_Logo");

                meLoadStatus = eLoadStatus.Done;
                // Returns false even though loading just finished, so the caller sees completion
                // only on the next call.
                return false;
            }

            // Reached by every call that neither takes an early return nor finishes in Other99; it
            // is true only once the state is Done, and stays true on all calls after that, which
            // load nothing more.
            return meLoadStatus == eLoadStatus.Done;
        }
    }
}

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using XNACommon;


namespace FallDown
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;

        public RenderObjects mRenderObjects;

        public Level		mLevel;

        public Player[] maPlayers;

        private int mnWinnerID;

        private int mnMaxPlayers = 8;
        private int mnNumSaws = 32;

        public XNACommon.PG2DParticleSystem mParticleSystem;

        private int V_CHAR_SELECT_TIME = 300;
        private int V_DIFF_SELECT_TIME = 330;
        private int V_MUSIC_START_WAIT = 100; // ms the music gets to start

        public String[] maStartStrings;        
        private float mrGap;
        private int mnCurrentHighScore;

        private int mnDifficulty;
        private String mDifficultyString;

        private float mrGameFPS;
        private float mrWallFPS;

        private int mnIterations;

        private bool mbPlayingDrawMusic;
        private bool mbPlayingWinMusic;
        private bool mbRequestedGameMusic;

        private bool mbIsDemo;

        public int mnDeathSoundDamper;
        private int mnCurrentConnectedJoysticks;

        private bool mbShownMarket;

        private XNACommon.XNAUVCoord mPlayerCore;

        private float mrTime;
        private int mnUpdates;

        private float[] mrBladeRot;

        private SoundEffectInstance mEvilInstance;
        private SoundEffectInstance mQuitInstance;
        private SoundEffectInstance mSawBladeIntro;
        
        private Vector2[] mPlayerOnTitle;

        public int mnNumBloodySaws;
        private float mrBladeSpeed;

        public enum eGameState
        {
            eStateUninitialised,
            eStateLoading,
            eStateTitle,
            eStateDifficulty,
            eStateEnterCharacter,
            eStateCharacter,
            eStatePlaying,
            eStateEnterResults,
            eStateResults,
        };

        public enum eDifficulty
        {
            eHard,
            eMedium,
            eEasy,
            eExtreme,
        };

        
        public eGameState meState;
        public eDifficulty meDifficulty;

        private float mrEndGameTimer;
        private float mrQuitTimer;

        public System.Random mRand;

        private bool mbJoystickDCd;

        private bool mbPause;
        private int mnPauseDebounce;

        public bool mbFirstRound;

        private bool[] mbCharacterUnlockStatus;
        private int mnNumCharsUnlocked;
        private int mnLastCharUnlocked;

        private int[] mnPlayerCharacter;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            this.mRenderObjects = new RenderObjects(this);

            // HD or bust!
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            
            graphics.IsFullScreen = true;

            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));
            
            this.mbIsDemo = false;

            mbFirstRound = true;

            if (Guide.IsTrialMode)
            {
                mbIsDemo = true;
            }

            mrTime = 0f;
            mnUpdates = 0;

            meState = eGameState.eStateUninitialised;

            mRand = new System.Random();

            XNALog.Init("Falldown PC");
        }

        private void SetupStartStrings()
        {
            maStartStrings = new String[30];
            maStartStrings[0] = "                 Press Start                 ";
            maStartStrings[1] = "Avoid the sawblades using the analogue stick!";
            maStartStrings[2] = "You can play with 2 characters per gamepad!";
            maStartStrings[3] = "Press Start... (or wait for more tips...)";

            maStartStrings[4] = "Choose a character with your analogue stick!";
            maStartStrings[5] = "     Then choose your difficulty!          ";
            maStartStrings[6] = "Press Start (or wait for even more tips!)";

            maStartStrings[7] = "You can share your pad with friends.";
            maStartStrings[8] = "     Team up for the highscore!     ";
            maStartStrings[9] = "Or use both sticks for double the action!";

            if (Guide.IsTrialMode)
            {
                maStartStrings[10] = "Demo mode time limit active! PRESS START!";
            }
            else
            {
                maStartStrings[10] = "          Thanks for buying!          ";
            }

            maStartStrings[11] = "     Didn't you want to play? :(     ";

            maStartStrings[12] = "     Falldown (c) 2008 IxmeNia     ";
            maStartStrings[13] = "          A Syrano Game          ";
            maStartStrings[14] = "Original Concept and coding : Alex Moor";

            maStartStrings[15] = "          Graphics by Jo Vale          ";
            maStartStrings[16] = "          Additional GFX by Chris Dunn          ";
            maStartStrings[17] = "          Additional GFX by Lee Hart          ";
            maStartStrings[18] = "          Additional GFX by Pat Rowe          ";
            maStartStrings[19] = "          Music by Kim Lowe          ";

            maStartStrings[20] = "     Additional Code by Dana Fry     ";

            // Xboxadvice.
            maStartStrings[21] = "     Start is on the right hand side";
            maStartStrings[22] = "          Actually, 'A' works too!          ";

            maStartStrings[23] = "     Check out www.ixmenia.example     ";
            maStartStrings[24] = "     We need to tighten up the graphics     ";
            maStartStrings[25] = "     on level three and design     ";
            maStartStrings[26] = "     another game this afternoon.     ";

            maStartStrings[27] = "     Greets to Max @ Blue Harbour     ";
            maStartStrings[28] = "               <3 to Terry!               ";

            maStartStrings[29] = "     Wrapping... (why not press start?)     ";
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        public SpriteBatch spriteBatch;

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            mRenderObjects.Preload();
        }

        protected override void UnloadContent()
        {
        }

        public float GetAccel()
        {
            if (meDifficulty == eDifficulty.eEasy)
            {
                return 0.4f;
            }
            else if (meDifficulty == eDifficulty.eMedium)
            {
                return 0.75f;
            }
            else if (meDifficulty == eDifficulty.eHard)
            {
                return 2.05f;
            }
            else if (meDifficulty == eDifficulty.eExtreme)
            {
                return 1.75f;
            }
            return 1.0f;
        }
        public float GetFriction()
        {
            if (meDifficulty == eDifficulty.eEasy)
            {
                return 0.96f;
            }
            else if (meDifficulty == eDifficulty.eMedium)
            {
                return 0.975f;
            }
            else if (meDifficulty == eDifficulty.eHard)
            {
                return 0.9f;
            }
            else if (meDifficulty == eDifficulty.eExtreme)
            {
                return 0.975f;
            }
            return 0.9f;
        }
        public float GetGravity()
        {
            if (meDifficulty == eDifficulty.eEasy)
            {
                return 0.097f;
            }
            else if (meDifficulty == eDifficulty.eMedium)
            {
                return 0.2f;
            }
            else if (meDifficulty == eDifficulty.eHard)
            {
                return 0.75f;
            }
            else if (meDifficulty == eDifficulty.eExtreme)
            {
                return 0.2f;
            }
            return 0.1f;
        }

        public float GetMaxSpeed()
        {
            if (meDifficulty == eDifficulty.eEasy)
            {
                return 8f;
            }
            else if (meDifficulty == eDifficulty.eMedium)
            {
                return 9f;
            }
            else if (meDifficulty == eDifficulty.eHard)
            {
                return 16f;
            }
            else if (meDifficulty == eDifficulty.eExtreme)
            {
                return 4f;
            }
            return 9f;
        }
        

        protected override void Update(GameTime gameTime)
        {
            mrGameFPS = 1000f / gameTime.ElapsedGameTime.Milliseconds;
            mrWallFPS = 1000f / gameTime.ElapsedGameTime.Milliseconds;

            float lrStep = gameTime.ElapsedGameTime.Milliseconds / 1000f;
            
            ///////////////////////////

            if (meState > eGameState.eStateLoading)
            {
                mParticleSystem.Update( gameTime,
                                        new Vector2( 0, 0 ) );
            }

            if (mnDeathSoundDamper > 0)
            {
                mnDeathSoundDamper--;
            }

            ///////////////////////////
            
            this.UpdatePresenceState();

            bool lbStart;
            Boolean lbQuit;

            if (meState == eGameState.eStatePlaying)
            {
                lbStart = false;
                if (this.maPlayers[0].mGamePadState.IsButtonDown(Buttons.Start))
                {
                    lbStart = true;
                }
                else if (this.maPlayers[1].mGamePadState.IsButtonDown(Buttons.Start))
                {
                    lbStart = true;
                }
                else if (this.maPlayers[2].mGamePadState.IsButtonDown(Buttons.Start))
                {
                    lbStart = true;
                }
                else if (this.maPlayers[3].mGamePadState.IsButtonDown(Buttons.Start))
                {
                    lbStart = true;
                }

                if ( mbPause )
                {
                    // check for key for marketplace
                    foreach (SignedInGamer sg in Gamer.SignedInGamers)
                    {
                        GamePadState gs = GamePad.GetState(sg.PlayerIndex);
                        if (gs.IsButtonDown(Buttons.X))
                        {
                            // check privileges before  give player the ability to enter purchase content dialog
                            SignedInGamer sigg = Gamer.SignedInGamers[sg.PlayerIndex];
                            if ( sigg.Privileges.AllowPurchaseContent )
                            {
                                Guide.ShowMarketplace(sg.PlayerIndex);
                            }
                        }
                    }
                    // B also toggles the pause
                    GamePadState lgp0 = GamePad.GetState(PlayerIndex.One);
                    if (lgp0.IsButtonDown(Buttons.B))
                    {
                        lbStart = true;
                    }

                    GamePadState lgp1 = GamePad.GetState(PlayerIndex.Two);
                    if (lgp1.IsButtonDown(Buttons.B))
                    {
                        lbStart = true;
                    }

                    GamePadState lgp2 = GamePad.GetState(PlayerIndex.Three);
                    if (lgp2.IsButtonDown(Buttons.B))
                    {
                        lbStart = true;
                    }

                    GamePadState lgp3 = GamePad.GetState(PlayerIndex.Four);
                    if (lgp3.IsButtonDown(Buttons.B))
                    {
                        lbStart = true;
                    }
                }

                // Update our "playing in trial mode" status every frame in case the guide closes.
                if (!Guide.IsTrialMode)
                {
                    mbIsDemo = false;
                }

                if (lbStart && mnPauseDebounce == 0)
                {
                    mbPause = !mbPause;

                    mnPauseDebounce = 15;

                    if (mbPause)
                    {
                        MediaPlayer.Volume = 0.25f;
                        SoundEffect.MasterVolume = 0.25f;
                    }
                    else
                    {
                        MediaPlayer.Volume = 1f;
                        SoundEffect.MasterVolume = 1f;
                    }
                }

                if (mbPause)
                {
                    lbQuit = false;

                    GamePadState lgp0 = GamePad.GetState(PlayerIndex.One);
                    if (lgp0.IsButtonDown(Buttons.Y))
                    {
                        lbQuit = true;
                    }

                    GamePadState lgp1 = GamePad.GetState(PlayerIndex.Two);
                    if (lgp1.IsButtonDown(Buttons.Y))
                    {
                        lbQuit = true;
                    }

                    GamePadState lgp2 = GamePad.GetState(PlayerIndex.Three);
                    if (lgp2.IsButtonDown(Buttons.Y))
                    {
                        lbQuit = true;
                    }

                    GamePadState lgp3 = GamePad.GetState(PlayerIndex.Four);
                    if (lgp3.IsButtonDown(Buttons.Y))
                    {
                        lbQuit = true;
                    }

                    if (lbQuit == false)
                    {
                        mrQuitTimer *= 0.9f;
                        if (mQuitInstance != null && (mQuitInstance.State == SoundState.Playing))
                        {
                            mQuitInstance.Volume = Math.Min(mrQuitTimer, 1f);
                        }
                    }
                    else
                    {
                        if (mQuitInstance == null)
                        {
                            mQuitInstance = mRenderObjects.mQuitSound.CreateInstance();
                            mQuitInstance.Play();
                        }
                        else if (mQuitInstance.State == SoundState.Stopped)
                        {
                            mQuitInstance = mRenderObjects.mQuitSound.CreateInstance();
                            mQuitInstance.Play();
                        }
                        else
                        {
                            mQuitInstance.Volume = 1.0f;
                        }
                        mrQuitTimer += lrStep;
                    }
                    if (mrQuitTimer > 5f)
                    {
                        this.Exit();
                    }
                }
                else
                {
                    mrQuitTimer *= 0.95f;
                }
                if (mnPauseDebounce > 0)
                {
                    mnPauseDebounce--;
                }

                // halt updates in various modes
                if (mbJoystickDCd || !this.IsActive || mbPause)
                {
                    lrStep = 0;
                }
                else
                {
                    mnUpdates++;
                }
            }
            else
            {
                mnUpdates++;
            }

            mrTime += lrStep;            

            // pass the amended deltaT;
            UpdateState(lrStep);

            base.Update(gameTime);
        }


        private void UpdatePresenceState()
        {
            switch (meState)
            {
                case eGameState.eStateLoading:
                    {
                        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                        {
                            gamer.Presence.PresenceMode = GamerPresenceMode.StartingGame;
                        }
                        break;
                    }
                case eGameState.eStateTitle:
                    {
                        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                        {
                            gamer.Presence.PresenceMode = GamerPresenceMode.AtMenu;
                        }
                        break;
                    }
                case eGameState.eStateDifficulty:
                    {
                        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                        {
                            gamer.Presence.PresenceMode = GamerPresenceMode.ConfiguringSettings;
                        }
                        break;
                    }
                case eGameState.eStateEnterCharacter:
                    {
                        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                        {
                            gamer.Presence.PresenceMode = GamerPresenceMode.CustomizingPlayer;
                        }
                        break;
                    }
                case eGameState.eStateCharacter:
                    {
                        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                        {
                            gamer.Presence.PresenceMode = GamerPresenceMode.CustomizingPlayer;
                        }
                        break;
                    }
                case eGameState.eStatePlaying:
                    {
                        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                        {
                            if (meDifficulty == eDifficulty.eEasy)
                            {
                                gamer.Presence.PresenceMode = GamerPresenceMode.DifficultyEasy;
                            }
                            if (meDifficulty == eDifficulty.eMedium)
                            {
                                gamer.Presence.PresenceMode = GamerPresenceMode.DifficultyMedium;
                            }
                            if (meDifficulty == eDifficulty.eHard)
                            {
                                gamer.Presence.PresenceMode = GamerPresenceMode.DifficultyHard;
                            }
                            if (meDifficulty == eDifficulty.eExtreme)
                            {
                                gamer.Presence.PresenceMode = GamerPresenceMode.DifficultyExtreme;
                            }

                            if (mLevel.mnScore >= mnCurrentHighScore)
                            {
                                gamer.Presence.PresenceMode = GamerPresenceMode.Score;
                                gamer.Presence.PresenceValue = mnCurrentHighScore;
                            }
                        }
                        break;
                    }
                case eGameState.eStateEnterResults:
                    {
                        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                        {
                            gamer.Presence.PresenceMode = GamerPresenceMode.GameOver;
                        }
                        break;
                    }
                case eGameState.eStateResults:
                    {
                        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                        {
                            gamer.Presence.PresenceMode = GamerPresenceMode.GameOver;
                        }
                        break;
                    }
                case eGameState.eStateUninitialised:
                    {
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        private void ResetFallingPlayers()
        {
            
            for (int i = 0; i < mRenderObjects.mNumPlayers; i++)
			{
				mPlayerOnTitle[i].X = mRand.Next( 0, 1280 );
    			mPlayerOnTitle[i].Y = mRand.Next( -1440, 0 );
			}
		}

        private void UpdateState(float lrStep)
        {
            switch (meState)
            {
                
                case eGameState.eStateUninitialised:
                    {
                        mLevel = new Level(this);

                        meState = eGameState.eStateLoading;
                        maPlayers = new Player[mnMaxPlayers];

                        mrBladeRot = new float[mnNumSaws];

                        mPlayerOnTitle = new Vector2[mRenderObjects.mNumPlayers];
						mbCharacterUnlockStatus = new bool[mRenderObjects.mNumPlayers];
                        mnPlayerCharacter = new int[mnMaxPlayers];

                        mPlayerCore = new XNAUVCoord(1024, 384, 128, 128);
						
                        mnCurrentHighScore = 0;
						
                        mParticleSystem = new XNACommon.PG2DParticleSystem();
                        mParticleSystem.Init (1.7777778f, this.Content, spriteBatch);

                        break;
                    }
                
                case eGameState.eStateLoading:
                    {
                        if ((mnUpdates % 3) == 0)
                        {
                            if (this.mRenderObjects.Load())
                            {
                                SetupStartStrings();

                                meState = eGameState.eStateTitle;
                                mrTime = 0f;
                                mnUpdates = 0;

                                mEvilInstance = mRenderObjects.mEvilIntro.CreateInstance();
                                mEvilInstance.Play();
                                mSawBladeIntro = mRenderObjects.mSawBladeIntro.CreateInstance();
                                mSawBladeIntro.Play();

                                ResetFallingPlayers();

                                break;
                            }
                        }
                        break;
                    }

                
                case eGameState.eStateTitle:
                    {
                        if (Keyboard.GetState().IsKeyDown(Keys.Space))
                        {
                            meState = eGameState.eStateEnterCharacter;
                        }

                        // Start or A on any gamepad
                        for (PlayerIndex lIndex = PlayerIndex.One; lIndex <= PlayerIndex.Four; lIndex++)
                        {
                            GamePadState lgp = GamePad.GetState(lIndex);
                            if (lgp.IsButtonDown(Buttons.Start) || lgp.IsButtonDown(Buttons.A))
                            {
                                meState = eGameState.eStateEnterCharacter;
                            }
                        }

                        if (meState == eGameState.eStateEnterCharacter)
                        {
                            mRenderObjects.mSFXSelect.Play();
                        }
                        break;
                    }
                case eGameState.eStateEnterCharacter:
                    {
                        mEvilInstance.Stop(true);
                        mSawBladeIntro.Stop(true);

                        for (int i = 0; i < mnMaxPlayers; i++)
                        {
                            mnPlayerCharacter[i] = -1;
                        }
                        
                        mnUpdates = 0;
                        // ensure enough chars are unlocked
                        EnsureEnoughCharsUnlocked();
                        TurnVibrationOff();

                        meState = eGameState.eStateCharacter;

                        if (MediaPlayer.GameHasControl)
                        {
                            MediaPlayer.Stop();
                            MediaPlayer.Play(mRenderObjects.mSFXCharSel);
                            MediaPlayer.IsRepeating = false;
                            System.Threading.SpinWait.SpinUntil(() => MediaPlayer.State == MediaState.Playing, V_MUSIC_START_WAIT);
                        }
                        break;
                    }
                case eGameState.eStateCharacter:
                    {
                        // ensure a time out
                        if (mnUpdates > V_CHAR_SELECT_TIME)
                        {
                            TurnVibrationOff();
                            AssignCharstoIdlePlayers();

                            meState = eGameState.eStateDifficulty;
                            mnUpdates = 0;
                            mrTime = 0f;
                        }
                        break;
                    }
                case eGameState.eStateDifficulty:
                    {
                        // ensure a time out
                        if (mnUpdates > V_DIFF_SELECT_TIME)
                        {
                            mRenderObjects.mCymbal.Play();

                            TurnVibrationOff();
                            meState = eGameState.eStatePlaying;
                            mnUpdates = 0;
                            mrTime = 0f;

                            ResetPlayers();
                        }
                        break;
                    }
                case eGameState.eStateEnterResults:
                    {
                        GC.Collect();

                        mbFirstRound = false;

                        mrTime = 0f;
                        mnUpdates = 0;

                        mnLastCharUnlocked = -1;

                        if (mLevel.mnScore == mnCurrentHighScore)
                        {
                            mnLastCharUnlocked = UnlockAChar();
                            
                            if (MediaPlayer.GameHasControl)
                            {
                                MediaPlayer.Play(mRenderObjects.mSFXUnlock);
                                MediaPlayer.IsRepeating = false;
                                System.Threading.SpinWait.SpinUntil(() => MediaPlayer.State == MediaState.Playing, V_MUSIC_START_WAIT);
                            }
                        }
                        else
                        {
                            mrTime = 99f;
                        }
                        
                        meState = eGameState.eStateResults;

                        break;
                    }
                
                case eGameState.eStateResults:
                    {
                        if (mrTime > 5f)
                        {
                            ResetPlayers();
                            mLevel.ResetLevel();
                            if (mbIsDemo == true)
                            {
                                foreach (SignedInGamer sg in Gamer.SignedInGamers)
                                {
                                    if (sg.Privileges.AllowPurchaseContent)
                                    {
                                        if (!mbShownMarket)
                                        {
                                            Guide.ShowMarketplace(sg.PlayerIndex);
                                            mbShownMarket = true;
                                        }
                                    }
                                }
                                if (mbShownMarket == false)
                                {
                                    Guide.ShowSignIn(1, true);
                                }
                                if (Guide.IsVisible)
                                {
                                    // Fix for exit problems
                                    break;
                                }
                                if (Guide.IsTrialMode)
                                {
                                    this.Exit();
                                    break;
                                }
                                mbIsDemo = false;
                            }
                            else
                            {
                                meState = eGameState.eStateEnterCharacter;
                            }
                        }
                        break;
                    }
                case eGameState.eStatePlaying:
                    {
                        if (mnUpdates == 30)
                        {
                            this.mRenderObjects.mSFXSawIntro.Play(0.75f, 0f, 0f);
                        }
                    
                        if (MediaPlayer.State == MediaState.Stopped &&
                            !mbRequestedGameMusic)
                        {
                            if (meDifficulty == eDifficulty.eEasy)
                            {
                                MediaPlayer.Play(mRenderObjects.mSFX_Easy_Music);
                            }
                            if (meDifficulty == eDifficulty.eMedium)
                            {
                                MediaPlayer.Play(mRenderObjects.mSFX_Medium_Music);
                            }
                            if (meDifficulty == eDifficulty.eHard)
                            {
                                MediaPlayer.Play(mRenderObjects.mSFX_Hard_Music);
                            }
                            if (meDifficulty == eDifficulty.eExtreme)
                            {
                                MediaPlayer.Play(mRenderObjects.mSFX_Extreme_Music);
                            }

                            MediaPlayer.IsRepeating = true;
                            mbRequestedGameMusic = true;
                        }

                        if (mLevel.mnScore >= mnCurrentHighScore)
                        {
                            mnCurrentHighScore = mLevel.mnScore;

                            // every new high score, the gap between gets smaller or vice versa
                            if (mnCurrentHighScore > 1000)
                            {
                                mrGap *= 0.98f;
                            }
                        }
                        else
                        {
                            mrGap = 1f;
                        }

                        if ((mnUpdates % 600) == 0)
                        {
                            if (meDifficulty == eDifficulty.eExtreme)
                            {
                                mnIterations++;
                                this.mRenderObjects.mSFXLevelSpeedup.Play();
                            }
                        }

                        mbJoystickDCd = false;
                        for (int i = 0; i < mnMaxPlayers; i++)
                        {
                            if (maPlayers[i].mbJoystickDisconnected == true)
                            {
                                lrStep = 0;
                                mbJoystickDCd = true;
                            }
                        }
                        mLevel.Update(lrStep);

                        int lnNumAlive = 0;
                        int lnWinnerID = -1;

                        for (int n = 0; n < mnMaxPlayers; n++)
                        {
                            for (int i = 0; i < mnIterations; i++)
                            {
                                bool lbUpdateStatus;
                                lbUpdateStatus = false;
                                if (i == 0)
                                {
                                    lbUpdateStatus = true;
                                }

                                maPlayers[n].Update(lrStep,
                                                    mnIterations,
                                                    lbUpdateStatus);
                            }
                            if (maPlayers[n].IsAlive() == true)
                            {
                                lnNumAlive++;
                                lnWinnerID = n;
                            }
                        }
                        if (lnNumAlive == 1 && lnWinnerID > -1)
                        {
                            mnWinnerID = lnWinnerID;

                            maPlayers[lnWinnerID].SetWinner();

                            if (!mbPlayingWinMusic)
                            {
                                MediaPlayer.Play(mRenderObjects.mSFXWin);
                                mbPlayingWinMusic = true;
                                MediaPlayer.IsRepeating = false;
                            }

                            for (int i = 0; i < mnMaxPlayers; i++)
                            {
                                maPlayers[i].HideFace();
                                if (i != lnWinnerID)
                                {
                                    maPlayers[i].HideLoser();
                                }
                            }
                        }

                        if (lnNumAlive == 0)
                        {
                            if (!mbPlayingDrawMusic)
                            {
                                MediaPlayer.Stop();
                                MediaPlayer.Play(mRenderObjects.mSFXDraw);
                                MediaPlayer.IsRepeating = false;
                                mbPlayingDrawMusic = true;
                            }
                            for (int i = 0; i < mnMaxPlayers; i++)
                            {
                                maPlayers[i].Murder();
                            }
                            lnWinnerID = -1;
                            mnWinnerID = -1;
                        }

                        if (lnNumAlive <= 1)
                        {
                            mLevel.SetLevelFinished();
                            mrEndGameTimer += lrStep;
                        }
                        else
                        {
                            mrEndGameTimer = 0f;
                        }
                        if (mrEndGameTimer > 5f)
                        {
                            meState = eGameState.eStateEnterResults;
                        }

                        break;
                    }
            }
        }

        private string GetCharNameFromID (int lnID)
        {
            String lCharName = "FishMan";
            if (lnID == 0)
            {
                lCharName = "Builder";
            }
            if (lnID == 1)
            {
                lCharName = "Burglar";
            }
            if (lnID == 2)
            {
                lCharName = "State Trooper";
            }
            if (lnID == 3)
            {
                lCharName = "Chef";
            }
            if (lnID == 4)
            {
                lCharName = "Surgeon";
            }
            if (lnID == 5)
            {
                lCharName = "Executioner";
            }
            if (lnID == 6)
            {
                lCharName = "Geek";
            }
            if (lnID == 7)
            {
                lCharName = "Alien";
            }
            if (lnID == 8)
            {
                lCharName = "Hippie";
            }
            if (lnID == 9)
            {
                lCharName = "Knight";
            }
            if (lnID == 10)
            {
                lCharName = "Monkey";
            }
            if (lnID == 11)
            {
                lCharName = "Cop";
            }
            if (lnID == 12)
            {
                lCharName = "Pirate";
            }
            if (lnID == 13)
            {
                lCharName = "Punk";
            }
            if (lnID == 14)
            {
                lCharName = "Robin Hood";
            }
            if (lnID == 15)
            {
                lCharName = "Goldbot";
            }
            if (lnID == 16)
            {
                lCharName = "Chromabot";
            }
            if (lnID == 17)
            {
                lCharName = "Skellington";
            }
            if (lnID == 18)
            {
                lCharName = "Soldier";
            }
            if (lnID == 19)
            {
                lCharName = "Stormtrooper";
            }
            if (lnID == 20)
            {
                lCharName = "Red Shirt";
            }
            return lCharName;
        }

        private void AssignCharstoIdlePlayers()
        {
            for (int i = 0; i < mnMaxPlayers;i++)
            {
                if (mnPlayerCharacter[i] == -1)
                {
                    int lnChar =  GetAUniqueChar();
                    mnPlayerCharacter[i] = lnChar;
                }
            }
            
        }

        private int GetAUniqueChar()
        {
            for (int i = 0; i < mRenderObjects.mNumPlayers; i++)
            {
                bool lbAlreadyChosen = false;

                for (int j = 0; j < mnMaxPlayers; j++)
                {
                    if (mnPlayerCharacter[j] == i)
                    {
                        lbAlreadyChosen = true;
                    }
                }
                if ( !lbAlreadyChosen )
                {
                    if(mbCharacterUnlockStatus[i])
                    {
                        return i;
                    }
                }
            }
            // should never happen
            return 0;
        }

        private void EnsureEnoughCharsUnlocked()
        {
            int lnCharsUnlocked = 0;
            for (int i = 0; i < mRenderObjects.mNumPlayers; i++)
            {
                if (mbCharacterUnlockStatus[i])
                {
                    lnCharsUnlocked++;
                }
            }
            if (lnCharsUnlocked >= mRenderObjects.mNumPlayers)
            {
                return;
            }

            int lnNumGamepadsConnected = 1;
            int lnNumCharsRequired;
            GamePadState gps0 = GamePad.GetState(PlayerIndex.One);
            if (gps0.IsConnected)
            {
                lnNumGamepadsConnected += 2;
            }

            GamePadState gps1 = GamePad.GetState(PlayerIndex.Two);
            if (gps1.IsConnected)
            {
                lnNumGamepadsConnected += 2;
            }
            GamePadState gps2 = GamePad.GetState(PlayerIndex.Three);
            if (gps2.IsConnected)
            {
                lnNumGamepadsConnected += 2;
            }
            GamePadState gps3 = GamePad.GetState(PlayerIndex.Four);
            if (gps3.IsConnected)
            {
                lnNumGamepadsConnected += 2;
            }

            mnCurrentConnectedJoysticks = lnNumGamepadsConnected - 1;

            lnNumCharsRequired = lnNumGamepadsConnected - lnCharsUnlocked;

            if (lnNumCharsRequired <= 0)
            {
                return;
            }
            if (lnNumCharsRequired > mRenderObjects.mNumPlayers)
            {
                // should never ever happen
                return;
            }
            while (lnNumCharsRequired > 0)
            {
                UnlockAChar ();

                lnNumCharsRequired--;
                lnCharsUnlocked++;
            }

            mnNumCharsUnlocked = lnCharsUnlocked;

            XNALog.debug("Unlocked " + mnNumCharsUnlocked + " - " + lnNumGamepadsConnected + " were needed\n");
        }

        private int UnlockAChar()
        {
            int lnIters = 0;
            do
            {
                int lnRandChar = mRand.Next(0, mRenderObjects.mNumPlayers);
                lnIters++;
                if (mbCharacterUnlockStatus[lnRandChar] == false)
                {
                    mbCharacterUnlockStatus[lnRandChar] = true;
                    mnNumCharsUnlocked++;
                    XNALog.debug("Unlocked char " + lnRandChar + " giving " + mnNumCharsUnlocked + " unlocked chars.\n");

                    return lnRandChar;
                }
            } while (lnIters < 1000);
            return -1;
        }

        private void ResetPlayers()
        {
            mbRequestedGameMusic = false;
            mbPlayingDrawMusic = false;
            mbPlayingWinMusic = false;

            mnDeathSoundDamper = 0;

            maPlayers[0] = new Player(this,
                                      PlayerIndex.One,
                                      Player.eLeftOrRight.Left,
                                      mnPlayerCharacter[0],
                                      new Vector2(1f * (128), 3 * 128),
                                      0);
            maPlayers[1] = new Player(this,
                                      PlayerIndex.Two,
                                      Player.eLeftOrRight.Left,
                                      mnPlayerCharacter[2],
                                      new Vector2(2f * (128), 3 * 128),
                                      1);
            maPlayers[2] = new Player(this,
                                      PlayerIndex.Three,
                                      Player.eLeftOrRight.Left,
                                      mnPlayerCharacter[4],
                                      new Vector2(3f * (128), 3 * 128),
                                      2);
            maPlayers[3] = new Player(this,
                                      PlayerIndex.Four,
                                      Player.eLeftOrRight.Left,
                                      mnPlayerCharacter[6],
                                      new Vector2(4f * (128), 3 * 128),
                                      3);
            maPlayers[4] = new Player(this,
                                      PlayerIndex.One,
                                      Player.eLeftOrRight.Right,
                                      mnPlayerCharacter[1],
                                      new Vector2(5f * (128), 3 * 128),
                                      4);
            maPlayers[5] = new Player(this,
                                      PlayerIndex.Two,
                                      Player.eLeftOrRight.Right,
                                      mnPlayerCharacter[3],
                                      new Vector2(6f * (128), 3 * 128),
                                      5);
            maPlayers[6] = new Player(this,
                                      PlayerIndex.Three,
                                      Player.eLeftOrRight.Right,
                                      mnPlayerCharacter[5],
                                      new Vector2(7f * (128), 3 * 128),
                                      6);
            maPlayers[7] = new Player(this,
                                      PlayerIndex.Four,
                                      Player.eLeftOrRight.Right,
                                      mnPlayerCharacter[7],
                                      new Vector2(8f * (128) + 1, 3 * 128),
                                      7);

            mnNumBloodySaws = 0;
            mrBladeSpeed = 0f;
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            this.DrawState();

            base.Draw(gameTime);
        }

        public float VectorToAngle(Vector2 lVector)
        {
            float lrAngle = 0.0f;
            if (lVector.X != 0)
            {
                lrAngle = (float)Math.Atan(lVector.Y / lVector.X);
                if (lVector.X < 0)
                {
                    lrAngle += (float)Math.PI;
                }
            }
            else
            {
                if (lVector.Y > 0)
                {
                    lrAngle = (float)(Math.PI / 2);
                }
                else
                {
                    lrAngle = (float)((3 * Math.PI) / 2);
                }
            }
            return lrAngle;
        }

        public void DrawState()
        {
            switch (meState)
            {
                
                case eGameState.eStateUninitialised:
                    {
                        break;
                    }
                case eGameState.eStateLoading:
                    {
                        
                        GraphicsDevice.Clear(Color.Black);

                        spriteBatch.Begin();
                        if (mRenderObjects.meLoadStatus == RenderObjects.eLoadStatus.Players)
                        {
                            GraphicsDevice.Clear(Color.White);
                            spriteBatch.Draw(mRenderObjects.mPGLogo, new Vector2(0, 128), Color.White);
                            
                        }
                        else if (mRenderObjects.meLoadStatus == RenderObjects.eLoadStatus.Other1)
                        {
                            spriteBatch.Draw(mRenderObjects.mTinkerLogo, new Vector2(0, 0), Color.White);

                        }
                        else if (mRenderObjects.meLoadStatus == RenderObjects.eLoadStatus.Other2)
                        {
                            spriteBatch.Draw(mRenderObjects.mTinkerLogo, new Vector2(0, 0), Color.White);
                        }
                        DrawStringWithShadow(mRenderObjects.mFont,
                                    new Vector2(640, 640),
                                    mRenderObjects.mStatusString,
                                    Color.White, 1f);
                        spriteBatch.End();
                        
                        break;
                    }

                case eGameState.eStateTitle:
                    {
                        
                        this.RenderTitle();
                        break;
                    }
                case eGameState.eStateEnterCharacter:
                    {
                        break;
                    }
                case eGameState.eStateCharacter:
                    {
                        
                        spriteBatch.Begin();
                        float lrTimerOffset = (mnUpdates * 16f - 720);

                        if (lrTimerOffset > 280f)
                        {
                            lrTimerOffset = 280.0f;
                        }

                        spriteBatch.Draw(mRenderObjects.mChooseBackD, new Vector2(lrTimerOffset, 0), Color.White);

                        // for each possible character, draw a sprite on a ring segment.
                        float lrDistFromCentre = 256f;

                        // 2 PI radians per circle , hence it's 2 PI Over the number of characters unlocked.
                        float lrSeg = ((float)(Math.PI * 2)) / mnNumCharsUnlocked;
                        // Work out which characters are actually unlocked

                        int[] lanUnlockedIDs = new int[mnNumCharsUnlocked];

                        for (int i = 0; i < mnNumCharsUnlocked; i++)
                        {
                            lanUnlockedIDs[i] = -1;
                        }
                        // now the players.
                        Vector2[] lPlayerPos = new Vector2[mnMaxPlayers];

                        lPlayerPos[0] = GamePad.GetState(PlayerIndex.One).ThumbSticks.Left;
                        lPlayerPos[1] = GamePad.GetState(PlayerIndex.One).ThumbSticks.Right;
                        lPlayerPos[2] = GamePad.GetState(PlayerIndex.Two).ThumbSticks.Left;
                        lPlayerPos[3] = GamePad.GetState(PlayerIndex.Two).ThumbSticks.Right;
                        lPlayerPos[4] = GamePad.GetState(PlayerIndex.Three).ThumbSticks.Left;
                        lPlayerPos[5] = GamePad.GetState(PlayerIndex.Three).ThumbSticks.Right;
                        lPlayerPos[6] = GamePad.GetState(PlayerIndex.Four).ThumbSticks.Left;
                        lPlayerPos[7] = GamePad.GetState(PlayerIndex.Four).ThumbSticks.Right;

                        bool lbAnyVibrationSetThisFrame = false;

                        for (int i = 0; i < mnMaxPlayers; i++)
                        {
                            Vector2 lDistFromCentre = new Vector2((float)Math.Sin(i * 0.7825f), (float)Math.Cos(i * 0.7825f));
                            Vector2 lPPos = lPlayerPos[i];
                            if (lPPos.Length() > 0)
                            {
                                float lInv = lPPos.Length();
                                lInv = 1.0f - lInv;
                                lDistFromCentre *= lInv;
                            }

                            PlayerIndex lPlayerIndex = PlayerIndex.One;
                            if (i == 0)
                            {
                                lPlayerIndex = PlayerIndex.One;
                            }
                            if (i == 1)
                            {
                                lPlayerIndex = PlayerIndex.One;
                            }
                            if (i == 2)
                            {
                                lPlayerIndex = PlayerIndex.Two;
                            }
                            if (i == 3)
                            {
                                lPlayerIndex = PlayerIndex.Two;
                            }
                            if (i == 4)
                            {
                                lPlayerIndex = PlayerIndex.Three;
                            }
                            if (i == 5)
                            {
                                lPlayerIndex = PlayerIndex.Three;
                            }
                            if (i == 6)
                            {
                                lPlayerIndex = PlayerIndex.Four;
                            }
                            if (i == 7)
                            {
                                lPlayerIndex = PlayerIndex.Four;
                            }
                            Vector2 lPos = lPlayerPos[i];

                            bool lbFire = false;

                            if (lPos.Length() > 0.15f)
                            {
                                lbFire = true;
                            }

                            lPos.Y = lPos.Y * -1f;

                            lPos *= lrDistFromCentre;

                            lPos.X = lPos.X + 640;
                            lPos.Y = lPos.Y + 360;

                            // rough
                            lPos += (lDistFromCentre * 96);
                            // end rough

                            // Get angle to decide where to put thumbname
                            Vector2 lJustThumb = lPlayerPos[i];
                            lJustThumb.Normalize();
                            float lrStickAngle = VectorToAngle(lJustThumb);

                            lrStickAngle += (float)(Math.PI / 2);

                            float lrOffsetStickAngle = lrStickAngle;
                            lrOffsetStickAngle += (lrSeg * 0.5f);
                            if (lrOffsetStickAngle > (Math.PI * 2))
                            {
                                lrOffsetStickAngle -= (float)(Math.PI * 2);
                            }

                            if (lbFire)
                            {
                                for (int j = 0; j < mnNumCharsUnlocked; j++)
                                {
                                    float lrAngleFrom = j * lrSeg;
                                    float lrAngleTo = (j + 1) * lrSeg;

                                    if ((lrOffsetStickAngle >= lrAngleFrom) && (lrOffsetStickAngle <= lrAngleTo))
                                    {
                                        // is taken already, so vibrate the controller and ignore the selection.
                                        if (lanUnlockedIDs[j] != -1)
                                        {
                                            // Vibrate
                                            lbAnyVibrationSetThisFrame = true;
                                            GamePad.SetVibration(lPlayerIndex,
                                                1f, 1f);
                                            mnPlayerCharacter[i] = -1;
                                            break;
                                        }

                                        lanUnlockedIDs[j] = i;

                                        break;
                                    }
                                }
                            }

                            // Render
                            Texture2D lThumbNailTex = mRenderObjects.mLeftThumb;
                            if (i % 2 == 1)
                            {
                                lThumbNailTex = mRenderObjects.mRightThumb;
                            }

                            lPos.X = lPos.X - mRenderObjects.mXboxLights.Width / 4f;
                            lPos.Y = lPos.Y - mRenderObjects.mXboxLights.Width / 4f;

                            spriteBatch.Draw(lThumbNailTex,
                                                lPos,
                                                null,
                                                Color.White,
                                                0,
                                                Vector2.Zero,
                                                0.5f,
                                                SpriteEffects.None,
                                                0);
                            
                            if (i % 2 == 1)
                            {
                                lPos.X = lPos.X + 4;
                            }

                            float lrDrawAngle = 0;
                            lrDrawAngle = (i / 2 * 2) * (float)(Math.PI) / 2;
                            if (i == 4)
                            {
                                lrDrawAngle -= (float)(Math.PI / 2);
                            }
                            if (i == 5)
                            {
                                lrDrawAngle -= (float)(Math.PI / 2);
                            }
                            if (i == 2)
                            {
                                lrDrawAngle -= (float)(Math.PI / 2);
                            }
                            if (i == 3)
                            {
                                lrDrawAngle -= (float)(Math.PI / 2);
                            }

                            lPos.X = lPos.X + (mRenderObjects.mXboxLights.Width / 4f);
                            lPos.Y = lPos.Y + (mRenderObjects.mXboxLights.Width / 4f);

                            Color lCol = Color.White;
                            if (!GamePad.GetState(lPlayerIndex).IsConnected)
                            {
                                lCol = new Color(0f, 0f, 0f, 0.25f);
                            }
                            spriteBatch.Draw(mRenderObjects.mXboxLights,
                                                lPos,
                                                null,
                                                lCol,
                                                lrDrawAngle,
                                                new Vector2(mRenderObjects.mXboxLights.Width / 2f),
                                                0.5f,
                                                SpriteEffects.None,
                                                0);
                        }

                        if (lbAnyVibrationSetThisFrame == false)
                        {
                            TurnVibrationOff();
                        }

                        // and now render the sprites in the correct place.
                        XNALog.debug("****\n");
                        
                        XNAUVCoord lCoord = new XNAUVCoord(1024, 384, 128, 128);
                        int k = -1;
                        for (int j = 0; j < mnNumCharsUnlocked; j++)
                        {
                            int i = k + 1;
                            for (; i < mRenderObjects.mNumPlayers; i++)
                            {
                                if (mbCharacterUnlockStatus[i])
                                {
                                    break;
                                }
                            }
                            if (i < mRenderObjects.mNumPlayers)
                            {
                                k = i;
                                XNALog.debug("Step " + j + " drawing char [" + i + "]\n");

                                Vector2 lVec = new Vector2(0);
                                lVec.X = (float)Math.Sin((lrSeg * j)) * (lrDistFromCentre * 1.2f);
                                lVec.Y = (float)Math.Cos((lrSeg * j)) * (lrDistFromCentre * 1.2f);
                                lVec.X = lVec.X + 640;
                                lVec.Y = lVec.Y + 360;

                                lVec.X = lVec.X - 64;
                                lVec.Y = lVec.Y - 64;

                                int nDir = 0;
                                // is selected
                                if (lanUnlockedIDs[j] >= 0)
                                {
                                    mnPlayerCharacter[lanUnlockedIDs[j]] = i;
                                    nDir = 8 + ((mnUpdates / 6) % 3);
                                }

                                Vector2 lDiff = new Vector2(8);

                                spriteBatch.Draw(mRenderObjects.maPlayerSprites[i],
                                        lVec + lDiff,
                                        lCoord.GetSprite(nDir),
                                        new Color(0f, 0f, 0f, 0.5f),
                                        0.0f,
                                        new Vector2(0),
                                        1.0f,
                                        SpriteEffects.None,
                                        0);

                                spriteBatch.Draw(mRenderObjects.maPlayerSprites[i],
                                        lVec,
                                        lCoord.GetSprite(nDir),
                                        Color.White,
                                        0.0f,
                                        new Vector2(0),
                                        1.0f,
                                        SpriteEffects.None,
                                        0);
                            }
                        }

                        int lnThisOneIsTimeOutTimer = 5 - mnUpdates / 60;
                        Color lBoxCol = Color.White;
                        if ((mnUpdates % 60) < 10)
                        {
                            lBoxCol = Color.Red;
                        }

                        if ((mnUpdates % 60) == 1)
                        {
                            mRenderObjects.mTicker.Play(0.6f, 0f, 0f);
                        }

                        DrawStringWithBoxShadow(mRenderObjects.mFont,
                                    new Vector2(640, 360),
                                    lnThisOneIsTimeOutTimer.ToString(),
                                    lBoxCol, 1f);

                        spriteBatch.End();

                        break;
                    }
                case eGameState.eStateDifficulty:
                    {
                        
                        XNAUVCoord lCore = new XNAUVCoord(1024, 384, 128, 128);
                        spriteBatch.Begin();

                        float lrTimerOffset = (mnUpdates * 16f - 720);

                        if (lrTimerOffset > 280f)
                        {
                            lrTimerOffset = 280.0f;
                        }
                        spriteBatch.Draw(mRenderObjects.mChooseBackD, new Vector2(lrTimerOffset, 0), Color.White);


                        // for each possible difficulty, draw a sprite on a ring segment.
                        float lrDistFromCentre = 256f;

                        // 2 PI radians per circle, split into the four difficulties.
                        float lrSeg = ((float)(Math.PI / 2));

                        int[] anNum = new int[4];

                        for (int i = 0; i < 4; i++)
                        {
                            anNum[i] = 0;
                        }

                        // now the players.
                        Vector2[] lPlayerPos = new Vector2[mnMaxPlayers];

                        lPlayerPos[0] = GamePad.GetState(PlayerIndex.One).ThumbSticks.Left;
                        lPlayerPos[1] = GamePad.GetState(PlayerIndex.One).ThumbSticks.Right;
                        lPlayerPos[2] = GamePad.GetState(PlayerIndex.Two).ThumbSticks.Left;
                        lPlayerPos[3] = GamePad.GetState(PlayerIndex.Two).ThumbSticks.Right;
                        lPlayerPos[4] = GamePad.GetState(PlayerIndex.Three).ThumbSticks.Left;
                        lPlayerPos[5] = GamePad.GetState(PlayerIndex.Three).ThumbSticks.Right;
                        lPlayerPos[6] = GamePad.GetState(PlayerIndex.Four).ThumbSticks.Left;
                        lPlayerPos[7] = GamePad.GetState(PlayerIndex.Four).ThumbSticks.Right;

                        bool lbAnyVibrationThisFrame = false;

                        for (int i = 0; i < mnMaxPlayers; i++)
                        {
                            PlayerIndex lPlayerIndex = PlayerIndex.One;
                            if (i == 0)
                            {
                                lPlayerIndex = PlayerIndex.One;
                            }
                            if (i == 1)
                            {
                                lPlayerIndex = PlayerIndex.One;
                            }
                            if (i == 2)
                            {
                                lPlayerIndex = PlayerIndex.Two;
                            }
                            if (i == 3)
                            {
                                lPlayerIndex = PlayerIndex.Two;
                            }
                            if (i == 4)
                            {
                                lPlayerIndex = PlayerIndex.Three;
                            }
                            if (i == 5)
                            {
                                lPlayerIndex = PlayerIndex.Three;
                            }
                            if (i == 6)
                            {
                                lPlayerIndex = PlayerIndex.Four;
                            }
                            if (i == 7)
                            {
                                lPlayerIndex = PlayerIndex.Four;
                            }

                            Vector2 lDistFromCentre = new Vector2((float)Math.Sin(i * 0.7825f), (float)Math.Cos(i * 0.7825f));
                            Vector2 lPPos = lPlayerPos[i];
                            if (lPPos.Length() > 0)
                            {
                                float lInv = lPPos.Length();
                                lInv = 1.0f - lInv;
                                lDistFromCentre *= lInv;
                            }

                            Vector2 lPos = lPlayerPos[i];

                            bool lbFire = false;
                            if (lPos.Length() > 0.15f)
                            {
                                lbFire = true;
                            }

                            lPos.Y = lPos.Y * -1f;

                            lPos *= lrDistFromCentre;

                            lPos.X = lPos.X + 640;
                            lPos.Y = lPos.Y + 360;

                            // rough
                            lPos += (lDistFromCentre * 96);
                            // end rough

                            // Get angle to decide where to put thumbname
                            Vector2 lJustThumb = lPlayerPos[i];
                            lJustThumb.Normalize();
                            float lrStickAngle = VectorToAngle(lJustThumb);

                            lrStickAngle += (float)(Math.PI / 2);

                            float lrOffsetStickAngle = lrStickAngle;
                            lrOffsetStickAngle += (lrSeg * 0.5f);
                            if (lrOffsetStickAngle > (Math.PI * 2))
                            {
                                lrOffsetStickAngle -= (float)(Math.PI * 2);
                            }

                            if (lbFire)
                            {
                                for (int j = 0; j < 4; j++)
                                {
                                    float lrAngleFrom = j * lrSeg;
                                    float lrAngleTo = (j + 1) * lrSeg;

                                    if ((lrOffsetStickAngle >= lrAngleFrom) && (lrOffsetStickAngle <= lrAngleTo))
                                    {
                                        // can always vote.
                                        anNum[j]++;

                                        break;
                                    }
                                }
                            }

                            lPos.X = lPos.X - 64;
                            lPos.Y = lPos.Y - 64;

                            Color lCol = Color.White;
                            if (!GamePad.GetState(lPlayerIndex).IsConnected)
                            {
                                lCol = new Color(0f, 0f, 0f, 0.25f);
                            }
                            spriteBatch.Draw(mRenderObjects.maPlayerSprites[mnPlayerCharacter[i]],
                                        lPos,
                                        lCore.GetSprite(0),
                                        lCol,
                                        0.0f,
                                        Vector2.Zero,
                                        1.0f,
                                        SpriteEffects.None,
                                        0);
                        }

                        if (lbAnyVibrationThisFrame == false)
                        {
                            TurnVibrationOff();
                        }


                        XNALog.debug("****\n");

                        int lnThisOneIsTimeOutTimer = 5 - mnUpdates / 60;
                        Color lBoxCol = Color.White;
                        if ((mnUpdates % 60) < 10)
                        {
                            lBoxCol = Color.Red;
                        }

                        if ((mnUpdates % 60) == 1)
                        {
                            mRenderObjects.mTicker.Play(0.6f, 0f, 0f);
                        }

                        DrawStringWithBoxShadow(mRenderObjects.mFont,
                                    new Vector2(640, 360),
                                    lnThisOneIsTimeOutTimer.ToString(),
                                    lBoxCol, 1f);

                        spriteBatch.End();
                        

                        // and now render the sprites in the correct place.
                        // and get the percentages
                        // and get the right mode.
                        mnDifficulty = -1;
                        int lnMax = -1;
                        for (int i = 0; i < 4; i++)
                        {
                            if (anNum[i] > lnMax)
                            {
                                lnMax = anNum[i];
                                mnDifficulty = i;
                            }
                        }

                        SetDifficultyString();

                        spriteBatch.Begin();

                        for (int i = 0; i < 4; i++)
                        {
                            Vector2 lVec = new Vector2(0);
                            lVec.X = (float)Math.Sin((lrSeg * i)) * (lrDistFromCentre * 1.15f);
                            lVec.Y = (float)Math.Cos((lrSeg * i)) * (lrDistFromCentre * 1.15f);
                            lVec.X = lVec.X + 640;
                            lVec.Y = lVec.Y + 360;

                            String lStr = "ERROR!";
                            if (i == 0)
                            {
                                lStr = "Hard";
                            }
                            if (i == 1)
                            {
                                lStr = "Medium";
                            }
                            if (i == 2)
                            {
                                lStr = "Easy";
                            }
                            if (i == 3)
                            {
                                lStr = "Extreme";
                            }

                            Vector2 lTxtPos = lVec;
                            if (i == 0)
                            {
                                lTxtPos.Y = lTxtPos.Y + 22;
                            }
                            else if (i == 2)
                            {
                                lTxtPos.Y = lTxtPos.Y + 64;
                            }
                            else
                            {
                                lTxtPos.Y = lTxtPos.Y + 48;
                            }
                            DrawStringWithShadow(mRenderObjects.mFont,
                                        lTxtPos,
                                        lStr,
                                        Color.White, 0.25f);

                            // draw.
                            Texture2D lDrawTex = mRenderObjects.mDifficultyBack;
                            if (i == 0)
                            {
                                lDrawTex = mRenderObjects.mDifficultyHard;
                            }
                            if (i == 1)
                            {
                                lDrawTex = mRenderObjects.mDifficultyMedium;
                            }
                            if (i == 2)
                            {
                                lDrawTex = mRenderObjects.mDifficultyEasy;
                            }
                            if (i == 3)
                            {
                                lDrawTex = mRenderObjects.mDifficultyExtreme;
                            }
                            lVec.X = lVec.X - 128;
                            lVec.Y = lVec.Y - 32;
                            
                            if (i == 2)
                            {
                                lVec.Y += 16;
                            }

                            if (i == 0)
                            {
                                lVec.Y += -32;
                            }

                            Vector2 lDiff = new Vector2(8);

                            spriteBatch.Draw(lDrawTex,
                                    lVec + lDiff,
                                    null,
                                    new Color (0f, 0f, 0f, 0.5f),
                                    0.0f,
                                    new Vector2(0),
                                    0.5f,
                                    SpriteEffects.None,
                                    0);

                            spriteBatch.Draw(lDrawTex,
                                    lVec,
                                    null,
                                    Color.White,
                                    0.0f,
                                    new Vector2(0),
                                    0.5f,
                                    SpriteEffects.None,
                                    0);
                            
                            if (i == mnDifficulty)
                            {
                                spriteBatch.End();
                                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                                float lrGlowBright = (float)Math.Sin((mrTime * 16));
                                lrGlowBright += 0.5f;
                                lrGlowBright /= 2.0f;
                                spriteBatch.Draw(lDrawTex,
                                lVec,
                                null,
                                new Color (1f, 1f, 1f, lrGlowBright),
                                0.0f,
                                new Vector2(0),
                                0.5f,
                                SpriteEffects.None,
                                0);
                                spriteBatch.End();
                                spriteBatch.Begin();
                            }
                        }

                        DrawStringWithShadow(mRenderObjects.mFont,
                                        new Vector2(640, 480),
                                        mDifficultyString,
                                        Color.White, 1f);

                        spriteBatch.End();
                        break;
                    }
                case eGameState.eStateResults:
                    {
                        this.RenderScrollyBackDropWithFallingPlayers(mrTime * 2f, mnLastCharUnlocked);
                        if (mnLastCharUnlocked != -1)
                        {
                            spriteBatch.Begin();

                            Vector2 lPos = new Vector2(640, 360);
                            float lrAlpha = mrTime;

                            if (lrAlpha > 1)
                            {
                                lrAlpha = 1;
                            }
                            spriteBatch.Draw(mRenderObjects.maPlayerSprites[mnLastCharUnlocked],
                                        lPos,
                                        mPlayerCore.GetSprite(0),
                                        new Color(1f, 1f, 1f, lrAlpha),
                                        0f, new Vector2(64f), 4f, SpriteEffects.None, 0);

                            String lStr = "You have unlocked";

                            DrawStringWithShadow(mRenderObjects.mFont,
                                        new Vector2(640, 120),
                                        "New highscore : " + mnCurrentHighScore.ToString(),
                                        Color.White, 0.85f);
                            DrawStringWithShadow(mRenderObjects.mFont,
                                        new Vector2(640, 200),
                                        lStr,
                                        Color.White, 0.85f);


                            lStr = GetCharNameFromID(mnLastCharUnlocked);
                            // and explode text into screenspace.
                            DrawStringWithShadow(mRenderObjects.mFont,
                                        new Vector2(640, 580),
                                        lStr,
                                        Color.White, 1.25f);

                            spriteBatch.End();
                        }

                        break;
                    }
                case eGameState.eStatePlaying:
                {
                        mLevel.Render();

                        spriteBatch.Begin();

                        this.RenderSaws();

                        this.DrawStringWithBoxShadow(mRenderObjects.mFont,
                                            new Vector2(640 - mrGap * 320, 64),
                                            mnCurrentHighScore.ToString(),
                                            Color.White, 0.95f);

                        this.DrawStringWithBoxShadow(mRenderObjects.mFont,
                                            new Vector2(640 + mrGap * 320, 64),
                                            mLevel.mnScore.ToString(),
                                            Color.White, 0.95f);
                        if (mrEndGameTimer > 0f)
                        {
                            spriteBatch.End();
                            // draw speedlines
                            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                            for (int i = 0; i < 4; i++)
                            {
                                int lX = (int)(mrEndGameTimer * 6250f);
                                lX %= 2036;
                                lX += 720;
                                Vector2 lPos = new Vector2((float)lX);
                                lPos.Y -= 256f;
                                Vector2 lRotPos = new Vector2(i * 1018.5f);

                                SpriteEffects lEffect = SpriteEffects.None;
                                if (i % 2 == 0)
                                {
                                    lEffect = SpriteEffects.FlipHorizontally;
                                }

                                float lrAlpha = mrTime;
                                if (lrAlpha > 1)
                                {
                                    lrAlpha = 1;
                                }
                                Color lLineCol = new Color(1f, 1f, 1f, lrAlpha);

                                spriteBatch.Draw(mRenderObjects.mSpeedLines,
                                                    lPos - lRotPos,
                                                    null,
                                                    lLineCol,
                                                    (float)Math.PI / 4,
                                                    new Vector2(360),
                                                    2f,
                                                    lEffect,
                                                    0);
                            }
                            spriteBatch.End();
                            spriteBatch.Begin();

                            if (mnWinnerID > -1)
                            {
                                XNAUVCoord lCoord = new XNAUVCoord(1024, 384, 128, 128);

                                for (int i = 0; i < 64; i++)
                                {
                                    int lnSprite = ((i / 2) + (mnUpdates / 8)) % 3;
                                    lnSprite += 8;

                                    Vector2 lPos = new Vector2(64 * i, 720f);

                                    lPos.X -= mrEndGameTimer * 128;

                                    lPos.Y -= mrEndGameTimer * 128;
                                    if (lPos.Y < (720 - 120))
                                    {
                                        lPos.Y = (720 - 120);
                                    }
                                    spriteBatch.Draw(maPlayers[mnWinnerID].GetTex(),
                                                    lPos,
                                                    lCoord.GetSprite(lnSprite),
                                                    Color.White);
                                }
                            }
                            else
                            {
                                DrawStringWithShadow(mRenderObjects.mFont,
                                                 new Vector2(640.0f, 360),
                                                 "Draw!",
                                                 Color.White, 1f);
                            }
                        }

                        for (int n = 0; n < mnMaxPlayers; n++)
                        {
                            for (int i = 0; i < mnIterations; i++)
                            {
                                maPlayers[n].Render();
                            }
                        }

                        // fade out difficulty string
                        float lrAlphaDiffString = 1.0f - (mrTime / 5);

                        if (lrAlphaDiffString > 0)
                        {
                            DrawStringWithShadow(mRenderObjects.mFont,
                                            new Vector2(640, 384 - mnUpdates * 2),
                                            mDifficultyString,
                                            new Color(1, 1, 1, lrAlphaDiffString),
                                            1f);
                        }
                        spriteBatch.End();

                        
                        mParticleSystem.Render();

                        if (mbJoystickDCd)
                        {
                            spriteBatch.Begin();

                            spriteBatch.Draw(mRenderObjects.mTitleScreenTop,
                                new Vector2(0, 0),
                                new Color(0, 0, 0, 127));
                            spriteBatch.Draw(mRenderObjects.mTitleScreenBot,
                                new Vector2(0, 512),
                                new Color(0, 0, 0, 127));

                            DrawStringWithShadow(mRenderObjects.mFont, new Vector2(640, 360), "A GamePad has been unplugged!", Color.White, 1f);
                            DrawStringWithShadow(mRenderObjects.mFont, new Vector2(640, 440), "|", Color.White, 1f);
                            DrawStringWithShadow(mRenderObjects.mFont, new Vector2(640, 480), "|", Color.White, 1f);
                            DrawStringWithShadow(mRenderObjects.mFont, new Vector2(640, 500), "V", Color.White, 1f);
                            spriteBatch.End();
                        }
                        if (this.mbPause)
                        {
                            spriteBatch.Begin();

                            spriteBatch.Draw(mRenderObjects.mTitleScreenTop,
                                new Vector2(0, 0),
                                new Color(0, 0, 0, 127));
                            spriteBatch.Draw(mRenderObjects.mTitleScreenBot,
                                new Vector2(0, 512),
                                new Color(0, 0, 0, 127));



                            DrawStringWithShadow(mRenderObjects.mFont, new Vector2(640, 360), "Paused", Color.White, 1f);

                            if (this.mbIsDemo)
                            {
                                DrawStringWithShadow(mRenderObjects.mFont, new Vector2(640, 400), "You're wasting your demo mode timeout!", Color.White, 0.35f);
                                DrawStringWithShadow(mRenderObjects.mFont, new Vector2(640, 440), "Why not buy the full game, so you can leave it paused FOREVER?", Color.White, 0.35f);
                            }
                            else
                            {
                                DrawStringWithShadow(mRenderObjects.mFont, new Vector2(640, 400), "Why not visit www.ixmenia.example whilst you're waiting?", Color.White, 0.35f);
                            }
                            
                            DrawStringWithShadow(mRenderObjects.mFont, new Vector2(640, 500), "Hold          to quit", Color.White, 0.5f);
                            
                            Vector2 lVec = new Vector2 ( 640 - 10 - mRenderObjects.mYButton.Width / 2f, 500f - mRenderObjects.mYButton.Height / 2f );

                            lVec.X += (((float)mRand.NextDouble()) - 0.5f) * (mrQuitTimer * 8);
                            lVec.Y += (((float)mRand.NextDouble()) - 0.5f) * (mrQuitTimer * 8);
                            spriteBatch.Draw(mRenderObjects.mYButton,
                                                lVec,
                                                Color.White);
                            if (this.mbIsDemo)
                            {
                                DrawStringWithShadow(mRenderObjects.mFont, new Vector2(640, 560), "Press         to purchase full game", Color.White, 0.5f);
                                lVec = new Vector2(500 - mRenderObjects.mXButton.Width / 2f, 560f - mRenderObjects.mXButton.Height / 2f);

                                lVec.X += (((float)mRand.NextDouble()) - 0.5f) * (mrQuitTimer * 8);
                                lVec.Y += (((float)mRand.NextDouble()) - 0.5f) * (mrQuitTimer * 8);
                                spriteBatch.Draw(mRenderObjects.mXButton,
                                                    lVec,
                                                    Color.White);
                            }
                            spriteBatch.End();
                        }
                        if (meDifficulty == eDifficulty.eExtreme)
                        {
                            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                            float lrTinkerRotateTimer = mnUpdates / 600.0f;
                            lrTinkerRotateTimer *= 6.28f;
                            spriteBatch.Draw(mRenderObjects.mTinkerSmall,
                                            new Vector2(1100f, 640f),
                                            null,
                                            Color.White,
                                            lrTinkerRotateTimer,
                                            new Vector2 ( mRenderObjects.mTinkerSmall.Width / 2f ),
                                            0.5f,
                                            SpriteEffects.None,
                                            0);
                            spriteBatch.End();
                            spriteBatch.Begin();
                            DrawStringWithShadow(mRenderObjects.mFont,
                                 new Vector2(1100f, 640f),
                                 mnIterations.ToString(),
                                 Color.Red, 1f);
                            spriteBatch.End();
                        }
                        
                        if (mbIsDemo)
                        {
                            spriteBatch.Begin();
                            DrawStringWithBoxShadow(mRenderObjects.mFont,
                                 new Vector2(150, 640f),
                                 "Demo",
                                 Color.Red, 0.5f);
                            spriteBatch.End();
                        }


                    break;
                }
            }
        }
        

        private void SetDifficultyString()
        {
            mDifficultyString = "ERROR";
            if (mnDifficulty == 0)
            {
                mDifficultyString = "Hard";
            }
            if (mnDifficulty == 1)
            {
                mDifficultyString = "Medium";
            }
            if (mnDifficulty == 2)
            {
                mDifficultyString = "Easy";
            }
            if (mnDifficulty == 3)
            {
                mDifficultyString = "Extreme";
            }
            meDifficulty = (eDifficulty)mnDifficulty;
            mnIterations = 1;
        }

        public void TurnVibrationOff()
        {
            GamePad.SetVibration(PlayerIndex.One,
                0f, 0f);
            GamePad.SetVibration(PlayerIndex.Two,
                0f, 0f);
            GamePad.SetVibration(PlayerIndex.Three,
                0f, 0f);
            GamePad.SetVibration(PlayerIndex.Four,
                0f, 0f);
        }

        private void RenderTitle()
        {
            GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin();

            Texture2D lImage;
            int lnShakeX = 0;
            float lrY = -1024 + mrTime * 512;
            

            if (lrY > 0)
            {
                lrY = 0;
                lImage = mRenderObjects.mGoodLogo;
                if (mEvilInstance.State == SoundState.Playing)
                {
                    this.mRenderObjects.mSFXSHING.Play();
                    MediaPlayer.Play(mRenderObjects.mSFXTitle);
                    mEvilInstance.Stop(true);
                    mSawBladeIntro.Stop(true);
                }
            }
            else
            {
                lnShakeX = (mnUpdates % 2) - 1;
                lnShakeX *= 8;
                lImage = mRenderObjects.mEvilLogo;
            }

            spriteBatch.Draw(mRenderObjects.mTitleScreenTop,
                new Vector2(lnShakeX, lrY), new Color(new Vector4 ( 1f - mrTime + 2f)));
            spriteBatch.Draw(mRenderObjects.mTitleScreenBot,
                 new Vector2(lnShakeX, lrY + 512), new Color(new Vector4(1f - mrTime + 2f)));
            spriteBatch.End();

            /////////////////////////

            if (mrTime > 4)
            {
                this.RenderScrollyBackDropWithFallingPlayers(mrTime - 4, -1);
            }

            ///////////////////////////

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

            float lrY_Pos = 320;
            if (mrTime > 2)
            {
                lrY_Pos = 320 - ((mrTime - 2) * 256);
            }
            if (lrY_Pos < 128)
            {
                lrY_Pos = 128;
            }
            spriteBatch.Draw(lImage,
                new Vector2(0, lrY_Pos),
                Color.White);

            spriteBatch.End();
            /////////////////////////

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

            float lrRot = (mnUpdates / 64f);

            spriteBatch.Draw(mRenderObjects.mTinkerSmall,
                 new Vector2(1100f, 640f),
                 null,
                 Color.White,
                 lrRot,
                 new Vector2(mRenderObjects.mTinkerSmall.Width / 2f),
                 0.5f,
                 SpriteEffects.None,
                 0);

            spriteBatch.End();

            /////////////////////////
            
            if (mrTime > 4)
            {
                if ((mnUpdates % 120) < 90)
                {
                    spriteBatch.Begin();
                    int j = ((mnUpdates - 240) / 120) % maStartStrings.Length;
                    Vector2 lVec = new Vector2(640, 640);
                    DrawStringWithBoxShadow(mRenderObjects.mFont, lVec,
                            maStartStrings[j],
                            Color.White,
                            0.65f);
                    spriteBatch.End();
                }
                else
                {
                    spriteBatch.Begin();
                    Vector2 lVec = new Vector2(640, 640);
                    DrawStringWithBoxShadow(mRenderObjects.mFont, lVec,
                            "                                                       ",
                            Color.White,
                            0.65f);
                    spriteBatch.End();
                }
            }

            ////////
            mParticleSystem.Render();
        }

        private void RenderScrollyBackDropWithFallingPlayers(float lrInput, int lnOverRidePlayer)
        {
            spriteBatch.Begin();

            float lrScale = lrInput / 10.0f;
            if (lrScale > 0.25f)
            {
                lrScale = 0.25f;
            }
            for (int i = 0; i < 10; i++)
            {
                for (int j = 0; j < 388; j++)
                {
                    Vector2 lVec = new Vector2(128 * i, 128 * j);
                    lVec.Y -= lrInput * 64;

                    spriteBatch.Draw(mRenderObjects.maTiles[i % 8],
                                        lVec,
                                        null,
                                        new Color(lrScale, lrScale, lrScale, 1f),
                                        0.0f,
                                        new Vector2 ( 0 ),
                                        1f,
                                        SpriteEffects.None,
                                        0);
                }
            }
            lrScale *= 2;
            XNAUVCoord lUV = new XNAUVCoord(1024, 384, 128, 128);
            for (int i = 0; i < mRenderObjects.mNumPlayers; i++)
            {
                Texture2D lTex = mRenderObjects.maPlayerSprites[i];

                if (lnOverRidePlayer != -1)
                {
                    lTex = mRenderObjects.maPlayerSprites[lnOverRidePlayer];
                }

                float lrAngle = 50 + ((int)(mPlayerOnTitle[i].X) % 25);

                float lrRot = mPlayerOnTitle[i].Y / lrAngle;
                if ((i % 2) == 0)
                {
                    lrRot = -lrRot;
                }

                spriteBatch.Draw(lTex,
                                mPlayerOnTitle[i],
                        lUV.GetSprite(8 + i % 3),
                        new Color(lrScale, lrScale, lrScale, 1f),
                        lrRot,
                        new Vector2(64),
                        1f, SpriteEffects.None, 0);

                mPlayerOnTitle[i].Y += 4;

                if (mPlayerOnTitle[i].Y > (720 + 80 + i))
                {
                    mPlayerOnTitle[i].X = mRand.Next(0, 1280);
    			    mPlayerOnTitle[i].Y = mRand.Next(-720, -256);
                }
            }
            spriteBatch.End();
        }

        private void RenderSaws()
        {
            float lrDir = 128.0f - mrTime * 32;
            if (lrDir < 0)
            {
                lrDir = 0;
                if (mrBladeSpeed < 1)
                {
                    mrBladeSpeed += 0.05f;
                }
            }
            float lrLerp = lrDir / 128.0f;
            if (mnNumBloodySaws > mnNumSaws)
            {
                mnNumBloodySaws = mnNumSaws;
            }
            
            int lnNumBloody = mnNumBloodySaws / 2;
            int lnNumBloodyEncased = mnNumBloodySaws;
            lnNumBloodyEncased -= lnNumBloody;

            if (lnNumBloodyEncased > mnNumSaws)
            {
                lnNumBloodyEncased = mnNumSaws;
            }
            if (lnNumBloody > mnNumSaws)
            {
                lnNumBloody = mnNumSaws;
            }
            XNAUVCoord lBloodySaw = new XNAUVCoord(512, 1024, 128, 128);

            Vector2[] lVec = new Vector2[mnNumSaws];

            
            for (int i = 0; i < mnNumSaws; i++)
            {
                lVec[i] = new Vector2(0);

                float lrSpacing = 153f;

                int lnVal = mnUpdates + (int)(i * i * lrSpacing);

                lnVal = (int)(lnVal * (1 + mrTime * 0.001f));
                lnVal %= 1600;

                lVec[i].X = lnVal - 128;
                // every other one scroll in the opposite direction.
                if (i % 2 == 0)
                {
                    lVec[i].X = 1280 - lVec[i].X;
                }

                lVec[i].X += (i + mnUpdates) % 3;

                float lrSinMove = 16f;

                lVec[i].Y = (float)(Math.Sin(i + (mrTime * 1f)) * lrSinMove * (1f - lrLerp));

                lVec[i].Y -= lrSinMove * 1.33f;

                // Push them off the top of the screen at the start.

                lVec[i].Y -= lrDir;

                mrBladeRot[i] += mrBladeSpeed;
            }

            int count = lnNumBloodyEncased + lnNumBloody;
            int lnNumNormalSaws = mnNumSaws - count;
            for (int i = 0; i < lnNumNormalSaws; i++ )
            {
                int lnIndex = (int)(mrBladeRot[i]) % 4;

                spriteBatch.Draw(mRenderObjects.mSaws,
                                lVec[i],
                                lBloodySaw.GetSprite(lnIndex),
                                Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 0);
            }

            for (int i = lnNumNormalSaws; i < lnNumNormalSaws + count; i++)
            {
                spriteBatch.Draw(mRenderObjects.mBloodySaws,
                                lVec[i],
                                lBloodySaw.GetSprite((i + mnUpdates * 7) % 32),
                                Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 0);
            }

        }

        public void DrawStringWithShadow(SpriteFont lFont, Vector2 lPos, String lString, Color lCol, float lrScale)
        {

            float lrRatio = 1f;

            lrScale /= lrRatio;

            Vector2 lDiff = lFont.MeasureString(lString) / 2;

            lPos /= lrRatio;

            spriteBatch.DrawString(lFont, lString, lPos + new Vector2(2),
                    Color.Black, 0f,
                    lDiff, lrScale,
                    SpriteEffects.None, 0.5f);
            spriteBatch.DrawString(lFont, lString, lPos + new Vector2(0),
                    lCol, 0f,
                    lDiff, lrScale,
                    SpriteEffects.None, 0.5f);

        }

        public void DrawStringWithBoxShadow(SpriteFont lFont, Vector2 lPos, String lString, Color lCol, float lrScale)
        {
            
            float lrRatio = 1f;

            lrScale /= lrRatio;

            Vector2 lDiff = lFont.MeasureString(lString) / 2;

            lPos /= lrRatio;

            Vector2 lBoxScale = new Vector2(1f / mRenderObjects.maTiles[0].Width);

            lBoxScale.Y *= lFont.MeasureString(lString).Y;
            lBoxScale.X *= lFont.MeasureString(lString).X;

            Vector2 lBoxPos = lPos;

            lBoxPos.X -= lBoxScale.X * mRenderObjects.maTiles[0].Width * 0.5f;
            lBoxPos.Y -= lBoxScale.Y * mRenderObjects.maTiles[0].Height * 0.5f;

            spriteBatch.Draw(mRenderObjects.maTiles[0],
                lBoxPos,
                null,
                new Color (0, 0, 0, 127),
                0.0f,
                new Vector2 ( 0 ),
                lBoxScale,
                SpriteEffects.None,
                0);

            spriteBatch.DrawString(lFont, lString, lPos + new Vector2(2),
                    Color.Black, 0f,
                    lDiff, lrScale,
                    SpriteEffects.None, 0.5f);
            spriteBatch.DrawString(lFont, lString, lPos + new Vector2(0),
                    lCol, 0f,
                    lDiff, lrScale,
                    SpriteEffects.None, 0.5f);

        }
    }
}

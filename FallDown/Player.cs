/*
 * One gamepad-driven character that falls through the level's gaps and dies if the scrolling tiles
 * carry it above the top of the screen. Render draws the character, the dying or winning
 * animations and a face icon, then probes the level with IsTileHere to set falling, embedded and
 * wall flags. It also pushes the character out of tiles and triggers fall and landing sounds and
 * dust particles. Update then uses those flags for gravity, stick-driven sideways movement and
 * wall bounces, so each Update acts on collision results from the previous Render. mnIterations
 * scales time and alpha in several effects.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using XNACommon;

namespace FallDown
{
    public class Player
    {                
        public enum eLeftOrRight
        {
            Left,
            Right,
        }
        
        /// <summary>
        /// Set again each Update, true only while alive with the stored pad state disconnected.
        /// </summary>
        public bool mbJoystickDisconnected;
        Texture2D mTexture;
        eLeftOrRight meSide;
        Game1 mGame;
        int mnChar;

        XNAUVCoord mCoord;
        Vector2 mPos;
        bool mbFalling;
        bool mbEmbedded;
        bool mbCanMoveLeft, mbCanMoveRight;

        /// <summary>
        /// Velocities in pixels per update. Vertical velocity is reset to 0 whenever the character
        /// stands on a tile.
        /// </summary>
        float mrXVel, mrYVel;                

        /// <summary>
        /// Frame numbers passed to mCoord.GetSprite. Left and right frames start a three-frame walk
        /// cycle.
        /// </summary>
        int V_LEFT_FRAME = 2;
        int V_RIGHT_FRAME = 19;
        int V_FALL_FRAME = 8;
        int V_ALIVE_FACE_FRAME = 16;
        int V_DEAD_FACE_FRAME = 17;
        int mnUpdates = 0;
        int V_STAND_FRAME;
        /// <summary>
        /// A y above this, carried up by the scrolling tiles, kills the character in Update.
        /// </summary>
        float V_DEATH_HEIGHT = 96;

        int mnFrame;
        PlayerIndex mPlayerIndex;

        float mrWinTime;
        int mnIterations;

        public GamePadState mGamePadState;

        bool mbWinner;
        float mrTimeDead;
        bool mbAlive;
        bool mbShowFace;
        int mnUniqueID;
        bool mbHideLoser;
        /// <summary>
        /// Smoothed rotation that eases toward the target tilt each Render.
        /// </summary>
        float mrJiggle;

        public Texture2D GetTex()
        {
            return mTexture;
        }        

        public Player(Game1 lGame, PlayerIndex lnJoystick, eLeftOrRight leSide, int lnChar,
            Vector2 lPos, int lnUniqueID)
        {
            mGame = lGame;            
            mPlayerIndex = lnJoystick;
            meSide = leSide;            
            mCoord = new XNAUVCoord(1024, 384, 128, 128);
            mnChar = lnChar;
            mPos = lPos;
            mnUniqueID = lnUniqueID;

            mTexture = mGame.mRenderObjects.maPlayerSprites[lnChar];
            mbHideLoser = false;
            mbShowFace = true;
            mbWinner = false;

            mnIterations = 1;
            mrJiggle = 0;

            mbAlive = true;
            mrWinTime = 0;
            mnUpdates = 0;
            // V_STAND_FRAME has no initializer, so mnFrame starts at frame 0.
            mnFrame = V_STAND_FRAME;

            // A pad missing at creation starts the player dead. mrTimeDead 999 puts the death
            // fling far off screen, leaving only the faded face icon.
            if (GamePad.GetState(lnJoystick).IsConnected == false)
            {
                mbAlive = false;
                mrTimeDead = 999;
            }
        }

        public void SetWinner()
        {
            mbWinner = true;
        }

        public void HideFace()
        {
            mbShowFace = false;
        }
        /// <summary>
        /// Don't draw self
        /// </summary>
        public void HideLoser()
        {
            mbHideLoser = true;
        }

        public void ActuallyYouAreALoserAfterall()
        {
            mbWinner = false;
        }

        public bool IsAlive()
        {
            return mbAlive;
        }

        public void Murder()
        {
            mbAlive = false;
            mbWinner = false;
        }

        public void Render()
        {
            Vector2 lPos = mPos;
            int lnFrame = mnFrame;
            // The frame advances every 8 updates through three frames. At mnUpdates 20, (20/8)%3 =
            // 2, giving left frame 4, while the right cycle runs backwards and gives 19.
            if (lnFrame == V_LEFT_FRAME)
                lnFrame += (mnUpdates / 8) % 3;  //Animation frame
            if (lnFrame == V_RIGHT_FRAME)
                lnFrame += 2-(mnUpdates / 8) % 3;  //Animation frame
            Color lColour = Color.White;
            if (mbAlive && mbHideLoser == false)
            {
                Color lAlpha = new Color(1.0f,1.0f,1.0f, 1.0f/mnIterations);

                float lrRot = 0;
                // Falling adds a slow wobble, and sideways speed adds lean. Standing flips the
                // sign.
                if (mbFalling)
                {
                    lrRot = (float)Math.Sin((mnUpdates / 15.0f / mnIterations)) * .075f;
                }
                lrRot += mrXVel / 32;
                if (mnFrame == V_STAND_FRAME)
                    lrRot = -lrRot;

                // Moves a tenth of the way to the target each draw. For example, jiggle 0 toward
                // 0.1 becomes 0.01.
                float lnJiggleVel = mrJiggle - lrRot;
                lnJiggleVel /= 10;
                mrJiggle -= lnJiggleVel;
                Vector2 lVecMid = new Vector2(64);
                mGame.spriteBatch.Draw(mGame.mRenderObjects.maPlayerSprites[mnChar], lPos + lVecMid, mCoord.GetSprite(lnFrame), lColour, 
                    mrJiggle, new Vector2(64), 
                    1, SpriteEffects.None, 0f);
                 
            }


            if (mbWinner)
            {
                // The winner's face grows by 1 and rises 32 px per unit of win time from screen
                // centre.
                float lrScale = 1 + mrWinTime * 1f;
                Vector2 lnCentre = new Vector2(640, 360); //Screen Centre
                lnCentre.Y -= (mrWinTime) * 32.0f; //Get Up

                mGame.spriteBatch.Draw(mGame.mRenderObjects.maPlayerSprites[mnChar], lnCentre, mCoord.GetSprite(V_ALIVE_FACE_FRAME), lColour,
                    0, new Vector2(64), lrScale, SpriteEffects.None, 0f); 
            }

            if ( !mbAlive)
            {
                // A fixed direction per player id, with y forced downward, then flung by 750 ×
                // time² while spinning 20 rad per unit time and growing.
                Vector2 lVec = new Vector2((float)Math.Sin(mnUniqueID * 10), (float)Math.Cos(mnUniqueID * 10));
                if (lVec.Y < 0)
                    lVec.Y = -lVec.Y;

                lPos =  mPos + lVec * (mrTimeDead * mrTimeDead)  * 750; //Then Dead

                mGame.spriteBatch.Draw(mGame.mRenderObjects.maPlayerSprites[mnChar], lPos, mCoord.GetSprite(lnFrame),
                                        lColour, 
                                        mrTimeDead * 20, new Vector2(64), 1 + mrTimeDead / mnIterations * 2,
                                        SpriteEffects.None, 0f);
            }

            // Face icons stack 84 px apart and slide in 1 px per update from −240 + id×16. For
            // example, id 2 starts at −208 and reaches 0 after 208 updates.
            lPos = new Vector2(0, 0 + mnUniqueID * 84);
            lPos.X = -240 + (mnUpdates + (mnUniqueID*16)); //Slide on
            if (lPos.X > 0)
                lPos.X = 0;

            if (mbShowFace)
            {
                if (mbAlive)
                {
                    mGame.spriteBatch.Draw(mGame.mRenderObjects.maPlayerSprites[mnChar], lPos, mCoord.GetSprite(V_ALIVE_FACE_FRAME), lColour,
                                0, Vector2.Zero, 1, SpriteEffects.None, 0f);
                }
                else
                {
                    lColour = new Color(1.0f, 1.0f, 1.0f, .25f / mnIterations);
                    mGame.spriteBatch.Draw(mGame.mRenderObjects.maPlayerSprites[mnChar], lPos, mCoord.GetSprite(V_DEAD_FACE_FRAME), lColour,
                                0, Vector2.Zero, 1, SpriteEffects.None, 0f);

                }
            }

            // Collision probing lives in Render. Update relies on the flags set here, so Render
            // must run between updates for movement to see current tiles.
            bool lbLastFrameFalling = mbFalling;
            //Falling function
            mbFalling = true;
            mbEmbedded = false;
            // The foot probe sits at the sprite's horizontal centre near its bottom. A tile there
            // means standing.
            Vector2 lVecCheck = mPos;
            lVecCheck.X += 64;
            lVecCheck.Y += 112;
            if (mGame.mLevel.IsTileHere(lVecCheck))
            {   
                mbFalling = false;                
            }
            // A tile 4 px above the feet means the character has sunk into a band.
            lVecCheck.Y -= 4; //Check embedded
            if (mGame.mLevel.IsTileHere(lVecCheck))
            {
                mbEmbedded = true;
            }

            if (mbEmbedded)
            {
                // Lifts the character 1 px at a time until the probe is clear or it reaches death
                // height, so rising tiles push it upward.
                do
                {
                    mPos.Y -= 1;
                    lVecCheck.Y -= 1;
                    if (mGame.mLevel.IsTileHere(lVecCheck) == false)
                    {
                        mbEmbedded = false;
                    }
                } while (mbEmbedded && mPos.Y > V_DEATH_HEIGHT);
            }

            // Side probes at foot height, 32 px either side of centre, block movement toward a
            // wall.
            Vector2 lPosCheckL = mPos, lPosCheckR = mPos;
            lPosCheckL.X += 32;
            lPosCheckR.X += 96;
            lPosCheckL.Y += 96;
            lPosCheckR.Y += 96;

            mbCanMoveLeft = true;
            mbCanMoveRight = true;

            if (mGame.mLevel.IsTileHere(lPosCheckL))
            {
                 mbCanMoveLeft = false;                
            }
            if (mGame.mLevel.IsTileHere(lPosCheckR))
            {
                 mbCanMoveRight = false;                
            }

            // Head-height probes, 16 px either side of centre, also block sideways movement, so
            // overhanging tiles stop the character.
            Vector2 lPosCheckL2 = mPos, lPosCheckR2 = mPos;
            lPosCheckL2.X += 48;
            lPosCheckR2.X += 80;
            lPosCheckL2.Y += 24;
            lPosCheckR2.Y += 24;

            if (mGame.mLevel.IsTileHere(lPosCheckL2))
            {
                mbCanMoveLeft = false;
            }
            if (mGame.mLevel.IsTileHere(lPosCheckR2))
            {
                mbCanMoveRight = false;
            }


            //Sound
            if (mbFalling && lbLastFrameFalling == false && mbAlive == true && 
                        mGamePadState.IsConnected == true && mnUpdates > 5)
            {
                //Stop spamming when game just starts!

                float lrPitch = ((float)mGame.mRand.Next(50, 150)) / 100;
                // Plays on the frame falling starts. Pitch is 0.50–1.49 and one of two clips is
                // chosen. The mnUpdates guard mutes it at round start.
                mGame.mRenderObjects.mSFXCharFall[mGame.mRand.Next(2)].Play(
                    0.125f,
                    lrPitch,
                    0.0f);
            }
            
            if (mbFalling == false)
            {
                // Landing after a fall plays one of six clips at pitch 0.70–1.29 and throws up
                // dust.
                if (lbLastFrameFalling == true && mbAlive == true && mGamePadState.IsConnected == true && mnUpdates > 5)
                {
                    float pitch = ((float)mGame.mRand.Next(70, 130)) / 100;
                    mGame.mRenderObjects.mSFXCharLand[mGame.mRand.Next(6)].Play(
                        0.35f,
                        pitch,
                        0.0f);

                    // 16 dust puffs with x velocity 2i plus three times sideways speed. Upward
                    // speed matches the level speed plus more for outer puffs, so the dust keeps
                    // pace with the scrolling floor.
                    for (int i = -8; i < 8; i++)
                    {
                        float lrSize = 0.1f + (float)mGame.mRand.NextDouble() / 4;

                        Vector3 lnVelP = new Vector3((i * 2), -mGame.mLevel.mrSpeed, 0);
                        lnVelP.Y -= (Math.Abs(i)) / 4.0f;
                        lnVelP.Y -= (float)mGame.mRand.NextDouble();

                        lnVelP.X += mrXVel * 3;

                        int lnIndex = mGame.mParticleSystem.AddParticle(new Vector3(mPos.X + 64, mPos.Y + 110, 0),
                        lnVelP, mGame.mRenderObjects.mSmoke, false, false, lrSize, 
                        2 + (float)mGame.mRand.NextDouble(), new Color(1, 1, 1, .25f));
                        // Spin is random in ±0.5. Outer puffs grow faster: the rate is 0.01 +
                        // |i|/55 plus up to 0.02.
                        mGame.mParticleSystem.maParticle[lnIndex].mRotSpeed = (float)(mGame.mRand.NextDouble() - .5f);
                        mGame.mParticleSystem.maParticle[lnIndex].mrScaleRate = 0.01f + (Math.Abs(i)) / 55.0f;
                        mGame.mParticleSystem.maParticle[lnIndex].mrScaleRate += (float)mGame.mRand.NextDouble() / 50;
                        mGame.mParticleSystem.maParticle[lnIndex].mrBaseAlpha = -127;
                        mGame.mParticleSystem.maParticle[lnIndex].mrMaxScale = 1 + (float)mGame.mRand.NextDouble();


                    }

                }
            }
                
        }

        public void Update(float lrStep, int lnIterations, bool lbUpdateStatus)
        {
            // The pad is re-read only when asked. Otherwise the last stored state is reused.
            if (lbUpdateStatus)
            {
                mGamePadState = GamePad.GetState(mPlayerIndex);
            }

            mnIterations = lnIterations;

            if (mbWinner)
            {
                // Win time advances even for zero steps, divided by mnIterations.
                mrWinTime+=lrStep/lnIterations;
            }
            mbJoystickDisconnected = false;
            if (!mGamePadState.IsConnected && mbAlive)
            {
                mbJoystickDisconnected = true;
            }

            // A zero or negative step updates only status and returns before any movement.
            if (lrStep <= 0)
                return;
            mnUpdates++;
            
            // Dying plays a splat at most once per 120-unit damper window shared through the game,
            // plus one of eight death clips chosen by mnUpdates % 8.
            if (mPos.Y < V_DEATH_HEIGHT)
            {
                if (mbAlive)
                {
                    if (mGame.mnDeathSoundDamper == 0)
                    {
                        mGame.mRenderObjects.mSFXSplat.Play(.8f, 0f, 0f);
                        mGame.mnDeathSoundDamper = 120;
                    }

                    mGame.mRenderObjects.mSFXDeath[mnUpdates%8].Play(.5f, 0f, 0f);
                    mGame.mnNumBloodySaws += 4;
                }
                mbAlive = false;
            }

            if (mbAlive == false)
            {
                mrTimeDead += lrStep;
                return;
            }
            

            mnFrame = V_STAND_FRAME;

            // Gravity accumulates only while the last probe found no floor.
            if (mbFalling)
            {
                mrYVel += mGame.GetGravity();
                mnFrame = V_FALL_FRAME;
            }
            else
            {
                mrYVel = 0;
            }

            // Below y 580 the full velocity applies, between 580 and 600 only a quarter. At 600 or
            // more the position is not moved by velocity at all.
            if (mPos.Y < (580))
                mPos.Y += mrYVel;
            else if (mPos.Y < 600)
                mPos.Y += mrYVel / 4;
            else
                mrYVel = -5;

            if (mbEmbedded)
            {
                // Adds a 5 px lift on top of the stepwise push-out done in Render.
                mPos.Y -= 5; //Pop out
            }

            bool lbLeft = false, lbRight = false;

            // Left-side players steer with the left stick and right-side players with the right
            // stick. The ±0.5 thresholds mean at most one of left or right is set.
            if (meSide == eLeftOrRight.Left)
            {
                GamePadThumbSticks lThumbSticks = mGamePadState.ThumbSticks;
                if (lThumbSticks.Left.X < -0.5)
                { lbLeft = true; }
            }

            if (meSide == eLeftOrRight.Right)
            {
                GamePadThumbSticks lThumbSticks = mGamePadState.ThumbSticks;
                if (lThumbSticks.Right.X < -0.5f)
                { lbLeft = true; }
            }

            if (meSide == eLeftOrRight.Left)
            {
                GamePadThumbSticks lThumbSticks = mGamePadState.ThumbSticks;
                if (lThumbSticks.Left.X > 0.5f)
                { lbRight = true; }
            }

            if (meSide == eLeftOrRight.Right)
            {
                GamePadThumbSticks lThumbSticks = mGamePadState.ThumbSticks;
                if (lThumbSticks.Right.X > 0.5f)
                { lbRight = true; }
            }
            if (lbLeft)
            {
                mrXVel -= mGame.GetAccel();
                mnFrame = V_LEFT_FRAME;
            }
            if (lbRight)
            {
                mrXVel += mGame.GetAccel();
                mnFrame = V_RIGHT_FRAME;
            }

            // Friction multiplies after acceleration, then speed is clamped to ±GetMaxSpeed.
            mrXVel *= mGame.GetFriction();

            //Speed clamp
            if (mrXVel > mGame.GetMaxSpeed())
                mrXVel = mGame.GetMaxSpeed();
            if (mrXVel < -mGame.GetMaxSpeed())
                mrXVel = -mGame.GetMaxSpeed();
            
            //Move
            if (mrXVel < 0)
            {
                // A blocked move reverses and cuts velocity to 10%. For example, −6 becomes 0.6,
                // and the positive branch below then runs in the same update and moves right by
                // 0.6 if that side is clear.
                if (mbCanMoveLeft)
                {
                    mPos.X += mrXVel;
                }
                else
                {
                    mrXVel = -mrXVel;
                    mrXVel *= .1f;
                }
            }
            if (mrXVel > 0)
            {
                if (mbCanMoveRight)
                {
                    mPos.X += mrXVel;
                }
                else
                {
                    mrXVel = -mrXVel;
                    mrXVel *= .1f;
                }
            }
        }
    }
}

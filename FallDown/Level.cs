/*
 * Runs the scrolling wall of tiles the player falls through. A 2D grid of booleans marks solid
 * cells; PopulateLevel fills rows with solid bands that each have one gap, and later moves the
 * lower half of the grid up and makes new rows below it. Update adds speed to mrScroll and calls
 * PopulateLevel once the scroll passes one regeneration span, taking that span back off the scroll
 * so the picture stays still. Render draws a parallax backdrop, then several depth-shaded copies
 * of each tile. IsTileHere lets other code test screen points against the same grid and scroll.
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
    public class Level
    {
        /// <summary>
        /// Indexed [column, row]. Cells are 128 px at scale 2, so PopulateLevel only writes columns
        /// 0–9 and rows 0–39 of the 20×60 array.
        /// </summary>
        bool[,] mbLevelDat;
        XNAUVCoord mBackCoord;
        Game1 mGame;
        int mnUpdates;        
        float mrTime;

        /// <summary>
        /// Vertical offset in pixels between level rows and the screen. It grows each update by the
        /// speed and drops by 2560 at each regeneration.
        /// </summary>
        public float mrScroll;
        public float mrSpeed;
        Random mRand;
        int mnBaseGeneration;
        bool mbLevelOver;
        /// <summary>
        /// One cell covers 64 * mrScale = 128 px, and the level is 20 / mrScale = 10 cells wide.
        /// </summary>
        float mrScale = 2;
        /// <summary>
        /// Added to the row index when choosing a tile texture. It grows by 20 per PopulateLevel,
        /// so the colour sequence shifts after each regeneration.
        /// </summary>
        int mnBaseColour;

        public int mnScore;
        /// <summary>
        /// Holds the scroll distance removed at each regeneration, so mnScore keeps counting up
        /// across resets of mrScroll.
        /// </summary>
        int mnBaseScore;

        /// <summary>
        /// Resets the level
        /// </summary>
        public void ResetLevel()
        {
            mnUpdates = 0;
            mrTime = 0;
            mbLevelOver = false;
            mrScroll = 0;
            mrSpeed = 50;
            // With generation 0 the copy loop does nothing and rows 0–39 are all generated.
            // Setting 20 afterwards makes later calls shift rows 20–39 up into 0–19.
            mnBaseGeneration = 0;
            PopulateLevel();
            mnBaseGeneration = 20;
            mnBaseScore = 0;
            mnScore = 0;
        }

        public void SetLevelFinished()
        {
            mbLevelOver = true;
        }

        public Level(Game1 lGame)
        {            
            mGame = lGame;
            mnUpdates = 0;
            mrTime = 0;
            mbLevelOver = false;

            mbLevelDat = new bool[20, 60];

            mnBaseScore = 0;

            mBackCoord = new XNAUVCoord(512, 512, 64, 64);
            mrScroll = 0;
            mrSpeed = 50;

            mRand = new Random();
            mnBaseGeneration = 0;

            PopulateLevel();
            mnBaseGeneration = 20;                        
        }

        void PopulateLevel()
        {
            int lnX, lnY;
                       
            //Scroll the array
            for(lnY=0; lnY < 20/mrScale; lnY++)
            {
                // For each of the 10 columns, copies row lnX + mnBaseGeneration into row lnX. With
                // 20, rows 20–39 land in rows 0–19 and keep continuity with what is on screen.
                for (lnX = 0; lnX < mnBaseGeneration; lnX++)
                {
                    mbLevelDat[lnY, lnX] = mbLevelDat[lnY, lnX + mnBaseGeneration];
                }
            }

            // Column of the previous row's gap. It starts at -1 so the first gap has no
            // restriction.
            int lnBlock = -1;

            for (lnY = mnBaseGeneration; lnY < 40; lnY ++)
            {
                // Even rows become a solid band with one gap. Odd rows only get the two side walls
                // set below, which leaves a free gap row between bands.
                if (lnY % 2 == 0)
                {                    
                    //Fill the row
                    for (lnX = 0; lnX < 20/mrScale; lnX++)
                    {
                        mbLevelDat[lnX, lnY] = true;
                    }
                    
                    //Create a hole
                    int lnRand = mRand.Next(1, (int)(20/mrScale) - 1);
                    // Next(1, 9) gives columns 1–8, so a gap is never in a wall column. Up to 8
                    // re-rolls try to keep it away from the previous band's column, but a repeat
                    // can still get through.
                    for (int i = 0; i < 8; i++)
                    {
                        if (lnBlock == lnRand)
                            lnRand = mRand.Next(1, (int)(20 / mrScale) - 1);
                    }
                    lnBlock = lnRand; //No adjacent blocks

                    mbLevelDat[lnRand, lnY] = false;
                }

                mbLevelDat[0, lnY] = true;
                mbLevelDat[(int)(20/mrScale)-1, lnY] = true;
            }

            // Shifting 20 rows of 128 px equals 2560 px, so taking that off the scroll keeps tiles
            // where they were on screen. For example, scroll 2565 becomes 5, and score stays 2560
            // + 5.
            mrScroll -= mnBaseGeneration * 64 * mrScale;
            mnBaseScore += (int)(mnBaseGeneration * 64 * mrScale);

            mnBaseColour += 20;
        }

        public void Update(float lrStep)
        {
            mrTime += lrStep;
            mnUpdates++;

            // Speed ramps by 0.1 per update, plus 1 per update while A is held. The scroll
            // therefore accelerates over the round.
            mrScroll += lrStep * mrSpeed;
            mnScore = mnBaseScore + (int)mrScroll;

            if (mbLevelOver)
            {
                // Once the level is over, each update does s = 0.945s + 0.1, so speed settles
                // toward about 0.1 / 0.055 ≈ 1.8 instead of stopping.
                mrSpeed *= 0.945f;
            }

            if (Keyboard.GetState().IsKeyDown(Keys.A))
                mrSpeed += 1; //Accelerator

            mrSpeed += 0.1f;

            // Regenerates once scroll passes 20 × 128 = 2560 px, the point where the top 20 rows
            // have passed.
            if (mrScroll > (mnBaseGeneration * 64 * mrScale))
            {
                PopulateLevel();
            }
        }

        public void Render()
        {            
            // RenderBackDrop makes no Begin/End calls of its own, so it must be wrapped by this
            // batch.
            mGame.spriteBatch.Begin();
            RenderBackDrop();
            mGame.spriteBatch.End();

            RenderLevel();

            // The tutorial image shows for the first 600 updates of the first round. Its y
            // subtracts the scroll, so it moves up with the tiles.
            if (mGame.mbFirstRound && mnUpdates < 10 * 60)
            {
                mGame.spriteBatch.Begin();
                mGame.spriteBatch.Draw(mGame.mRenderObjects.mTutorial, new Vector2(620, 350 - mrScroll), Color.White);
                mGame.spriteBatch.End();
            }
        }

        /// <summary>
        /// Returns true if there is a tile at the given position
        /// </summary>
        public bool IsTileHere(Vector2 lCheck)
        {
            //Determine block
            if (lCheck.X < 0)
                return true;
            // Negative coordinates, cells out of array range, and set cells all count as solid.
            // The y adds mrScroll to turn screen space into level space. For example, X=200,
            // Y=300, scroll 100 gives cell (200/128, 400/128) = (1, 3).
            if (lCheck.Y < 0)
                return true;

            int lkBlockX = (int)(lCheck.X / (64 * mrScale));
            int lkBlockY = (int)((lCheck.Y + mrScroll) / (64 * mrScale) );

            bool lbResult = false;

            if (lkBlockX < 0)
                return true;
            if (lkBlockY < 0)
                return true;
            if ( lkBlockX >= 20)
                return true;
            if ( lkBlockY >= 60)
                return true;
            
            if (mbLevelDat[lkBlockX, lkBlockY])
            {
                lbResult = true;
            }

            return lbResult;
        }

        void RenderLevel()
        {
            mGame.spriteBatch.Begin();
            int lnSteps = 8;
            
            // Draws 8 depth layers from back (z=7) to front (z=0), so nearer copies overlap
            // farther ones.
            for (int lnRenderZ = lnSteps-1; lnRenderZ >= 0; lnRenderZ--)
            {
                for (int lnBlockX = 0; lnBlockX < (int)(20/mrScale); lnBlockX++)
                {
                    // Only rows 0–29 (60 / mrScale) are drawn.
                    for (int lnBlockY = 0; lnBlockY < (int)(60/mrScale); lnBlockY++)
                    {
                        if (mbLevelDat[lnBlockX, lnBlockY])
                        {
                            float lX = (lnBlockX * 64 * mrScale);
                            float lY = (lnBlockY * 64 * mrScale) - mrScroll;

                            // Skips tiles whose top-left lies well outside the visible area, with
                            // margins for the depth offsets.
                            if (lX > 1408 || lY > 848 || lX < -64*2 || lY < -64*4)
                                continue;

                            // Far layers are pulled toward the point (640, 480) in proportion to
                            // distance from it and to depth. For example, lX=1280 at z=4 gives
                            // (640/640) × 0.5 × 55 = 27.5 px shift left.
                            float lrFallOffY = (lY - 480) / 360;
                            lrFallOffY *= ((float)lnRenderZ) / lnSteps;
                            lrFallOffY *= 55;
                            float lrFallOffX = (lX - 640) / 640;
                            lrFallOffX *= ((float)lnRenderZ) / lnSteps;
                            lrFallOffX *= 55;

                            // Brightness runs from 1 at the front to 0.125 at the back layer, and
                            // blue is boosted by 1.5 (Color clamps to 1).
                            float lrWeight = (1.0f - ((float)lnRenderZ / (float)lnSteps)); 
                           


                            Vector4 lWeight = new Vector4(lrWeight);

                            lWeight.W = 1;
                            lWeight.Z *= 1.5f; //Slight blue tint

                            Color lColour = new Color(lWeight); 

                            Vector2 lPos = new Vector2(lX, lY);
                            lPos.X -= lrFallOffX;
                            lPos.Y -= lrFallOffY;

                            // The texture is picked by (row + mnBaseColour) % 8. Scale is 1 −
                            // z/64, so the back layer draws at about 0.89 size.
                            mGame.spriteBatch.Draw(mGame.mRenderObjects.maTiles[((lnBlockY + mnBaseColour) % 8)], lPos, null, lColour,
                                        0f, Vector2.Zero, 0.5f * mrScale - ((float)lnRenderZ) / 64, SpriteEffects.None, 0f);
                        }
                    }
                }
            }

            mGame.spriteBatch.End();
        }

        void RenderBackDrop()
        {
            for (int lnBlockX = 0; lnBlockX < (int)(20/mrScale); lnBlockX++)
            {
                for (int lnBlockY = 0; lnBlockY < (int)(60/mrScale); lnBlockY++)
                {
                    Vector2 lPos = new Vector2(lnBlockX * 64 * mrScale, lnBlockY * 64 * mrScale);
                    // Moving at half the scroll rate gives the backdrop parallax behind the tiles.
                    lPos.Y -= (mrScroll * .5f);
                    
                    Color lColour;

                    Vector3 lColourVec = new Vector3(0);
                    // Each channel is sin + 1, in 0–2, then divided by 4 into 0–0.5. Different
                    // column factors per channel make colour waves that drift over time and
                    // height.
                    lColourVec.X = (float)(Math.Sin(mrTime + (lnBlockX * .100f) + (lPos.Y * .0015f))) + 1;
                    lColourVec.Y = (float)(Math.Sin(mrTime + (lnBlockX * .250f) + (lPos.Y * .0015f))) + 1;
                    lColourVec.Z = (float)(Math.Sin(mrTime + (lnBlockX * .340f) + (lPos.Y * .0015f))) + 1;
                    lColourVec /= 4;

                    lColour = new Color(lColourVec);

                    mGame.spriteBatch.Draw(mGame.mRenderObjects.mBackTile, lPos, null, lColour, 
                                        0f, Vector2.Zero, mrScale, SpriteEffects.None, 0f);
                }
            }
        }

    }
}

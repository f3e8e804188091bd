/*
 * Small reusable game helpers built on XNA framework types. PGParticle moves a point or model by
 * its momentum on each Update, with optional friction, gravity, a floor bounce and a lifespan that
 * switches it off. CameraTrack plays a camera along timed position and target keys held in
 * CameraTrackData, blending linearly between the current key and the next. In edit mode the
 * keyboard scrubs between keys and nudges the current key, and the keys are written to and read
 * from an XML file in a storage container. XNAUVCoord cuts a sprite sheet into equal source
 * rectangles, XNAAlignedQuad draws a two-triangle textured strip through a custom effect, and Wave
 * and PgTemplateThing only hold data. CameraTrack needs its file name set and Init called before
 * Load, and Load called before Render, because Render draws with the font that Load fetches.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace XNACommon
{

    // ***** PGParticle *****

    public class PGParticle
    {
        /// <summary>
        /// State for one reusable particle. Init sets defaults once, then either Activate overload
        /// restarts the object, and Update advances it only while mbActive is true.
        /// </summary>
        private float mAspectRatio;
        private ContentManager mContent;

        public Vector3 mPos;
        /// <summary>
        /// Velocity in units per second, because Update adds mMomentum times the elapsed seconds to
        /// mPos.
        /// </summary>
        public Vector3 mMomentum;
        public Boolean mbActive;
        public Model mModel;
        public Vector3 mRotation;
        public Texture2D mSpriteTexture;
        private Boolean mbGravity;
        private Boolean mbFriction;
        /// <summary>
        /// Remaining life in seconds, counted down by Update.
        /// </summary>
        private float mrLifeSpan;

        /// <summary>
        /// Set only by Init, to 5 units per second squared downward, so Activate keeps whatever
        /// value was last set.
        /// </summary>
        public Vector3 mGravityDir;

        public BasicEffect mBasicEffect;

	    public Boolean mbBounceOffZeroY;


        /// <summary>
        /// Clears the active flag when called. As a method with a return type, it does not run on
        /// construction.
        /// </summary>
        public void Particle()
        {
            mbActive=false;
        }


	    /// <summary>
	    /// Starts the particle as a sprite and clears mModel, so only the sprite reference is set
	    /// afterwards.
	    /// </summary>
	    public void Activate (Vector3 lStartPos, Vector3 lMomentum, Boolean lbGravity, Boolean lbFriction, float lLifeSpan, Texture2D lSpriteTexture)
	    {
		    mPos=lStartPos;
            mMomentum= lMomentum;
            mbGravity=lbGravity;
            mbFriction=lbFriction;
            mrLifeSpan = lLifeSpan;
		
		    // Seeds mRotation from the start position. Update adds the same step to both values,
		    // so the two stay equal while the particle runs.
		    mRotation=mPos;
		    mSpriteTexture=lSpriteTexture;
		
		    mbActive=true;
		
		    mModel = null;
	    }

	
	    /// <summary>
	    /// Model counterpart of the sprite overload. It clears mSpriteTexture, so only the model
	    /// reference is set afterwards.
	    /// </summary>
	    public void Activate (Vector3 lStartPos, Vector3 lMomentum, Boolean lbGravity, Boolean lbFriction, float lLifeSpan, Model lModel)
	    {
		    mPos=lStartPos;
            mMomentum=lMomentum;
            mbGravity=lbGravity;
            mbFriction=lbFriction;
            mrLifeSpan=lLifeSpan;
		
		    mRotation=mPos;
		    mModel = lModel;
		
		    mbActive=true;
		
		    mSpriteTexture=null;
	    }

        
        /// <summary>
        /// Must run before gravity is used: it sets the gravity vector, leaves the particle
        /// inactive and turns the floor bounce off. The aspect ratio and content manager are only
        /// stored.
        /// </summary>
        public void Init(ContentManager lContent, float lAspectRatio)
        {
            mAspectRatio = lAspectRatio;
            mContent = lContent;

            mGravityDir = new Vector3(0, -5, 0);

            mbActive = false;
            mbBounceOffZeroY = false;
        }
	
	
        public void Update(GameTime gameTime)
        {
            // Order matters here. Position moves with the momentum from before this frame's
            // friction and gravity, so gravity first shows in position one call later. Example
            // with 0.5 s elapsed and momentum (0,10,0): mPos rises 5, friction gives (0,9.9,0),
            // and gravity adds (0,-2.5,0) for (0,7.4,0).
            if (mbActive)
            {
                // Particle physics
                       
                mPos += mMomentum * (float)gameTime.ElapsedGameTime.TotalSeconds;
                mRotation += mMomentum * (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (mbFriction)
                {
                    // Scales by 0.99 per Update call, not per second, so the slowdown depends on
                    // call rate. At 60 calls a second, about 55% of the speed remains after one
                    // second.
                    mMomentum *= 0.99f;
                }

                mrLifeSpan -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                // When life reaches zero the particle is switched off, but the remaining steps of
                // this call still run.
                if (mrLifeSpan <= 0)
                {
                    mbActive = false;
                }

                if (mbBounceOffZeroY)
                {
                    // Flips only at or below the floor while still moving down. A particle already
                    // rising after a bounce is therefore not flipped back while it climbs through
                    // y<=0.
                    if ((mPos.Y <= 0) && (mMomentum.Y < 0))
                    {
                        mMomentum.Y = -mMomentum.Y;
                    }
                }

                if (mbGravity)
                {
                     mMomentum += (mGravityDir * (float)gameTime.ElapsedGameTime.TotalSeconds);
                }

            }
        }
	
	
   }



    // ***** Camera Node - Camera at time of Key *****

    public class CameraNode
    {
        /// <summary>
        /// One key: camera position, look-at point, and the track time in seconds at which the
        /// camera reaches it.
        /// </summary>
        public Vector3 mPos;
        public Vector3 mTarget;

        public float mTime;

        public void Create(Vector3 lPos, Vector3 lTarget, float lTime)
        {
            mPos = lPos;
            mTarget = lTarget;
            mTime = lTime;
        }
    }



    // ***** Camera Track Data *****

    [Serializable]
    public class CameraTrackData
    {
        /// <summary>
        /// A public field, so XmlSerializer writes and reads it. Keys are expected in rising mTime
        /// order, because CameraTrack treats index order as time order.
        /// </summary>
        public List<CameraNode> maNodes = new List<CameraNode>();

        /// <summary>
        /// Appends, so repeated calls add keys rather than replace them.
        /// </summary>
        public void AddNode(Vector3 lPos, Vector3 lTarget, float lTime)
        {

            CameraNode cnode = new CameraNode();

            cnode.Create(lPos, lTarget, lTime);

            maNodes.Add(cnode);
        }
    }




    

    // ***** Camera Track *****

    public class CameraTrack
    {
        // ********** Camera Tracking System **********

        const int V_MAX_CAMERA_NODES = 64;

        /// <summary>
        /// Key data that SaveToDisk writes and LoadFromDisk replaces with a freshly read object.
        /// </summary>
        CameraTrackData mTrackData;

        float mAspectRatio;
        ContentManager mContent;
        Boolean mbInEditMode;

        /// <summary>
        /// Seconds left in playback before MoveToNextNode fires, refilled with the gap between the
        /// new pair of keys.
        /// </summary>
        float mrTimeUntilNextNode;

        /// <summary>
        /// Playhead in seconds, clamped to 0..mrTotalTime by Update.
        /// </summary>
        float mrTrackTime;
        int mnNextNode;
        int mnNumNodes;

        /// <summary>
        /// Key the camera blends from. Edit mode caps it at mnNumNodes-2 so that mnCurrentNode+1
        /// stays a valid key index.
        /// </summary>
        int mnCurrentNode;

        Vector3 mCameraPos;
        Vector3 mCameraTarget;

        SpriteFont mFont;

        SpriteBatch mSpriteBatch;

        /// <summary>
        /// Screen size in pixels, set by the caller. Render uses it to place help text and to scale
        /// the timeline.
        /// </summary>
        public float mrGraphicsX;
        public float mrGraphicsY;

        /// <summary>
        /// Time of the last key, fixed in Init.
        /// </summary>
        public float mrTotalTime;

        /// <summary>
        /// Blend factor from the last Update: 0 at the current key and 1 at the next.
        /// </summary>
        float mrLerp;

        public void SetEditMode(Boolean lbEditMode)
        {
            mbInEditMode = lbEditMode;
        }

        /// <summary>
        /// Returns the playhead to the start and re-arms the countdown with key 1's time, treating
        /// key 0 as time zero. Needs at least two keys, and the camera moves on the next Update.
        /// </summary>
        public void Rewind()
        {
            mrTrackTime = 0;
            mnCurrentNode = 0;
            mnNextNode = 1;
            mrTimeUntilNextNode = mTrackData.maNodes[1].mTime;
        }

        public CameraTrack()
        {
            mTrackData = new CameraTrackData();

        }

        public Vector3 GetPos()
        {
            return (mCameraPos);
        }

        public Vector3 GetTarget()
        {
            return (mCameraTarget);
        }



        /// <summary>
        /// Edit-mode scrub latches. NumPad7 or NumPad9 sets one, it clears when the playhead lands
        /// on a key, and while one is set the other cannot start.
        /// </summary>
        Boolean mbMoveToNextNode;
        Boolean mbMoveToPrevNode;

        /// <summary>
        /// Update calls left to show the Saved banner. P sets it to 100 and each edit-mode Update
        /// lowers it by one.
        /// </summary>
        int mnShowSaved;

        /// <summary>
        /// Joined to the storage container path. Must be set before Load, SaveToDisk or
        /// LoadFromDisk.
        /// </summary>
        public String mCameraTrackFileName;

        StorageDevice mDevice;



        /// <summary>
        /// Fills the track with 64 identical keys at (0,0,-200) facing the origin, spaced 10
        /// seconds apart (0, 10, … 630), so mrTotalTime becomes 630. Keys are appended to whatever
        /// the list already holds, while mnNumNodes is set to 64 regardless.
        /// </summary>
        public void Init(float aspectRatio, ContentManager Content, SpriteBatch lSpriteBatch, StorageDevice device)
        {
            mDevice = device;

            mAspectRatio = aspectRatio;
            mContent = Content;

            mSpriteBatch = lSpriteBatch;

            mnNumNodes = 2;

            Vector3 lPos = new Vector3(0, 0, -200);
            Vector3 lTarget = new Vector3(0, 0, 0);
            for (int n = 0; n < V_MAX_CAMERA_NODES; n++)
            {
                mTrackData.AddNode(lPos, lTarget, n * 10);
            }

            mnNumNodes = V_MAX_CAMERA_NODES;


           

            
            mrTrackTime = 0;
            mrTotalTime = mTrackData.maNodes[V_MAX_CAMERA_NODES - 1].mTime;
            mnCurrentNode = 0;
            mnNextNode = 1;

            mbMoveToNextNode = false;
            mbMoveToPrevNode = false;

            mnShowSaved = 0;

            mrTimeUntilNextNode = mTrackData.maNodes[1].mTime;

            // Places the camera exactly on key 0 before any Update.
            UpdateCamera(0);
        }

        /// <summary>
        /// Linear blend: position and target are each the current key plus lerp times the
        /// difference to the next key. Example: current (0,0,-200), next (0,0,-100) and lerp 0.25
        /// give (0,0,-175). When mnNextNode equals mnNumNodes, the camera is left unchanged.
        /// </summary>
        private void UpdateCamera(float lrLerp)
        {
            if (mnNextNode != mnNumNodes)
            {
                Vector3 lPosDiff = mTrackData.maNodes[mnNextNode].mPos - mTrackData.maNodes[mnCurrentNode].mPos;
                Vector3 lTargetDiff = mTrackData.maNodes[mnNextNode].mTarget - mTrackData.maNodes[mnCurrentNode].mTarget;

                lPosDiff *= lrLerp;
                lTargetDiff *= lrLerp;

                mCameraPos = mTrackData.maNodes[mnCurrentNode].mPos + lPosDiff;
                mCameraTarget = mTrackData.maNodes[mnCurrentNode].mTarget + lTargetDiff;
            }
        }


        /// <summary>
        /// Loads the font that Render needs, then tries the saved track, which replaces the default
        /// keys only if the file exists.
        /// </summary>
        public void Load()
        {
            mFont = mContent.Load<SpriteFont> (@"Courier New");

            LoadFromDisk();
        }

        /// <summary>
        /// Serialises the whole key list as XML. FileMode.Create truncates any earlier file, so no
        /// old tail remains, and the using declarations dispose the stream and container when the
        /// method ends.
        /// </summary>
        public void SaveToDisk()
        {
            using StorageContainer container = mDevice.OpenContainer("X-Fighter");
            string filename = System.IO.Path.Combine(container.Path, mCameraTrackFileName);
            using System.IO.FileStream lFile = System.IO.File.Open(filename, System.IO.FileMode.Create);

            System.Xml.Serialization.XmlSerializer lSer = new System.Xml.Serialization.XmlSerializer(typeof(CameraTrackData));
            lSer.Serialize(lFile, mTrackData);

            lFile.Close();
        }

        /// <summary>
        /// A missing file returns quietly and keeps the keys already in memory. A found file
        /// replaces mTrackData outright, while mnNumNodes and mrTotalTime keep their Init values.
        /// Update and Render still index keys 0 to mnNumNodes-1, so the file must hold at least
        /// that many keys.
        /// </summary>
        public void LoadFromDisk()
        {
            using StorageContainer container = mDevice.OpenContainer("X-Fighter");
            string filename = System.IO.Path.Combine(container.Path, mCameraTrackFileName);
            if (!System.IO.File.Exists(filename))
                return;

            using System.IO.FileStream lFile = System.IO.File.Open(filename, System.IO.FileMode.OpenOrCreate);

            System.Xml.Serialization.XmlSerializer lSer = new System.Xml.Serialization.XmlSerializer(typeof(CameraTrackData));
            System.Xml.XmlReaderSettings lSettings = new System.Xml.XmlReaderSettings();
            // With no resolver, the reader does not fetch external resources that the XML refers
            // to.
            lSettings.XmlResolver = null;
            using System.Xml.XmlReader lReader = System.Xml.XmlReader.Create(lFile, lSettings);
            mTrackData = (CameraTrackData)lSer.Deserialize(lReader);

            lReader.Close();
            lFile.Close();

        }

        /// <summary>
        /// Edit mode draws the playhead and lerp, camera position, current key, key help, an
        /// optional Saved banner and a timeline at y=500. Playback mode draws only the first status
        /// line.
        /// </summary>
        public void Render()
        {
            String lString;
            float lrXScale = 1;

            if (mbInEditMode == true)
            {
                mSpriteBatch.Begin();

                lString = "Current Time [" + mrTrackTime + "] - Lerp [" + mrLerp + "]";
                DrawString(lString, 0, 0, Color.LightGreen, 1);

                lString = "Camera Pos [" + mCameraPos.X + ":" + mCameraPos.Y + ":" + mCameraPos.Z + "]";
                DrawString(lString, 0, 32, Color.LightGreen, 1);

                lString = "Current Node [" + mnCurrentNode + "]";
                DrawString(lString, 0, 64, Color.LightGreen, 1);

                lString = "WASD    - Move Camera";
                DrawString(lString, mrGraphicsX - 300, 0, Color.LightGreen, 1);

                lString = "Cursors - Aim Camera";
                DrawString(lString, mrGraphicsX - 300, 16, Color.LightGreen, 1);

                lString = "P - Save Track";
                DrawString(lString, mrGraphicsX - 300, 32, Color.LightGreen, 1);


                if (mnShowSaved > 0)
                {
                    lString = "Saved";
                    DrawString(lString, 0, mrGraphicsY / 4, Color.Goldenrod, 4);
                }

                // Pixels per second of track time, scaled so the screen width covers a tenth of
                // the track. Example: a 1280-pixel width and a 630 s track give about 20.3, so key
                // 1 at 10 s lands near x=203 and keys after 63 s fall past the right edge.
                lrXScale = (mrGraphicsX * 10) / mrTotalTime;

                // Backdrop of 96 dashes spaced 8 pixels apart, 768 pixels in all.
                for (int n = 0; n < 96; n++)
                {
                    lString = "-";
                    DrawString(lString, n * 8, 500, Color.DarkGray, 0.75f);
                }


                for (int n = 0; n < mnNumNodes; n++)
                {
                    lString = "[" + n + "]";
                    DrawString(lString, mTrackData.maNodes[n].mTime * lrXScale, 500, Color.LightGoldenrodYellow, 1);
                }



                lString = " |";
                // Playhead marker on the same scale, 8 pixels above the key labels and drawn at
                // double size.
                DrawString(lString, mrTrackTime * lrXScale, 492, Color.White, 2);

                mSpriteBatch.End();

            }
            else
            {
                mSpriteBatch.Begin();

                lString = "Current Time [" + mrTrackTime + "] - Lerp [" + mrLerp + "]";
                DrawString(lString, 0, 0, Color.LightGreen, 1);

                mSpriteBatch.End();
            }



        }

        /// <summary>
        /// Draws the text twice at the same depth: first a black copy offset 2 pixels right and
        /// down, then the coloured copy. With the deferred sorting of a plain Begin, the later call
        /// draws on top, so swapping the two calls would hide the text under its shadow.
        /// </summary>
        private void DrawString(string lString, float lrX, float lrY, Microsoft.Xna.Framework.Color lCol, float lrScale)
        {
            Vector2 lPos = new Vector2(0,0);
            Vector2 lSPos = new Vector2(lrX, lrY);
            Vector2 lShadowPos = new Vector2(2, 2);

            mSpriteBatch.DrawString(mFont, lString, lSPos+lShadowPos, Microsoft.Xna.Framework.Color.Black, 0f, lPos, lrScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.5f);
            mSpriteBatch.DrawString(mFont, lString, lSPos, lCol, 0f, lPos, lrScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.5f);
        }



        



        /// <summary>
        /// Each call first computes the blend and moves the camera, then either advances playback
        /// or handles edit keys, so the camera lags the playhead by one call. The camera position
        /// and target arguments are not read.
        /// </summary>
        public void Update(GameTime gameTime, Vector3 lCamPos, Vector3 lCamTarg)
        {
            mnNextNode = mnCurrentNode + 1;

            if (mnCurrentNode == 0)
            {
                // Key 0 is treated as time zero, so the blend is the playhead over key 1's time.
                // Example: 4 s with key 1 at 10 s gives 0.4.
                mrLerp = mrTrackTime / mTrackData.maNodes[mnNextNode].mTime;
            }
            else
            {
                // Example: keys at 10 s and 20 s with the playhead at 15 s give 5/10 = 0.5. A zero
                // offset short-circuits to 0, so two keys with equal times and the playhead on
                // them do not produce 0/0.
                float lrFullTime = (mTrackData.maNodes[mnNextNode].mTime - mTrackData.maNodes[mnCurrentNode].mTime);
                float lrTimeSinceLast = (mrTrackTime - mTrackData.maNodes[mnCurrentNode].mTime);

                if (lrTimeSinceLast == 0)
                    mrLerp = 0;
                else
                    mrLerp = lrTimeSinceLast / lrFullTime;


                // Integer division by zero throws DivideByZeroException. This stops the program
                // when the blend leaves roughly -0.1..1.1, meaning the playhead is more than a
                // tenth of the gap outside the current pair of keys.
                if (mrLerp < -0.1f)
                {
                    int zero=0;
                    int lrEvil = 1;
                    lrEvil /= zero;
                }

                if (mrLerp > 1.1f)
                {
                    int zero = 0;
                    int lrEvil = 1;
                    lrEvil /= zero;
                }
            }
            UpdateCamera(mrLerp);

            if (mbInEditMode == false)
            {

                // The countdown, not mrTrackTime, decides when keys change. MoveToNextNode refills
                // it with the whole next gap, so any overshoot below zero is dropped and at most
                // one key change happens per call.
                mrTimeUntilNextNode -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (mrTimeUntilNextNode <= 0)
                {
                    MoveToNextNode();
                }

                mrTrackTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (mrTrackTime >= mrTotalTime)
                {
                    mrTrackTime = mrTotalTime;
                }
            }

            if (mbInEditMode == true)
            {
                // Edit Mode

                if (mnShowSaved > 0)
                    mnShowSaved--;

                // Only one scrub runs at a time. If both keys are pressed in the same call,
                // NumPad7 wins because it is checked first.
                if (mbMoveToNextNode == false)
                {
                    KeyboardState lPrevKeyState = Keyboard.GetState();
                    if (lPrevKeyState.IsKeyDown(Keys.NumPad7))
                    {
                        mbMoveToPrevNode = true;
                    }
                }

                if (mbMoveToPrevNode == false)
                {
                    KeyboardState lNextKeyState = Keyboard.GetState();
                    if (lNextKeyState.IsKeyDown(Keys.NumPad9))
                    {
                        mbMoveToNextNode = true;
                    }
                }

                if (mbMoveToPrevNode == true)
                {
                    // Steps back until the playhead reaches the current key, then snaps onto it
                    // and makes the previous key current, so each press walks back one key. The
                    // step is sized from the distance to the next key, with the same 0.2 s floor
                    // as the forward scrub.
                    if (mrTrackTime > mTrackData.maNodes[mnCurrentNode].mTime)
                    {
                        float lMoveNodeSpeed = (mTrackData.maNodes[mnNextNode].mTime - mrTrackTime) / (200);
                        if (lMoveNodeSpeed < 0.2f)
                        {
                            lMoveNodeSpeed = 0.2f;
                        }
                        mrTrackTime -= lMoveNodeSpeed;
                    }
                    else
                    {
                        mrTrackTime = mTrackData.maNodes[mnCurrentNode].mTime;

                        if (mnCurrentNode > 0)
                        {
                            mnCurrentNode--;
                        }

                        mbMoveToPrevNode = false;
                    }
                }


                if (mbMoveToNextNode == true)
                {
                    if (mrTrackTime < mTrackData.maNodes[mnNextNode].mTime)
                    {
                        // One two-hundredth of the remaining gap, with a floor of 0.2 s per call
                        // and no scaling by elapsed time. Example: a 10 s gap gives 0.05, raised
                        // to 0.2, so the key is reached in 50 calls, while a 100 s gap starts with
                        // 0.5 steps.
                        float lMoveNodeSpeed = (mTrackData.maNodes[mnNextNode].mTime - mrTrackTime) / (200);
                        if (lMoveNodeSpeed < 0.2f)
                        {
                            lMoveNodeSpeed = 0.2f;
                        }
                        mrTrackTime += lMoveNodeSpeed;
                    }
                    else
                    {
                        mrTrackTime = mTrackData.maNodes[mnNextNode].mTime;

                        // Stops at mnNumNodes-2, so the last scrub leaves the playhead sitting on
                        // the last key.
                        if (mnCurrentNode < mnNumNodes - 2)
                        {
                            mnCurrentNode++;
                        }

                        mbMoveToNextNode = false;
                    }
                }


                // Held keys repeat on every call. Each pressed key moves the current key's
                // position by one unit per Update: W/S on Z, A/D on X, Q/E on Y. Arrow and page
                // keys move its look-at target the same way, and the change shows in the next
                // call's blend.
                KeyboardState lKeyboardState = Keyboard.GetState();
                if (lKeyboardState.IsKeyDown(Keys.W))
                {
                    mTrackData.maNodes[mnCurrentNode].mPos.Z += 1;
                }

                lKeyboardState = Keyboard.GetState();
                if (lKeyboardState.IsKeyDown(Keys.S))
                {
                    mTrackData.maNodes[mnCurrentNode].mPos.Z -= 1;
                }

                lKeyboardState = Keyboard.GetState();
                if (lKeyboardState.IsKeyDown(Keys.A))
                {
                    mTrackData.maNodes[mnCurrentNode].mPos.X += 1;
                }

                lKeyboardState = Keyboard.GetState();
                if (lKeyboardState.IsKeyDown(Keys.D))
                {
                    mTrackData.maNodes[mnCurrentNode].mPos.X -= 1;
                }

                lKeyboardState = Keyboard.GetState();
                if (lKeyboardState.IsKeyDown(Keys.Q))
                {
                    mTrackData.maNodes[mnCurrentNode].mPos.Y += 1;
                }

                lKeyboardState = Keyboard.GetState();
                if (lKeyboardState.IsKeyDown(Keys.E))
                {
                    mTrackData.maNodes[mnCurrentNode].mPos.Y -= 1;
                }



                lKeyboardState = Keyboard.GetState();
                if (lKeyboardState.IsKeyDown(Keys.Up))
                {
                    mTrackData.maNodes[mnCurrentNode].mTarget.Z += 1;
                }

                lKeyboardState = Keyboard.GetState();
                if (lKeyboardState.IsKeyDown(Keys.Down))
                {
                    mTrackData.maNodes[mnCurrentNode].mTarget.Z -= 1;
                }

                lKeyboardState = Keyboard.GetState();
                if (lKeyboardState.IsKeyDown(Keys.Left))
                {
                    mTrackData.maNodes[mnCurrentNode].mTarget.X += 1;
                }

                lKeyboardState = Keyboard.GetState();
                if (lKeyboardState.IsKeyDown(Keys.Right))
                {
                    mTrackData.maNodes[mnCurrentNode].mTarget.X -= 1;
                }

                lKeyboardState = Keyboard.GetState();
                if (lKeyboardState.IsKeyDown(Keys.PageDown))
                {
                    mTrackData.maNodes[mnCurrentNode].mTarget.Y += 1;
                }

                lKeyboardState = Keyboard.GetState();
                if (lKeyboardState.IsKeyDown(Keys.PageUp))
                {
                    mTrackData.maNodes[mnCurrentNode].mTarget.Y -= 1;
                }


                // Save
                lKeyboardState = Keyboard.GetState();
                // Saves on every call while P is held, rewriting the file each time and restarting
                // the 100-call banner.
                if (lKeyboardState.IsKeyDown(Keys.P))
                {
                    mnShowSaved = 100;
                    SaveToDisk();
                }

                lKeyboardState = Keyboard.GetState();
                if (lKeyboardState.IsKeyDown(Keys.L))
                {
                    // Reloads on every call while L is held, discarding unsaved edits.
                    LoadFromDisk();
                }

      

                // Recomputed because the scrubs above may have changed mnCurrentNode.
                mnNextNode = mnCurrentNode + 1;

                if (mrTrackTime <= 0)
                {
                    mrTrackTime = 0;
                }

                if (mrTrackTime >= mrTotalTime)
                {
                    mrTrackTime = mrTotalTime;
                }
            }

        }


        /// <summary>
        /// Advances both indices by one key, arms the countdown with the gap between them, and
        /// snaps the camera onto the new current key. Returns early once the next key is the last
        /// counted key, so with 64 keys playback holds with current key 62 and next key 63.
        /// </summary>
        public void MoveToNextNode()
        {
           // Hold on the last node
           if (mnNextNode >= mnNumNodes - 1)
               return;

           mnNextNode++;
           mnCurrentNode++;

           mrTimeUntilNextNode = mTrackData.maNodes[mnNextNode].mTime - mTrackData.maNodes[mnCurrentNode].mTime;

           UpdateCamera(0);
        }
    }




    //Helper class for getting sprites from sprite sheets
    //horizontal and vertical count is the number of sprites 
    //inside of the texture for each axis
    //useage:
    //XNAUVCoord mUVCoord = new XNAUVCoord(mTexture.Width, mTexture.Height, 512, 512)
    //getting sprites from sheet:
    //mUVCoord.GetSprite(spriteindex goes from 0 to HorizontalSpriteCount*VerticalSpriteCount)

    public class XNAUVCoord
    {
        /// <summary>
        /// Source rectangles for every whole sprite, stored row by row at index v*horsize+h.
        /// </summary>
        private Rectangle[] spritebank;
        public int mnMaxSprites;

        private int horsize;
        private int versize;
        public int HorizontalSpriteCount
        {
            get { return horsize; }
        } 
        public int VerticalSpriteCount
        {
            get { return versize; }
        }

        public XNAUVCoord()
        {
            spritebank = null;
            horsize = versize = 0;
        }
        /// <summary>
        /// Integer division drops partial sprites at the right and bottom edges. Example: a
        /// 1024x512 sheet of 256x256 sprites gives 4 columns and 2 rows, or 8 rectangles, and index
        /// 5 is row 1, column 1, at (256,256).
        /// </summary>
        public XNAUVCoord(int TexX, int TexY, int SpriteX, int SpriteY)
        {
            horsize = TexX / SpriteX;
            versize = TexY / SpriteY;

            spritebank = new Rectangle[horsize * versize];
            mnMaxSprites = horsize * versize;

            //create texcoordinates for each sprite in the texturesheet
            for (int v = 0; v < versize; v++)
            {
                for (int h = 0; h < horsize; h++)
                {
                    spritebank[v * horsize + h] = new Rectangle(
                        h * SpriteX,
                        v * SpriteY,
                        SpriteX,
                        SpriteY);
                }
            }
        }

        public Rectangle GetSprite(int SpriteIndex)
        {
            // Indices past the end clamp to the last sprite; negative indices are not clamped.
            if(SpriteIndex >= mnMaxSprites)
                SpriteIndex = mnMaxSprites - 1;

            return spritebank[SpriteIndex];
        }

        /// <summary>
        /// Computes one rectangle without a table, wrapping the index by the column count, with no
        /// upper clamp. Example: a 1024-wide sheet of 256x256 sprites has 4 columns, so index 6 is
        /// column 2, row 1, at (512,256).
        /// </summary>
        public static Rectangle GetSprite(int TexX, int TexY, int SpriteX, int SpriteY, int SpriteIndex)
        {
            int lHorizontal = TexX / SpriteX;
            int lVertical = TexY / SpriteY;

            int lHIndex = SpriteIndex % lHorizontal;
            int lVIndex = SpriteIndex / lHorizontal;

            Rectangle lSprite = new Rectangle(
                lHIndex * SpriteX,
                lVIndex * SpriteY,
                SpriteX,
                SpriteY);

            return (lSprite);
        }

    }



    // ***** PgTemplateThing *****

    public class PgTemplateThing
    {
        // ********** Template System **********

        private const int V_MAX_THINGS = 1024;

        /// <summary>
        /// 1024 integer slots, all zero after construction. Init only stores the aspect ratio and
        /// content manager.
        /// </summary>
        private int[] maThing;

        private float mAspectRatio;
        private ContentManager mContent;

       
       
        // ********** Template System **********

        public PgTemplateThing()
        {
            maThing = new int[V_MAX_THINGS];
            for (int i = 0; i < V_MAX_THINGS; i++)
            {
                maThing[i] = 0;
            }            
        }

        public void Init(float aspectRatio, ContentManager Content)
        {
            mAspectRatio = aspectRatio;
            mContent = Content;
        }

        public void Load()
        {

        }

        public void Render()
        {

        }

        public void Update(GameTime gameTime, Vector3 lCamPos, Vector3 lCamTarg)
        {

        }

    }


    // ***** XNAAlignedQuad *****

    public class XNAAlignedQuad
    {
        /// <summary>
        /// Init must supply the texture and effect, and Setup must fill the vertices, before Render
        /// draws anything.
        /// </summary>
        GraphicsDeviceManager mGraphics;
        XNARenderProperties mRenderProperties;

        Texture2D mTexture;
        Effect mTexturedQuad;

        VertexPositionTexture[] quadVerts;

        /// <summary>
        /// Sent to the effect as xColour; opaque white by default.
        /// </summary>
        public Vector4 mCol;

        public XNAAlignedQuad(XNARenderProperties lRenderProperties, GraphicsDeviceManager lGraphics)
        {
            mRenderProperties = lRenderProperties;
            mGraphics = lGraphics;
            quadVerts = new VertexPositionTexture[6];

            mCol = new Vector4(1,1,1,1);
        }

        public void Init(Texture2D lTexture, Effect lTexturedQuadEffect)
        {
            mTexture = lTexture;
            mTexturedQuad = lTexturedQuadEffect;
        }



        /// <summary>
        /// Builds a vertical strip whose ends come from the start and end X and Z, while Y always
        /// spans -lWidth to +lWidth, ignoring the inputs' Y. Example: start (0,5,0), end (10,5,0)
        /// and width 2 give corners at x 0 and 10, y -2 to 2. U runs from 1 at the bottom to 0 at
        /// the top, and V from 0 at the start to 1 at the end. The two triangles share the end-top
        /// and start-bottom corners.
        /// </summary>
        public void Setup(Vector3 lStartPos, Vector3 lEndPos, float lWidth)
        {
            float lBLeft = -lWidth;
            float lBRight = lWidth;
            float lStartX = lStartPos.X;
            float lStartZ = lStartPos.Z;
            float lEndX = lEndPos.X;
            float lEndZ = lEndPos.Z;

            quadVerts[0] = new VertexPositionTexture(new Vector3(lStartX, lBLeft, lStartZ), new Vector2(1, 0));
            quadVerts[1] = new VertexPositionTexture(new Vector3(lStartX, lBRight, lStartZ), new Vector2(0, 0));
            quadVerts[2] = new VertexPositionTexture(new Vector3(lEndX, lBRight, lEndZ), new Vector2(0, 1));
            quadVerts[3] = new VertexPositionTexture(new Vector3(lEndX, lBRight, lEndZ), new Vector2(0, 1));
            quadVerts[4] = new VertexPositionTexture(new Vector3(lEndX, lBLeft, lEndZ), new Vector2(1, 1));
            quadVerts[5] = new VertexPositionTexture(new Vector3(lStartX, lBLeft, lStartZ), new Vector2(1, 0));

        }

        /// <summary>
        /// Disables culling so both faces show, and makes depth read-only so the strip is
        /// depth-tested without writing depth. The effect must declare xWVPMatrix, xSpriteTexture
        /// and xColour. Afterwards counter-clockwise culling and default depth are set, not
        /// whatever state was active before.
        /// </summary>
        public void Render()
        {
            mGraphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            mTexturedQuad.Parameters["xWVPMatrix"].SetValue(mRenderProperties.WVPMatrix);
            mTexturedQuad.Parameters["xSpriteTexture"].SetValue(mTexture);
            mTexturedQuad.Parameters["xColour"].SetValue(mCol);

            mGraphics.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

            foreach (EffectPass lPass in mTexturedQuad.CurrentTechnique.Passes)
            {
                lPass.Apply();

                VertexDeclaration lVec = VertexPositionTexture.VertexDeclaration;
                // Two primitives from the start of quadVerts consume all six vertices.
                mGraphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, quadVerts, 0, 2, lVec);
            }

            mGraphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            mGraphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }
    }




    // ***** Wave *****

    public class Wave
    {
        /// <summary>
        /// Plain field holder, all zero by default; no behaviour is defined here.
        /// </summary>
        public Vector2 mK=Vector2.Zero;
	    public float mLength=0.0f;
	    public float mAmplitude=0.0f;
	    public float mFrequency=0.0f;
	    public float mPhase=0.0f;
	    public float mHeightAmp=0.0f;
    }
}

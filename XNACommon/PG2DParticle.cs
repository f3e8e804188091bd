/*
 * Simulates one pooled 2D particle: Init sets defaults once, Activate revives it with fresh
 * motion, lifetime, sprite and looks, and Update, called once per frame while the particle is
 * active, moves, spins, fades, grows and bounces it until its life runs out and it turns itself
 * inactive. Render code reads the public fields directly and waits for mbHadUpdate, so a freshly
 * activated particle is not drawn before its first Update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XNACommon
{
    public class PG2DParticle
    {
        private float mAspectRatio;
        private ContentManager mContent;
        public Vector3 mPos;
        public Vector3 mMomentum;
        public bool mbActive;
        public Model mModel;
        public float mrRotation;
        public Texture2D mSpriteTexture;
        public float mrScale;
        /// <summary>
        /// Seconds after activation before fading starts; the fade then runs over the remaining
        /// mrOriginalLife - mrFadeAfter seconds.
        /// </summary>
        public float mrFadeAfter;
        public float mrAlpha;
        /// <summary>
        /// Added to mrAlpha at draw time before clamping to 0..255, so it can keep a particle
        /// partly visible while mrAlpha falls.
        /// </summary>
        public float mrBaseAlpha;
        public float mrMaxScale;
        public float mrScaleRate;
        public Color mColor;
        public float mRotSpeed;
        private bool mbGravity;
        private bool mbFriction;
        private float mrLifeSpan;
        private float mrOriginalLife;
        public bool mbHadUpdate;
        public Vector3 mGravityDir;
        public BasicEffect mBasicEffect;
        public bool mbBounceOffZeroY;
        bool mbFaceDir;

        public void Particle()
        {
            mbActive = false;
        }

        public void SetFaceDirOn()
        {
            mbFaceDir = true;

            Vector2 lFace = new Vector2(this.mMomentum.X, this.mMomentum.Y);
            lFace.Normalize();
            mrRotation = VectorToAngle(lFace);

        } // SetFaceDirOn()

        public void Activate(Vector3 lStartPos, Vector3 lMomentum, bool lbGravity, bool lbFriction, float lLifeSpan, Texture2D lSpriteTexture, float lrScale )
        {
            mPos = lStartPos;
            mMomentum = lMomentum;
            mbGravity = lbGravity;
            mbFriction = lbFriction;
            mrLifeSpan = lLifeSpan;
            mrOriginalLife = lLifeSpan;
            // Seeds the starting angle from the start position, so particles spawned at different
            // places begin at different rotations.
            mrRotation = this.mPos.X + this.mPos.Y;
            mSpriteTexture = lSpriteTexture;
            mrScale = lrScale;
            mbActive = true;
            mModel = null;
            mbFaceDir = false;
            mColor = Color.White;
            mrBaseAlpha = 0.0f;
            mRotSpeed = 0.0f;
            mrFadeAfter = lLifeSpan / 2.0f;
            mrAlpha = 255.0f;
            mrMaxScale = lrScale;
            mrScaleRate = 0.0f;
            mbHadUpdate = false;
        } // Activate()

        public void Init(ContentManager lContent, float lAspectRatio)
        {
            mAspectRatio = lAspectRatio;
            mContent = lContent;
            mGravityDir = new Vector3(0.0f, -5.0f, 0.0f);
            mbActive = false;
            mbBounceOffZeroY = false;

        } // Init()

        /// <summary>
        /// Returns the angle of lVector in radians, from -pi/2 up to 3pi/2; e.g. (-1, 1) gives
        /// atan(-1) + pi = 3pi/4, and a zero vector falls through to the last branch and gives
        /// 3pi/2.
        /// </summary>
        private float VectorToAngle(Vector2 lVector)
        {
            float lrAngle;
            lrAngle = 0.0f; // To avoid a warning.

            if (lVector.X != 0.0f)
            {
                lrAngle = (float)Math.Atan(lVector.Y / lVector.X);
                if (lVector.X < 0.0f)
                {
                    lrAngle += MathHelper.Pi;
                }
            }
            else if (lVector.Y > 0.0f)
            {
                lrAngle = (float)(Math.PI / 2.0f);
            }
            else
            {
                lrAngle = (float)(Math.PI + (Math.PI / 2.0f));
            }

            return (lrAngle);
        }

        public void Update(GameTime gameTime)
        {
            if (mbActive)
            {
                mbHadUpdate = true; // So that it does not render without updating... this is more versatile than having it update in a Render call...?
                this.mPos += this.mMomentum * (float)gameTime.ElapsedGameTime.TotalSeconds;
                // A positive mRotSpeed takes priority over facing the direction of travel;
                // otherwise the particle spins at 0.1 radians per second per unit of speed.
                if (mRotSpeed > 0.0f)
                {
                    mrRotation += mRotSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
                }
                else if (mbFaceDir)
                {

                    Vector2 lFace = new Vector2(this.mMomentum.X, this.mMomentum.Y);
                    lFace.Normalize();
                    mrRotation = VectorToAngle(lFace);
                }
                else
                {
                    mrRotation += 0.1f * this.mMomentum.Length() * (float)gameTime.ElapsedGameTime.TotalSeconds;
                }

                if (mbFriction)
                {
                    // Scales momentum once per call, not per second, so the drag depends on frame
                    // rate.
                    mMomentum *= 0.980f;
                }

                mrLifeSpan -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (mrLifeSpan <= 0.0f)
                {
                    mbActive = false;
                }

                // Alpha falls linearly from 255 to 0 over the fade window; e.g. life 2 s with the
                // default fadeAfter of 1 s and 0.5 s left gives 255 * 0.5 / 1 = 127.5.
                if (mrLifeSpan < mrOriginalLife - mrFadeAfter)
                {
                    mrAlpha = 255.0f * (mrLifeSpan / (mrOriginalLife - mrFadeAfter));
                }

                // Growth stops once scale reaches mrMaxScale, though the last step can pass it;
                // the default mrScaleRate of 0 means no growth.
                if (mrScale < mrMaxScale)
                {
                    mrScale += mrScaleRate * (float)gameTime.ElapsedGameTime.TotalSeconds;
                };

                if (mbBounceOffZeroY)
                {
                    // Flips only downward motion at or below Y = 0, so a particle already rising
                    // is not flipped back; the position itself is not clamped.
                    if ((mPos.Y <= 0.0f) && (mMomentum.Y < 0.0f))
                    {
                        mMomentum.Y = -mMomentum.Y;
                    }
                }

                if (mbGravity)
                {
                    // Gravity is added after the move, so it affects position from the next Update
                    // onward.
                    this.mMomentum += this.mGravityDir * (float)gameTime.ElapsedGameTime.TotalSeconds;
                }
            }
        } // Update()
    }
}

/*
 * Manages a fixed pool of 4096 reusable particles drawn as 2D sprites. Init must run first: it
 * allocates and initialises every particle and keeps the SpriteBatch. The Add methods claim the
 * first inactive slot and activate it; Update, once per frame, advances each active particle and
 * stores the camera offset that Render then adds to every sprite position inside a single
 * SpriteBatch Begin/End pair.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XNACommon
{
    public class PG2DParticleSystem
    {
        private const int V_NUM_PARTICLES = 4096;
        private const int V_NUM_MODELS = 16;
        private float mAspectRatio;
        private ContentManager mContent;
        public PG2DParticle[] maParticle;
        public Model[] maModels;
        /// <summary>
        /// Counts particles that were active when Update began, including any that expire during
        /// that same Update.
        /// </summary>
        public int mnNumActiveParticles;
        private Random mRand;
        private SpriteBatch mSpriteBatch;
        private XNAUVCoord mCoord;
        private Vector2 mCamPos;

        public void Init(float lAspectRatio, ContentManager lContent, SpriteBatch lSpriteBatch)
        {
            mAspectRatio = lAspectRatio;
            mContent = lContent;
            maParticle = new PG2DParticle[V_NUM_PARTICLES];
            // The particle array is already allocated when this throws, but none of its particles
            // has been created yet.
            if (lSpriteBatch == null)
            {
                throw new Exception("Spritebatch can't be null for particle system!");
            }

            for (int i = 0; i < V_NUM_PARTICLES; i++)
            {
                maParticle[i] = new PG2DParticle();
                maParticle[i].Init(lContent, lAspectRatio);
            }

            maModels = new Model[V_NUM_MODELS];
            for (int i = 0; i < V_NUM_MODELS; i++)
            {
                // Each entry is an empty model built on the sprite batch's device, with no bones
                // or meshes.
                maModels[i] = new Model(lSpriteBatch.GraphicsDevice, new System.Collections.Generic.List<ModelBone>(), new System.Collections.Generic.List<ModelMesh>());
            }
            mRand = new Random();
            mSpriteBatch = lSpriteBatch;
            mCoord = new XNAUVCoord();
        } // Init();

        public void Load()
        {

        } // Load()

        public void Update(GameTime gameTime, Vector2 lCamPos)
        {
            mCamPos = lCamPos;
            mnNumActiveParticles = 0;
            for (int i = 0; i < V_NUM_PARTICLES; i++)
            {
                if (maParticle[i].mbActive)
                {
                    mnNumActiveParticles++;
                    maParticle[i].Update(gameTime);
                }
            } // for i
        } // Update()

        /// <summary>
        /// Linear scan from slot 0; when every slot is active it returns 0, so the caller
        /// re-activates particle 0 over whatever it held.
        /// </summary>
        public int GetFreeParticleSlot()
        {
            for (int i = 0; i < V_NUM_PARTICLES; i++)
            {
                if (!maParticle[i].mbActive)
                {
                    return (i);
                }
            }
            return (0);
        } // GetFreeParticleSlot()

        public void Render()
        {
            // Begin with no arguments uses the SpriteBatch default sorting and blending.
            mSpriteBatch.Begin();


            for (int i = 0; i < V_NUM_PARTICLES; i++)
            {
                if (maParticle[i].mbActive )
                {
                    if (maParticle[i].mSpriteTexture != null )
                    {
                        // Skips particles activated since the last Update, because Activate clears
                        // mbHadUpdate.
                        if (maParticle[i].mbHadUpdate)
                        {
                            // NOTE!!! When rotating the particle, rotation is SLIGHTLY off. The X+Y of the particle bloats it from 1.0 to about 1.3. This will need
                            // to be compensated for later.

                            Rectangle lS = XNAUVCoord.GetSprite(maParticle[i].mSpriteTexture.Width, maParticle[i].mSpriteTexture.Height, maParticle[i].mSpriteTexture.Width, maParticle[i].mSpriteTexture.Height, 0);
                            Vector2 lPos = new Vector2(maParticle[i].mPos.X, maParticle[i].mPos.Y);

                            // The camera offset is added in screen space, so a camera position of
                            // (10, 0) shifts every sprite 10 pixels right.
                            lPos += mCamPos;

                            byte lAlpha;
                            // Fade alpha plus base alpha, clamped to 0..255 before the byte cast;
                            // e.g. 200 + 100 = 300 becomes 255, which keeps the cast from
                            // wrapping.
                            float lrAlpha = maParticle[i].mrAlpha + maParticle[i].mrBaseAlpha;
                            if (lrAlpha < 0.0f)
                            {
                                lrAlpha = 0.0f;
                            }
                            if (lrAlpha > 255.0f)
                            {
                                lrAlpha = 255.0f;
                            }

                            lAlpha = (byte)lrAlpha;

                            Color lColor = new Color(maParticle[i].mColor.R, maParticle[i].mColor.G, maParticle[i].mColor.B, lAlpha);

                            // Origin at the texture centre, so rotation and scale act around the
                            // middle of the sprite.
                            Vector2 lBias = new Vector2(maParticle[i].mSpriteTexture.Width / 2.0f, maParticle[i].mSpriteTexture.Height / 2.0f);

                            // Adding lBias and then subtracting the same half-width and
                            // half-height cancel out, leaving lPos at the particle position plus
                            // the camera offset; with the centred origin, that point is where the
                            // sprite's centre lands.
                            lPos += lBias;
                            lPos.X = lPos.X - maParticle[i].mSpriteTexture.Width / 2.0f;
                            lPos.Y = lPos.Y - maParticle[i].mSpriteTexture.Height / 2.0f;
                            mSpriteBatch.Draw(maParticle[i].mSpriteTexture, lPos, lS, lColor, maParticle[i].mrRotation, lBias, maParticle[i].mrScale, SpriteEffects.None, 0.0f);
                        }
                    } // if sprite
                } // if active
            } // for i
            mSpriteBatch.End();
        } // Render()


        // Generic particle adder
        public int AddParticle( Vector3 lPos, Vector3 lMom, Texture2D lTexture, bool lbGravity, bool lbFriction, float lrScale, float lrLifeSpan, Color lColor )
        {
            // Returns the slot index so the caller can adjust further fields of the particle after
            // activation.
            int lParticleCellBuffer = GetFreeParticleSlot();
            maParticle[lParticleCellBuffer].Activate(lPos, lMom, lbGravity,lbFriction, lrLifeSpan, lTexture,lrScale);
            maParticle[lParticleCellBuffer].mColor = lColor;

            return (lParticleCellBuffer);
        }

        public int AddExpandingParticle(Vector3 lPos, Vector3 lMom, Texture2D lTexture, bool lbGravity, bool lbFriction, float lrScale, float lrLifeSpan, Color lColor, float lrFadeAfter, float lrMaxScale, float lrScaleRate)
        {
            int lParticleCellBuffer = GetFreeParticleSlot();
            maParticle[lParticleCellBuffer].Activate(lPos, lMom, lbGravity, lbFriction, lrLifeSpan, lTexture, lrScale);
            // Set after Activate because Activate resets scale rate, max scale and fade time to
            // their defaults.
            maParticle[lParticleCellBuffer].mrScaleRate = lrScaleRate;
            maParticle[lParticleCellBuffer].mrMaxScale = lrMaxScale;
            maParticle[lParticleCellBuffer].mrFadeAfter = lrFadeAfter;

            maParticle[lParticleCellBuffer].mColor = lColor;
            return (lParticleCellBuffer);
        }

        public void AddDirectionalExpandingParticle(Vector3 lPos, Vector3 lMom, Texture2D lTexture, bool lbGravity, bool lbFriction, float lrScale, float lrLifeSpan, Color lColor, float lrFadeAfter, float lrMaxScale, float lrScaleRate)
        {
            int lParticleCell = GetFreeParticleSlot();
            maParticle[lParticleCell].Activate(lPos, lMom, lbGravity, lbFriction, lrLifeSpan, lTexture, lrScale);
            maParticle[lParticleCell].mrScaleRate = lrScaleRate;
            maParticle[lParticleCell].mrMaxScale = lrMaxScale;
            maParticle[lParticleCell].mrFadeAfter = lrFadeAfter;
            maParticle[lParticleCell].mColor = lColor;

            // Called after Activate because it reads the momentum Activate just stored; Activate
            // also clears mbFaceDir, so this order is required.
            maParticle[lParticleCell].SetFaceDirOn();
        }
    }
}

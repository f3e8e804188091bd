/*
 * Simulates and draws up to 10000 point-sprite particles held in a fixed array whose slots are
 * reused. Init must run first to allocate the pool and vertex array. AddParticle then claims the
 * first inactive slot and remembers it, so the Set methods can override that particle's defaults.
 * Update advances every active particle by one step and frees slots when size, alpha or age runs
 * out. Render copies the started particles into a packed vertex array and draws them as a point
 * list, using one of two effect techniques chosen by the additive flag.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace XNACommon.Particles
{
    public class ParticleRenderer
    {
        /// <summary>
        /// Size of both the particle pool and the vertex array; once all slots are active,
        /// AddParticle drops new particles.
        /// </summary>
        public const int MAX_PARTICLES = 10000;
        /// <summary>
        /// Handed to the effect in Render, COLSIZE as ColumnHeight and ROWSIZE as RowWidth,
        /// alongside each vertex's row and col.
        /// </summary>
        public const float COLSIZE = 0.5f;
        public const float ROWSIZE = 0.5f;


        private XNARenderProperties mRenderProperties;

        private Effect mEffect;
        private Texture2D mTexture;

        /// <summary>
        /// Count of particles drawn in the last Render call; it excludes active particles whose
        /// start is still delayed.
        /// </summary>
        public int mnActiveParticles;

        private particle[] particles;

        private VertexDeclaration vertexdecl;
        /// <summary>
        /// Refilled in Render with drawable particles packed at the front, so only the first
        /// mnActiveParticles entries are current.
        /// </summary>
        private particlevertex[] particlevertices;
        private bool mbAdditive;

        /// <summary>
        /// Slot filled by the most recent successful AddParticle, and every Set method writes to
        /// it. If AddParticle finds no free slot it stays unchanged, so the setters alter the
        /// previously made particle, or slot 0 before any add.
        /// </summary>
        private int mnLastParticleMade;

        public void Init(XNARenderProperties lRenderProperties, Texture2D lTexture, Effect lEffect)
        {
            mRenderProperties = lRenderProperties;
            mbAdditive = false;

            mTexture = lTexture;
            mEffect = lEffect;

            particlevertices = new particlevertex[MAX_PARTICLES];

            particles = new particle[MAX_PARTICLES];

            // A failure creating the declaration is logged and rethrown as a plain Exception, so
            // Init stops before InitParticles runs.
            try
            {
                vertexdecl = new VertexDeclaration(particlevertex.elements);
            }
            catch (System.InvalidOperationException Ex)
            {
                XNALog.debug(Ex.Message);
                throw new Exception("Failed to create VertexDeclaration resource on the graphics device.");
            }

            InitParticles();
        }

        /// <summary>
        /// Marks every slot free so AddParticle can claim any of them.
        /// </summary>
        protected void InitParticles()
        {
            for (int i = 0; i < MAX_PARTICLES; i++)
            {
                particles[i].active = false;
            }
        }

        public void Close()
        {
        }

        /// <summary>
        /// Sets the texture tile a particle samples: Explosion (0,0), Smoke (0,1), Bullet (1,0).
        /// Any other type, including Num, leaves row and col at whatever the slot last held.
        /// </summary>
        private void ConfigRowCol(int Particle, int type)
        {
            switch (type)
            {
                default:
                    break;
                case (int)ParticleTypes.Explosion:
                    {
                        particles[Particle].row = 0;
                        particles[Particle].col = 0;
                        break;
                    }

                case (int)ParticleTypes.Smoke:
                    {
                        particles[Particle].row = 0;
                        particles[Particle].col = 1;
                        break;
                    }

                case (int)ParticleTypes.Bullet:
                    {
                        particles[Particle].row = 1;
                        particles[Particle].col = 0;
                        break;
                    }
            }
        }

        public void SetManagerAdditive()
        {
            mbAdditive = true;
        }

        public void SetManagerNonAdditive()
        {
            mbAdditive = false;
        }

        /// <summary>
        /// Each setter affects one particle and must be called after AddParticle, because
        /// AddParticle overwrites friction, gravity, alpha, maxsize and colourDelta with defaults.
        /// </summary>
        public void SetFriction(float lrFriction)
        {
            particles[mnLastParticleMade].lrFriction = lrFriction;
        }

        public void SetGravity(Vector3 lGravity)
        {
            particles[mnLastParticleMade].mGravity = lGravity;
        }

        public void SetAlpha(float lrAlpha)
        {
            particles[mnLastParticleMade].alpha = lrAlpha;
        }

        public void SetMaxSize(float lrMaxSize)
        {
            particles[mnLastParticleMade].maxsize = lrMaxSize;
        }

        public void SetColourDelta(Vector3 lDelta)
        {
            particles[mnLastParticleMade].colourDelta = lDelta;
        }


        /// <summary>
        /// Scans linearly for the first inactive slot; if there is none, the call does nothing. The
        /// particle's lifetime field starts at lifestart and counts up each Update, while lifeleft
        /// holds the lifetime argument as the age limit. A negative lifestart delays the particle,
        /// which is then neither moved nor drawn until the counter reaches 0.
        /// </summary>
        public void AddParticle(int type, Vector3 pos, Vector3 speed, Vector3 lCol, float size, float sizedelta, int lifetime, int lifestart, float alphadelta)
        {
            for (int i = 0; i < MAX_PARTICLES; i++)
            {
                if (particles[i].active == false)
                {
                    particles[i].active = true;
                    particles[i].pos = pos;
                    particles[i].posdelta = speed;
                    particles[i].size = size;
                    particles[i].sizedelta = sizedelta;
                    particles[i].lifetime = lifestart;
                    particles[i].lifeleft = lifetime;
                    particles[i].r = lCol.X;
                    particles[i].g = lCol.Y;
                    particles[i].b = lCol.Z;
                    // Alpha always starts opaque on the 0 to 255 scale, and alphadelta is added on
                    // each Update.
                    particles[i].alpha = 255;
                    particles[i].alphadelta = alphadelta;
                    particles[i].lrFriction = 1.0f;
                    particles[i].mGravity = new Vector3(0);
                    // Large cap, so size growth is effectively unlimited unless SetMaxSize lowers
                    // it.
                    particles[i].maxsize = 9999.9f;
                    particles[i].colourDelta = new Vector3(0f);

                    ConfigRowCol(i, type);

                    mnLastParticleMade = i;

                    break;
                }
            }
        }

        /// <summary>
        /// Runs one simulation step per call for every active particle; deltas are per step, not
        /// scaled by elapsed time.
        /// </summary>
        public void Update()
        {
            for (int i = 0; i < MAX_PARTICLES; i++)
            {
                if (particles[i].active == true)
                {
                    // The age counter advances even for delayed particles, so a lifestart of -10
                    // begins moving on the tenth Update.
                    particles[i].lifetime++;

                    if (particles[i].lifetime >= 0)
                    {
                        // Friction scales velocity before gravity is added: velocity (1,0,0) with
                        // friction 0.9 and gravity (0,-0.1,0) gives (0.9,-0.1,0), and position
                        // then moves by that amount.
                        particles[i].posdelta *= particles[i].lrFriction;
                        particles[i].posdelta += particles[i].mGravity;

                        particles[i].pos += particles[i].posdelta;

                        // Growth stops only once size reaches maxsize, so the last step can
                        // overshoot it by up to one sizedelta; a negative sizedelta shrinks the
                        // particle.
                        if (particles[i].size < particles[i].maxsize)
                        {
                            particles[i].size += particles[i].sizedelta;
                        }

                        // A particle that shrinks to zero or below is freed without its colour or
                        // alpha changing this step.
                        if (particles[i].size <= 0)
                        {
                            particles[i].active = false;
                        }
                        else
                        {
                            particles[i].r += particles[i].colourDelta.X;
                            particles[i].g += particles[i].colourDelta.Y;
                            particles[i].b += particles[i].colourDelta.Z;

                            // Colour channels are clamped to 0 to 1 after the delta, the range
                            // Render passes straight to the vertex.
                            if (particles[i].r < 0)
                            {
                                particles[i].r = 0;
                            }
                            if (particles[i].g < 0)
                            {
                                particles[i].g = 0;
                            }
                            if (particles[i].b < 0)
                            {
                                particles[i].b = 0;
                            }

                            if (particles[i].r > 1)
                            {
                                particles[i].r = 1;
                            }

                            if (particles[i].g > 1)
                            {
                                particles[i].g = 1;
                            }

                            if (particles[i].b > 1)
                            {
                                particles[i].b = 1;
                            }

                            // Alpha is capped at 255; reaching 0 or below frees the slot and skips
                            // the age check.
                            particles[i].alpha += particles[i].alphadelta;

                            if (particles[i].alpha > 255)
                            {
                                particles[i].alpha = 255;
                            }
                            else
                            {
                                if (particles[i].alpha <= 0)
                                {
                                    particles[i].active = false;
                                    continue;
                                }
                            }

                            // Age limit: with lifestart 0 and lifetime 50, the counter passes 50
                            // on the 51st Update and the slot is freed.
                            if (particles[i].lifetime > particles[i].lifeleft)
                            {
                                particles[i].active = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the vertex list from scratch on each call, so the draw covers only the
        /// particles gathered now.
        /// </summary>
        public void Render()
        {
            int i = 0;
            int parts = 0;

            for (i = 0; i < MAX_PARTICLES; i++)
            {
                if (particles[i].active == true)
                {
                    // Delayed particles, whose counter is still negative, stay active but are not
                    // drawn.
                    if (particles[i].lifetime >= 0)
                    {
                        particlevertices[parts].x = particles[i].pos.X;
                        particlevertices[parts].y = particles[i].pos.Y;
                        particlevertices[parts].z = particles[i].pos.Z;

                        particlevertices[parts].size = particles[i].size;

                        particlevertices[parts].r = particles[i].r;
                        particlevertices[parts].g = particles[i].g;
                        particlevertices[parts].b = particles[i].b;
                        // Vertices take alpha in 0 to 1, so the particle alpha on the 0 to 255
                        // scale is divided down.
                        particlevertices[parts].a = particles[i].alpha / 255.0f;

                        particlevertices[parts].row = particles[i].row;
                        particlevertices[parts].col = particles[i].col;

                        parts++;
                    }

                }
            }

            mnActiveParticles = parts;

            // With nothing to draw, the effect is left untouched and no draw call is made.
            if (parts > 0)
            {
                mEffect.Parameters["WorldViewProjection"].SetValue(mRenderProperties.WVPMatrix);
                mEffect.Parameters["Texture"].SetValue(mTexture);
                mEffect.Parameters["MinPointSpriteSize"].SetValue(1f);
                // The point sprite size passed to the effect is bounded between 1 and 500.
                mEffect.Parameters["MaxPointSpriteSize"].SetValue(500f);

                mEffect.Parameters["ColumnHeight"].SetValue(COLSIZE);
                mEffect.Parameters["RowWidth"].SetValue(ROWSIZE);


                // The flag set by SetManagerAdditive only chooses which technique name is used.
                if (mbAdditive == true)
                {
                    mEffect.CurrentTechnique = mEffect.Techniques["PointSpriteAdditive"];
                }
                else
                {
                    mEffect.CurrentTechnique = mEffect.Techniques["PointSprite"];
                }

                foreach (EffectPass pass in mEffect.CurrentTechnique.Passes)
                {
                    pass.Apply();

                    // Only the first parts vertices are drawn, one point per particle, once for
                    // each effect pass.
                    mRenderProperties.mGraphics.GraphicsDevice.DrawUserPrimitives<particlevertex>(PrimitiveType.PointList, particlevertices, 0, parts, vertexdecl);
                }
            }
        }

    }
}

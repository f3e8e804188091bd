/*
 * Runs a pool of 4096 particles drawn with up to 16 models. Init must come first, since it
 * allocates the arrays and the Random that Load and Update use; Load then replaces model slot 0.
 * Each Update records the camera, sometimes spawns a particle with model 0, and advances every
 * particle; Render draws active particles without a sprite texture through DrawModel, which uses
 * the camera stored by the last Update.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
namespace XNACommon
{
	public class PGParticleSystem
	{
		private const int V_NUM_PARTICLES = 4096;
		
		public void Init(float lAspectRatio, ContentManager lContent)
		{
			mAspectRatio = lAspectRatio;
			mContent = lContent;
			maParticle = new PGParticle[V_NUM_PARTICLES];
			for (int i=0;i<V_NUM_PARTICLES;i++) { maParticle[i] = new PGParticle();	maParticle[i].Init(lContent, lAspectRatio); }	
			maModels = new Model[V_NUM_MODELS];
			// Each slot starts as a Model with no bones or meshes on the content manager's
			// graphics device; only slot 0 is replaced by Load.
			for (int i=0;i<V_NUM_MODELS;i++) { maModels[i] = new Model(((IGraphicsDeviceService)lContent.ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice, new System.Collections.Generic.List<ModelBone>(), new System.Collections.Generic.List<ModelMesh>()); }	
			mRand = new Random();
		}
		
		public void Load()
		{
			SpriteBatchEffect = mContent.Load<Effect>("AdditiveSpriteShader.fx");
			
			
			
			maModels[0] = mContent.Load<Model>("laser_orb");
		}
		
		PGParticle[] maParticle;
		const int V_NUM_MODELS = 16;
		public Model[] maModels;
		
		Random mRand;
	    Vector3 mCamTarg;
        Vector3 mCamPos;
		float mAspectRatio;
        ContentManager mContent;
        public void Update(GameTime gameTime, Vector3 lCamPos, Vector3 lCamTarg)
        {
            mCamPos = lCamPos;
            mCamTarg = lCamTarg;			

			// Next(10) yields 0..9, so a spawn happens on about 2 of every 10 frames.
			if (mRand.Next(10) < 2)
			{
	            // Upper bounds are exclusive: X and Z are -1, 0 or 1 and Y is 1 or 2, so the
	            // direction always points upward; positions span -15..15 on X and Z and 11..14 on
	            // Y.
	            Vector3 dir = new Vector3(mRand.Next(-1,2), mRand.Next(1,3), mRand.Next(-1,2));			
	            Vector3 pos = new Vector3(mRand.Next(-15,16), mRand.Next(11,15), mRand.Next(-15,16));
	            int slot = GetFreeParticleSlot();
	            maParticle[slot].Activate(dir, pos, true, true, 10, maModels[0]);
	            maParticle[slot].mbBounceOffZeroY = true;	
			}
			for (int i=0;i<V_NUM_PARTICLES;i++)
			{
				maParticle[i].Update(gameTime);	
			}
        }
		
		public int GetFreeParticleSlot()
		{
			for (int i=0;i<V_NUM_PARTICLES;i++)
			{
				if (maParticle[i].mbActive == false)
				return i;
				
			}
			// With every particle active, slot 0 is returned and its particle is reactivated.
			return 0;
			
		}
		
		public void Render()
		{
			for (int i=0;i<V_NUM_PARTICLES;i++)
			{
				if (maParticle[i].mbActive == true)
				if (maParticle[i].mSpriteTexture == null)
					DrawModel(maParticle[i].mModel, maParticle[i].mPos, maParticle[i].mRotation, maParticle[i].mBasicEffect);
			}
		}
		
		public void DrawModel(Model m, Vector3 lPos, Vector3 lRot, BasicEffect lEffect)
        {
            Matrix[] transforms = new Matrix[m.Bones.Count];
            m.CopyAbsoluteBoneTransformsTo(transforms);
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), mAspectRatio, 1.0f, 10000.0f);
            Matrix view = Matrix.CreateLookAt(mCamPos, mCamTarg, Vector3.Up);
            Matrix rotation = Matrix.CreateRotationX(lRot.X) * Matrix.CreateRotationY(lRot.Y) * Matrix.CreateRotationZ(lRot.Z);

            foreach (ModelMesh mesh in m.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.View = view;
                    effect.Projection = projection;

                    // Applies the X-then-Y-then-Z rotation in model space, then the bone's
                    // absolute transform, then moves the mesh to lPos.
                    effect.World = rotation * transforms[mesh.ParentBone.Index] * Matrix.CreateTranslation(lPos);
                }
                mesh.Draw();
            }
        }
		
		Effect SpriteBatchEffect;
	}
}

/*
 * Simulates and draws a water surface as a 48×48 vertex grid. The constructor allocates the grid,
 * its triangle indices, reflection and refraction targets and three waves; SetWaterSize and
 * SetWaterOffset place the grid in world space. Each Update sums the waves into one of two
 * displacement buffers chosen by update parity, and UpdateWaterVertices turns that buffer into
 * positions and normals that DrawWaterTile sends to the effect's "Water" technique. Reflection
 * drawing is bracketed by SetCameraToRenderReflection and SetCameraToRenderWorld, which mirror and
 * then restore the camera in the shared XNARenderProperties.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;


namespace XNACommon
{
	public class XNAWater
	{
		private const int V_WATER_MAP_SIZE = 512;
		
		private Wave[]     mWave;
	
		
		/// <summary>
		/// Field initializers run before this body, so terrainWidth and terrainHeight are already
		/// 48 when the arrays below are sized.
		/// </summary>
		public XNAWater(Effect lWaterEffect, Texture2D lWaterBump, GraphicsDeviceManager graphics, XNARenderProperties lRenderProperties)
		{
			mnUpdates = 0;

			mWaterEffect   = lWaterEffect;
			mWaterBump     = lWaterBump;
			mRenderProperties = lRenderProperties;
			mGraphics      = graphics;
			mrGameTime = 0;
			mGerstnerVertices = new VertexPositionNormalTexture[terrainWidth * terrainHeight];
			// The leading dimension of 2 holds two buffers, selected by the parity of mnUpdates.
			mrHeights = new float[2, terrainWidth, terrainHeight];
			mrVertPos = new Vector3[2, terrainWidth, terrainHeight];
			
			// Two triangles per cell: 47 × 47 cells × 6 = 13254 indices; vertex indices reach
			// 2303, within the range of short.
			indices = new short[(terrainWidth - 1) * (terrainHeight - 1) * 6];
            SetupIndices();	
			

			PresentationParameters pp = graphics.GraphicsDevice.PresentationParameters;
			// Targets are square and may not exceed the back buffer height; with a 720-pixel back
			// buffer both become 720 × 720.
			if (V_REFL_MAP_SIZE > pp.BackBufferHeight)
				V_REFL_MAP_SIZE = pp.BackBufferHeight;
			if (V_REFR_MAP_SIZE > pp.BackBufferHeight)
				V_REFR_MAP_SIZE = pp.BackBufferHeight;
			mReflectionMapRT = 
				new RenderTarget2D(graphics.GraphicsDevice, V_REFL_MAP_SIZE, 
                                     V_REFL_MAP_SIZE, false, graphics.GraphicsDevice.DisplayMode.Format, DepthFormat.Depth24);
			mRefractionMapRT = 
				new RenderTarget2D(graphics.GraphicsDevice, V_REFR_MAP_SIZE, 
				                     V_REFR_MAP_SIZE, false, graphics.GraphicsDevice.DisplayMode.Format, DepthFormat.Depth24);
        mReflectionMapTex = 
                new Texture2D(graphics.GraphicsDevice, V_REFL_MAP_SIZE, 
                              V_REFL_MAP_SIZE, false, graphics.GraphicsDevice.DisplayMode.Format);
        mRefractionMapTex = 
                new Texture2D(graphics.GraphicsDevice, V_REFR_MAP_SIZE, 
                              V_REFR_MAP_SIZE, false, graphics.GraphicsDevice.DisplayMode.Format);
                  waterVertices = new VertexPositionTexture[6];
			
			// 48 / 4 = 12.
			float lrWaveLength = terrainWidth / 4f;
			
			// For i = 0 the loop gives length π/12 ≈ 0.262 and frequency √(9.81 × 0.262) / 0.1 ≈
			// 16.0. The assignments after the loop replace mK, mFrequency, mAmplitude and
			// mHeightAmp of all three waves, so only mLength (π/12, π/72, π/132) and mPhase (0.5,
			// 1.5, 2.5) come from here.
			mWave = new Wave[3];
			for (int i = 0; i < 3; i++)
			{
				mWave[i] = new Wave();
				mWave[i].mK = new Vector2( -0.3f + (i / 3f), -0.5f );
				mWave[i].mK.Normalize();
				mWave[i].mLength = (float) Math.PI / lrWaveLength;
				mWave[i].mLength /= (5 * (i)) + 1;
				mWave[i].mK *= mWave[i].mLength;
				mWave[i].mAmplitude = 12 - (i * 3.75f);
				mWave[i].mHeightAmp = -2;
				mWave[i].mFrequency = (float) Math.Sqrt ( 9.81f * mWave[i].mLength );
				mWave[i].mFrequency /= (0.1f + (i / 1.7f));
				mWave[i].mPhase = (0.5f + (1 * i));
			}
			
			
			// Waves 0 and 1 travel along Z only and wave 2 along X only, so in Update only wave 2
			// shifts vertices on X.
			mWave[0].mK = new Vector2(0, -10.75f);
			mWave[0].mFrequency = 0.4775f;
			mWave[0].mHeightAmp = -1;
			mWave[0].mAmplitude = 0.025f;

			mWave[1].mK = new Vector2(0, -1);
			mWave[1].mK *= 0.595f;
			mWave[1].mAmplitude = 0.05f;
			mWave[1].mHeightAmp = -1.5f;
			mWave[1].mFrequency = 1.38475f;

			mWave[2].mK = new Vector2(1, 0);
			mWave[2].mK.Normalize();
			mWave[2].mK *= 0.35f;
			mWave[2].mFrequency = 0.4775f;
			mWave[2].mHeightAmp = -1;
			mWave[2].mAmplitude = 0.51f;


			// All three waves end with a height factor of -1.
			mWave[0].mHeightAmp = -1;
			mWave[1].mHeightAmp = -1;
			mWave[2].mHeightAmp = -1;

		}
		
		int mnWaterSizeX;
		int mnWaterSizeY;
		/// <summary>
		/// Both setters rebuild the layout at once; it stays empty until both size components are
		/// nonzero.
		/// </summary>
		public void SetWaterSize(int x, int y)
		{
			mnWaterSizeX = x;
			mnWaterSizeY = y;
			SetupWaterVertices();
		}
		
		int mnWaterPosX;
		int mnWaterPosY;
		int mnWaterPosZ;
		public void SetWaterOffset(int x, int y, int z)
		{
			mnWaterPosX = x;
			mnWaterPosY = y;
			mnWaterPosZ = z;
			SetupWaterVertices();
		}
		
		private void SetupWaterVertices()
		{
			if (mnWaterSizeX == 0)
				return;
			
			if (mnWaterSizeY == 0)
				return;
			
			Vector3 lPosOffset = new Vector3(mnWaterPosX, mnWaterPosY, mnWaterPosZ);
			
			float lnSizeX = mnWaterSizeX / 2f;
			float lnSizeY = mnWaterSizeY / 2f;

			
			// A flat two-triangle quad 10 units above the offset, with texture coordinates
			// covering 0..1; vertices 1/3 and 2/5 share corners.
			waterVertices[0] = new VertexPositionTexture(
				lPosOffset + new Vector3(-lnSizeX, 10, lnSizeY), new Vector2(0,0));
			waterVertices[1] = new VertexPositionTexture(
				lPosOffset + new Vector3(-lnSizeX, 10, -lnSizeY), new Vector2(0,1));
			waterVertices[2] = new VertexPositionTexture(
				lPosOffset + new Vector3(lnSizeX, 10, lnSizeY), new Vector2(1,0));
			waterVertices[3] = new VertexPositionTexture(
				lPosOffset + new Vector3(-lnSizeX, 10, -lnSizeY), new Vector2(0, 1));
			waterVertices[4] = new VertexPositionTexture(
				lPosOffset + new Vector3(lnSizeX, 10, -lnSizeY), new Vector2(1, 1));
			waterVertices[5] = new VertexPositionTexture(
				lPosOffset + new Vector3(lnSizeX, 10, lnSizeY), new Vector2(1,0));
			
			
			// Cell spacing is size / 48, and since x stops at 47 the grid runs from -size/2 to
			// size/2 minus one step; with size 96 it spans -48..46.
			float lnStepX = ((float)mnWaterSizeX / terrainWidth);
			float lnStepY = ((float)mnWaterSizeY / terrainHeight);
		
		
			for (int x = 0; x < terrainWidth; x++)
			{
				for (int y = 0; y < terrainHeight; y++)
				{
					float lrX = lnStepX * x;
					float lrY = lnStepY * y;
					
					lrX -= mnWaterSizeX / 2f;
					lrY -= mnWaterSizeY / 2f;
					
					// Row-major order x + y × width, the same layout SetupIndices assumes.
					int vertexbuffer = x + y * terrainWidth;
					// Height stays 0 here; UpdateWaterVertices supplies it.
					mGerstnerVertices[vertexbuffer].Position = new Vector3(lrX, 0, lrY) + lPosOffset;
					mGerstnerVertices[vertexbuffer].TextureCoordinate.X = (float)x / (float)terrainWidth;
					mGerstnerVertices[vertexbuffer].TextureCoordinate.Y = (float)y / (float)terrainHeight;
				}
			}
			

			if (mDeclaration != null)
				mDeclaration = null;
			mDeclaration = VertexPositionNormalTexture.VertexDeclaration;

		}
		
		/// <summary>
		/// For the first cell TL=0, TR=1, BL=48, BR=49, giving triangles (48,1,0) and (48,49,1),
		/// both with the same winding.
		/// </summary>
		private void SetupIndices()
		{
			int lnVertex = 0;
			
			for (int y = 0; y < terrainHeight-1; y++)
			{
				for (int x = 0; x < terrainWidth-1; x++)
				{
					short lnTL = (short)((x + 0) + (y + 0) * (terrainWidth + 0));
					short lnTR = (short)((x + 1) + (y + 0) * (terrainWidth + 0));
					short lnBL = (short)((x + 0) + (y + 1) * (terrainWidth + 0));
					short lnBR = (short)((x + 1) + (y + 1) * (terrainWidth + 0));

					indices[lnVertex] = lnBL; lnVertex++;
					indices[lnVertex] = lnTR; lnVertex++;
					indices[lnVertex] = lnTL; lnVertex++;
					
					indices[lnVertex] = lnBL; lnVertex++;
					indices[lnVertex] = lnBR; lnVertex++;
					indices[lnVertex] = lnTR; lnVertex++;
				}
			}
				
		}
		
		void DrawWater()
		{
				
		}
		
		int terrainWidth = 48;
		int terrainHeight = 48;
		int V_REFR_MAP_SIZE = 1024;
		int V_REFL_MAP_SIZE = 1024;
		
		
		/// <summary>
		/// Must be followed by SetCameraToRenderWorld before being called again, since a second
		/// call would save the already mirrored camera as the one to restore.
		/// </summary>
		public void SetCameraToRenderReflection()
		{
			mGraphics.GraphicsDevice.SetRenderTarget(mReflectionMapRT);
			mGraphics.GraphicsDevice.Clear(Color.Black);			

			mStoredCameraTarget = mRenderProperties.mCurrCameraTarget;
			mStoredCameraPosition = mRenderProperties.mCurrCameraPos;
				
			// Negating Y of both camera target and position mirrors the camera across the plane y
			// = 0, the plane the clip plane below uses.
			mRenderProperties.mCurrCameraTarget.Y = -mRenderProperties.mCurrCameraTarget.Y;
			mRenderProperties.mCurrCameraPos.Y = -mRenderProperties.mCurrCameraPos.Y;
			mRenderProperties.UpdateViewAndProjection();
				
			mRenderProperties.mReflectionView = mRenderProperties.mView;
			mRenderProperties.mReflectionProjection = mRenderProperties.mProjection;
				
			Vector3 clipPlaneNormal = new Vector3(0,1,0);
			clipPlaneNormal.Normalize();
			Vector4 clipPlane = new Vector4(clipPlaneNormal, 0);
	
			// A plane is moved into clip space by the inverse-transpose of the view-projection
			// matrix.
			Matrix lViewProj  = mRenderProperties.mView * mRenderProperties.mProjection; 
			Matrix invertTranspose = Matrix.Invert(lViewProj);
			invertTranspose = Matrix.Transpose(invertTranspose);
			clipPlane = Vector4.Transform(clipPlane, invertTranspose);
			
			Plane p = new Plane(clipPlane);

		}

		public void SetCameraToRenderWorld()
		{
			// Returns drawing to the back buffer; RenderTarget2D derives from Texture2D, so the
			// finished reflection can then be bound as xReflectionMap in DrawWaterTile.
			mGraphics.GraphicsDevice.SetRenderTarget(null);
			
			mReflectionMapTex = mReflectionMapRT;
			
				
	
			mRenderProperties.mCurrCameraTarget = mStoredCameraTarget;
			mRenderProperties.mCurrCameraPos = mStoredCameraPosition;
			mRenderProperties.UpdateViewAndProjection();
		}
		
		
		int mnUpdates;
		public void Update(float lrStep)
		{
			mnUpdates++;
			mrGameTime += lrStep;
			
			// mnUpdates = 1 gives from 0, to 1; mnUpdates = 2 gives from 1, to 0, so the buffer
			// written alternates on each call.
			int from = (1 + mnUpdates) % 2;
			int to = (mnUpdates) % 2;
			
				
			if (from == to)
				throw new Exception("Water is retarded");
			
			// For the first 60 calls nothing is written, so the displacements stay zero and the
			// surface lies flat at mnWaterPosY.
			if (mnUpdates > 60)
			{
			for (int x = 0; x < terrainWidth; x++)
				{
					for (int y = 0; y < terrainHeight; y++)
					{
						float lnOffsetX = 0;
						float lnOffsetY = 0;
						float lnOffsetZ = 0;
						
						// Grid indices recentred to -24..23.
						Vector2 lPosRel = new Vector2(x - terrainWidth / 2, y - terrainHeight / 2);
						
						for (int i = 0; i < 3; i++)
						{
							Wave lWave = mWave[i];
							
							
							// k*x-w*t+phase
							
							float lnTempX = (lWave.mK.X) * (lPosRel.X) - (lWave.mFrequency * mrGameTime) + lWave.mPhase;
							// X and Y phases are computed separately; a wave with a zero k
							// component gets a phase there that changes with time only, the same
							// across the grid.
							float lnTempY = (lWave.mK.Y) * (lPosRel.Y) - (lWave.mFrequency * mrGameTime) + lWave.mPhase;
					
							// Horizontal shift is k component × (1 / mLength) × amplitude × sine,
							// so a zero k component adds nothing.
							lnOffsetX += lWave.mK.X * (1 / lWave.mLength) * lWave.mAmplitude * (float)Math.Sin(lnTempX);
							lnOffsetY += lWave.mK.Y * (1 / lWave.mLength) * lWave.mAmplitude * (float)Math.Sin(lnTempY);
							
							// Each wave adds (cos + cos) × mHeightAmp; with mHeightAmp = -1 that
							// is -2..2, so three waves give heights in -6..6.
							float lnHeight = 0;
							lnHeight += (float)Math.Cos(lnTempX);
							lnHeight += (float)Math.Cos(lnTempY);
							lnHeight *= lWave.mHeightAmp;							
							lnOffsetZ += lnHeight;
							
						}
						
					// The grid's second axis is world Z and the summed height becomes world Y.
					mrVertPos[to, x, y].X = lnOffsetX;
					mrVertPos[to, x, y].Z = lnOffsetY;
						
					mrVertPos[to, x, y].Y = lnOffsetZ;

					}
				}	
			}
			
			// Runs every call, so vertices follow the latest buffer even while it is still zero.
			UpdateWaterVertices(to);
			
			// Holding D calls PushWater at world (0, 0) with strength -100000.
			if (Keyboard.GetState().IsKeyDown(Keys.D))
			{
				PushWater(0, 0, -100000);
			}
		}
		VertexPositionNormalTexture[] mGerstnerVertices;
			
		/// <summary>
		/// Positions are the base grid plus buffer lnBuffer's displacement and the offset. Normals
		/// are set only for interior vertices 1..46; border vertices keep their last normal, which
		/// starts as zero.
		/// </summary>
		void UpdateWaterVertices(int lnBuffer)
		{
			float lnStepX = ((float)mnWaterSizeX / terrainWidth);
			float lnStepY = ((float)mnWaterSizeY / terrainHeight);
			
		
			for (int x = 0; x < terrainWidth; x++)
			{
				for (int y = 0; y < terrainHeight; y++)
				{
					int vertexbuffer = x + y * terrainWidth;
					
					float lrX = lnStepX * x;
					float lrY = lnStepY * y;
					
					lrX -= mnWaterSizeX / 2f;
					lrY -= mnWaterSizeY / 2f;
					
					mGerstnerVertices[vertexbuffer].Position.X = mrVertPos[lnBuffer,x,y].X + lrX + mnWaterPosX;
					mGerstnerVertices[vertexbuffer].Position.Z = mrVertPos[lnBuffer,x,y].Z + lrY + mnWaterPosZ;
					mGerstnerVertices[vertexbuffer].Position.Y = mrVertPos[lnBuffer,x,y].Y + mnWaterPosY;
				
					if (x > 0)
					if (y > 0)
					if (x < terrainWidth - 1)
					if (y < terrainHeight - 1)
					{
						// Central differences over neighbours one step away on each axis; the x+1
						// and y+1 neighbours are read before this pass reaches them, so they still
						// hold the previous call's heights.
						float lBLuPos = mGerstnerVertices[x + (y-1)*terrainWidth].Position.Y;
						float lBRuPos = mGerstnerVertices[x + (y+1)*terrainWidth].Position.Y;
						float lTLuPos = mGerstnerVertices[vertexbuffer - 1].Position.Y;
						float lTRuPos = mGerstnerVertices[vertexbuffer + 1].Position.Y;
						
						
						
						Vector3 lDirU = new Vector3(2 * lnStepX, lTRuPos - lTLuPos, 0);
						Vector3 lDirV = new Vector3(0, lBRuPos - lBLuPos, 2 * lnStepY);
						
						// Cross(V, U) of +Z and +X tangents gives +Y, so a flat surface has normal
						// (0, 1, 0).
						Vector3 lNormal = Vector3.Cross(lDirV, lDirU);
						lNormal.Normalize();
						
						mGerstnerVertices[vertexbuffer].Normal = lNormal;
					}
				}
			}
		}
		
		float[,,] mrHeights;
		
		/// <summary>
		/// Maps world X/Z to a grid cell: subtract the offset, divide by size, add 0.5, scale by
		/// 48, clamp to 1..46 and truncate. With size 96 and offset 0, x = 0 maps to 24. Returns
		/// that vertex's Y without interpolation, so it needs a nonzero water size.
		/// </summary>
		public float GetWaterHeight(float x, float y)
		{
			x-=mnWaterPosX;
			y-=mnWaterPosZ;
			x /= mnWaterSizeX;
			y /= mnWaterSizeY;
			
			x += 0.5f;
			y += 0.5f;
			x *= terrainWidth;
			y *= terrainHeight;
			
			if (x < 1) x = 1;
			if (y < 1) y = 1;
			if (x >= terrainWidth - 2) x = terrainWidth - 2;
			if (y >= terrainHeight - 2) y = terrainHeight - 2;
			
			
			int buffer = (int)x + ((int)y * terrainWidth);
			
			float lnHeight = mGerstnerVertices[buffer].Position.Y;
			
			return lnHeight;
		}
		
		/// <summary>
		/// Uses the same world-to-grid mapping as GetWaterHeight, then subtracts the strength in
		/// mrHeights.
		/// </summary>
		public void PushWater(float x, float y, float lnStrength)
		{
			x-=mnWaterPosX;
			y-=mnWaterPosZ;
			x /= mnWaterSizeX;
			y /= mnWaterSizeY;
			
			x += 0.5f;
			y += 0.5f;
			x *= terrainWidth;
			y *= terrainHeight;
			
			if (x < 1) x = 1;
			if (y < 1) y = 1;
			if (x >= terrainWidth - 2) x = terrainWidth - 2;
			if (y >= terrainHeight - 2) y = terrainHeight - 2;
			
			
			// Writes to the buffer Update treats as from for the current count.
			int from = (1 + mnUpdates) % 2;
			mrHeights[from, (int)x, (int)y] -=  lnStrength;
			
		}
		
		Vector3[,,] mrVertPos;
		
		


		short[] indices;
		
		public void DrawWaterTile()
		{
	
			 // Holding S draws wireframe without culling; otherwise both faces are drawn filled.
			 if (Keyboard.GetState().IsKeyDown(Keys.S))
				mGraphics.GraphicsDevice.RasterizerState = mWireFrameNoCull;
			 else
				mGraphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
			
            mWaterEffect.CurrentTechnique = mWaterEffect.Techniques[ "Water" ];
			
            Matrix worldMatrix = Matrix.Identity;
            mWaterEffect.Parameters["xWorld"].SetValue(worldMatrix);
            mWaterEffect.Parameters["xView"].SetValue(mRenderProperties.mView);
			mWaterEffect.Parameters["xReflectionView"].SetValue(mRenderProperties.mReflectionView);
            mWaterEffect.Parameters["xProjection"].SetValue(mRenderProperties.mProjection);
			mWaterEffect.Parameters["xReflectionMap"].SetValue(mReflectionMapTex);
			mWaterEffect.Parameters["xRefractionMap"].SetValue(mRefractionMapTex);
			
			mWaterEffect.Parameters["xWaveLength"].SetValue(20.0f);
			mWaterEffect.Parameters["xWaveHeight"].SetValue(0.4615f);
			
            mWaterEffect.Parameters["xWaterBumpMap"].SetValue(mWaterBump);
            // The time passed is the sum of all Update steps.
            mWaterEffect.Parameters["xElapsedTime"].SetValue(mrGameTime);
            mWaterEffect.Parameters["xCamPos"].SetValue(mRenderProperties.mCurrCameraPos);
			
            foreach (EffectPass pass in mWaterEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // 13254 / 3 = 4418 triangles over 2304 vertices.
                mGraphics.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleList, mGerstnerVertices, 0, mGerstnerVertices.Length, indices, 0, indices.Length / 3, mDeclaration);
            }

            // if the water was drawn wireframed, we want to make sure to reset it to filled
            // and set our graphics device's culling back to the default
            mGraphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;			
        
		}

		float mrGameTime;
		
		Vector3 mStoredCameraTarget;
		Vector3 mStoredCameraPosition;
		
		
		VertexDeclaration mDeclaration;
		
		/// <summary>
		/// Shared by all instances.
		/// </summary>
		static readonly RasterizerState mWireFrameNoCull = new RasterizerState { FillMode = FillMode.WireFrame, CullMode = CullMode.None };
		
		Texture2D mWaterBump;
		
		Texture2D mRefractionMapTex;
		public Texture2D mReflectionMapTex;
		
		RenderTarget2D mReflectionMapRT;
		RenderTarget2D mRefractionMapRT;
		
		VertexPositionTexture[] waterVertices;
		Effect mWaterEffect;
		XNARenderProperties mRenderProperties;
		GraphicsDeviceManager mGraphics;
	}
}

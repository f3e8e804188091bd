using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace XNACommon
{
    class FireInstance
    {
        // Would contain position information. But that is instance specific so it's passed in to the render call.
        public FireInstance()
        {

        }
    }

    /// <summary>
    /// Draws a flat flame quad for each mesh of a model, added onto the scene with one-plus-one
    /// blending. All draws share one six-vertex buffer, rebuilt before each draw.
    /// </summary>
    public class XNAFire
    {
        private const int V_MAX_FIRE = 512;

        private FireInstance[] maFire;

        GraphicsDeviceManager mGraphics;
        public Effect mFireEffect;

        float mrTime;

        float mrFireScale;

        // One plus one, colour and alpha
        static readonly BlendState mFireBlend = new BlendState { ColorSourceBlend = Blend.One, AlphaSourceBlend = Blend.One,
                                                                 ColorDestinationBlend = Blend.One, AlphaDestinationBlend = Blend.One };

        VertexPositionTexture[] fireVertices;

        public XNAFire(GraphicsDeviceManager lGraphics)
        {
            mGraphics = lGraphics;
            maFire = new FireInstance[V_MAX_FIRE];
            InitFireVerts();
            mrTime = 0.0f;
            mrFireScale = 1.0f;
        } // XNAFire()

        public void SetFireScale( float lrFireScale )
        {
            mrFireScale = lrFireScale;
        } // SetFireScale()

        public void Update(float lrTimeElapsed)
        {
            mrTime += lrTimeElapsed;
        } // Update()

        // NOTE!!!! If you want to rotate the fire model, you want to rotate the VERTEX DATA!!!!
        // Not the model!! The render model is just rendered as is, all the coordinates are based off
        // of vertex data ting!
        public void RenderFire(Model lModel, float lrDamage, Vector3 lPos, Vector3 lRotation, Matrix WVPMatrix)
        {
            Vector3 lMeshPosition;

            // Render the mesh
            int lnMesh = 0;

            // Damage sets only the flame's half-height. With damage 2 and fire scale 1 the quad is
            // 2 units tall; with damage 0 it has no height.
            float lrExtraScale = lrDamage * 0.5f;

            foreach (ModelMesh mesh in lModel.Meshes)
            {
                // This is the position of the individual mesh in the world, used to offset the flame
                lMeshPosition = mesh.BoundingSphere.Center;

                // Set the time of the shader
                mFireEffect.Parameters["xTime"].SetValue(0.1f * mrTime + lnMesh);
                // Apply the world transform because the points are in world space
                this.RenderAFire(lPos, lMeshPosition, WVPMatrix, new Vector3( 0.5071f * mrFireScale, lrExtraScale * mrFireScale, 0.820721f * mrFireScale ), lRotation );

                lnMesh++;
            }// Foreach

        }// Render()

        /// <summary>
        /// Sets the device states, draws, then resets them to fixed values rather than to whatever
        /// was set before the call.
        /// </summary>
        private void RenderAFire(Vector3 lFinalPos, Vector3 lMeshPos, Matrix WVPMatrix, Vector3 lSize, Vector3 lRot)
        {
            // Rotation matrix is already included in the vertex data
            Matrix lFireMat = Matrix.CreateRotationX(lRot.X) * Matrix.CreateRotationY(lRot.Y) * Matrix.CreateRotationZ(lRot.Z);

            // Transform the fire verts onto their actual position
            SetUpFireVertices(lFireMat, lMeshPos, lFinalPos, lSize);

            // CullNone lets the single quad show from both sides.
            mGraphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            mFireEffect.Parameters["xWVPMatrix"].SetValue(WVPMatrix);
            mGraphics.GraphicsDevice.BlendState = mFireBlend;
            // DepthRead tests against the scene but writes no depth, so overlapping flames still
            // add together.
            mGraphics.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

            foreach (EffectPass pass in mFireEffect.CurrentTechnique.Passes)
            {
                pass.Apply();

                // Render the QUAD (1 FIRE)
                VertexDeclaration vd = VertexPositionTexture.VertexDeclaration;
                // Two triangles from the six vertices filled by SetUpFireVertices.
                mGraphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, fireVertices, 0, 2, vd);
            }

            mGraphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            mGraphics.GraphicsDevice.BlendState = BlendState.Opaque;
            mGraphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        } // RenderAFire()

        private void InitFireVerts()
        {
            // Six vertices make two triangles. Each RenderAFire overwrites them, so they only hold
            // the last flame drawn.
            fireVertices = new VertexPositionTexture[6];
        }

        private void SetUpFireVertices(Matrix lRotMat, Vector3 lMeshPos, Vector3 lPos, Vector3 lSize)
        {
            // The mesh centre is rotated by the same matrix before it is added, so the flame
            // follows the rotated mesh.
            lPos += Vector3.Transform(lMeshPos, lRotMat);

            // The quad spans Y ± lSize.Y. X runs from pos.X - 2·lSize.X to pos.X + lSize.X, so it
            // is off-centre. With fire scale 2, lSize.X is 1.0142, giving X from -2.0284 to
            // +1.0142 around pos.
            float lUp = lPos.Y - lSize.Y;
            float lDown = lPos.Y + lSize.Y;

            float lLeft = lPos.X - (lSize.X * 2);
            float lRight = lPos.X + lSize.X;

            // Both Z offsets are zero, so the quad lies flat in the plane z = lPos.Z.
            float lBack = lPos.Z + 0.0f;
            float lFront = lPos.Z - 0.0f;

            // Triangles are (0,1,2) and (3,4,5). V is 0 on the lDown row and 1 on the lUp row.
            fireVertices[1] = new VertexPositionTexture(new Vector3(lLeft, lDown, lBack), new Vector2(0, 0));
            fireVertices[2] = new VertexPositionTexture(new Vector3(lLeft, lUp, lFront), new Vector2(0, 1));
            fireVertices[0] = new VertexPositionTexture(new Vector3(lRight, lDown, lBack), new Vector2(1, 0));
            fireVertices[3] = new VertexPositionTexture(new Vector3(lLeft, lUp, lFront), new Vector2(0, 1));
            fireVertices[4] = new VertexPositionTexture(new Vector3(lRight, lUp, lFront), new Vector2(1, 1));
            fireVertices[5] = new VertexPositionTexture(new Vector3(lRight, lDown, lBack), new Vector2(1, 0));
        }
    }
}

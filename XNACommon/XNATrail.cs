/*
 * Keeps a fading trail of points and draws it as one line strip through the graphics device in
 * mRenderProperties, which must be set before Draw or DrawModel. AddNode appends a point at full
 * alpha, Update multiplies every alpha by mFadeFactor per call and drops nodes that fall below
 * mFadeoutThreshold, and DrawModel separately draws a model with a per-mesh offset from mOffsets.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace XNACommon
{
    public class XNAEngineTrail
    {
        public Model tempTrailModel;
        List<XNAEngineTrailNode> mNodes;

        /// <summary>
        /// With 0.1, alpha goes 1, 0.1, 0.01 over successive Update calls.
        /// </summary>
        public float mFadeFactor;
        /// <summary>
        /// Nodes are removed only when alpha is below this; since alpha never goes below 0, a
        /// threshold of 0 keeps every node.
        /// </summary>
        public float mFadeoutThreshold;

        public XNARenderProperties mRenderProperties;

        public Vector3[] mOffsets;

        public Color mTrailColour;

        public Effect mTextureQuad;

        public XNAEngineTrail()
        {
            mNodes = new List<XNAEngineTrailNode>();
            mFadeFactor = 0.10f;
            mTrailColour = Color.BlanchedAlmond;
        }

        public void AddNode(Vector3 loc)
        {
            AddNode(loc.X, loc.Y, loc.Z);
        }

        public void AddNode(float lx, float ly, float lz)
        {
            mNodes.Add(new XNAEngineTrailNode( lx, ly,  lz ));
        }

        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < mNodes.Count; i++)
            {
                XNAEngineTrailNode lNode = mNodes[i];
                lNode.A = lNode.A * mFadeFactor;
                if (lNode.A < mFadeoutThreshold)
                {
                    mNodes.Remove(lNode);
                    // Steps back so the node that shifted into slot i after the removal is not
                    // skipped.
                    i--;
                }
            }
        }

        public void Draw()
        {
            VertexPositionColor[] lVertexArray = new VertexPositionColor[mNodes.Count];

            for (int i = 0; i < mNodes.Count; i++)
            {
                XNAEngineTrailNode lNode = mNodes[i];

                lVertexArray[i].Position = new Vector3( lNode.X, lNode.Y, lNode.Z );
                lVertexArray[i].Color = new Color(mTrailColour.R, mTrailColour.G, mTrailColour.B, (byte) (lNode.A * 255));

            }

            // Draws only with three or more points; a strip of n vertices has n - 1 lines.
            if (lVertexArray.Length > 2)
            {
                mRenderProperties.mGraphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineStrip, lVertexArray, 0, lVertexArray.Length - 1);
            }
        }

        public void DrawModel(Model m, Vector3 lPos, Vector3 lRot)
        {
            Matrix[] localTransforms = new Matrix[m.Bones.Count];
            m.CopyAbsoluteBoneTransformsTo(localTransforms);
            int curMesh = 0;
            foreach (ModelMesh mesh in m.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // The cast throws if any mesh effect is not a BasicEffect.
                    BasicEffect e = (BasicEffect)effect;

                    Matrix r = Matrix.CreateRotationX(lRot.X + mOffsets[curMesh].X) * Matrix.CreateRotationY( lRot.Y + mOffsets[curMesh].Y ) * Matrix.CreateRotationZ( lRot.Z + mOffsets[curMesh].Z );

                    e.EnableDefaultLighting();
                    e.View = mRenderProperties.mView;
                    e.Projection = mRenderProperties.mProjection;
                    // Each mOffsets entry serves both as an added rotation angle and as a position
                    // offset for its mesh, so mOffsets needs an entry for every mesh.
                    e.World = r * localTransforms[mesh.ParentBone.Index] * Matrix.CreateTranslation( lPos + mOffsets[curMesh]);
                }
                mesh.Draw();
                curMesh++;
            }// foreach (ModelMesh mesh in model.Meshes)
        }

        class XNAEngineTrailNode
        {
            public float X;
            public float Y;
            public float Z;
            public float A = 1.0f;

            public XNAEngineTrailNode(float lx, float ly, float lz)
            {
                X = lx;
                Y = ly;
                Z = lz;
            }
        }
    }
}

/*
 * Holds the camera and matrix state that renderers share. Callers set a target position and
 * look-at point; UpdateViewAndProjection, called per frame, eases the current camera a fraction of
 * the way toward those targets and rebuilds projection, view and the combined WVPMatrix, while the
 * WithoutLerp variant snaps straight there. StoreCameraState and RestoreCameraState save and bring
 * back both target and current camera in one step.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XNACommon
{
    public class XNARenderProperties
    {
        // Basic stuff
        public float   mAspectRatio;
        public ContentManager   mContent;

        // Matrixes
        public Matrix   mProjection;
        public Matrix   mView;
        /// <summary>
        /// World is identity, so this is view times projection; geometry drawn with it must already
        /// be in world space.
        /// </summary>
        public Matrix   WVPMatrix;
        public Matrix   mReflectionProjection;
        public Matrix   mReflectionView;

        // Camera
        public Vector3  mUpVector;
        /// <summary>
        /// The Targ fields are where the camera should go and the Curr fields are where it is now;
        /// the view matrix is built from the Curr fields.
        /// </summary>
        public Vector3  mTargCameraPos;
        public Vector3  mTargCameraTarget;
        public Vector3  mCurrCameraPos;
        public Vector3  mCurrCameraTarget;
        Vector3  mTargCameraPosStore;
        Vector3  mTargCameraTargetStore;
        Vector3  mCurrCameraPosStore;
        Vector3  mCurrCameraTargetStore;
        /// <summary>
        /// Vertical field of view in degrees, converted with ToRadians when the projection is
        /// built.
        /// </summary>
        public float    mFov;
        public Vector3  mCameraRight;
        /// <summary>
        /// Divisor for easing: each UpdateViewAndProjection call moves the camera 1/mrTrackRate of
        /// the remaining distance, so it must not be 0.
        /// </summary>
        public float    mrTrackRate;
        public  GraphicsDeviceManager   mGraphics;
        public float    mNearClip;
        public float    mFarClip;

        // Initializes all properties
        public XNARenderProperties( float lAspectRatio, ContentManager lContent, GraphicsDeviceManager lGraphicsDeviceManager )
        {
            mAspectRatio = lAspectRatio;
            mContent = lContent;
            mGraphics = lGraphicsDeviceManager;

            mTargCameraPos.X = 0.0f;
            mTargCameraPos.Y = 0.0f;
            mTargCameraPos.Z = 0.0f;
            mrTrackRate = 25.0f;
            mFov = 45.0f;
            mCurrCameraPos = new Vector3( 0.0f, 0.0f, 0.0f );
            mCurrCameraTarget = new Vector3( 0.0f, 0.0f, 0.0f );

            mNearClip = 1.0f;
            mFarClip = 40000.0f;
        }

        // Configure all the properties needed to move the camera around and view the scene
        public void SetCameraTarget( Vector3 lTarg )
        {
            mTargCameraTarget = lTarg;
        }

        public void SetCameraPos( Vector3 lPos )
        {
            mTargCameraPos = lPos;
        }

        // So that you can move the camera elsewhere to look around the scene and have it reset when you're done
        public void FreezeCamera()
        {
            // Makes the targets equal the current camera, so later easing calls hold the camera
            // still where it is.
            mTargCameraPos = mCurrCameraPos;
            mTargCameraTarget = mCurrCameraTarget;
        }

        public void StoreCameraState()
        {
            mTargCameraPosStore = mTargCameraPos;
            mTargCameraTargetStore = mTargCameraTarget;
            mCurrCameraPosStore = mCurrCameraPos;
            mCurrCameraTargetStore = mCurrCameraTarget;
        }

        public void RestoreCameraState()
        {
            mTargCameraPos = mTargCameraPosStore;
            mTargCameraTarget = mTargCameraTargetStore;
            mCurrCameraPos = mCurrCameraPosStore;
            mCurrCameraTarget = mCurrCameraTargetStore;

            // Rebuilds the matrices at once from the restored current camera, so the restored view
            // takes effect without waiting for an easing step.
            mProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(mFov), mAspectRatio, mNearClip, mFarClip);
            mView = Matrix.CreateLookAt(mCurrCameraPos, mCurrCameraTarget, Vector3.Up);
            WVPMatrix = Matrix.Identity * mView * mProjection;
        }

        public void UpdateViewAndProjection()
        {
            if ( mGraphics == null )
            {
                // Solves a problem on the newer phone that auto loads the game
                throw new Exception("Set mGraphics in your RenderProperties!");
            }

            // Enforces an upper bound to the FOV... if it's 180 or greater the perspective matrix will bomb preetty hard.
            if (mFov > 179.0f)
            {
                // Clamps only here; the other update paths build the projection from mFov as it
                // is.
                mFov = 179.0f;
            }

            // Do this so that the camera doesn't JUMP to view things... this makes it more session-ish
            Vector3 lDiff = (mCurrCameraPos - mTargCameraPos) / mrTrackRate;
            mCurrCameraPos -= lDiff;

            lDiff = (mCurrCameraTarget - mTargCameraTarget) / mrTrackRate;
            mCurrCameraTarget -= lDiff;

            // Points to the camera's right but is not normalised; its length grows with the
            // distance to the target, and it is zero when looking straight up or down.
            mCameraRight = Vector3.Cross(mCurrCameraTarget - mCurrCameraPos, Vector3.Up);

            mProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(mFov), mAspectRatio, mNearClip, mFarClip);
            mView = Matrix.CreateLookAt(mCurrCameraPos, mCurrCameraTarget, Vector3.Up);

            WVPMatrix = Matrix.Identity * mView * mProjection;
        }

        public void UpdateViewAndProjectionWithoutLerp()
        {
            mCurrCameraPos = mTargCameraPos;
            mCurrCameraTarget = mTargCameraTarget;

            mProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(mFov), mAspectRatio, mNearClip, mFarClip);
            mView = Matrix.CreateLookAt(mCurrCameraPos, mCurrCameraTarget, Vector3.Up);

            WVPMatrix = Matrix.Identity * mView * mProjection;
        }

        /// <summary>
        /// Post-multiplies the current view, so repeated calls accumulate until the next update
        /// rebuilds mView from the camera vectors.
        /// </summary>
        public void UpdateViewAndProjectionWithRotation(Matrix lRotation)
        {
            mView *= lRotation;
            WVPMatrix = Matrix.Identity * mView * mProjection;
        }

        public float VectorToAngle(Vector2 lVector)
        {
            float  lrAngle;
            lrAngle = 0.0f; // To avoid a warning.

            if (lVector.X != 0.0f)
            {
                lrAngle = (float)Math.Atan(lVector.Y / lVector.X);
                if (lVector.X < 0.0f)
                {
                    lrAngle += MathHelper.Pi;
                }
            }
            else if ( lVector.Y > 0.0f )
            {
                lrAngle = (float)(Math.PI / 2.0f);
            }
            else
            {
                lrAngle = (float)(Math.PI + (Math.PI / 2.0f));
            }

            return (lrAngle);
        }

        /// <summary>
        /// Inverse of VectorToAngle for unit vectors; e.g. 3pi/4 gives about (-0.707, 0.707), which
        /// VectorToAngle maps back to 3pi/4.
        /// </summary>
        public Vector2 AngleToVector(float lrAngle)
        {
            Vector2 lVector = new Vector2( 0.0f );

            lVector.X = (float)Math.Cos(lrAngle);
            lVector.Y = (float)Math.Sin(lrAngle);

            return (lVector);
        }
    }
}

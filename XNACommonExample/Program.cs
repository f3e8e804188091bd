// Example for XNACommon: creates the library's classes, runs each job that needs no effect or model
// from a caller's content pipeline, prints what they compute, and exits. Where a class keeps its
// state to itself (track time and node, live particles, trail nodes) the printout peeks at it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using XNACommon;
using XNACommon.Particles;

namespace XNACommonExample
{
    /// <summary>
    /// Runs every job from LoadContent, before the first frame, and ends the program from its first
    /// Draw, so the console printout is the result and the picture is incidental.
    /// </summary>
    public class ExampleGame : Game
    {
        const float V_ASPECT = 1280f / 720f;

        GraphicsDeviceManager mGraphics;
        SpriteBatch mSpriteBatch;
        CameraTrack mTrack;

        public ExampleGame()
        {
            mGraphics = new GraphicsDeviceManager(this);
            mGraphics.PreferredBackBufferWidth = 1280;
            mGraphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
        }

        static void Main()
        {
            using (ExampleGame lGame = new ExampleGame())
            {
                lGame.Run();
            }
        }

        protected override void LoadContent()
        {
            mSpriteBatch = new SpriteBatch(GraphicsDevice);

            // Order matters: the render properties returned here feed the water and particle
            // renderer jobs, and mTrack must be set before Draw renders it.
            RunCameraTrack();
            XNARenderProperties lProperties = RunRenderProperties();
            RunWater(lProperties);
            RunParticleRenderer(lProperties);
            RunFireAndTrail();
            RunParticleSystem();
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            mTrack.Render();
            Console.WriteLine("CameraTrack: debug text drawn with \"Courier New\"");
            // Exits after the first frame, so Run in Main returns and the using block disposes the
            // game.
            Exit();
        }

        /// <summary>
        /// Total game time stays zero and only the elapsed time carries the step, so every update
        /// sees a fixed tick such as 1/60 s.
        /// </summary>
        static GameTime Step(float lrSeconds)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(lrSeconds));
        }

        /// <summary>
        /// Reads a non-public instance field by name through reflection; if the object's runtime
        /// type has no such field, GetField returns null and the call throws.
        /// </summary>
        static object Peek(object lThing, string lField)
        {
            return lThing.GetType().GetField(lField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lThing);
        }

        void RunCameraTrack()
        {
            // A track authored elsewhere: the camera flies along X, a node every 10 s
            StorageDevice lDevice = new StorageDevice();
            // Only the folder path is kept; the container's Dispose does nothing, so the folder
            // stays usable after the using block.
            string lFolder;
            using (StorageContainer lContainer = lDevice.OpenContainer("X-Fighter"))
            {
                lFolder = lContainer.Path;
            }
            CameraTrackData lAuthored = new CameraTrackData();
            // 64 nodes: node n sits at (n*100, 50, -200), looks at (n*100, 0, 0) and is timed at
            // n*10 s, so node 63 comes at 630 s.
            for (int n = 0; n < 64; n++)
            {
                lAuthored.AddNode(new Vector3(n * 100, 50, -200), new Vector3(n * 100, 0, 0), n * 10);
            }
            // XmlSerializer writes the authored nodes into that folder under the file name the
            // track is then told to load.
            using (FileStream lFile = File.Create(Path.Combine(lFolder, "ExampleTrack.xml")))
            {
                new System.Xml.Serialization.XmlSerializer(typeof(CameraTrackData)).Serialize(lFile, lAuthored);
            }

            mTrack = new CameraTrack();
            mTrack.mCameraTrackFileName = "ExampleTrack.xml";
            mTrack.mrGraphicsX = 1280;
            mTrack.mrGraphicsY = 720;
            // Screen size and Init come before Load, and the track receives the same storage
            // device whose container folder holds the XML.
            mTrack.Init(V_ASPECT, Content, mSpriteBatch, lDevice);
            mTrack.Load();

            // 50 steps of 0.5 s cover 25 s of the authored 630 s; every tenth step, 5 s apart,
            // prints the private track time and node beside the camera position.
            for (int i = 1; i <= 50; i++)
            {
                mTrack.Update(Step(0.5f), Vector3.Zero, Vector3.Zero);
                if (i % 10 == 0)
                {
                    Console.WriteLine("CameraTrack: time " + Peek(mTrack, "mrTrackTime") + " s, node " + Peek(mTrack, "mnCurrentNode") + ", camera at " + mTrack.GetPos());
                }
            }

            // Renaming before SaveToDisk puts the saved copy in a second file, so the reload below
            // reads what was saved, not the authored XML.
            mTrack.mCameraTrackFileName = "ExampleTrackSaved.xml";
            mTrack.SaveToDisk();
            Console.WriteLine("CameraTrack: saved to " + Path.Combine(lFolder, mTrack.mCameraTrackFileName));

            CameraTrack lLoaded = new CameraTrack();
            lLoaded.mCameraTrackFileName = "ExampleTrackSaved.xml";
            lLoaded.Init(V_ASPECT, Content, mSpriteBatch, lDevice);
            lLoaded.LoadFromDisk();

            List<CameraNode> laSaved = ((CameraTrackData)Peek(mTrack, "mTrackData")).maNodes;
            List<CameraNode> laLoaded = ((CameraTrackData)Peek(lLoaded, "mTrackData")).maNodes;
            int lnSame = 0;
            // Counts nodes whose position, target and time all match; the loaded list is indexed
            // by the saved list's count and at node 5, so it must hold at least as many nodes.
            for (int n = 0; n < laSaved.Count; n++)
            {
                CameraNode lA = laSaved[n];
                CameraNode lB = laLoaded[n];
                if (lA.mPos == lB.mPos && lA.mTarget == lB.mTarget && lA.mTime == lB.mTime)
                    lnSame++;
            }
            Console.WriteLine("CameraTrack: loaded on a second track, " + lnSame + " of " + laSaved.Count + " nodes the same, node 5 at " + laLoaded[5].mPos);
        }

        XNARenderProperties RunRenderProperties()
        {
            XNARenderProperties lProperties = new XNARenderProperties(V_ASPECT, Content, mGraphics);
            lProperties.SetCameraPos(new Vector3(0, 100, -400));
            lProperties.SetCameraTarget(new Vector3(0, 0, 0));
            // Prints the current and target camera positions after calls 25 and 50.
            for (int i = 1; i <= 50; i++)
            {
                lProperties.UpdateViewAndProjection();
                if (i % 25 == 0)
                {
                    Console.WriteLine("XNARenderProperties: camera at " + lProperties.mCurrCameraPos + " lerping to " + lProperties.mTargCameraPos);
                }
            }
            Console.WriteLine("XNARenderProperties: view " + lProperties.mView.Translation + ", WVP M11 " + lProperties.WVPMatrix.M11);

            // Stores the state, jumps to (999, 999, 999) with the update that skips the lerp, then
            // restores; the printed position shows whether the jump was undone.
            lProperties.StoreCameraState();
            lProperties.SetCameraPos(new Vector3(999, 999, 999));
            lProperties.UpdateViewAndProjectionWithoutLerp();
            lProperties.RestoreCameraState();
            Console.WriteLine("XNARenderProperties: restored camera at " + lProperties.mCurrCameraPos);
            Console.WriteLine("XNARenderProperties: angle of (0,1) " + lProperties.VectorToAngle(new Vector2(0, 1)) + ", vector of pi/2 " + lProperties.AngleToVector(MathHelper.PiOver2));
            return lProperties;
        }

        void RunWater(XNARenderProperties lProperties)
        {
            XNAWater lWater = new XNAWater(null, null, mGraphics, lProperties);
            lWater.SetWaterSize(256, 256);
            lWater.SetWaterOffset(0, 0, 0);
            // 120 steps of 1/60 s make 2 s; every 20th step, a third of a second apart, samples
            // the water height at three points.
            for (int i = 1; i <= 120; i++)
            {
                lWater.Update(1 / 60f);
                if (i % 20 == 0)
                {
                    Console.WriteLine("XNAWater: update " + i + ", heights " + lWater.GetWaterHeight(0, 0) + " " + lWater.GetWaterHeight(60, -40) + " " + lWater.GetWaterHeight(-100, 90));
                }
            }

            // Both printouts read the shared lProperties, so they show the camera position each
            // call left in it.
            lWater.SetCameraToRenderReflection();
            Console.WriteLine("XNAWater: reflection camera at " + lProperties.mCurrCameraPos);
            lWater.SetCameraToRenderWorld();
            Console.WriteLine("XNAWater: world camera at " + lProperties.mCurrCameraPos);
        }

        void RunParticleRenderer(XNARenderProperties lProperties)
        {
            ParticleRenderer lRenderer = new ParticleRenderer();
            lRenderer.Init(lProperties, null, null);
            // Five smoke particles at x = 0 to 4 with velocity (0, 1, 0), the ninth argument
            // running 20, 40, 60, 80, 100; the setters are called after each AddParticle.
            for (int i = 0; i < 5; i++)
            {
                lRenderer.AddParticle((int)ParticleTypes.Smoke, new Vector3(i, 0, 0), new Vector3(0, 1, 0), new Vector3(0.5f, 0.5f, 0.5f), 2, 0.1f, 20 + i * 20, 0, -2);
                lRenderer.SetFriction(0.95f);
                lRenderer.SetGravity(new Vector3(0, -0.05f, 0));
                lRenderer.SetAlpha(200);
                lRenderer.SetMaxSize(4);
                lRenderer.SetColourDelta(new Vector3(0.05f, -0.05f, 0));
            }

            int lnLive = 5;
            // Starts at 5 so the loop is entered, then runs until no entry of the private particle
            // array is active, printing every 20 updates and once when the last dies.
            for (int i = 1; lnLive > 0; i++)
            {
                lRenderer.Update();
                lnLive = 0;
                foreach (particle lParticle in (particle[])Peek(lRenderer, "particles"))
                {
                    if (lParticle.active)
                        lnLive++;
                }
                if (i % 20 == 0 || lnLive == 0)
                {
                    Console.WriteLine("ParticleRenderer: update " + i + ", " + lnLive + " particles");
                }
            }
            lRenderer.Render();
            Console.WriteLine("ParticleRenderer: " + lRenderer.mnActiveParticles + " to render");
        }

        void RunFireAndTrail()
        {
            XNAFire lFire = new XNAFire(mGraphics);
            lFire.SetFireScale(2);
            // 60 steps of 1/60 s make one second before the private time is printed.
            for (int i = 0; i < 60; i++)
            {
                lFire.Update(1 / 60f);
            }
            Console.WriteLine("XNAFire: time " + Peek(lFire, "mrTime"));

            XNAEngineTrail lTrail = new XNAEngineTrail();
            lTrail.mFadeoutThreshold = 0.01f;
            // Starts at 1 so the loop is entered; nodes are added only in the first five passes,
            // at x = 0 to 4, and the loop ends when the private node list is empty, printing its
            // count each pass.
            int lnNodes = 1;
            for (int i = 0; lnNodes > 0; i++)
            {
                if (i < 5)
                {
                    lTrail.AddNode(new Vector3(i, 0, 0));
                }
                lTrail.Update(Step(1 / 60f));
                lnNodes = ((IList)Peek(lTrail, "mNodes")).Count;
                Console.WriteLine("XNAEngineTrail: update " + (i + 1) + ", " + lnNodes + " nodes");
            }
        }

        void RunParticleSystem()
        {
            PGParticleSystem lSystem = new PGParticleSystem();
            lSystem.Init(V_ASPECT, Content);
            // 600 steps of 1/60 s make 10 s; every 120th step, at i/60 = 2, 4, 6, 8 and 10 s,
            // counts active particles and their lowest Y, which stays float.MaxValue when none is
            // active.
            for (int i = 1; i <= 600; i++)
            {
                lSystem.Update(Step(1 / 60f), Vector3.Zero, Vector3.Zero);
                if (i % 120 == 0)
                {
                    int lnLive = 0;
                    float lrLowest = float.MaxValue;
                    foreach (PGParticle lParticle in (PGParticle[])Peek(lSystem, "maParticle"))
                    {
                        if (lParticle.mbActive)
                        {
                            lnLive++;
                            lrLowest = Math.Min(lrLowest, lParticle.mPos.Y);
                        }
                    }
                    Console.WriteLine("PGParticleSystem: " + (i / 60) + " s, " + lnLive + " particles, lowest at Y " + lrLowest);
                }
            }
        }
    }
}

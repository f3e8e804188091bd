/*
 * Exercises the XNACommon library: sprite-sheet coordinates, 2D and model particle systems, camera
 * tracks saved to storage and loaded back, render properties, water, point particles, engine
 * trails and fire. Tests that need a graphics device or content run on GameThread inside a
 * GameSession, most of them after one frame of the real loop. The arithmetic-only tests build
 * their objects with null services on the test thread. Private state is read through
 * GameSession.Peek. Expected values are traced from the fixed time steps that Step makes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using XNACommon;
using XNACommon.Particles;
using Xunit;

namespace FallDown.Tests
{
    /// <summary>
    /// XNACommon's jobs and rules, on the device of a running game where they need one.
    /// </summary>
    public class LibraryTests
    {
        static GameTime Step(float lrSeconds)
        {
            // Zero total time and lrSeconds elapsed, so each update sees exactly that step.
            return new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(lrSeconds));
        }

        static GameSession RunningGame()
        {
            // One frame of the real run loop is stepped before the session is handed over; the
            // caller disposes it.
            GameSession lSession = new GameSession(0);
            lSession.Frames(1);
            return lSession;
        }

        [Fact]
        public void UVCoordCutsTheSheetIntoRowsAndClampsTheIndex()
        {
            // A 512 by 256 sheet of 128 by 128 sprites is 4 across by 2 down, 8 sprites. Index 5
            // is column 5 % 4 = 1 of row 5 / 4 = 1, giving (128, 128). 99 is clamped to the last,
            // 7, at (384, 128).
            XNAUVCoord lCoord = new XNAUVCoord(512, 256, 128, 128);
            Assert.Equal(8, lCoord.mnMaxSprites);
            Assert.Equal(new Rectangle(128, 128, 128, 128), lCoord.GetSprite(5));
            Assert.Equal(new Rectangle(384, 128, 128, 128), lCoord.GetSprite(99));
            // The static overload must agree with the instance one.
            Assert.Equal(lCoord.GetSprite(5), XNAUVCoord.GetSprite(512, 256, 128, 128, 5));
        }

        [Fact]
        public void Particles2DMoveFadeGrowExpireAndFreeTheirSlot()
        {
            GameThread.Run(() =>
            {
                using (GameSession lSession = RunningGame())
                {
                    PG2DParticleSystem lSystem = new PG2DParticleSystem();
                    lSystem.Init(1, lSession.mGame.Content, lSession.mGame.spriteBatch);
                    // A blank 4 by 4 texture is enough to draw the particles with.
                    Texture2D lTexture = new Texture2D(lSession.mGame.GraphicsDevice, 4, 4);

                    int lnPlain = lSystem.AddParticle(Vector3.Zero, new Vector3(10, 0, 0), lTexture, false, false, 1, 2, Color.White);
                    int lnGrowing = lSystem.AddExpandingParticle(Vector3.Zero, Vector3.Zero, lTexture, false, false, 1, 4, Color.White, 3, 2, 1);
                    lSystem.AddDirectionalExpandingParticle(Vector3.Zero, new Vector3(0, 5, 0), lTexture, true, true, 1, 4, Color.White, 3, 2, 1);
                    // Slots are indexes into maParticle; the third particle's return value is not
                    // kept, so it is read from slot 2.
                    PG2DParticle lPlain = lSystem.maParticle[lnPlain];
                    PG2DParticle lGrowing = lSystem.maParticle[lnGrowing];
                    PG2DParticle lDirectional = lSystem.maParticle[2];

                    // After 0.5 s the plain particle moving at 10 per second sits at x = 5, still
                    // fully opaque. The growing one's scale reads 1.5. The directional one faces
                    // its +Y momentum, a rotation of pi/2, and that momentum is now 5 * 0.98 - 2.5
                    // = 2.4.
                    lSystem.Update(Step(0.5f), Vector2.Zero);
                    Assert.Equal(3, lSystem.mnNumActiveParticles);
                    Assert.Equal(new Vector3(5, 0, 0), lPlain.mPos);
                    Assert.Equal(255f, lPlain.mrAlpha);
                    Assert.Equal(1.5f, lGrowing.mrScale);
                    Assert.Equal(MathHelper.PiOver2, lDirectional.mrRotation, 3);
                    Assert.Equal((5 * 0.98f) - 2.5f, lDirectional.mMomentum.Y, 3);
                    lSystem.Render();

                    // the plain one fades over the second half of its life, the other stops growing
                    lSystem.Update(Step(1f), Vector2.Zero);
                    // At 1.5 s the plain particle is halfway through its fade, so alpha is 255 / 2
                    // = 127.5; the growing one has reached 2.5 and stays there at 2.5 s, when the
                    // plain one has expired.
                    Assert.Equal(127.5f, lPlain.mrAlpha, 1);
                    Assert.Equal(2.5f, lGrowing.mrScale);
                    lSystem.Update(Step(1f), Vector2.Zero);
                    Assert.Equal(2.5f, lGrowing.mrScale);
                    Assert.False(lPlain.mbActive);

                    // A new particle takes the slot the expired plain particle freed; the other
                    // two are still active.
                    Assert.Equal(lnPlain, lSystem.AddParticle(Vector3.Zero, Vector3.Zero, lTexture, false, false, 1, 1, Color.White));
                }
            });
        }

        [Fact]
        public void ModelParticlesSpawnFallAndBounceOffTheGround()
        {
            GameThread.Run(() =>
            {
                using (GameSession lSession = RunningGame())
                {
                    PGParticleSystem lSystem = new PGParticleSystem();
                    lSystem.Init(1, lSession.mGame.Content);
                    // No particle is added here, yet 120 updates of 1/60 s, 2 s in all, must leave
                    // at least one active in the system's array.
                    for (int i = 0; i < 120; i++)
                        lSystem.Update(Step(1 / 60f), Vector3.Zero, Vector3.Zero);
                    Assert.Contains((PGParticle[])GameSession.Peek(lSystem, "maParticle"), lParticle => lParticle.mbActive);

                    PGParticle lParticle = new PGParticle();
                    lParticle.Init(lSession.mGame.Content, 1);
                    lParticle.mbBounceOffZeroY = true;
                    // Starts 0.1 above zero moving down at 1 with bouncing on; (Model)null selects
                    // the overload taking a Model.
                    lParticle.Activate(new Vector3(0, 0.1f, 0), new Vector3(0, -1, 0), true, true, 0.15f, (Model)null);
                    lParticle.Update(Step(0.1f));
                    // After 0.1 s momentum Y reads 0.99 - 0.5 = 0.49, turned upward, with the
                    // particle still active; after a second 0.1 s step it is inactive.
                    Assert.Equal(0.99f - 0.5f, lParticle.mMomentum.Y, 3);
                    Assert.True(lParticle.mbActive);
                    lParticle.Update(Step(0.1f));
                    Assert.False(lParticle.mbActive);
                }
            });
        }

        static string TrackFolder()
        {
            // The container is disposed once its path is read; the test writes its track file
            // there, and CameraTrack is given only the file name.
            using (StorageContainer lContainer = new StorageDevice().OpenContainer("X-Fighter"))
            {
                return lContainer.Path;
            }
        }

        [Fact]
        public void CameraTrackPlaysItsNodesSavesAndLoadsThemBack()
        {
            GameThread.Run(() =>
            {
                using (GameSession lSession = RunningGame())
                {
                    CameraTrackData lAuthored = new CameraTrackData();
                    // Node n sits at x = 100 n with target y = n, and its third argument is 10 n.
                    for (int n = 0; n < 64; n++)
                        lAuthored.AddNode(new Vector3(n * 100, 0, 0), new Vector3(0, n, 0), n * 10);
                    using (FileStream lFile = File.Create(Path.Combine(TrackFolder(), "TestTrack.xml")))
                        new System.Xml.Serialization.XmlSerializer(typeof(CameraTrackData)).Serialize(lFile, lAuthored);

                    Game1 lGame = lSession.mGame;
                    CameraTrack lTrack = new CameraTrack();
                    lTrack.mCameraTrackFileName = "TestTrack.xml";
                    lTrack.Init(1, lGame.Content, lGame.spriteBatch, new StorageDevice());
                    lTrack.Load();

                    List<Vector3> laPath = new List<Vector3>();
                    for (int i = 0; i < 16; i++)
                    {
                        lTrack.Update(Step(1), Vector3.Zero, Vector3.Zero);
                        laPath.Add(lTrack.GetPos());
                    }
                    // The path lags one update: after 6 updates of 1 s it reads x = 50, halfway
                    // from node 0 to node 1, and after 16 it reads x = 150 with target y = 1.5. So
                    // position and target are interpolated between nodes by their third argument.
                    Assert.Equal(new Vector3(50, 0, 0), laPath[5]);
                    Assert.Equal(new Vector3(150, 0, 0), laPath[15]);
                    Assert.Equal(new Vector3(0, 1.5f, 0), lTrack.GetTarget());
                    // Rendering in and out of edit mode only has to complete without throwing.
                    lTrack.Render();
                    lTrack.SetEditMode(true);
                    lTrack.Render();
                    lTrack.SetEditMode(false);

                    lTrack.mCameraTrackFileName = "TestTrackSaved.xml";
                    // Removing any old file first means LoadFromDisk can only see what SaveToDisk
                    // writes.
                    File.Delete(Path.Combine(TrackFolder(), "TestTrackSaved.xml"));
                    lTrack.SaveToDisk();

                    CameraTrack lLoaded = new CameraTrack();
                    lLoaded.mCameraTrackFileName = "TestTrackSaved.xml";
                    lLoaded.Init(1, lGame.Content, lGame.spriteBatch, new StorageDevice());
                    lLoaded.LoadFromDisk();
                    for (int i = 0; i < 16; i++)
                    {
                        lLoaded.Update(Step(1), Vector3.Zero, Vector3.Zero);
                        // The reloaded track must reproduce the first track's positions exactly,
                        // update for update.
                        Assert.Equal(laPath[i], lLoaded.GetPos());
                    }

                    // rewound mid-track it plays the same path again, and it holds on the last node
                    lLoaded.Rewind();
                    // Playback after Rewind must match the recorded path from its first update.
                    for (int i = 0; i < 16; i++)
                    {
                        lLoaded.Update(Step(1), Vector3.Zero, Vector3.Zero);
                        Assert.Equal(laPath[i], lLoaded.GetPos());
                    }
                    for (int i = 0; i < 700; i++)
                        lLoaded.Update(Step(1), Vector3.Zero, Vector3.Zero);
                    // 700 more seconds run past the last node, 63, and the position holds at 63 *
                    // 100 = 6300.
                    Assert.Equal(new Vector3(6300, 0, 0), lLoaded.GetPos());

                    // in edit mode, NumPad9 steps on node by node up to the last
                    List<Keys> laKeys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                    lTrack.SetEditMode(true);
                    // Adding NumPad9 to Keyboard's private static _keys list makes it read as held
                    // on each update; finally removes it even when an assertion fails, so no later
                    // test sees it held.
                    laKeys.Add(Keys.NumPad9);
                    try
                    {
                        // 4000 steps of 1/60 s, about 67 s of holding the key, must end on the
                        // last node at x = 6300.
                        for (int i = 0; i < 4000; i++)
                            lTrack.Update(Step(1 / 60f), Vector3.Zero, Vector3.Zero);
                    }
                    finally
                    {
                        laKeys.Remove(Keys.NumPad9);
                    }
                    Assert.Equal(new Vector3(6300, 0, 0), lTrack.GetPos());
                }
            });
        }

        [Fact]
        public void RenderPropertiesLerpTheCameraStoreRestoreAndTurnAngles()
        {
            GameThread.Run(() =>
            {
                using (GameSession lSession = new GameSession(0))
                {
                    // The game's own graphics device manager, held in a private field.
                    RenderPropertiesLerp((GraphicsDeviceManager)GameSession.Peek(lSession.mGame, "graphics"));
                }
            });
        }

        static void RenderPropertiesLerp(GraphicsDeviceManager lGraphics)
        {
            // The 2 passed here reappears as the aspect ratio of the expected projection, with a
            // 45 degree field of view and near and far planes of 1 and 40000.
            XNARenderProperties lProperties = new XNARenderProperties(2, null, lGraphics);
            lProperties.SetCameraPos(new Vector3(0, 0, -250));
            lProperties.SetCameraTarget(new Vector3(0, 25, 0));
            lProperties.UpdateViewAndProjection();
            // One UpdateViewAndProjection moves the current position only to (0, 0, -10) and the
            // target to (0, 1, 0), each 1/25 of the value set.
            Assert.Equal(new Vector3(0, 0, -10), lProperties.mCurrCameraPos);
            Assert.Equal(new Vector3(0, 1, 0), lProperties.mCurrCameraTarget);
            Assert.Equal(Matrix.CreateLookAt(lProperties.mCurrCameraPos, lProperties.mCurrCameraTarget, Vector3.Up), lProperties.mView);
            Assert.Equal(lProperties.mView * Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), 2, 1, 40000), lProperties.WVPMatrix);

            // UpdateViewAndProjectionWithoutLerp jumps straight to (500, 500, 500).
            // RestoreCameraState then brings back both the current position and the target
            // position that StoreCameraState saved.
            lProperties.StoreCameraState();
            lProperties.SetCameraPos(new Vector3(500, 500, 500));
            lProperties.UpdateViewAndProjectionWithoutLerp();
            Assert.Equal(new Vector3(500, 500, 500), lProperties.mCurrCameraPos);
            lProperties.RestoreCameraState();
            Assert.Equal(new Vector3(0, 0, -10), lProperties.mCurrCameraPos);
            Assert.Equal(new Vector3(0, 0, -250), lProperties.mTargCameraPos);

            // Angles run from +X toward +Y and are returned in 0 to 2 pi, so (0, -1) gives 3 pi /
            // 2 rather than -pi / 2.
            Assert.Equal(MathHelper.PiOver2, lProperties.VectorToAngle(new Vector2(0, 1)), 5);
            Assert.Equal(MathHelper.Pi, lProperties.VectorToAngle(new Vector2(-1, 0)), 5);
            Assert.Equal(3 * MathHelper.PiOver2, lProperties.VectorToAngle(new Vector2(0, -1)), 5);
            Vector2 lVector = lProperties.AngleToVector(MathHelper.PiOver2);
            Assert.Equal(0, lVector.X, 5);
            Assert.Equal(1, lVector.Y, 5);

            lProperties.mGraphics = null;
            // Assert.Throws matches the exact type, so the update must throw a plain Exception
            // when no graphics device manager is set.
            Assert.Throws<Exception>(() => lProperties.UpdateViewAndProjection());
        }

        [Fact]
        public void WaterWavesAfterItsWarmUpAndSwitchesTheCameraToItsReflection()
        {
            GameThread.Run(() =>
            {
                using (GameSession lSession = RunningGame())
                {
                    GraphicsDeviceManager lGraphics = (GraphicsDeviceManager)GameSession.Peek(lSession.mGame, "graphics");
                    XNARenderProperties lProperties = new XNARenderProperties(2, null, lGraphics);
                    // The water gets null for its first two arguments and shares lProperties,
                    // whose camera it moves below.
                    XNAWater lWater = new XNAWater(null, null, lGraphics, lProperties);
                    lWater.SetWaterSize(256, 256);
                    lWater.SetWaterOffset(0, 10, 0);

                    // Through 60 updates of 1/60 s the height at (40, -40) stays at the offset's
                    // 10. From the 61st update on, it changes with every update.
                    for (int i = 0; i < 60; i++)
                        lWater.Update(1 / 60f);
                    Assert.Equal(10, lWater.GetWaterHeight(40, -40));

                    lWater.Update(1 / 60f);
                    float lrHeight = lWater.GetWaterHeight(40, -40);
                    Assert.NotEqual(10, lrHeight);
                    lWater.Update(1 / 60f);
                    Assert.NotEqual(lrHeight, lWater.GetWaterHeight(40, -40));

                    // the normals face up, tilted away from the slope
                    VertexPositionNormalTexture[] laVerts = (VertexPositionNormalTexture[])GameSession.Peek(lWater, "mGerstnerVertices");
                    // Interior vertices of the 48 by 48 grid, indexed x + y * 48. Each normal must
                    // point up, and where the rise across its y neighbours is 0.5 or more, the
                    // normal's Z must have the opposite sign to that rise.
                    for (int x = 1; x < 47; x++)
                    {
                        for (int y = 1; y < 47; y++)
                        {
                            Vector3 lNormal = laVerts[x + y * 48].Normal;
                            Assert.True(lNormal.Y > 0);
                            float lrRise = laVerts[x + (y + 1) * 48].Position.Y - laVerts[x + (y - 1) * 48].Position.Y;
                            Assert.True(Math.Abs(lrRise) < 0.5f || lNormal.Z * lrRise < 0);
                        }
                    }

                    lProperties.mCurrCameraPos = new Vector3(0, 50, -100);
                    lProperties.mTargCameraPos = new Vector3(0, 50, -100);
                    // Rendering the reflection binds one render target, moves the camera below y =
                    // 0 and makes mView the reflection view. SetCameraToRenderWorld then unbinds
                    // the target and puts the camera back at y = 50, so the two calls go in pairs.
                    lWater.SetCameraToRenderReflection();
                    Assert.Single(lGraphics.GraphicsDevice.GetRenderTargets());
                    Assert.True(lProperties.mCurrCameraPos.Y < 0);
                    Assert.Equal(lProperties.mView, lProperties.mReflectionView);
                    lWater.SetCameraToRenderWorld();
                    Assert.Empty(lGraphics.GraphicsDevice.GetRenderTargets());
                    Assert.Equal(50, lProperties.mCurrCameraPos.Y);
                    Assert.IsType<RenderTarget2D>(lWater.mReflectionMapTex);
                }
            });
        }

        static particle[] Particles(ParticleRenderer lRenderer)
        {
            // The renderer's private particles array, read fresh after each update.
            return (particle[])GameSession.Peek(lRenderer, "particles");
        }

        static ParticleRenderer NewRenderer()
        {
            ParticleRenderer lRenderer = new ParticleRenderer();
            // Null services are enough here, as these tests only call Update.
            lRenderer.Init(new XNARenderProperties(1, null, null), null, null);
            return lRenderer;
        }

        [Fact]
        public void PointParticlesMoveWithFrictionAndGravityAndClampTheirColour()
        {
            ParticleRenderer lRenderer = NewRenderer();
            lRenderer.AddParticle((int)ParticleTypes.Bullet, Vector3.Zero, new Vector3(4, 0, 0), new Vector3(0.9f, 0.1f, 0.5f), 1, 1, 100, 0, 10);
            lRenderer.SetFriction(0.5f);
            lRenderer.SetGravity(new Vector3(0, -1, 0));
            lRenderer.SetAlpha(250);
            lRenderer.SetMaxSize(2.5f);
            lRenderer.SetColourDelta(new Vector3(0.5f, -0.5f, 0));

            // Each update multiplies momentum by the friction 0.5, adds gravity, then moves: x
            // steps 2, 1, 0.5 and y steps -1, -1.5, -1.75 over three updates. Colour adds its
            // delta and is clamped to 0 to 1, so red 1.4 becomes 1 and green -0.4 becomes 0. Alpha
            // is clamped at 255. Size reads 2 after one update and 3 after three.
            lRenderer.Update();
            particle lParticle = Particles(lRenderer)[0];
            Assert.Equal(new Vector3(2, -1, 0), lParticle.pos);
            Assert.Equal(new float[] { 1, 0, 0.5f }, new[] { lParticle.r, lParticle.g, lParticle.b });
            Assert.Equal(255, lParticle.alpha);
            Assert.Equal(1, lParticle.row);
            Assert.Equal(2, lParticle.size);

            lRenderer.Update();
            lRenderer.Update();
            Assert.Equal(3, Particles(lRenderer)[0].size);
            Assert.Equal(new Vector3(2 + 1 + 0.5f, -1 - 1.5f - 1.75f, 0), Particles(lRenderer)[0].pos);
        }

        [Fact]
        public void PointParticlesExpireByLifeAlphaAndSizeAndWaitForTheirStart()
        {
            ParticleRenderer lRenderer = NewRenderer();
            lRenderer.AddParticle(0, Vector3.Zero, Vector3.Zero, Vector3.One, 1, 0, 2, 0, 0);      // lives 2 updates
            lRenderer.AddParticle(0, Vector3.Zero, Vector3.Zero, Vector3.One, 1, 0, 99, 0, -100);  // fades out
            lRenderer.AddParticle(0, Vector3.Zero, Vector3.Zero, Vector3.One, 1.5f, -0.5f, 99, 0, 0); // shrinks away
            lRenderer.AddParticle(0, Vector3.Zero, Vector3.One, Vector3.One, 1, 0, 99, -3, 0);     // starts late

            // Two updates keep all four active, and the late starter has not moved yet. The third
            // update ends the first three, while the late starter has now moved by its momentum,
            // to (1, 1, 1).
            lRenderer.Update();
            lRenderer.Update();
            Assert.Equal(new[] { true, true, true, true }, Particles(lRenderer).Take(4).Select(lP => lP.active));
            Assert.Equal(Vector3.Zero, Particles(lRenderer)[3].pos);
            lRenderer.Update();
            Assert.Equal(new[] { false, false, false, true }, Particles(lRenderer).Take(4).Select(lP => lP.active));
            Assert.Equal(Vector3.One, Particles(lRenderer)[3].pos);
        }

        [Fact]
        public void TrailNodesFadeOutAndFireKeepsItsTime()
        {
            XNAEngineTrail lTrail = new XNAEngineTrail();
            lTrail.mFadeoutThreshold = 0.05f;
            lTrail.AddNode(new Vector3(1, 2, 3));
            lTrail.AddNode(4, 5, 6);
            // The two first nodes survive one update; after a third node is added and a second
            // update runs, one node is left, and the next update empties the list.
            lTrail.Update(Step(1 / 60f));
            Assert.Equal(2, ((System.Collections.IList)GameSession.Peek(lTrail, "mNodes")).Count);
            lTrail.AddNode(7, 8, 9);
            lTrail.Update(Step(1 / 60f));
            Assert.Single((System.Collections.IList)GameSession.Peek(lTrail, "mNodes"));
            lTrail.Update(Step(1 / 60f));
            Assert.Empty((System.Collections.IList)GameSession.Peek(lTrail, "mNodes"));

            XNAFire lFire = new XNAFire(null);
            // Fire's time sums the steps passed to Update, 0.25 + 0.5 = 0.75; Peek returns it
            // boxed, so the comparison is between two boxed floats.
            lFire.Update(0.25f);
            lFire.Update(0.5f);
            Assert.Equal(0.75f, GameSession.Peek(lFire, "mrTime"));
        }
    }
}

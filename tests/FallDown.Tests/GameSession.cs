using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using FallDown;
using GamePadStandIn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FallDown.Tests
{
    /// <summary>
    /// MonoGame keeps its GL context on the thread that made the first game: every game runs here.
    /// </summary>
    public static class GameThread
    {
        static readonly BlockingCollection<Action> maWork = new BlockingCollection<Action>();

        static GameThread()
        {
            Thread lThread = new Thread(() =>
            {
                foreach (Action lWork in maWork.GetConsumingEnumerable())
                    lWork();
            });
            // The thread runs in the background so it never holds the test process open.
            lThread.IsBackground = true;
            lThread.Start();
        }

        public static void Run(Action lBody)
        {
            ExceptionDispatchInfo lError = null;
            using (ManualResetEventSlim lDone = new ManualResetEventSlim())
            {
                // Jobs run one at a time, in queue order. Calling Run from inside a job never
                // returns, because the game thread would be waiting on itself.
                maWork.Add(() =>
                {
                    try { lBody(); }
                    catch (Exception lEx) { lError = ExceptionDispatchInfo.Capture(lEx); }
                    finally { lDone.Set(); }
                });
                lDone.Wait();
            }
            // The error is rethrown on the caller's thread with its original stack, so the test
            // fails where the game failed.
            lError?.Throw();
        }
    }

    /// <summary>
    /// The real Game1 with pads from the gamepad stand-in, stepped as MonoGame's run loop steps it:
    /// SDL's events, then one frame.
    /// </summary>
    public sealed class GameSession : IDisposable
    {
        public readonly Game1 mGame;
        readonly object mPlatform;
        readonly MethodInfo mPumpEvents;

        public GameSession(int lnPads)
        {
            mGame = new Game1();
            // Platform is private to Game. GetField with NonPublic does not see a base class's
            // private fields, so the declaring type is named here.
            mPlatform = Peek(mGame, "Platform", typeof(Game));
            mPumpEvents = mPlatform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True(VirtualPads.IsReady());
            for (int lnPad = 1; lnPad <= lnPads; lnPad++)
                VirtualPads.Attach(lnPad);
        }

        public Game1.eGameState State { get { return mGame.meState; } }

        public bool HasExited { get { return (int)Peek(mPlatform, "_isExiting") > 0; } }

        public void Frames(int lnFrames)
        {
            for (int i = 0; i < lnFrames; i++)
            {
                // Events are pumped before each frame, in the same order as MonoGame's run loop.
                mPumpEvents.Invoke(mPlatform, null);
                mGame.RunOneFrame();
            }
        }

        public void Until(Func<bool> lDone, int lnMaxFrames = 1200)
        {
            while (!lDone())
            {
                // The budget counts down once per frame. 1200 allows 1200 frames before the test
                // fails and names the current state.
                Assert.True(lnMaxFrames-- > 0, "timed out in " + State);
                Frames(1);
            }
        }

        public void UntilState(Game1.eGameState leState, int lnMaxFrames = 1200)
        {
            Until(() => State == leState, lnMaxFrames);
        }

        public void Press(int lnPad, string lButton)
        {
            VirtualPads.Set(lnPad, lButton, 1);
            // The button is held for two frames, then released for one, so the game sees both the
            // press and the release.
            Frames(2);
            VirtualPads.Set(lnPad, lButton, 0);
            Frames(1);
        }

        public void ToCharacterSelect()
        {
            UntilState(Game1.eGameState.eStateTitle);
            Press(1, "Start");
            UntilState(Game1.eGameState.eStateCharacter);
        }

        public void ToPlaying()
        {
            ToCharacterSelect();
            // No input is given here. The game must leave character select by itself within the
            // frame budget.
            UntilState(Game1.eGameState.eStatePlaying);
        }

        /// <summary>
        /// Runs the frames with the console captured, and returns what was written.
        /// </summary>
        public string Console(Action lFrames)
        {
            TextWriter lOut = System.Console.Out;
            StringWriter lCaptured = new StringWriter();
            System.Console.SetOut(lCaptured);
            try { lFrames(); }
            finally { System.Console.SetOut(lOut); }
            return lCaptured.ToString();
        }

        /// <summary>
        /// Calls lWatch at the end of every update of the game, frames or not.
        /// </summary>
        public void Watch(Action lWatch)
        {
            mGame.Components.Add(new Watcher(mGame, lWatch));
        }

        sealed class Watcher : GameComponent
        {
            readonly Action mWatch;

            public Watcher(Game lGame, Action lWatch)
                : base(lGame)
            {
                mWatch = lWatch;
            }

            public override void Update(GameTime gameTime)
            {
                mWatch();
            }
        }

        public void Dispose()
        {
            // All four pads are detached, whatever lnPads was.
            for (int lnPad = 1; lnPad <= 4; lnPad++)
                VirtualPads.Detach(lnPad);
            mGame.Dispose();

            // MonoGame shuts its sound down with the game but still takes it for started: the next game starts it again
            FieldInfo lSoundState = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
            // The enum type is not public, so its zero value is made through Enum.ToObject.
            lSoundState.SetValue(null, Enum.ToObject(lSoundState.FieldType, 0));
        }

        /// <summary>
        /// Reads a field that the game keeps to itself.
        /// </summary>
        public static object Peek(object lThing, string lField, Type lType = null)
        {
            // Only fields declared on lType, or on the object's own type, are found. A wrong name
            // makes GetField return null, and GetValue then throws a NullReferenceException.
            return (lType ?? lThing.GetType()).GetField(lField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lThing);
        }
    }
}

// Stand-in for real Xbox 360 gamepads, started with the game as a .NET startup hook
// (DOTNET_STARTUP_HOOKS=.../GamePad.dll). It replays the script that GAMEPAD_SCRIPT names, one change
// a line: <seconds> <pad 1-4> <control> <value>; '#' starts a comment. The pads that the script
// names are attached, in order, once the game has started SDL's joysticks: that is 0 s.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using GamePadStandIn;

internal class StartupHook
{
    public static void Initialize()
    {
        string lScript = Environment.GetEnvironmentVariable("GAMEPAD_SCRIPT");
        if (string.IsNullOrEmpty(lScript))
            return;

        string[] laLines = File.ReadAllLines(lScript);
        Thread lThread = new Thread(() => Play(laLines));
        lThread.IsBackground = true;
        lThread.Start();
    }

    static void Play(string[] laLines)
    {
        List<string[]> lSteps = new List<string[]>();
        SortedSet<int> lPads = new SortedSet<int>();
        foreach (string lLine in laLines)
        {
            string[] laWords = lLine.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (laWords.Length == 0)
                continue;
            if (laWords.Length != 4)
                throw new FormatException("GamePad script: <seconds> <pad> <control> <value> expected, not: " + lLine);
            lSteps.Add(laWords);
            lPads.Add(int.Parse(laWords[1]));
        }

        while (!VirtualPads.IsReady())
            Thread.Sleep(10);

        foreach (int lnPad in lPads)
            VirtualPads.Attach(lnPad);

        Stopwatch lClock = Stopwatch.StartNew();
        foreach (string[] laStep in lSteps)
        {
            double lrAt = double.Parse(laStep[0], CultureInfo.InvariantCulture);
            while (lClock.Elapsed.TotalSeconds < lrAt)
                Thread.Sleep(5);

            Console.WriteLine("GamePad stand-in: " + string.Join(" ", laStep));
            VirtualPads.Set(int.Parse(laStep[1]), laStep[2], float.Parse(laStep[3], CultureInfo.InvariantCulture));
        }
    }
}

using System;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The start: does the engine's part and no more. Runs the given number of frames (default 300),
    /// or until the program quits.
    /// </summary>
    public static class Program
    {
        public const float FrameTime = 1f / 30f;

        public static int Main(string[] args)
        {
            int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
            for (int i = 0; i < frames && !EngineLoop.QuitRequested; i++)
                EngineLoop.Tick(FrameTime);
            return 0;
        }
    }
}

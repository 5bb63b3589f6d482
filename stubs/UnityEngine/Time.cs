// Stand-in for UnityEngine.Time, UnityEngine.Random, UnityEngine.Debug and UnityEngine.Application.
// Time only moves when the frame loop (EngineLoop.Step) advances it. Debug writes to standard error.
using System;

namespace UnityEngine
{
    public static partial class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        // The speed of game time: deltaTime and time (and so physics, tweens and game-time waits) move at
        // timeScale times the frame's length; realtimeSinceStartup moves at 1. 0 stops the game.
        public static float timeScale { get; set; } = 1f;
    }

    public static partial class Random
    {
        static readonly System.Random s_random = new System.Random();

        // Max is exclusive for ints.
        public static int Range(int min, int max) { return max <= min ? min : s_random.Next(min, max); }
        // Max is inclusive for floats.
        public static float Range(float min, float max)
        {
            double t = s_random.Next(0, (1 << 24) + 1) / (double)(1 << 24);
            return min + (float)t * (max - min);
        }
    }

    public static partial class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
    }

    public static partial class Application
    {
        // Raised by Quit; the player stand-in listens and ends the program.
        public static event Action quitting;
        public static void Quit()
        {
            if (quitting != null) quitting();
        }
    }
}

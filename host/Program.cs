// The program's start: `dotnet run --project host -- [--frames N] [--data DIR]`. It runs the game
// from the boot scene at the frame rate the game asks for (60 by default), in game time paced to
// the clock, until Application.Quit, or N frames when --frames is given, else the end of its
// standard input (Ctrl-D, or the end of a piped input); then it sends the
// stop messages (pause, focus lost, quit), which save the game. Persistent data (the saved game,
// PlayerPrefs) goes to --data DIR, else $MATCH3_DATA, else a folder under the user's local data.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = -1;
            string data = Environment.GetEnvironmentVariable("MATCH3_DATA");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--frames")
                {
                    frames = int.Parse(args[i + 1]);
                }
                else if (args[i] == "--data")
                {
                    data = args[i + 1];
                }
                else
                {
                    Console.Error.WriteLine("usage: host [--frames N] [--data DIR]");
                    return 2;
                }
            }
            data = data ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Match3Hospital");

            bool inputEnded = false;
            if (frames < 0)
            {
                new Thread(() =>
                {
                    while (Console.In.ReadLine() != null)
                    {
                    }
                    inputEnded = true;
                }) { IsBackground = true }.Start();
            }

            Player.Start(Player.FindCheckout(), Path.GetFullPath(data));
            var clock = Stopwatch.StartNew();
            double gameTime = 0;
            for (int frame = 0; frame != frames && !Application.quitRequested && !inputEnded; frame++)
            {
                gameTime += Player.Frame();
                int ahead = (int)(gameTime * 1000 - clock.ElapsedMilliseconds);
                if (ahead > 0)
                {
                    Thread.Sleep(ahead);
                }
            }
            string scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            Player.Stop();
            Console.WriteLine("Stopped in scene {0} after {1} frames ({2:F1} s of game time).", scene, Engine.frameCount, Time.time);
            return 0;
        }
    }
}

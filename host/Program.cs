// The start: does Unity's part for the app. It loads the scene list, starts the player loop at
// Splash_Screen (or at the scene of the scene list given as the first argument, as a Unity user
// plays one scene in the editor: "Toolbox" for the activity-matrix tools), paces frames in real
// time, and reads typed lines as the device (see Device.cs). The console is the only screen: the
// app's own log and what "list" shows.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.StandIn;

public static class Program
{
    const float FrameSeconds = 1f / 30f;

    public static int Main(string[] args)
    {
        string start = args.Length > 0 ? args[0] : "Splash_Screen";
        string dataFolder = Path.Combine(Directory.GetCurrentDirectory(), "run", "app");
        Player.Boot(Path.Combine(AppContext.BaseDirectory, "SceneList.json"), start, dataFolder);
        Console.WriteLine("[host] " + start + " started; data in " + dataFolder + "; type help for commands");

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.Add("quit");
        }) { IsBackground = true }.Start();

        // The desktop's file dialog asks on the console: its answer is the next typed line.
        FileDialog.Ask = question => { Console.WriteLine(question); return lines.Take(); };
        var device = new Device(Console.Out);
        var clock = Stopwatch.StartNew();
        double next = 0;
        bool running = true;
        while (running && !Application.QuitRequested)
        {
            // One typed line a frame, as a user's actions come in separate frames.
            if (!device.Waiting && lines.TryTake(out string line)) running = device.Run(line);
            Player.Step(FrameSeconds);
            next = Math.Max(next + FrameSeconds, clock.Elapsed.TotalSeconds - 1);
            double sleep = next - clock.Elapsed.TotalSeconds;
            if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
        }
        Player.Shutdown();
        return 0;
    }
}

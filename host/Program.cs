// The start: sets the paths, registers the scene builders, loads the boot scene (or --scene NAME) and runs frames until Application.Quit() or --frames N.
using System;
using System.Reflection;
using UnityEngine;

namespace Host {
    public static class Program {
        public static int Main(string[] args) {
            int frames = -1;
            string scene = Scenes.Boot;
            for (int i = 0; i < args.Length; i++) {
                if (args[i] == "--frames" && i + 1 < args.Length) frames = int.Parse(args[++i]);
                else if (args[i] == "--vr") Scenes.VR = true;
                else if (args[i] == "--scene" && i + 1 < args.Length) scene = args[++i];
                else if (args[i] == "--persistent" && i + 1 < args.Length) EngineHost.PersistentDataPath = args[++i];
            }
            DeliverDeepLinkAsTheOSDoes(Environment.GetCommandLineArgs());
            Scenes.RegisterAll();
            EngineHost.LoadFirstScene(scene);
            if (frames < 0) while (!EngineHost.QuitRequested) EngineHost.RunFrame();
            else EngineHost.RunFrames(frames);
            return EngineHost.ExitCode;
        }

        // The boot scene reads a deep link (my3dviewer:{json}) from Environment.CommandLine, where a browser or the OS
        // delivers it with its quotes percent-escaped. .NET rebuilds CommandLine from the arguments and would turn
        // a typed " into \", so the host escapes the quotes of such an argument first, as the OS would have.
        // all: the program's command line (its path first); the tests start the program with theirs the same way.
        public static void DeliverDeepLinkAsTheOSDoes(string[] all) {
            for (int i = 1; i < all.Length; i++) {
                if (all[i].StartsWith("my3dviewer:") || all[i].StartsWith("myvrviewer:")) all[i] = all[i].Replace("\"", "%22");
            }
            FieldInfo f = typeof(Environment).GetField("s_commandLineArgs", BindingFlags.NonPublic | BindingFlags.Static);
            if (f != null) f.SetValue(null, all);
        }
    }
}

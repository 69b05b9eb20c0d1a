/*
 * Loads the mods of the KSASplashScreen assembly into a Host and prints the draw lines of each
 * frame for the given count and frame length. It then unloads the mods and prints one frame more.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using KSASplashScreen.Example;

// Usage: [frames] [seconds a frame]. The defaults go once round all eleven slides.
int frames = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 240;
float seconds = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 0.1f;

var host = new Host();
host.Load(Assembly.Load("KSASplashScreen"));
for (int frame = 1; frame <= frames; frame++)
    Print($"frame {frame}", host.DrawFrame(seconds));
host.Unload();
// This extra frame shows what the loading screen draws once the mods are unloaded.
Print($"frame {frames + 1}, after the unload", host.DrawFrame(seconds));

static void Print(string title, List<string> lines)
{
    Console.WriteLine($"--- {title} ---");
    lines.ForEach(Console.WriteLine);
}

// Stand-in for Android itself: launches MainActivity (optionally with a link's "--data /reguser/key=..."), prints the pages and alerts, takes the answers from standard input and ends when it ends.
using System;
using BraneNix.MobileApp.Droid;
using Xamarin.Forms.Platform.Android;

int dataAt = Array.IndexOf(args, "--data");
string data = dataAt >= 0 && dataAt + 1 < args.Length ? args[dataAt + 1] : null;

AndroidHostRunner.Start(() => new MainActivity(), data);
AndroidHostRunner.RunUntilInputEnds();

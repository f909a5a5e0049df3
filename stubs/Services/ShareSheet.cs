// Stand-in for the device's share sheet: checks that the file exists, records and prints what it
// was handed.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Sharing
{
    public static class ShareSheet
    {
        public static readonly List<(string path, string text)> Shared = new List<(string, string)>();

        public static bool Share(string path, string text)
        {
            if (!File.Exists(path))
            {
                Host.Print("share: no file at " + path);
                return false;
            }
            Shared.Add((path, text));
            Host.Print("share: " + Path.GetFileName(path) + " \"" + text + "\"");
            return true;
        }
    }
}

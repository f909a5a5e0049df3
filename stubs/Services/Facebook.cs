// Stand-in for the Facebook SDK (Facebook.Unity.FB): Init and ActivateApp are recorded and printed.
using System;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static int Activations { get; private set; }

        public static void Init(Action onInitComplete)
        {
            IsInitialized = true;
            Host.Print("facebook: initialised");
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
            Activations++;
            Host.Print("facebook: app activated");
        }

        /// <summary>Host: the app starts again.</summary>
        public static void Reset()
        {
            IsInitialized = false;
            Activations = 0;
        }
    }
}

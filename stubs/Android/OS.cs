// Stand-in for the Android host: bundles, the build's facts and the few runtime types the app
// names.
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle
    {
        internal Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public void PutLong(string key, long value) => Values[key] = value;

        public void PutString(string key, string value) => Values[key] = value;
    }

    public static class Build
    {
        public static readonly string Display = "stand-in";

        public static readonly string Serial = "unknown";

        public static class VERSION
        {
            public static readonly int SdkInt = VERSION_CODES.O;
        }

        public static class VERSION_CODES
        {
            public const int O = 26;
        }
    }

    public interface IBinder
    {
    }
}

namespace Android.Accounts
{
    public class OperationCanceledException : Exception
    {
    }
}

namespace Android.Runtime
{
    /// <summary>
    /// The app imports this namespace without using any of its types.
    /// </summary>
    internal static class Namespace
    {
    }
}

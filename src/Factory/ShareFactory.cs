using Sharing;

namespace Galbetro.Factory
{
    /// <summary>
    /// Hands a file and its text to the device's share sheet.
    /// </summary>
    public static class ShareFactory
    {
        public static void ShareImage(string path, string message)
        {
            ShareSheet.Share(path, message);
        }
    }
}

/*
 * Posts ticker notifications, gated by Enable and print, after deleting any given older post.
 */
using GTA;
using GTA.UI;

namespace NewsHelicopter
{
    public static class Debugger
    {
        public static bool Enable = true;
        public static FeedPost Notify(string message, bool print, bool flash = false, FeedPost hidePost = null)
        {
            hidePost?.Delete();
            // A null result is harmless as a later hidePost, since the null-conditional skips
            // Delete.
            return Enable && print ? Notification.PostTicker(message, flash, true) : null;
        }
    }
}

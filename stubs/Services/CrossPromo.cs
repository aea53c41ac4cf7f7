// Stands in for MelriLor's cross promotion, its web view and its links: plain, nothing is ever shown or loaded.
namespace MelriLor.CrossPromo
{
    public class CrossPromo
    {
        public bool IsShowing { get { return false; } }
        public void Pause() { }
        public void Resume() { }
        public void Show() { }
    }
}

namespace MelriLor.Core
{
    using System;

    public class WebView : IDisposable
    {
        public WebView(string closeButtonName) { }
        // Nothing is fetched or shown: a load is done at once, and the player closes the page as soon as it shows.
        public bool Loaded { get; private set; }
        public bool Closed { get; private set; }
        public void Load(Uri url) { Loaded = true; }
        public void Show() { Closed = true; }
        public void Dispose() { }
    }
}

namespace MelriLor.Build
{
    public static class Links
    {
        public static string MoreGames()
        {
            return "about:blank";
        }
    }
}

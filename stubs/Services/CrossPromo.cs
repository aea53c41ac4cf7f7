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
        public bool Loaded { get { return false; } }
        public bool Closed { get { return false; } }
        public void Load(Uri url) { }
        public void Show() { }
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

namespace MelriLor.Core
{
    using System;

    public static class Application
    {
        // true when the app goes to the background, false when it comes back
        public static event Action<bool> ApplicationPaused;
    }
}

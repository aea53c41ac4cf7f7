namespace MelriLor.Core
{
    public static class Log
    {
        public static void Debug(string format, params object[] args)
        {
            UnityEngine.Debug.Log(string.Format(format, args));
        }
    }
}

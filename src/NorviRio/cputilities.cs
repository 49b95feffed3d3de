namespace NorviRio
{
    public static class cputilities
    {
        /// <summary>
        /// Writes one line to the app's log (standard error here; logcat on the phone).
        /// </summary>
        public static void Log(string text)
        {
            System.Console.Error.WriteLine("log: " + text);
        }
    }
}

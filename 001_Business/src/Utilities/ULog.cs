namespace Utilities
{
    /// <summary>
    /// Short form used by the repositories' update script runs; every message goes on to Serilog's
    /// static Log.
    /// </summary>
    public static class ULog
    {
        public static void Information(string message)
        {
            Serilog.Log.Information(message);
        }

        public static void Error(string message)
        {
            Serilog.Log.Error(message);
        }
    }
}

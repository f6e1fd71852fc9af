using Serilog;

namespace EvmeTo.Utilities
{
    /// <summary>
    /// Writes messages through Serilog's static Log, which Program.Main configures.
    /// </summary>
    public static class Logger
    {
        public static void LogInfo(string message)
        {
            Log.Information("{Message:l}", message);
        }

        public static void LogError(string message)
        {
            Log.Error("{Message:l}", message);
        }
    }
}

/*
 * Writes the startup block, one log line per command-line argument and a count line through the
 * format overload, then logs a caught exception.
 */
using System;

namespace JaldaRel.Utils.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Logs.StartupLog();
            foreach (string arg in args)
            {
                Logs.Log(arg);
            }
            Logs.Log("Logged {0} argument(s)", args.Length);
            try
            {
                throw new InvalidOperationException("Example error");
            }
            catch (Exception ex)
            {
                Logs.Log(ex);
            }
        }
    }
}

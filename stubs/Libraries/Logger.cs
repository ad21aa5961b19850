// Stand-in for the logging client that Receiver.dll writes to: each line goes with its source to standard error.
namespace Logger;

using System;

public class LoggerClient
{
    public static LoggerClient Log { get; } = new LoggerClient();

    public void LogInformation(string source, params string[] lines)
    {
        foreach (string line in lines)
        {
            Console.Error.WriteLine(source + ": " + line);
        }
    }
}

// Stand-in for BepInEx: see BepInEx.cs and README.md.
using System;

namespace BepInEx.Logging;

public enum LogLevel { Error = 2, Warning = 4, Info = 16 }

public class LogEventArgs : EventArgs
{
    public object Data { get; }
    public LogEventArgs(object data) { Data = data; }
}

// Writes to the console; LogEvent lets a host read the log.
public class ManualLogSource
{
    public static event EventHandler<LogEventArgs> LogEvent;
    private readonly string m_name;
    public ManualLogSource(string name) { m_name = name; }

    private void Log(LogLevel level, object data)
    {
        System.Console.WriteLine($"[{level,-7}:{m_name}] {data}");
        LogEvent?.Invoke(this, new LogEventArgs(data));
    }

    public void LogInfo(object data) => Log(LogLevel.Info, data);
    public void LogWarning(object data) => Log(LogLevel.Warning, data);
    public void LogError(object data) => Log(LogLevel.Error, data);
}

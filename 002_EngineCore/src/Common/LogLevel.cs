namespace EngineCore.Common {
    // Log levels
    public enum LogLevel {
        Debug = 5,
        Critical = 4,
        Error = 3,
        Warning = 2,
        Info = 1
    }    
}

namespace EngineCore.Common {
    // Log levels
    public enum LogLevel {
        // Other names the code uses for the same levels
        Verbose = Debug, Trivial = Debug, High = Error, Warn = Warning, WARNING = Warning, Information = Info,
        Debug = 5,
        Critical = 4,
        Error = 3,
        Warning = 2,
        Info = 1
    }    
}

using System;
namespace Util
{
    /// <summary>
    /// 枚举Priority定义了日志的级别
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Each level is a distinct bit, so levels can be OR-ed into a mask; None is zero.
        /// </summary>
        None = 0, //无级别
        Debug = 1, //调试级别
        Info = 1 << 1, //信息级别
        Warn = 1 << 2, //警告级别
        Error = 1 << 3, //错误级别
        Fatal = 1 << 4, //致命错误级别
    }

    /// <summary>
    ///  接口ILogger定义了基本的日志操作
    /// </summary>
    public interface ILogger
    {
        void Debug(string msg, Exception e);

        void Info(string msg, Exception e);

        void Warn(string msg, Exception e);

        void Error(string msg, Exception e);

        void Fatal(string msg, Exception e);
    }
}

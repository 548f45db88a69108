/*
 * Holds one error message. When an exception is given, a null or empty msg falls back to the
 * exception's Message.
 */
using System;

namespace Garravik.Framework
{
    /// <summary>
    /// 框架错误信息
    /// </summary>
    public class FrameError
    {
        public string Msg { get; private set; }

        public FrameError(string msg)
        {
            Msg = msg;
        }

        public FrameError(Exception e, string msg)
        {
            Msg = string.IsNullOrEmpty(msg) ? e.Message : msg;
        }
    }
}

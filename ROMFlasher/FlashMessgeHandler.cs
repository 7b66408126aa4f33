/*
 * Turns raw flasher output lines into localized resource text, and pulls progress values and
 * elapsed-time text out of them. ConvertMessage tests its markers in a fixed order, so only the
 * first match is rewritten. GetFlashTime repeats the elapsed-time rewrite but returns an empty
 * string for any other line.
 */
using System;

namespace ROMFlasher
{
    /// <summary>
    /// 烧录信息处理函数
    /// </summary>
    public static class FlashMessgeHandler
    {
        /// <summary>
        /// 转换输出信息
        /// </summary>
        /// <param name="message">烧录器输出信息</param>
        /// <returns>转换后的格式化信息</returns>
        public static string ConvertMessage(string message)
        {
            // The power-off and power-on branches return only the resource text, dropping the rest
            // of the line.
            if (message.Contains("wait for power off"))
            {
                return Properties.Resources.WaitingPowerOff;
            }
            else if (message.Contains("wait for power on"))
            {
                return Properties.Resources.WaitingPowerOn;
            }
            else if (message.Contains("program failed"))
            {
                return message.Replace("program failed",Properties.Resources.ProgramFailed);
            }
            else if (message.Contains("执行脚本操作"))
            {
                return message.Replace("执行脚本操作",Properties.Resources.RunningScript);
            }
            else if (message.Contains("Flash elapsed"))
            {
                // Replace is case-sensitive and rewrites every occurrence, so "seconds" becomes
                // the Second resource followed by "s".
                return message.Replace("Flash elapsed", Properties.Resources.Elapsed).Replace("second", Properties.Resources.Second).Replace("Total", Properties.Resources.Total);
            }
            else if (message.Contains("Program end"))
            {
                return message.Replace("Program end", Properties.Resources.ProgramEnd);
            }

            // Lines with none of the markers pass through unchanged.
            return message;
        }
        /// <summary>
        /// 获取进度值
        /// </summary>
        /// <param name="message">烧录器输出的完整信息</param>
        /// <returns>进度值</returns>
        public static double getProgressNum(string message)
        {
            if (message.Contains("Flash:"))
            {
                // Keeps the text between the last "Flash:" and the first "]". For example,
                // "[Flash:42.5]" yields "42.5".
                message = message.Substring(message.LastIndexOf("Flash:") + "Flash:".Length, message.IndexOf("]") - message.LastIndexOf("Flash:") - "Flash:".Length);
                return Convert.ToDouble(message);
            }
            else
            {
                // Lines without the marker report zero progress.
                return 0;
            }
        }
        /// <summary>
        /// 获取烧录器elapsed
        /// </summary>
        /// <param name="message">烧录器输出的完整信息</param>
        /// <returns>烧录器elapsed输出信息</returns>
        public static string GetFlashTime(string message)
        {
            if (message.Contains("Flash elapsed"))
            {
                return message.Replace("Flash elapsed",Properties.Resources.Elapsed).Replace("second",Properties.Resources.Second).Replace("Total", Properties.Resources.Total);
            }
            else
            {
                // An empty string tells the caller the line carries no timing.
                return "";
            }
        }
    }
}

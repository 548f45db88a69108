/*
 * A serializable set of string properties for one server time in several formats. Nothing here
 * converts or fills them, so each one holds only what a caller assigns.
 */
using System;

namespace Garravik.Framework
{
    /// <summary>
    /// 业务服务器时间的各种格式
    /// </summary>
    [Serializable]
    public class APDateTime
    {
        public string DateYmd { get; set; }
        public string DateYM { get; set; }
        public string Year { get; set; }
        public string Month { get; set; }
        public string Day { get; set; }
        public string TimeHms { get; set; }
        public string TimeHM { get; set; }
        public string Week { get; set; }
    }
}

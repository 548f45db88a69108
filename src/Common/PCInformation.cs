/*
 * Serializable public fields for a user's identity plus the same machine facts that
 * LocalPCInformation exposes. Nothing here fills or checks them.
 */
using System;

namespace Common
{
    /// <summary>
    /// 客户端计算机信息,创建数据库代理类时传给服务器
    /// </summary>
    [Serializable]
    public class PCInformation
    {
        public string OrgID;
        public int UserID;
        public string UserNo;
        public string UserName;
        public string CpuID;
        public string MacAddress;
        public string DiskID;
        public string IpAddress;
        public string LoginUserName;
        public string ComputerName;
        public string SystemType;
        public string TotalPhysicalMemory;
    }
}

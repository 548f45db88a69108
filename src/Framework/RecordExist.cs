/*
 * A plain pair of an existence flag and a message string.
 */
namespace Garravik.Framework
{
    /// <summary>
    /// 记录是否存在的检查结果
    /// </summary>
    public class RecordExist
    {
        public bool IsRecordExist { get; set; }
        public string MsgString { get; set; }
    }
}

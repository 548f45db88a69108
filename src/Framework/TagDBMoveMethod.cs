namespace Garravik.Framework
{
    /// <summary>
    /// 记录移动与数据交换方式
    /// </summary>
    public enum TagDBMoveMethod
    {
        /// <summary>第一区块/第一笔</summary>
        First,
        /// <summary>按键值向前一区块/前一笔</summary>
        Prev,
        /// <summary>按键值向后一区块/后一笔</summary>
        Next,
        /// <summary>最后区块/最后一笔</summary>
        Last,
        /// <summary>服务器已保存,资料回写到程序</summary>
        Server2App,
        /// <summary>当前资料已保存并刷新</summary>
        CurrentSaveAndReFresh
    }
}

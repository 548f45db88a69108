namespace Garravik.Framework
{
    /// <summary>
    /// ExchTable 的处理状态
    /// </summary>
    public enum TagEditMode
    {
        /// <summary>浏览(Pack 读入的资料)</summary>
        Browser,
        /// <summary>新增(PreInsert)</summary>
        Insert,
        /// <summary>修改(PreUpdate)</summary>
        Edit
    }
}

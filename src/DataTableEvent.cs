/*
 * Declares delegate types for table errors, schema loads, row packing, row checks and row
 * deletions, together with argument classes for the check and delete events. Both argument classes
 * start with VailDataOK set to true, so a handler only has to set it to false to mark the row or
 * the deletion as invalid. The check arguments also carry the row, its edit mode and an optional
 * message, and any of these can be changed by a handler.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using DbCommon;
using Garravik.Framework;

namespace ApServerProvider
{
    [Serializable]
    public delegate void TableBaseErrorEventHander(Exception e, string msg);

    [Serializable]
    public delegate void TableSchemaEventHander(object sender, ExchTable dt);

    [Serializable]
    public delegate void TableRowPackEventHander(object sender, DataRow dr);

    #region define event method for advance
    /// <summary>
    /// Row检查事件代理
    /// </summary>
    [Serializable]
    public delegate void TableRowCheckEventHander(object sender, TableRowCheckEventArgs e);

    /// <summary>
    /// Row检查事件参数
    /// </summary>
    public class TableRowCheckEventArgs : EventArgs
    {
        bool _vailDataOK;
        DataRow _dr;
        TagEditMode _editMode;
        /// <summary>
        /// 建立Row类型的表内记录数据检查事件参数对象
        /// </summary>
        /// <param name="dr">DataRow数据记录对象</param>
        /// <param name="editMode">EditMode处理状态(Cancel,Edit,Browser,New)</param>
        public TableRowCheckEventArgs(DataRow dr, TagEditMode editMode)
        {
            // Starts as valid; a check handler changes it to false to reject the row.
            this._vailDataOK = true;
            this._dr = dr;
            this._editMode = editMode;
        }

        /// <summary>
        /// 取得或设置数据检查是否合法数据库记录
        /// </summary>
        public bool VailDataOK
        {
            get { return _vailDataOK; }
            set { _vailDataOK = value; }
        }
        /// <summary>
        /// 取得或设置处理状态
        /// </summary>
        public TagEditMode EditMode
        {
            get { return _editMode; }
            set { _editMode = value; }
        }
        /// <summary>
        /// 取得或设置数据记录对象
        /// </summary>
        public DataRow DataRow
        {
            get { return _dr; }
            set { _dr = value; }
        }
        /// <summary>
        /// Stays null until a handler writes an explanation, e.g. why VailDataOK was set to false.
        /// </summary>
        string _msg = null;
        /// <summary>
        /// 表内记录数据检查事件中输入的信息
        /// </summary>
        public string Msg
        {
            get { return _msg; }
            set { _msg = value; }
        }
    }

    /// <summary>
    /// Row删除事件代理
    /// </summary>
    [Serializable]
    public delegate void TableRowDeleteEventHander(object sender, TableRowDeleteEventArgs e);

    /// <summary>
    /// Row删除事件参数
    /// </summary>
    public class TableRowDeleteEventArgs : EventArgs
    {
        bool _vailDataOK;
        string _guid;
        /// <summary>
        /// 建立Row类型的表内记录删除事件参数对象
        /// </summary>
        /// <param name="guid">guid编号</param>
        public TableRowDeleteEventArgs(string guid)
        {
            // Starts as valid; the guid names the record about to be deleted, and a handler can
            // replace it through DeleteGuid.
            this._vailDataOK = true;
            this._guid = guid;
        }

        /// <summary>
        /// 取得或设置数据检查是否合法数据库记录
        /// </summary>
        public bool VailDataOK
        {
            get { return _vailDataOK; }
            set { _vailDataOK = value; }
        }

        /// <summary>
        /// 取得或设置删除记录的guid主关健字
        /// </summary>
        public string DeleteGuid
        {
            get { return _guid; }
            set { _guid = value; }
        }
    }
    #endregion
}

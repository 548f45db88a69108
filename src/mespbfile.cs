/*
 * Table object for mespbfile, keyed by code_no, code_key and file_name; ClientLib uses it to save
 * and delete attachment records. Its FilesDataGet builds the same query as ClientLib.FilesDataGet
 * and loads through ClientLib with this object's TableName and TableKeys.
 */
using System.Xml.Serialization;
using DbCommon;
using Garravik.Framework;

namespace ApServerProvider
{
    ///<summary>
    ///档案附件档 mespbfile
    ///</summary>
    internal class mespbfile : TableBase
    {
        public mespbfile(RemotingProxy proxy) : base(proxy)
        {
            TableName = "mespbfile";
            TableKeys = "code_no,code_key,file_name";
        }

        private static string Literal(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 取得MesPbFile的ExTable对象  MesPbFile功能 OpFileRec
        /// </summary>
        public ExchTable FilesDataGet(string CodeNo, string CodeKey)
        {
            string sqlString =
            " select * from mespbfile " +
            " where code_no='" + Literal(CodeNo) + "'" +
            "   and code_key='" + Literal(CodeKey) + "'";
            return ClientLib.ExecuteExchTable(TableName, TableKeys, sqlString);
        }
    }
}

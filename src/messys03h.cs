/*
 * Table object binding messys03h to key prog_no, obj_ty, obj_bo with TableHKey prog_no;
 * ClientLib.SaveSYS03H saves through it.
 */
using System.Xml.Serialization;
using Garravik.Framework;

namespace ApServerProvider
{
    ///<summary>
    ///MesSys表单布局描述档 messys03h
    ///</summary>
    internal class messys03h : TableBase
	{
        public messys03h(RemotingProxy proxy) : base(proxy)
        {
            TableName = "messys03h";
            TableKeys = "prog_no,obj_ty,obj_bo";
            TableHKey = "prog_no";
        }
	}
}

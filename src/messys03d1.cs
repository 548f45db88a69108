/*
 * Table object binding messys03d1 to its four-column key with TableHKey prog_no;
 * ClientLib.SaveSYS03D1 saves through it.
 */
using System.Xml.Serialization;
using Garravik.Framework;

namespace ApServerProvider
{
	///<summary>
	///MesSys元件描述档MesSys03d1
	///</summary>
	internal class messys03d1 : TableBase
	{
        public messys03d1(RemotingProxy proxy) : base(proxy)
        {
            TableName = "messys03d1";
            TableKeys = "prog_no,form_no,obj_no,col_index";
            TableHKey = "prog_no";
        }
    }
}

/*
 * Builds a RemotingProxy from the ApHost app setting, sets its user, organisation and language,
 * and assigns it to ClientLib.ApProxy before any ClientLib call is made. It then saves two layout
 * rows for form frmOrder and prints the rows FormControlsGet returns for that form. It inserts
 * COMPANY through the proxy only when PBValueOne returns an empty string, prints two parameters
 * read in one call, prints the server time, and disposes the proxy last.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using ApServerProvider;
using Garravik.Framework;

namespace Example
{
    /// <summary>
    /// 范例: 保存表单布局再读回,读系统参数与服务器时间
    /// </summary>
    public class Program
    {
        public static void Main()
        {
            RemotingProxy proxy = new RemotingProxy(ConfigurationManager.AppSettings["ApHost"], RemotingProxy.DatabaseTypes.MSSql);
            proxy.UserNo = "ADMIN";
            proxy.OrgID = "ORG1";
            proxy.Language = "EN";
            ClientLib.ApProxy = proxy;

            // Columns added by name alone are string columns, so every value here is stored as
            // text, tabindex included.
            DataTable layout = new DataTable("messys03h");
            foreach (string column in new[] { "guid", "prog_no", "form_no", "obj_no", "obj_ty", "gb", "en", "tabindex" })
            {
                layout.Columns.Add(column);
            }
            layout.Rows.Add("7d0f3c8e-0000-4000-8000-000000000001", "EXAMPLE", "frmOrder", "txtOrderNo", "TextBox", "订单号", "Order No", "1");
            layout.Rows.Add("7d0f3c8e-0000-4000-8000-000000000002", "EXAMPLE", "frmOrder", "btnSave", "Button", "保存", "Save", "2");
            ClientLib.SaveSYS03H(layout);
            foreach (DataRow row in ClientLib.FormControlsGet("EXAMPLE", "frmOrder").Rows)
            {
                Console.WriteLine("layout: " + row["obj_no"] + " " + row["obj_ty"] + " caption=" + row["caption"]);
            }

            if (ClientLib.PBValueOne("COMPANY") == "")
            {
                Hashtable values = new Hashtable();
                values["pb_no"] = "COMPANY";
                values["pb_value"] = "Example Co.";
                proxy.Insert("messys10h", values);
            }
            string[] parameters = ClientLib.PBValueList("COMPANY,MISSING");
            Console.WriteLine("parameters: COMPANY=" + parameters[0] + " MISSING=" + parameters[1]);

            APDateTime time = ClientLib.GetAPTime();
            Console.WriteLine("server time: " + time.DateYmd + " " + time.TimeHms + " " + time.Week);
            proxy.Dispose();
        }
    }
}

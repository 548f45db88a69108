// Stand-in for the application server: publishes one IFactory at tcp://BindTo:Port/ApFactory.
using System;
using System.Collections;
using System.Configuration;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using IRemoteObject;

namespace ApServer
{
    /// <summary>
    /// 应用服务器替身的启动程序
    /// </summary>
    public class Program
    {
        public static void Main()
        {
            Hashtable props = new Hashtable();
            props["name"] = "ApServer";
            props["port"] = ConfigurationManager.AppSettings["Port"];
            props["bindTo"] = ConfigurationManager.AppSettings["BindTo"];
            BinaryServerFormatterSinkProvider serverSink = new BinaryServerFormatterSinkProvider();
            serverSink.TypeFilterLevel = TypeFilterLevel.Full;
            serverSink.Next = new ErrorSink();
            ChannelServices.RegisterChannel(new TcpChannel(props, new BinaryClientFormatterSinkProvider(), serverSink), false);
            string connection = ConfigurationManager.ConnectionStrings["ApServer"].ConnectionString;
            RemotingServices.Marshal(new ApFactory(connection), "ApFactory", typeof(IFactory));
            Console.WriteLine("ApServer listening on tcp://" + props["bindTo"] + ":" + props["port"] + "/ApFactory");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

// Stand-in's server channel sink: hands MariaDB's errors back as DataException, a type the client has.
using System.Collections;
using System.Data;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using MySqlConnector;

namespace ApServer
{
    /// <summary>
    /// 错误转换: MariaDB 的错误以 DataException 带原讯息传回客户端
    /// </summary>
    public class ErrorSink : IServerChannelSinkProvider, IServerChannelSink
    {
        public IServerChannelSinkProvider Next { get; set; }

        public IServerChannelSink NextChannelSink { get; private set; }

        public IDictionary Properties
        {
            get { return null; }
        }

        public void GetChannelData(IChannelDataStore channelData)
        {
        }

        public IServerChannelSink CreateSink(IChannelReceiver channel)
        {
            NextChannelSink = Next.CreateSink(channel);
            return this;
        }

        public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders,
            Stream requestStream, out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            ServerProcessing processing = NextChannelSink.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream,
                out responseMsg, out responseHeaders, out responseStream);
            IMethodReturnMessage ret = responseMsg as IMethodReturnMessage;
            if (ret != null && ret.Exception is MySqlException)
            {
                responseMsg = new ReturnMessage(new DataException(ret.Exception.Message), (IMethodCallMessage)requestMsg);
            }
            return processing;
        }

        public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, Stream stream)
        {
        }

        public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers)
        {
            return null;
        }
    }
}

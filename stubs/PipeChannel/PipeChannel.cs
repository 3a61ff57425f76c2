// Stand-in for the named-pipe remoting channel sample (Microsoft.Samples.Runtime.Remoting.Channels.Pipe):
// a TCP channel bound to 127.0.0.1 that reports an unreachable server as PipeIOException.
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;

namespace Microsoft.Samples.Runtime.Remoting.Channels.Pipe
{
    [Serializable]
    public class PipeIOException : IOException
    {
        public PipeIOException(string message, Exception inner) : base(message, inner) { }
        protected PipeIOException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Client and server channel on 127.0.0.1; port 0 listens on a free port (for callbacks).
    /// </summary>
    public class PipeChannel : IChannelSender, IChannelReceiver
    {
        private TcpChannel mChannel;

        public PipeChannel(int port)
        {
            IDictionary props = new Hashtable();
            props["name"] = string.Empty;
            props["port"] = port;
            props["bindTo"] = "127.0.0.1";
            props["machineName"] = "127.0.0.1";
            BinaryServerFormatterSinkProvider server = new BinaryServerFormatterSinkProvider();
            server.TypeFilterLevel = TypeFilterLevel.Full;
            mChannel = new TcpChannel(props, new BinaryClientFormatterSinkProvider(), server);
        }

        public string ChannelName { get { return mChannel.ChannelName; } }
        public int ChannelPriority { get { return mChannel.ChannelPriority; } }
        public object ChannelData { get { return mChannel.ChannelData; } }

        public string Parse(string url, out string objectURI)
        {
            return mChannel.Parse(url, out objectURI);
        }

        public IMessageSink CreateMessageSink(string url, object remoteChannelData, out string objectURI)
        {
            IMessageSink next = mChannel.CreateMessageSink(url, remoteChannelData, out objectURI);
            return next == null ? null : new PipeErrorSink(next);
        }

        public string[] GetUrlsForUri(string objectURI) { return mChannel.GetUrlsForUri(objectURI); }
        public void StartListening(object data) { mChannel.StartListening(data); }
        public void StopListening(object data) { mChannel.StopListening(data); }

        /// <summary>Turns a connection failure into the pipe channel's PipeIOException.</summary>
        private class PipeErrorSink : IMessageSink
        {
            private IMessageSink mNext;

            public PipeErrorSink(IMessageSink next) { mNext = next; }

            public IMessageSink NextSink { get { return mNext; } }

            public IMessage SyncProcessMessage(IMessage msg)
            {
                IMessage ret;
                try
                {
                    ret = mNext.SyncProcessMessage(msg);
                }
                catch (Exception e)
                {
                    ret = new ReturnMessage(e, (IMethodCallMessage)msg);
                }
                IMethodReturnMessage mr = ret as IMethodReturnMessage;
                for (Exception e = mr == null ? null : mr.Exception; e != null; e = e.InnerException)
                {
                    // .NET reports a SocketException; Mono's TCP transport a RemotingException
                    if (e is SocketException || (e.TargetSite != null && e.TargetSite.DeclaringType.Namespace == typeof(TcpChannel).Namespace))
                    {
                        return new ReturnMessage(new PipeIOException("Cannot reach the server: " + e.Message, mr.Exception), (IMethodCallMessage)msg);
                    }
                }
                return ret;
            }

            public IMessageCtrl AsyncProcessMessage(IMessage msg, IMessageSink replySink)
            {
                return mNext.AsyncProcessMessage(msg, replySink);
            }
        }
    }
}

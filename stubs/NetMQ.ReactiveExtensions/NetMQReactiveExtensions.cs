// Stand-in for the NetMQ.ReactiveExtensions package, which no registry here serves.
// Only the members that LocalMachineProvider calls; the work is done by NetMQ and protobuf-net.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Subjects;
using System.Threading;
using NetMQ;
using NetMQ.Sockets;
using ProtoBuf;

namespace NetMQ.ReactiveExtensions
{
    public class PublisherNetMq<T>
    {
        private readonly PublisherSocket _socket;
        private readonly object _syncRoot = new object();

        public PublisherNetMq(string address)
        {
            // Mono shares ports between its sockets, so a second bind would not fail: try the port first.
            var uri = new Uri(address);
            var probe = new TcpListener(IPAddress.Parse(uri.Host), uri.Port);
            probe.Start();
            probe.Stop();
            _socket = new PublisherSocket();
            _socket.Bind(address);
        }

        public void OnNext(T value)
        {
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, value);
                lock (_syncRoot)
                {
                    _socket.SendFrame(stream.ToArray());
                }
            }
        }
    }

    public class SubscriberNetMq<T> : IObservable<T>
    {
        private readonly Subject<T> _received = new Subject<T>();

        public SubscriberNetMq(string address)
        {
            var socket = new SubscriberSocket();
            socket.Connect(address);
            socket.SubscribeToAnyTopic();
            new Thread(() =>
            {
                while (true)
                {
                    _received.OnNext(Serializer.Deserialize<T>(new MemoryStream(socket.ReceiveFrameBytes())));
                }
            }) { IsBackground = true }.Start();
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return _received.Subscribe(observer);
        }
    }
}

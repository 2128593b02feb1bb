/*
 * Carries a bus message as a protobuf contract with fixed field numbers 1 to 4. The body is kept
 * as a JSON string, so the wire format does not depend on the body's type.
 */
using System;
using NetMQ;
using BraleDor.UnifiedMessageBus.Models;
using ProtoBuf;
using ProtoBuf.Meta;
using Newtonsoft.Json;

namespace BraleDor.UnifiedMessageBus.ZeroMQProvider
{
    [ProtoContract]
    public class ZeroMQWrapper
    {
        /// <summary>
        /// protobuf-net uses this constructor to create instances when deserializing.
        /// </summary>
        public ZeroMQWrapper()
        {
            
        }

        public ZeroMQWrapper(MessageWrapper message)
        {
            Id = message.Id;
            SenderId = message.SenderId;
            TypeFullName = message.TypeFullName;
            Body = JsonConvert.SerializeObject(message.Body);
        }

        [ProtoMember(1)]
        public Guid Id { get; set; }

        [ProtoMember(2)]
        public Guid SenderId { get; set; }

        [ProtoMember(3)]
        public string TypeFullName { get; set; }

        [ProtoMember(4)]
        public string Body { get; set; }
    }
}

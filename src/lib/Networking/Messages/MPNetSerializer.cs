/*
 * Frames a message as a type code followed by its body, written into one reused NetDataWriter.
 * Each Serialize or SerializeType call resets that writer and returns it, so its contents must be
 * sent or copied before the next call. Reading takes two steps on the same reader:
 * DeserializeType, then DeserializeBody for the matching type. Failures are wrapped in
 * MPNetSerializerException with the message type or body type named.
 */
using System;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public class MPNetSerializer
    {
        public MessageObjectPool MessagePool { get; } = new MessageObjectPool();

        /// <summary>
        /// The single buffer shared by every serialize call on this instance.
        /// </summary>
        private NetDataWriter Writer { get; } = new NetDataWriter();

        public uint ProtocolVersion { get; set; }

        /// <summary>
        /// Version 3 is the version at which RiderInfo starts writing Weight, JerseyId and
        /// ColorSkin. Bodies are written and read using the version set here.
        /// </summary>
        public MPNetSerializer(uint protocolVersion = 3)
        {
            this.ProtocolVersion = protocolVersion;
        }

        public NetDataWriter Serialize(MessageType msgType, IMPNetSerializable body)
        {
            // Checked up front so a null body gets its own message instead of a wrapped
            // NullReferenceException.
            if (body == null) throw new MPNetSerializerException("Cannot serialize null body.");

            // Writes the type code first. The body is then appended to the same writer.
            var writer = this.SerializeType(msgType);
            try
            {
                body.Serialize(writer, this.ProtocolVersion);
            }
            catch (Exception ex)
            {
                throw new MPNetSerializerException($"Error during serializing message body: {body.GetType()}", ex);
            }
            return writer;
        }

        public NetDataWriter SerializeType(MessageType msgType)
        {
            var writer = this.Writer;
            // Reset drops the previous message, so an earlier returned writer now holds only the
            // new data.
            writer.Reset();
            try
            {
                MessageTypeSerializer.Put(writer, msgType);
            }
            catch (Exception ex)
            {
                throw new MPNetSerializerException($"Error during serializing message type: {msgType}", ex);
            }
            return writer;
        }

        public MessageType DeserializeType(NetDataReader reader)
        {
            try
            {
                return MessageTypeSerializer.Get(reader);
            }
            catch (Exception ex)
            {
                throw new MPNetSerializerException("Error during reading message type.", ex);
            }
        }

        public T DeserializeBody<T>(NetDataReader reader, T body)
            where T : IMPNetSerializable
        {
            try
            {
                body.Deserialize(reader, this.ProtocolVersion);
                return body;
            }
            catch (Exception ex)
            {
                throw new MPNetSerializerException($"Error during deserializing message type: {typeof(T)}", ex);
            }
        }

        public T DeserializeBody<T>(NetDataReader reader, bool usePool = false)
            where T : IMPNetSerializable, new()
        {
            // Creates a new body on every call, then fills it through the overload above.
            var body = new T();
            this.DeserializeBody(reader, body);
            return body;
        }
    }
}

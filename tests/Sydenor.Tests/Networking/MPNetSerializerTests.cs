/*
 * Checks MPNetSerializer, the multiplayer wire format. Each test writes a message with its type
 * and reads the bytes back with a new serializer of the same protocol version. RoundTrip also
 * demands that the reader is fully consumed, so a field written but not read, or read twice, fails
 * the test. Version 2 shows which fields older protocols leave out. Malformed input and a null
 * body must raise MPNetSerializerException.
 */
using System.Collections.Generic;
using LiteNetLib.Utils;
using MPCommon;
using MPCommon.Messages;
using MPCommon.Messages.Admin;
using Xunit;

namespace Sydenor.Tests.Networking
{
    public class MPNetSerializerTests
    {
        // writes the message as the client sends it, then reads it back from the bytes
        private static T RoundTrip<T>(MessageType type, T body, uint version = 3)
            where T : IMPNetSerializable, new()
        {
            // CopyData takes the written bytes out of the writer. A separate serializer instance
            // reads them, as the receiving side would.
            var bytes = new MPNetSerializer(version).Serialize(type, body).CopyData();
            var serializer = new MPNetSerializer(version);
            var reader = new NetDataReader(bytes);
            // The type is read from the stream before the body.
            Assert.Equal(type, serializer.DeserializeType(reader));
            var read = serializer.DeserializeBody<T>(reader);
            // Zero bytes left shows the body reader consumed exactly what the writer produced.
            Assert.Equal(0, reader.AvailableBytes);
            return read;
        }

        /// <summary>
        /// Every field gets a value other than its default, so a field dropped by either side shows
        /// up as a mismatch. The color channels differ from one another, so swapped channels are
        /// caught as well.
        /// </summary>
        private static RiderInfo Rider(int id) => new RiderInfo
        {
            Id = id,
            Username = "rider" + id,
            AvatarUrl = $"https://cdn.ridehub.example/useravatar/{id}/avatar_mobile.jpg",
            Ftp = 250.5f,
            Weight = 71.5f,
            IsRace = true,
            Gender = RiderGender.Female,
            Color = new MPColor(10, 20, 30),
            ColorSkin = new MPColor(200, 150, 100),
            JerseyId = 7,
        };

        [Fact]
        public void RiderMessagesRoundTrip()
        {
            var info = new RidersInfoMessage();
            info.Riders.Add(Rider(42));
            // The second rider has an empty username and leaves the other fields unset.
            info.Riders.Add(new RiderInfo { Id = 43, Username = "", AvatarUrl = "https://other.example/a.png" });
            var infoRead = RoundTrip(MessageType.RidersInfo, info).Riders;
            Assert.Equal(2, infoRead.Count);
            var rider = infoRead[0];
            Assert.Equal((42, "rider42", "https://cdn.ridehub.example/useravatar/42/avatar_mobile.jpg", 250.5f, 71.5f, true),
                (rider.Id, rider.Username, rider.AvatarUrl, rider.Ftp, rider.Weight, rider.IsRace));
            Assert.Equal((RiderGender.Female, (byte) 10, (byte) 30, (byte) 200, (byte) 100, (ushort) 7),
                (rider.Gender, rider.Color.R, rider.Color.B, rider.ColorSkin.R, rider.ColorSkin.B, rider.JerseyId));
            Assert.Equal("https://other.example/a.png", infoRead[1].AvatarUrl);

            var request = new RidersInfoRequestMessage();
            request.AddRiderId(5);
            request.AddRiderId(9);
            Assert.Equal(new List<int> { 5, 9 }, RoundTrip(MessageType.RidersInfoRequest, request).RiderIds);

            var runtime = new RidersRuntimeDataMessage();
            // Cadence is NaN to check that a NaN float passes through unchanged; it is checked
            // with IsNaN, apart from the tuple.
            runtime.RidersData.Add(new RiderRuntimeData
            {
                Id = 42, Time = 123456, Status = RiderStatus.Paused, Distance = 1234.5f, Speed = 8.5f, Power = 310f, Cadence = float.NaN,
            });
            var data = Assert.Single(RoundTrip(MessageType.RidersRuntimeData, runtime).RidersData);
            Assert.Equal((42, 123456u, RiderStatus.Paused, 1234.5f, 8.5f, 310f),
                (data.Id, data.Time, data.Status, data.Distance, data.Speed, data.Power));
            Assert.True(float.IsNaN(data.Cadence));

            var splits = new SplitResultsMessage { Index = 2 };
            splits.AddResult(new SplitResult { RiderId = 42, Time = 65000 });
            var splitsRead = RoundTrip(MessageType.SplitResults, splits);
            Assert.Equal(2, splitsRead.Index);
            Assert.Equal((42, 65000u), (splitsRead.Results[0].RiderId, splitsRead.Results[0].Time));

            Assert.Equal(3, RoundTrip(MessageType.SplitResultsRequest, new SplitResultsRequestMesage { Index = 3 }).Index);
        }

        [Fact]
        public void ConnectionAndAdminMessagesRoundTrip()
        {
            var connect = RoundTrip(MessageType.ConnectRequest, new ConnectRequestMessage
            {
                ProtocolVersion = 3, AppId = "Desktop//1.0", RoomId = new RoomId(RideKind.OnlineRace, 77),
            });
            Assert.Equal((3u, "Desktop//1.0", RideKind.OnlineRace, 77), (connect.ProtocolVersion, connect.AppId, connect.RoomId.Kind, connect.RoomId.Id));

            // A Redirect refusal carries its endpoint in Data, read back through
            // GetRedirectEndPoint.
            var redirect = RoundTrip(MessageType.ConnectRefused,
                new ConnectRefusedMessage { Reason = ConnectRefusedReason.Redirect, Data = "10.0.0.2:9050" });
            Assert.Equal((ConnectRefusedReason.Redirect, "10.0.0.2:9050"), (redirect.Reason, redirect.GetRedirectEndPoint()));
            // For OldClient, Data is set but expected back as null, so Data is not carried for
            // this reason.
            var refused = RoundTrip(MessageType.ConnectRefused,
                new ConnectRefusedMessage { Reason = ConnectRefusedReason.OldClient, Data = "not sent" });
            Assert.Equal((ConnectRefusedReason.OldClient, null), (refused.Reason, refused.Data));

            Assert.Equal("stats", RoundTrip(MessageType.AdminRequest, new AdminMessageRequest { Cmd = "stats" }).Cmd);
            Assert.Equal(new[] { "rooms: 1", "riders: 2" },
                RoundTrip(MessageType.AdminResponse, new AdminMessageResponse { Response = new[] { "rooms: 1", "riders: 2" } }).Response);
        }

        [Fact]
        public void OlderProtocolLeavesOutWeightJerseyAndSkin()
        {
            var info = new RidersInfoMessage();
            info.Riders.Add(Rider(42));
            // At version 2, Weight, JerseyId and the skin color come back at their defaults while
            // Ftp still arrives; the default version 3 carries them.
            var rider = RoundTrip(MessageType.RidersInfo, info, version: 2).Riders[0];
            Assert.Equal((250.5f, 0f, (ushort) 0, (byte) 0), (rider.Ftp, rider.Weight, rider.JerseyId, rider.ColorSkin.R));
        }

        [Fact]
        public void ShortOrBadDataThrowsSerializerException()
        {
            var serializer = new MPNetSerializer();
            // A one-byte buffer must be rejected when read as a message type.
            Assert.Throws<MPNetSerializerException>(() => serializer.DeserializeType(new NetDataReader(new byte[] { 5 })));

            var bytes = serializer.Serialize(MessageType.SplitResults, new SplitResultsMessage { Index = 1 }).CopyData();
            // The reader's window ends one byte short, so the type still reads but the body runs
            // out of data.
            var truncated = new NetDataReader(bytes, 0, bytes.Length - 1);
            serializer.DeserializeType(truncated);
            Assert.Throws<MPNetSerializerException>(() => serializer.DeserializeBody<SplitResultsMessage>(truncated));

            // a count larger than the data left
            var w = new NetDataWriter();
            // Put(int) writes four bytes. Read as a rider count of 1000 with no riders behind it,
            // this must throw rather than read past the data.
            w.Put(1000);
            Assert.Throws<MPNetSerializerException>(() => serializer.DeserializeBody<RidersInfoMessage>(new NetDataReader(w.CopyData())));

            // A null body is rejected at write time with the same exception type.
            Assert.Throws<MPNetSerializerException>(() => serializer.Serialize(MessageType.RidersInfo, null));
        }
    }
}

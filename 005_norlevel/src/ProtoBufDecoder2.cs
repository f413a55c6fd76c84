/*
 * Turns one binary log message into a lazy sequence of stream samples. The message must begin with
 * the ASCII bytes "protobuf", then four skipped bytes, then records. Each record is a one-byte
 * type, a two-byte length and a payload. Each payload is parsed as a float, int or string log
 * message, and its values are paired with their sample times as RobInfoStreamData2 items.
 * GetBinaryUnpacker hands out ParseMessage as a delegate; since ParseMessage is an iterator,
 * nothing is decoded until a caller enumerates it.
 */
using Google.Protobuf;
using RobotStudio.Services.RobApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;


namespace DRAVEVIO.Robotics.RobotStudioArc.Online
{
    internal class ProtoBufDecoder2
    {

        /// <summary>
        /// Prefix that every accepted message starts with, compared byte by byte before any record
        /// is read.
        /// </summary>
        private static readonly byte[] _pb_value = Encoding.ASCII.GetBytes("protobuf");

        enum MessageType
        {
            pbFloat = 0x01,
            pbInt = 0x02,
            pbString = 0x03,
            pbEnd = 0x64

        };

        private ProtoBufDecoder2()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Func<byte[], IEnumerable<IRobInfoStreamData>> GetBinaryUnpacker()
        {
            return
                new ProtoBufDecoder2().ParseMessage;
        }
        public IEnumerable<IRobInfoStreamData> ParseMessage(byte[] message)
        {
            // An empty message, a short one, or one whose prefix differs ends the sequence with no
            // items and no error.
            if (message.Length == 0)
                yield break;

            var offset = 0;

            while (offset < _pb_value.Length)
            {
                if (offset >= message.Length || message[offset] != _pb_value[offset])
                {
                    yield break;
                }
                offset++;
            }
            // The four bytes after the prefix are stepped over without being read.
            offset += 4;
            MessageType msgtype;
            // Reading stops at the end marker or at the end of the buffer, so a message without
            // the marker still yields all complete records.
            while (offset < message.Length && (msgtype = (MessageType)message[offset]) != MessageType.pbEnd)
            {
                offset++;
                if (message.Length - offset < 2)
                    yield break;
                // The length is big-endian: bytes 0x01, 0x2C give 256 * 1 + 44 = 300 payload
                // bytes.
                var msgsize = (ushort)((256 * message[offset]) + message[offset + 1]);
                offset += 2;
                // A record claiming more bytes than remain ends the sequence quietly, keeping any
                // items already yielded.
                if (msgsize > message.Length - offset)
                    yield break;


                var buffer = new byte[msgsize];
                System.Buffer.BlockCopy(message, offset, buffer, 0, msgsize);
                offset += msgsize;
                switch (msgtype)
                {
                    case MessageType.pbFloat:
                        var logsrvFloatMsg = LogsrvFloatMsg.Parser.ParseFrom(buffer);
                        foreach (var o in CreateInfoStreamData(logsrvFloatMsg))
                            yield return o;
                        break;
                    case MessageType.pbInt:
                        var logsrvIntMsg = LogsrvIntMsg.Parser.ParseFrom(buffer);
                        foreach (var o in CreateInfoStreamData(logsrvIntMsg))
                            yield return o;
                        break;
                    case MessageType.pbString:
                        var logsrvStringMsg = LogsrvStringMsg.Parser.ParseFrom(buffer);
                        foreach (var o in CreateInfoStreamData(logsrvStringMsg))
                            yield return o;
                        break;
                    default:
                        // An unknown type byte throws only when enumeration reaches it, after
                        // earlier records have already been handed to the caller.
                        throw new Exception();
                }

            }


        }


        private IEnumerable<IRobInfoStreamData> CreateInfoStreamData(LogsrvFloatMsg logsrvFloatMsg)
        {
            // Zip pairs values with times by position and stops at the shorter list, so unmatched
            // extra values or times are dropped.
            return logsrvFloatMsg.Samples.Zip(logsrvFloatMsg.SampleTimes,
                    (s, t) => new RobInfoStreamData2<float>
                    {
                        Protocol = RobInfoStreamProtocol.Log,
                        Channel = logsrvFloatMsg.Channel,
                        TimeStamp = t,
                        Value = s
                    });

        }
        private IEnumerable<IRobInfoStreamData> CreateInfoStreamData(LogsrvIntMsg logsrvIntMsg)
        {
            return logsrvIntMsg.Samples.Zip(logsrvIntMsg.SampleTimes,
                    (s, t) => new RobInfoStreamData2<int>
                    {
                        Protocol = RobInfoStreamProtocol.Log,
                        Channel = logsrvIntMsg.Channel,
                        TimeStamp = t,
                        Value = s
                    });

        }
        private IEnumerable<IRobInfoStreamData> CreateInfoStreamData(LogsrvStringMsg logsrvStringMsg)
        {
            return logsrvStringMsg.Strings.Zip(logsrvStringMsg.SampleTimes,
                    (s, t) => new RobInfoStreamData2<string>
                    {
                        Protocol = RobInfoStreamProtocol.Log,
                        Channel = logsrvStringMsg.Channel,
                        TimeStamp = t,
                        Value = s
                    });

        }

    }

    public class RobInfoStreamData2<T> : IRobInfoStreamData
    {
        // Summary:
        //     The messaging protocol used for publishing the stream data.
        public RobInfoStreamProtocol Protocol { get; internal set; }

        // Summary:
        //     The controller time stamp tag in milliseconds.
        public uint TimeStamp { get; internal set; }

        // Summary:
        //     The channel as a numeric value.
        public uint Channel { get; internal set; }

        public T Value { get; internal set; }
        /// <summary>
        /// Boxes the typed value so callers can read it through the interface without knowing T.
        /// </summary>
        public object ObjValue { get { return Value; ; } }

        public override string ToString()
        {
            return string.Format("Time:{0} Stream:{1} Value:{2}", TimeStamp, Channel, Value);
        }
    }

}

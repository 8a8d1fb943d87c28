// Stand-in for Serilog.Sinks.Graylog (the real library is not served here): the WriteTo.Graylog
// call of src/Utils/MyLogger.cs, sending each event as GELF 1.1 JSON over UDP (chunked when it is
// larger than the UDP size limit). The host named by the code is never contacted: events go to the
// host in the environment setting GRAYLOG_HOST (port: GRAYLOG_PORT, else the code's port); when
// GRAYLOG_HOST is unset, events are dropped.
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Debugging;
using Serilog.Events;
using Serilog.Formatting.Display;
using Serilog.Sinks.Graylog.Core.Helpers;
using Serilog.Sinks.Graylog.Core.Transport;

namespace Serilog.Sinks.Graylog.Core.Transport
{
    public enum TransportType
    {
        Udp,
    }
}

namespace Serilog.Sinks.Graylog.Core.Helpers
{
    /// <summary>How the 8-byte id of a chunked UDP message is made.</summary>
    public enum MessageIdGeneratorType
    {
        Timestamp,
        Md5,
    }
}

namespace Serilog.Sinks.Graylog
{
    public static class LoggerConfigurationGraylogExtensions
    {
        /// <summary>Sends events of at least <paramref name="minimumLogEventLevel"/> as GELF over UDP.</summary>
        /// <param name="hostnameOrAddress">The code's Graylog host: replaced by GRAYLOG_HOST, never contacted.</param>
        /// <param name="port">UDP port (GRAYLOG_PORT overrides it).</param>
        /// <param name="transportType">Only Udp.</param>
        /// <param name="minimumLogEventLevel">Events below it are not sent.</param>
        /// <param name="messageIdGeneratorType">Id of chunked messages: from the time, or the MD5 of the payload.</param>
        /// <param name="shortMessageMaxLength">short_message is cut to this many characters.</param>
        /// <param name="stackTraceDepth">At most this many stack trace lines go in _StackTrace.</param>
        /// <param name="facility">Sent as the _facility field.</param>
        /// <param name="maxMessageSizeInUdp">Larger payloads are split into GELF chunks of this size.</param>
        /// <param name="host">The GELF host field; null: this machine's name.</param>
        /// <param name="includeMessageTemplate">Adds the event's message template as _MessageTemplate.</param>
        /// <param name="fullMessageTemplate">Output template of full_message (Serilog output template syntax).</param>
        public static LoggerConfiguration Graylog(this LoggerSinkConfiguration sinkConfiguration,
            string hostnameOrAddress, int port, TransportType transportType, LogEventLevel minimumLogEventLevel,
            MessageIdGeneratorType messageIdGeneratorType, int shortMessageMaxLength, int stackTraceDepth,
            string facility, int maxMessageSizeInUdp, string host, bool includeMessageTemplate,
            string fullMessageTemplate)
        {
            var sink = new GraylogSink(port, messageIdGeneratorType, shortMessageMaxLength, stackTraceDepth,
                facility, maxMessageSizeInUdp, host, includeMessageTemplate, fullMessageTemplate);
            return sinkConfiguration.Sink(sink, minimumLogEventLevel);
        }
    }

    /// <summary>Formats an event as GELF and sends it over UDP to GRAYLOG_HOST.</summary>
    public sealed class GraylogSink : ILogEventSink
    {
        // GELF allows at most 128 chunks of one message; a chunk has a 12-byte header.
        const int MaxChunks = 128;
        const int ChunkHeaderSize = 12;

        static readonly object sendLock = new();
        static UdpClient udp;

        readonly int port;
        readonly MessageIdGeneratorType idType;
        readonly int shortMessageMaxLength;
        readonly int stackTraceDepth;
        readonly string facility;
        readonly int maxMessageSizeInUdp;
        readonly string host;
        readonly bool includeMessageTemplate;
        readonly MessageTemplateTextFormatter fullMessageFormatter;

        public GraylogSink(int port, MessageIdGeneratorType idType, int shortMessageMaxLength, int stackTraceDepth,
            string facility, int maxMessageSizeInUdp, string host, bool includeMessageTemplate, string fullMessageTemplate)
        {
            this.port = port;
            this.idType = idType;
            this.shortMessageMaxLength = shortMessageMaxLength;
            this.stackTraceDepth = stackTraceDepth;
            this.facility = facility;
            this.maxMessageSizeInUdp = Math.Max(maxMessageSizeInUdp, ChunkHeaderSize + 1);
            this.host = string.IsNullOrEmpty(host) ? Environment.MachineName : host;
            this.includeMessageTemplate = includeMessageTemplate;
            if (!string.IsNullOrEmpty(fullMessageTemplate))
                fullMessageFormatter = new MessageTemplateTextFormatter(fullMessageTemplate, System.Globalization.CultureInfo.InvariantCulture);
        }

        public void Emit(LogEvent logEvent)
        {
            var target = Environment.GetEnvironmentVariable("GRAYLOG_HOST");
            if (string.IsNullOrWhiteSpace(target))
                return;
            var targetPort = int.TryParse(Environment.GetEnvironmentVariable("GRAYLOG_PORT"), out var p) ? p : port;
            try
            {
                var payload = ToGelf(logEvent);
                lock (sendLock)
                {
                    udp ??= new UdpClient();
                    foreach (var datagram in Datagrams(payload))
                        udp.Send(datagram, datagram.Length, target.Trim(), targetPort);
                }
            }
            catch (Exception ex)
            {
                SelfLog.WriteLine("Graylog stand-in: failed to send to {0}:{1}: {2}", target, targetPort, ex);
            }
        }

        /// <summary>The GELF 1.1 JSON of the event.</summary>
        public byte[] ToGelf(LogEvent logEvent)
        {
            var message = logEvent.RenderMessage(System.Globalization.CultureInfo.InvariantCulture);
            string fullMessage;
            if (fullMessageFormatter != null)
            {
                using var writer = new StringWriter();
                fullMessageFormatter.Format(logEvent, writer);
                fullMessage = writer.ToString();
            }
            else
                fullMessage = logEvent.Exception == null ? message : message + Environment.NewLine + logEvent.Exception;

            using var stream = new MemoryStream();
            using (var json = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                json.WriteStartObject();
                json.WriteString("version", "1.1");
                json.WriteString("host", host);
                json.WriteString("short_message", shortMessageMaxLength > 0 && message.Length > shortMessageMaxLength
                    ? message.Substring(0, shortMessageMaxLength) : message);
                json.WriteString("full_message", fullMessage);
                json.WriteNumber("timestamp", Math.Round(logEvent.Timestamp.ToUnixTimeMilliseconds() / 1000.0, 3));
                json.WriteNumber("level", SyslogLevel(logEvent.Level));
                if (!string.IsNullOrEmpty(facility))
                    json.WriteString("_facility", facility);
                if (includeMessageTemplate)
                    json.WriteString("_MessageTemplate", logEvent.MessageTemplate.Text);
                if (logEvent.Exception is { } ex)
                {
                    json.WriteString("_ExceptionType", ex.GetType().FullName);
                    json.WriteString("_ExceptionMessage", ex.Message);
                    var lines = (ex.StackTrace ?? string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToList();
                    if (lines.Count > 0)
                        json.WriteString("_StackTrace", string.Join("\n", stackTraceDepth > 0 ? lines.Take(stackTraceDepth) : lines));
                }
                var written = new HashSet<string>();
                foreach (var (name, value) in logEvent.Properties)
                {
                    var field = "_" + FieldName(name);
                    if (field == "_id" || !written.Add(field))
                        continue;
                    WriteValue(json, field, value);
                }
                json.WriteEndObject();
            }
            return stream.ToArray();
        }

        static void WriteValue(Utf8JsonWriter json, string field, LogEventPropertyValue value)
        {
            switch (value)
            {
                case ScalarValue { Value: null }:
                    json.WriteNull(field);
                    break;
                case ScalarValue { Value: bool b }:
                    json.WriteBoolean(field, b);
                    break;
                case ScalarValue { Value: int or long or short or byte or sbyte or ushort or uint or ulong or float or double or decimal } s:
                    json.WriteNumber(field, Convert.ToDecimal(s.Value, System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case ScalarValue s:
                    json.WriteString(field, Convert.ToString(s.Value, System.Globalization.CultureInfo.InvariantCulture));
                    break;
                default:
                    json.WriteString(field, value.ToString());
                    break;
            }
        }

        /// <summary>GELF field names allow letters, digits, '_', '.', '-': anything else becomes '_'.</summary>
        static string FieldName(string name) =>
            new string(name.Select(c => char.IsAsciiLetterOrDigit(c) || c is '_' or '.' or '-' ? c : '_').ToArray());

        static int SyslogLevel(LogEventLevel level) => level switch
        {
            LogEventLevel.Verbose => 7,
            LogEventLevel.Debug => 7,
            LogEventLevel.Information => 6,
            LogEventLevel.Warning => 4,
            LogEventLevel.Error => 3,
            _ => 2,
        };

        /// <summary>The payload as one datagram, or as GELF chunks (0x1e 0x0f, 8-byte id, index,
        /// count, data) when it is larger than maxMessageSizeInUdp. Too large for 128 chunks: dropped.</summary>
        IEnumerable<byte[]> Datagrams(byte[] payload)
        {
            if (payload.Length <= maxMessageSizeInUdp)
                return new[] { payload };
            var chunkData = maxMessageSizeInUdp - ChunkHeaderSize;
            var count = (payload.Length + chunkData - 1) / chunkData;
            if (count > MaxChunks)
            {
                SelfLog.WriteLine("Graylog stand-in: message of {0} bytes needs more than {1} chunks; dropped", payload.Length, MaxChunks);
                return Array.Empty<byte[]>();
            }
            var id = MessageId(payload);
            var chunks = new List<byte[]>(count);
            for (var i = 0; i < count; i++)
            {
                var size = Math.Min(chunkData, payload.Length - i * chunkData);
                var chunk = new byte[ChunkHeaderSize + size];
                chunk[0] = 0x1e;
                chunk[1] = 0x0f;
                id.CopyTo(chunk, 2);
                chunk[10] = (byte)i;
                chunk[11] = (byte)count;
                Buffer.BlockCopy(payload, i * chunkData, chunk, ChunkHeaderSize, size);
                chunks.Add(chunk);
            }
            return chunks;
        }

        byte[] MessageId(byte[] payload)
        {
            if (idType == MessageIdGeneratorType.Md5)
                return MD5.HashData(payload).Take(8).ToArray();
            var id = BitConverter.GetBytes(DateTime.UtcNow.Ticks);
            // Two messages in the same tick still get different ids.
            id[0] ^= (byte)Random.Shared.Next(256);
            id[1] ^= (byte)Random.Shared.Next(256);
            return id;
        }
    }
}

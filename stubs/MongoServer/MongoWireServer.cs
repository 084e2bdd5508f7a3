// Stand-in for a MongoDB server: TCP listener speaking OP_QUERY / OP_MSG, handing each command to MongoCommands.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoServer;

public class MongoWireServer : IDisposable
{
    private readonly MongoCommands _commands = new();
    private TcpListener _listener;
    private int _requestId;

    public int Port { get; private set; }

    public void Start(int port)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _ = Task.Run(AcceptLoop);
    }

    public void Dispose() => _listener?.Stop();

    private async Task AcceptLoop()
    {
        while (true)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(); }
            catch { return; }
            _ = Task.Run(() => Serve(client));
        }
    }

    private async Task Serve(TcpClient client)
    {
        using var _ = client;
        var stream = client.GetStream();
        var header = new byte[16];
        try
        {
            while (true)
            {
                await stream.ReadExactlyAsync(header);
                var length = BinaryPrimitives.ReadInt32LittleEndian(header);
                var requestId = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4));
                var opCode = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(12));
                var body = new byte[length - 16];
                await stream.ReadExactlyAsync(body);
                var reply = opCode switch
                {
                    2013 => HandleMsg(body, requestId),
                    2004 => HandleQuery(body, requestId),
                    _ => null
                };
                if (reply != null) await stream.WriteAsync(reply);
            }
        }
        catch (Exception e) when (e is IOException or EndOfStreamException or ObjectDisposedException or SocketException) { }
    }

    private static BsonDocument ReadDocument(byte[] buffer, ref int offset)
    {
        var size = BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(offset));
        var doc = BsonSerializer.Deserialize<BsonDocument>(buffer.AsSpan(offset, size).ToArray());
        offset += size;
        return doc;
    }

    private static string ReadCString(byte[] buffer, ref int offset)
    {
        var end = Array.IndexOf(buffer, (byte)0, offset);
        var s = System.Text.Encoding.UTF8.GetString(buffer, offset, end - offset);
        offset = end + 1;
        return s;
    }

    private byte[] HandleMsg(byte[] body, int requestId)
    {
        var flags = BinaryPrimitives.ReadUInt32LittleEndian(body);
        // With flag bit 0 set, the trailing CRC-32C checksum is only cut off and never checked,
        // where a MongoDB server verifies it.
        var end = body.Length - ((flags & 1) != 0 ? 4 : 0);
        var offset = 4;
        BsonDocument command = null;
        var sequences = new List<(string, BsonArray)>();
        while (offset < end)
        {
            var kind = body[offset++];
            if (kind == 0) { command = ReadDocument(body, ref offset); continue; }
            var sectionEnd = offset + BinaryPrimitives.ReadInt32LittleEndian(body.AsSpan(offset));
            offset += 4;
            var name = ReadCString(body, ref offset);
            var docs = new BsonArray();
            while (offset < sectionEnd) docs.Add(ReadDocument(body, ref offset));
            sequences.Add((name, docs));
        }
        foreach (var (name, docs) in sequences) command[name] = docs;
        var result = _commands.Run(command["$db"].AsString, command);
        if ((flags & 2) != 0) return null;
        var bytes = result.ToBson();
        var reply = new byte[16 + 4 + 1 + bytes.Length];
        WriteHeader(reply, requestId, 2013);
        reply[20] = 0;
        bytes.CopyTo(reply, 21);
        return reply;
    }

    private byte[] HandleQuery(byte[] body, int requestId)
    {
        var offset = 4;
        var fullName = ReadCString(body, ref offset);
        offset += 8;
        var query = ReadDocument(body, ref offset);
        if (query.TryGetValue("$query", out var inner)) query = inner.AsBsonDocument;
        var result = _commands.Run(fullName.Split('.')[0], query);
        var bytes = result.ToBson();
        var reply = new byte[16 + 20 + bytes.Length];
        WriteHeader(reply, requestId, 1);
        BinaryPrimitives.WriteInt32LittleEndian(reply.AsSpan(32), 1);
        bytes.CopyTo(reply, 36);
        return reply;
    }

    private void WriteHeader(byte[] reply, int responseTo, int opCode)
    {
        BinaryPrimitives.WriteInt32LittleEndian(reply, reply.Length);
        BinaryPrimitives.WriteInt32LittleEndian(reply.AsSpan(4), Interlocked.Increment(ref _requestId));
        BinaryPrimitives.WriteInt32LittleEndian(reply.AsSpan(8), responseTo);
        BinaryPrimitives.WriteInt32LittleEndian(reply.AsSpan(12), opCode);
    }
}

// Stand-in for a MongoDB server: the in-memory databases and the commands the driver sends (handshake, find, insert, update, delete, aggregate, ...).
using MongoDB.Bson;

namespace MongoServer;

public class MongoCommands
{
    private readonly Dictionary<string, Dictionary<string, List<BsonDocument>>> _databases = new();
    private readonly Dictionary<long, (string Ns, Queue<BsonDocument> Docs)> _cursors = new();
    private readonly object _lock = new();
    private long _nextCursorId;
    private int _connectionId;

    public BsonDocument Run(string db, BsonDocument command)
    {
        lock (_lock)
        {
            try
            {
                var result = Execute(db, command.GetElement(0).Name, command);
                result["ok"] = 1.0;
                return result;
            }
            catch (MongoException e)
            {
                return new BsonDocument { { "ok", 0.0 }, { "errmsg", e.Message }, { "code", e.Code } };
            }
            catch (Exception e) when (e is InvalidCastException or KeyNotFoundException or ArgumentException or FormatException)
            {
                return new BsonDocument { { "ok", 0.0 }, { "errmsg", e.Message }, { "code", 2 } };
            }
        }
    }

    private List<BsonDocument> Collection(string db, string name, bool create)
    {
        if (!_databases.TryGetValue(db, out var collections))
        {
            if (!create) return new List<BsonDocument>();
            _databases[db] = collections = new Dictionary<string, List<BsonDocument>>();
        }
        if (!collections.TryGetValue(name, out var docs))
        {
            docs = new List<BsonDocument>();
            if (create) collections[name] = docs;
        }
        return docs;
    }

    private BsonDocument Execute(string db, string name, BsonDocument c)
    {
        var collectionName = c[0].IsString ? c[0].AsString : null;
        switch (name)
        {
            case "hello":
            case "isMaster":
            case "ismaster":
                return new BsonDocument
                {
                    { "helloOk", true }, { "isWritablePrimary", true }, { "ismaster", true },
                    { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "maxMessageSizeBytes", 48000000 }, { "maxWriteBatchSize", 100000 },
                    { "localTime", DateTime.UtcNow }, { "logicalSessionTimeoutMinutes", 30 }, { "connectionId", ++_connectionId },
                    { "minWireVersion", 0 }, { "maxWireVersion", 17 }, { "readOnly", false }
                };
            case "buildInfo":
            case "buildinfo":
                return new BsonDocument { { "version", "6.0.0" }, { "versionArray", new BsonArray { 6, 0, 0, 0 } }, { "maxBsonObjectSize", 16 * 1024 * 1024 } };
            case "ping":
            case "endSessions":
                return new BsonDocument();
            case "killCursors":
                foreach (var id in c["cursors"].AsBsonArray) _cursors.Remove(id.ToInt64());
                return new BsonDocument("cursorsKilled", c["cursors"]);
            case "find":
                {
                    var docs = Collection(db, collectionName, false).Where(d => Query.Matches(d, c.GetValue("filter", new BsonDocument()).AsBsonDocument));
                    docs = Pipeline.Sort(docs, c.GetValue("sort", null)?.AsBsonDocument);
                    if (c.Contains("skip")) docs = docs.Skip(c["skip"].ToInt32());
                    var limit = Math.Abs(c.GetValue("limit", 0).ToInt32());
                    if (limit > 0) docs = docs.Take(limit);
                    var projection = c.GetValue("projection", null)?.AsBsonDocument;
                    var batch = c.GetValue("batchSize", c.GetValue("singleBatch", false).ToBoolean() ? int.MaxValue : 101).ToInt32();
                    return CursorReply(db + "." + collectionName, docs.Select(d => Pipeline.Project(d, projection).DeepClone().AsBsonDocument), batch, "firstBatch");
                }
            case "getMore":
                {
                    var id = c[0].ToInt64();
                    if (!_cursors.TryGetValue(id, out var cursor)) throw new MongoException(43, $"cursor id {id} not found");
                    var size = c.GetValue("batchSize", int.MaxValue).ToInt32();
                    var batch = new BsonArray();
                    while (batch.Count < size && cursor.Docs.Count > 0) batch.Add(cursor.Docs.Dequeue());
                    if (cursor.Docs.Count == 0) { _cursors.Remove(id); id = 0; }
                    return new BsonDocument("cursor", new BsonDocument { { "nextBatch", batch }, { "id", id }, { "ns", cursor.Ns } });
                }
            case "aggregate":
                {
                    var source = collectionName == null ? new List<BsonDocument>() : Collection(db, collectionName, false);
                    var docs = Pipeline.Run(source.Select(d => d.DeepClone().AsBsonDocument), c["pipeline"].AsBsonArray, n => Collection(db, n, false));
                    var batch = c.GetValue("cursor", new BsonDocument()).AsBsonDocument.GetValue("batchSize", 101).ToInt32();
                    return CursorReply(db + "." + (collectionName ?? "$cmd.aggregate"), docs, batch, "firstBatch");
                }
            case "distinct":
                {
                    var values = new BsonArray();
                    foreach (var doc in Collection(db, collectionName, false).Where(d => Query.Matches(d, c.GetValue("query", new BsonDocument()).AsBsonDocument)))
                        foreach (var (value, _) in BsonCompare.Lookup(doc, c["key"].AsString))
                            foreach (var v in value is BsonArray a ? a : new BsonArray { value })
                                if (!values.Any(x => BsonCompare.Equal(x, v))) values.Add(v);
                    return new BsonDocument("values", values);
                }
            case "insert":
                {
                    var docs = Collection(db, collectionName, true);
                    var errors = new BsonArray();
                    int n = 0, i = 0;
                    foreach (BsonDocument doc in c["documents"].AsBsonArray)
                        if (CheckedAdd(db, collectionName, docs, doc, errors, i++)) n++;
                        else if (c.GetValue("ordered", true).ToBoolean()) break;
                    return WriteReply(n, errors);
                }
            case "update":
                {
                    var docs = Collection(db, collectionName, true);
                    var errors = new BsonArray();
                    var upserted = new BsonArray();
                    int n = 0, modified = 0, i = 0;
                    foreach (BsonDocument statement in c["updates"].AsBsonArray)
                    {
                        var index = i++;
                        try
                        {
                            var (matched, changed, upsertedId, _) = UpdateDocs(db, collectionName, docs, statement["q"].AsBsonDocument, statement["u"].AsBsonDocument,
                                statement.GetValue("multi", false).ToBoolean(), statement.GetValue("upsert", false).ToBoolean(), null);
                            n += matched;
                            modified += changed;
                            if (upsertedId != null) { n++; upserted.Add(new BsonDocument { { "index", index }, { "_id", upsertedId } }); }
                        }
                        catch (MongoException e)
                        {
                            errors.Add(new BsonDocument { { "index", index }, { "code", e.Code }, { "errmsg", e.Message } });
                            if (c.GetValue("ordered", true).ToBoolean()) break;
                        }
                    }
                    var reply = WriteReply(n, errors);
                    reply["nModified"] = modified;
                    if (upserted.Count > 0) reply["upserted"] = upserted;
                    return reply;
                }
            case "delete":
                {
                    var docs = Collection(db, collectionName, false);
                    var n = 0;
                    foreach (BsonDocument statement in c["deletes"].AsBsonArray)
                    {
                        var matches = docs.Where(d => Query.Matches(d, statement["q"].AsBsonDocument)).ToList();
                        if (statement.GetValue("limit", 0).ToInt32() == 1) matches = matches.Take(1).ToList();
                        foreach (var m in matches) docs.Remove(m);
                        n += matches.Count;
                    }
                    return new BsonDocument("n", n);
                }
            case "findAndModify":
            case "findandmodify":
                {
                    var docs = Collection(db, collectionName, true);
                    var query = c.GetValue("query", new BsonDocument()).AsBsonDocument;
                    var target = Pipeline.Sort(docs.Where(d => Query.Matches(d, query)), c.GetValue("sort", null)?.AsBsonDocument).FirstOrDefault();
                    var fields = c.GetValue("fields", null)?.AsBsonDocument;
                    var lastError = new BsonDocument("n", 0);
                    BsonValue value = BsonNull.Value;
                    if (c.GetValue("remove", false).ToBoolean())
                    {
                        if (target != null) { docs.Remove(target); lastError["n"] = 1; value = Pipeline.Project(target, fields); }
                    }
                    else
                    {
                        var (matched, _, upsertedId, after) = UpdateDocs(db, collectionName, docs, query, c["update"].AsBsonDocument, false,
                            c.GetValue("upsert", false).ToBoolean(), target);
                        lastError = new BsonDocument { { "n", matched + (upsertedId != null ? 1 : 0) }, { "updatedExisting", matched > 0 } };
                        if (upsertedId != null) lastError["upserted"] = upsertedId;
                        var returned = c.GetValue("new", false).ToBoolean() ? after : target;
                        if (returned != null) value = Pipeline.Project(returned, fields).DeepClone();
                    }
                    return new BsonDocument { { "lastErrorObject", lastError }, { "value", value } };
                }
            default:
                throw new MongoException(59, $"no such command: '{name}'");
        }
    }

    private BsonDocument CursorReply(string ns, IEnumerable<BsonDocument> docs, int batchSize, string batchName)
    {
        var all = new Queue<BsonDocument>(docs);
        var batch = new BsonArray();
        if (batchSize <= 0) batchSize = 101;
        while (batch.Count < batchSize && all.Count > 0) batch.Add(all.Dequeue());
        long id = 0;
        if (all.Count > 0) _cursors[id = ++_nextCursorId] = (ns, all);
        return new BsonDocument("cursor", new BsonDocument { { batchName, batch }, { "id", id }, { "ns", ns } });
    }

    private static BsonDocument WriteReply(int n, BsonArray errors)
    {
        var reply = new BsonDocument("n", n);
        if (errors.Count > 0) reply["writeErrors"] = errors;
        return reply;
    }

    private static void EnsureId(BsonDocument doc)
    {
        if (!doc.Contains("_id")) doc.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
        else if (doc.IndexOfName("_id") != 0) { var id = doc["_id"]; doc.Remove("_id"); doc.InsertAt(0, new BsonElement("_id", id)); }
    }

    private static bool CheckedAdd(string db, string collection, List<BsonDocument> docs, BsonDocument doc, BsonArray errors, int index)
    {
        EnsureId(doc);
        if (docs.Any(d => BsonCompare.Equal(d["_id"], doc["_id"])))
        {
            errors.Add(new BsonDocument { { "index", index }, { "code", 11000 }, { "errmsg", $"E11000 duplicate key error collection: {db}.{collection} index: _id_ dup key: {{ _id: {doc["_id"]} }}" } });
            return false;
        }
        docs.Add(doc);
        return true;
    }

    // Applies one update statement; findAndModify passes the document it picked as only. Gives back the last document written.
    private static (int Matched, int Modified, BsonValue UpsertedId, BsonDocument Written) UpdateDocs(string db, string collection, List<BsonDocument> docs, BsonDocument query, BsonDocument update,
        bool multi, bool upsert, BsonDocument only)
    {
        var replacement = Update.IsReplacement(update);
        int matched = 0, modified = 0;
        BsonDocument written = null;
        foreach (var doc in only != null ? new List<BsonDocument> { only } : docs.ToList())
        {
            var matcher = new Query();
            if (!matcher.Match(doc, query)) continue;
            matched++;
            var changed = doc.DeepClone().AsBsonDocument;
            if (replacement)
            {
                changed = update.DeepClone().AsBsonDocument;
                changed.Remove("_id");
                changed.InsertAt(0, new BsonElement("_id", doc["_id"]));
            }
            else Update.Apply(changed, update, false, matcher.Position);
            written = changed;
            if (!changed.Equals(doc))
            {
                modified++;
                docs[docs.IndexOf(doc)] = changed;
            }
            if (!multi) break;
        }
        if (matched > 0 || !upsert) return (matched, modified, null, written);

        var created = new BsonDocument();
        if (replacement) created = update.DeepClone().AsBsonDocument;
        else
        {
            CopyEqualities(created, query);
            Update.Apply(created, update, true, -1);
        }
        if (!created.Contains("_id") && query.TryGetValue("_id", out var queryId) && queryId is not BsonDocument) created["_id"] = queryId;
        var errors = new BsonArray();
        if (!CheckedAdd(db, collection, docs, created, errors, 0)) throw new MongoException(11000, errors[0]["errmsg"].AsString);
        return (0, 0, created["_id"], created);
    }

    private static void CopyEqualities(BsonDocument target, BsonDocument query)
    {
        foreach (var e in query)
        {
            if (e.Name == "$and") { foreach (var q in e.Value.AsBsonArray) CopyEqualities(target, q.AsBsonDocument); continue; }
            if (e.Name.StartsWith('$')) continue;
            var value = e.Value is BsonDocument d && d.ElementCount > 0 && d.GetElement(0).Name.StartsWith('$')
                ? (d.Contains("$eq") ? d["$eq"] : null)
                : e.Value;
            if (value != null && value is not BsonRegularExpression)
                Update.Apply(target, new BsonDocument("$set", new BsonDocument(e.Name, value)), true, -1);
        }
    }
}

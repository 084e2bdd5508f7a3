// Stand-in for a MongoDB server: the aggregation stages the code builds ($match, $group, $skip, $limit, $count, $lookup), find sorting and projections.
using MongoDB.Bson;

namespace MongoServer;

public static class Pipeline
{
    public static IEnumerable<BsonDocument> Run(IEnumerable<BsonDocument> docs, BsonArray stages, Func<string, List<BsonDocument>> collection)
    {
        foreach (BsonDocument stage in stages)
        {
            var spec = stage.GetElement(0).Value;
            // $count always yields one document here, {name: 0} on empty input, whereas MongoDB's
            // $count emits no document when no input reaches it.
            docs = stage.GetElement(0).Name switch
            {
                "$match" => docs.Where(d => Query.Matches(d, spec.AsBsonDocument)),
                "$skip" => docs.Skip(spec.ToInt32()),
                "$limit" => docs.Take(spec.ToInt32()),
                "$count" => new[] { new BsonDocument(spec.AsString, docs.Count()) },
                "$group" => Group(docs, spec.AsBsonDocument),
                "$lookup" => Lookup(docs, spec.AsBsonDocument, collection),
                var name => throw new MongoException(40324, $"Unrecognized pipeline stage name: '{name}'")
            };
        }
        return docs;
    }

    public static IEnumerable<BsonDocument> Sort(IEnumerable<BsonDocument> docs, BsonDocument sort)
    {
        if (sort == null || sort.ElementCount == 0) return docs;
        var list = docs.ToList();
        var comparer = Comparer<BsonDocument>.Create((a, b) =>
        {
            foreach (var key in sort)
            {
                var descending = key.Value.ToInt32() < 0;
                var c = BsonCompare.Compare(SortKey(a, key.Name, descending), SortKey(b, key.Name, descending));
                if (c != 0) return descending ? -c : c;
            }
            return 0;
        });
        return list.Order(comparer).ToList();
    }

    private static BsonValue SortKey(BsonDocument doc, string path, bool descending)
    {
        // An empty array is kept as the key itself and sorts among arrays, after documents;
        // MongoDB instead sorts an empty array below null and missing fields.
        var values = BsonCompare.Lookup(doc, path).SelectMany(f => f.Value is BsonArray a && a.Count > 0 ? (IEnumerable<BsonValue>)a : new[] { f.Value }).ToList();
        if (values.Count == 0) return BsonNull.Value;
        return descending ? values.Max(Comparer<BsonValue>.Create(BsonCompare.Compare)) : values.Min(Comparer<BsonValue>.Create(BsonCompare.Compare));
    }

    public static BsonDocument Project(BsonDocument doc, BsonDocument spec)
    {
        if (spec == null || spec.ElementCount == 0) return doc;
        var result = new BsonDocument();
        if (!spec.Contains("_id") && doc.Contains("_id")) result["_id"] = doc["_id"];
        // Falsy entries are only skipped, so an exclusion projection such as {a: 0} keeps just _id
        // here, while MongoDB keeps every field except a.
        foreach (var e in spec.Where(e => BsonCompare.Truthy(e.Value)))
        {
            var value = BsonCompare.Get(doc, e.Name);
            if (value != null) SetPath(result, e.Name, value);
        }
        return result;
    }

    private static void SetPath(BsonDocument doc, string path, BsonValue value)
    {
        var parts = path.Split('.');
        for (var i = 0; i < parts.Length - 1; i++)
        {
            if (!doc.TryGetValue(parts[i], out var child) || child is not BsonDocument) doc[parts[i]] = child = new BsonDocument();
            doc = child.AsBsonDocument;
        }
        doc[parts[^1]] = value;
    }

    private static IEnumerable<BsonDocument> Group(IEnumerable<BsonDocument> docs, BsonDocument spec)
    {
        var groups = new List<(BsonValue Key, List<BsonDocument> Docs)>();
        foreach (var doc in docs)
        {
            var key = Expression.Eval(doc, spec["_id"]) ?? BsonNull.Value;
            var group = groups.FirstOrDefault(g => BsonCompare.Equal(g.Key, key));
            if (group.Docs == null) groups.Add(group = (key, new List<BsonDocument>()));
            group.Docs.Add(doc);
        }
        foreach (var (key, members) in groups)
        {
            var result = new BsonDocument("_id", key);
            foreach (var field in spec.Where(e => e.Name != "_id"))
            {
                var accumulator = field.Value.AsBsonDocument.GetElement(0);
                var values = members.Select(d => Expression.Eval(d, accumulator.Value)).ToList();
                result[field.Name] = accumulator.Name switch
                {
                    "$sum" => values.Where(v => v != null && v.IsNumeric).Aggregate((BsonValue)0, Update.Add),
                    var name => throw new MongoException(15952, $"unknown group operator '{name}'")
                };
            }
            yield return result;
        }
    }

    private static IEnumerable<BsonDocument> Lookup(IEnumerable<BsonDocument> docs, BsonDocument spec, Func<string, List<BsonDocument>> collection)
    {
        var foreign = collection(spec["from"].AsString);
        var localField = spec["localField"].AsString;
        var foreignField = spec["foreignField"].AsString;
        foreach (var doc in docs)
        {
            var locals = BsonCompare.Lookup(doc, localField).SelectMany(f => f.Value is BsonArray a ? (IEnumerable<BsonValue>)a : new[] { f.Value }).ToList();
            if (locals.Count == 0) locals.Add(BsonNull.Value);
            var matches = foreign.Where(f => locals.Any(l => Query.Matches(f, new BsonDocument(foreignField, l))));
            var copy = doc.DeepClone().AsBsonDocument;
            SetPath(copy, spec["as"].AsString, new BsonArray(matches.Select(m => m.DeepClone())));
            yield return copy;
        }
    }
}

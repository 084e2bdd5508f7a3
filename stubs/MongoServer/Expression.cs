// Stand-in for a MongoDB server: aggregation expressions ($field paths, $$variables, $eq, $in, $concat, $map, $toLower, ...).
using MongoDB.Bson;

namespace MongoServer;

public static class Expression
{
    public static BsonValue Eval(BsonValue root, BsonValue expression, Dictionary<string, BsonValue> variables = null)
    {
        switch (expression)
        {
            case BsonString s when s.Value.StartsWith("$$"):
                {
                    var name = s.Value[2..].Split('.', 2);
                    var value = name[0] is "ROOT" or "CURRENT" ? root : variables != null && variables.TryGetValue(name[0], out var v) ? v : null;
                    return name.Length > 1 && value != null ? BsonCompare.Get(value, name[1]) : value;
                }
            case BsonString s when s.Value.StartsWith('$'): return BsonCompare.Get(root, s.Value[1..]);
            case BsonArray a: return new BsonArray(a.Select(x => Eval(root, x, variables) ?? BsonNull.Value));
            case BsonDocument d when d.ElementCount == 1 && d.GetElement(0).Name.StartsWith('$'):
                return Operator(root, d.GetElement(0).Name, d.GetElement(0).Value, variables);
            case BsonDocument d:
                {
                    var result = new BsonDocument();
                    foreach (var e in d)
                    {
                        var v = Eval(root, e.Value, variables);
                        if (v != null) result[e.Name] = v;
                    }
                    return result;
                }
            default: return expression;
        }
    }

    private static BsonValue Operator(BsonValue root, string op, BsonValue arg, Dictionary<string, BsonValue> variables)
    {
        if (op == "$literal") return arg;
        BsonValue One(BsonValue x) => Eval(root, x, variables) ?? BsonNull.Value;
        List<BsonValue> Args() => arg is BsonArray a ? a.Select(One).ToList() : new List<BsonValue> { One(arg) };
        switch (op)
        {
            case "$eq": { var x = Args(); return BsonCompare.Equal(x[0], x[1]); }
            case "$ne": { var x = Args(); return !BsonCompare.Equal(x[0], x[1]); }
            case "$gt": { var x = Args(); return BsonCompare.Compare(x[0], x[1]) > 0; }
            case "$gte": { var x = Args(); return BsonCompare.Compare(x[0], x[1]) >= 0; }
            case "$lt": { var x = Args(); return BsonCompare.Compare(x[0], x[1]) < 0; }
            case "$lte": { var x = Args(); return BsonCompare.Compare(x[0], x[1]) <= 0; }
            case "$and": return Args().All(BsonCompare.Truthy);
            case "$or": return Args().Any(BsonCompare.Truthy);
            case "$not": return !BsonCompare.Truthy(Args()[0]);
            case "$in": { var x = Args(); return x[1].AsBsonArray.Any(v => BsonCompare.Equal(v, x[0])); }
            case "$concat": { var x = Args(); return x.Any(v => v.IsBsonNull) ? BsonNull.Value : string.Concat(x.Select(v => v.AsString)); }
            case "$toLower": { var x = Args()[0]; return x.IsBsonNull ? "" : x.ToString().ToLowerInvariant(); }
            case "$toUpper": { var x = Args()[0]; return x.IsBsonNull ? "" : x.ToString().ToUpperInvariant(); }
            case "$size": return Args()[0].AsBsonArray.Count;
            case "$add":
            case "$sum": return Args().SelectMany(v => v is BsonArray a ? (IEnumerable<BsonValue>)a : new[] { v }).Where(v => v.IsNumeric).Aggregate((BsonValue)0, Update.Add);
            case "$map":
                {
                    if (One(arg["input"]) is not BsonArray items) return BsonNull.Value;
                    var scope = variables == null ? new Dictionary<string, BsonValue>() : new Dictionary<string, BsonValue>(variables);
                    var name = arg.AsBsonDocument.GetValue("as", "this").AsString;
                    return new BsonArray(items.Select(item => { scope[name] = item; return Eval(root, arg["in"], scope) ?? BsonNull.Value; }));
                }
            default: throw new MongoException(168, $"Unrecognized expression '{op}'");
        }
    }
}

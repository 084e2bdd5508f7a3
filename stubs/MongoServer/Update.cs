// Stand-in for a MongoDB server: update operators ($set, $push/$each, $pull, $pullAll, $addToSet, $setOnInsert; positional $ paths).
using MongoDB.Bson;

namespace MongoServer;

public static class Update
{
    public static bool IsReplacement(BsonDocument update) =>
        update.ElementCount == 0 || !update.GetElement(0).Name.StartsWith('$');

    public static void Apply(BsonDocument doc, BsonDocument update, bool inserting, int position)
    {
        foreach (var op in update)
        {
            if (op.Name == "$setOnInsert" && !inserting) continue;
            var removing = op.Name is "$pull" or "$pullAll";
            foreach (var field in op.Value.AsBsonDocument)
            {
                var targets = new List<(BsonValue, string)>();
                Targets(doc, field.Name.Split('.'), 0, !removing, position, targets);
                foreach (var (container, key) in targets) ApplyOne(op.Name, container, key, field.Value);
            }
        }
    }

    private static void ApplyOne(string op, BsonValue container, string key, BsonValue arg)
    {
        var current = Get(container, key);
        switch (op)
        {
            case "$set":
            case "$setOnInsert": Set(container, key, arg.DeepClone()); break;
            case "$push":
            case "$addToSet":
                {
                    if (current is not BsonArray array)
                    {
                        if (current != null && !current.IsBsonNull) throw new MongoException(2, $"The field '{key}' must be an array");
                        Set(container, key, array = new BsonArray());
                    }
                    // Only $each is read from a modifier document, so $slice, $sort and $position
                    // are ignored here, whereas MongoDB applies them to $push.
                    var each = arg is BsonDocument e && e.Contains("$each") ? e["$each"].AsBsonArray : new BsonArray { arg };
                    foreach (var item in each)
                        if (op == "$push" || !array.Any(x => BsonCompare.Equal(x, item))) array.Add(item.DeepClone());
                    break;
                }
            case "$pull":
            case "$pullAll":
                // A field that exists but is not an array is left as it is, while MongoDB fails
                // $pull and $pullAll on a non-array value.
                if (current is BsonArray list)
                {
                    var keep = list.Where(x => op == "$pull" ? !Pulls(x, arg) : !arg.AsBsonArray.Any(a => BsonCompare.Equal(x, a))).ToList();
                    list.Clear();
                    list.AddRange(keep);
                }
                break;
            // Update operators MongoDB supports but not handled above, such as $unset or $pop, end
            // in this throw here.
            default: throw new MongoException(9, $"Unknown modifier: {op}");
        }
    }

    private static bool Pulls(BsonValue element, BsonValue condition) =>
        condition is BsonDocument c && (c.ElementCount == 0 || c.GetElement(0).Name.StartsWith('$') || element is BsonDocument)
            ? new Query().ElemMatch(element, c)
            : BsonCompare.Equal(element, condition);

    private static void Targets(BsonValue current, string[] parts, int i, bool create, int position, List<(BsonValue, string)> targets)
    {
        var part = parts[i];
        var keys = new List<string>();
        if (part == "$")
        {
            if (position < 0) throw new MongoException(2, "The positional operator did not find the match needed from the query.");
            keys.Add(position.ToString());
        }
        else keys.Add(part);

        foreach (var key in keys)
        {
            if (i == parts.Length - 1) { targets.Add((current, key)); continue; }
            var child = Get(current, key);
            if ((child == null || child.IsBsonNull) && create)
            {
                if (current is BsonArray && !int.TryParse(key, out _)) throw new MongoException(28, $"Cannot create field '{key}' in an array");
                Set(current, key, child = new BsonDocument());
            }
            if (child is BsonDocument or BsonArray) Targets(child, parts, i + 1, create, position, targets);
            else if (child != null && create) throw new MongoException(28, $"Cannot create field '{parts[i + 1]}' in element {{{key}: {child}}}");
        }
    }

    private static BsonValue Get(BsonValue container, string key) => container switch
    {
        BsonDocument d => d.TryGetValue(key, out var v) ? v : null,
        BsonArray a => int.TryParse(key, out var n) && n < a.Count ? a[n] : null,
        _ => null
    };

    private static void Set(BsonValue container, string key, BsonValue value)
    {
        if (container is BsonDocument d) { d[key] = value; return; }
        var array = container.AsBsonArray;
        var n = int.Parse(key);
        while (array.Count <= n) array.Add(BsonNull.Value);
        array[n] = value;
    }

    public static BsonValue Add(BsonValue a, BsonValue b)
    {
        if (!a.IsNumeric || !b.IsNumeric) throw new MongoException(14, "Cannot add a value of non-numeric type");
        if (a.IsDecimal128 || b.IsDecimal128) return new BsonDecimal128(a.ToDecimal() + b.ToDecimal());
        if (a.IsDouble || b.IsDouble) return new BsonDouble(a.ToDouble() + b.ToDouble());
        var sum = a.ToInt64() + b.ToInt64();
        return a.IsInt32 && b.IsInt32 && sum is >= int.MinValue and <= int.MaxValue ? new BsonInt32((int)sum) : new BsonInt64(sum);
    }
}

// Stand-in for a MongoDB server: query filter matching ($eq, $in, $regex, $elemMatch, $and/$or/$nor/$not, ...); campaign filters come from callers as JSON.
using System.Text.RegularExpressions;
using MongoDB.Bson;

namespace MongoServer;

public class MongoException(int code, string message) : Exception(message)
{
    public int Code { get; } = code;
}

public class Query
{
    // Index of the array element that satisfied the filter, for the positional $ of an update.
    public int Position { get; private set; } = -1;

    public static bool Matches(BsonValue doc, BsonDocument filter) => new Query().Match(doc, filter);

    public bool Match(BsonValue doc, BsonDocument filter)
    {
        foreach (var element in filter)
        {
            var ok = element.Name switch
            {
                "$and" => element.Value.AsBsonArray.All(f => Match(doc, f.AsBsonDocument)),
                "$or" => element.Value.AsBsonArray.Any(f => Match(doc, f.AsBsonDocument)),
                "$nor" => !element.Value.AsBsonArray.Any(f => Match(doc, f.AsBsonDocument)),
                _ => MatchPath(doc, element.Name, element.Value)
            };
            if (!ok) return false;
        }
        return true;
    }

    private static bool IsOperatorDocument(BsonValue v) =>
        v is BsonDocument d && d.ElementCount > 0 && d.GetElement(0).Name.StartsWith('$');

    private bool MatchPath(BsonValue doc, string path, BsonValue condition)
    {
        var found = BsonCompare.Lookup(doc, path);
        if (!IsOperatorDocument(condition)) return MatchOperator(found, "$eq", condition, null);
        var ops = condition.AsBsonDocument;
        return ops.All(op => op.Name == "$options" || MatchOperator(found, op.Name, op.Value, ops));
    }

    public bool MatchOperator(List<(BsonValue Value, int Index)> found, string op, BsonValue arg, BsonDocument ops)
    {
        switch (op)
        {
            case "$eq": return EqualsAny(found, arg);
            case "$ne": return !EqualsAny(found, arg);
            case "$in": return arg.AsBsonArray.Any(a => EqualsAny(found, a));
            case "$nin": return !arg.AsBsonArray.Any(a => EqualsAny(found, a));
            case "$gt": return Any(found, v => BsonCompare.SameBracket(v, arg) && BsonCompare.Compare(v, arg) > 0);
            case "$lt": return Any(found, v => BsonCompare.SameBracket(v, arg) && BsonCompare.Compare(v, arg) < 0);
            case "$gte": return (arg.IsBsonNull && found.Count == 0) || Any(found, v => BsonCompare.SameBracket(v, arg) && BsonCompare.Compare(v, arg) >= 0);
            case "$lte": return (arg.IsBsonNull && found.Count == 0) || Any(found, v => BsonCompare.SameBracket(v, arg) && BsonCompare.Compare(v, arg) <= 0);
            case "$exists": return found.Count > 0 == BsonCompare.Truthy(arg);
            case "$regex":
                {
                    var regex = ToRegex(arg, ops?.GetValue("$options", null)?.AsString);
                    return Any(found, v => v.IsString && regex.IsMatch(v.AsString));
                }
            case "$not":
                return arg is BsonRegularExpression
                    ? !MatchOperator(found, "$regex", arg, null)
                    : !arg.AsBsonDocument.All(o => o.Name == "$options" || MatchOperator(found, o.Name, o.Value, arg.AsBsonDocument));
            case "$elemMatch":
                foreach (var (value, index) in found)
                    if (value is BsonArray array)
                        for (var k = 0; k < array.Count; k++)
                            if (ElemMatch(array[k], arg.AsBsonDocument)) { Position = index < 0 ? k : index; return true; }
                return false;
            case "$size": return found.Any(f => f.Value is BsonArray a && a.Count == arg.ToInt32());
            case "$all": return arg.AsBsonArray.Count > 0 && arg.AsBsonArray.All(a => EqualsAny(found, a));
            // A string argument is compared with the driver's BsonType names, so MongoDB aliases
            // such as "int", "bool", "date" or "number" never match here, though MongoDB accepts
            // them.
            case "$type": return Any(found, v => arg.IsString ? v.BsonType.ToString().Equals(arg.AsString, StringComparison.OrdinalIgnoreCase) : (int)v.BsonType == arg.ToInt32());
            // Operators MongoDB supports that this switch omits, such as $mod, $bitsAllSet or
            // $geoWithin, also land here and throw as unknown.
            default: throw new MongoException(2, $"unknown operator: {op}");
        }
    }

    public bool ElemMatch(BsonValue element, BsonDocument condition)
    {
        if (IsOperatorDocument(condition) && condition.GetElement(0).Name is not ("$and" or "$or" or "$nor"))
        {
            var single = new List<(BsonValue, int)> { (element, -1) };
            return condition.All(o => o.Name == "$options" || new Query().MatchOperator(single, o.Name, o.Value, condition));
        }
        return element is BsonDocument && Matches(element, condition);
    }

    private bool Any(List<(BsonValue Value, int Index)> found, Func<BsonValue, bool> test)
    {
        foreach (var (value, index) in found)
        {
            if (test(value)) { if (index >= 0) Position = index; return true; }
            if (value is BsonArray array)
                for (var k = 0; k < array.Count; k++)
                    if (test(array[k])) { Position = index < 0 ? k : index; return true; }
        }
        return false;
    }

    private bool EqualsAny(List<(BsonValue Value, int Index)> found, BsonValue arg)
    {
        if (arg is BsonRegularExpression) return MatchOperator(found, "$regex", arg, null);
        if (arg.IsBsonNull && found.Count == 0) return true;
        return Any(found, v => BsonCompare.Equal(v, arg) || (arg.IsBsonNull && v.IsBsonUndefined));
    }

    public static Regex ToRegex(BsonValue pattern, string options)
    {
        var expression = pattern is BsonRegularExpression r
            ? new BsonRegularExpression(r.Pattern, options ?? r.Options)
            : new BsonRegularExpression(pattern.AsString, options ?? "");
        return expression.ToRegex();
    }
}

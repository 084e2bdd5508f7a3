// Stand-in for a MongoDB server: BSON value ordering (type brackets) and dotted-path reading.
using MongoDB.Bson;

namespace MongoServer;

public static class BsonCompare
{
    private static int Bracket(BsonValue v) => v.BsonType switch
    {
        BsonType.MinKey => 1,
        BsonType.Undefined or BsonType.Null => 2,
        BsonType.Int32 or BsonType.Int64 or BsonType.Double or BsonType.Decimal128 => 3,
        BsonType.String or BsonType.Symbol => 4,
        BsonType.Document => 5,
        BsonType.Array => 6,
        BsonType.Binary => 7,
        BsonType.ObjectId => 8,
        BsonType.Boolean => 9,
        BsonType.DateTime => 10,
        BsonType.Timestamp => 11,
        BsonType.RegularExpression => 12,
        _ => 13
    };

    public static bool SameBracket(BsonValue a, BsonValue b) => Bracket(a) == Bracket(b);

    public static bool Equal(BsonValue a, BsonValue b) => Compare(a, b) == 0;

    public static int Compare(BsonValue a, BsonValue b)
    {
        int ba = Bracket(a), bb = Bracket(b);
        if (ba != bb) return ba.CompareTo(bb);
        switch (ba)
        {
            case 3:
                if (a.BsonType == BsonType.Decimal128 || b.BsonType == BsonType.Decimal128)
                    return a.ToDecimal().CompareTo(b.ToDecimal());
                return a.ToDouble().CompareTo(b.ToDouble());
            case 4: return string.CompareOrdinal(a.ToString(), b.ToString());
            case 5:
                {
                    var da = a.AsBsonDocument; var db = b.AsBsonDocument;
                    for (var i = 0; i < Math.Min(da.ElementCount, db.ElementCount); i++)
                    {
                        var c = Compare(da.GetElement(i).Value, db.GetElement(i).Value);
                        // This stub compares each field's value before its name, while MongoDB
                        // compares a field's type, then its name, then its value; so {a: 2} sorts
                        // after {b: 1} here but before it in MongoDB.
                        if (c == 0) c = string.CompareOrdinal(da.GetElement(i).Name, db.GetElement(i).Name);
                        if (c != 0) return c;
                    }
                    return da.ElementCount.CompareTo(db.ElementCount);
                }
            case 6:
                {
                    var xa = a.AsBsonArray; var xb = b.AsBsonArray;
                    for (var i = 0; i < Math.Min(xa.Count, xb.Count); i++)
                    {
                        var c = Compare(xa[i], xb[i]);
                        if (c != 0) return c;
                    }
                    return xa.Count.CompareTo(xb.Count);
                }
            case 7:
                {
                    var x = a.AsBsonBinaryData; var y = b.AsBsonBinaryData;
                    var c = x.Bytes.Length.CompareTo(y.Bytes.Length);
                    if (c == 0) c = x.SubType.CompareTo(y.SubType);
                    return c != 0 ? c : x.Bytes.AsSpan().SequenceCompareTo(y.Bytes);
                }
            case 8: return a.AsObjectId.CompareTo(b.AsObjectId);
            case 9: return a.AsBoolean.CompareTo(b.AsBoolean);
            case 10: return a.AsBsonDateTime.MillisecondsSinceEpoch.CompareTo(b.AsBsonDateTime.MillisecondsSinceEpoch);
            case 11: return a.AsBsonTimestamp.Value.CompareTo(b.AsBsonTimestamp.Value);
            case 12: return string.CompareOrdinal(a.ToString(), b.ToString());
            default: return 0;
        }
    }

    // Values found at a dotted path; arrays met on the way are walked element by element.
    // Index is the position in the first array walked (for the positional $ of updates), or -1.
    public static List<(BsonValue Value, int Index)> Lookup(BsonValue value, string path)
    {
        var found = new List<(BsonValue, int)>();
        Walk(value, path.Split('.'), 0, -1, found);
        return found;
    }

    private static void Walk(BsonValue value, string[] parts, int i, int index, List<(BsonValue, int)> found)
    {
        if (i == parts.Length) { found.Add((value, index)); return; }
        if (value is BsonDocument doc)
        {
            if (doc.TryGetValue(parts[i], out var child)) Walk(child, parts, i + 1, index, found);
        }
        else if (value is BsonArray array)
        {
            if (int.TryParse(parts[i], out var n))
            {
                if (n < array.Count) Walk(array[n], parts, i + 1, index < 0 ? n : index, found);
            }
            else
            {
                for (var k = 0; k < array.Count; k++)
                    if (array[k] is BsonDocument) Walk(array[k], parts, i, index < 0 ? k : index, found);
            }
        }
    }

    // The value of a path as an aggregation field path ("$a.b"): arrays give arrays of the sub-values.
    public static BsonValue Get(BsonValue value, string path)
    {
        foreach (var part in path.Split('.'))
        {
            if (value is BsonDocument doc) value = doc.TryGetValue(part, out var child) ? child : null;
            else if (value is BsonArray array)
                value = new BsonArray(array.OfType<BsonDocument>().Where(d => d.Contains(part)).Select(d => d[part]));
            else value = null;
            if (value == null) return null;
        }
        return value;
    }

    public static bool Truthy(BsonValue v) => v != null && v.BsonType switch
    {
        BsonType.Null or BsonType.Undefined => false,
        BsonType.Boolean => v.AsBoolean,
        BsonType.Int32 or BsonType.Int64 or BsonType.Double or BsonType.Decimal128 => v.ToDouble() != 0,
        _ => true
    };
}

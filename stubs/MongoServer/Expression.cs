// Stand-in for a MongoDB server: the aggregation expressions $group uses ($field paths and constants).
using MongoDB.Bson;

namespace MongoServer;

public static class Expression
{
    public static BsonValue Eval(BsonValue root, BsonValue expression) =>
        expression is BsonString s && s.Value.StartsWith('$') ? BsonCompare.Get(root, s.Value[1..]) : expression;
}

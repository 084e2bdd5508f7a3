// Tests of the MongoDB stand-in (stubs/MongoServer) through the real MongoDB.Driver.
using MongoDB.Bson;
using MongoDB.Driver;
using MongoServer;
using Xunit;

namespace Signature.Services.Tests.MongoServer;

public class MongoServerFixture : IDisposable
{
    public MongoWireServer Server { get; } = new();
    public MongoClient Client { get; }

    public MongoServerFixture()
    {
        Server.Start(0);
        Client = new MongoClient($"mongodb://127.0.0.1:{Server.Port}");
    }

    public void Dispose() => Server.Dispose();
}

public class Step { public string State { get; set; } public bool Sent { get; set; } }
public class Summary { public string ActionType { get; set; } public string CampaignId { get; set; } }

public class Person
{
    public string Id { get; set; }
    public string Name { get; set; }
    public int Age { get; set; }
    public DateTime Joined { get; set; }
    public List<string> Roles { get; set; } = new();
    public List<Step> Steps { get; set; } = new();
    public List<Summary> Summaries { get; set; } = new();
}

public class MongoWireServerTests(MongoServerFixture fixture) : IClassFixture<MongoServerFixture>
{
    private readonly IMongoDatabase _db = fixture.Client.GetDatabase("t" + Guid.NewGuid().ToString("N"));

    private IMongoCollection<Person> People()
    {
        var people = _db.GetCollection<Person>("Persons");
        people.InsertMany(new[]
        {
            new Person { Id = "1", Name = "Anna", Age = 30, Joined = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc), Roles = { "admin_o1", "user_o1" },
                Steps = { new Step { State = "a" }, new Step { State = "b" } }, Summaries = { new Summary { ActionType = "CampaignOpened", CampaignId = "c1" } } },
            new Person { Id = "2", Name = "bob", Age = 25, Joined = new DateTime(2024, 6, 1, 0, 0, 0, DateTimeKind.Utc), Roles = { "user_o1" }, Steps = { new Step { State = "b" } } },
            new Person { Id = "3", Name = "Carl", Age = 41, Joined = new DateTime(2025, 1, 1, 0, 0, 0, DateTimeKind.Utc), Roles = { "user_o2" } },
        });
        return people;
    }

    private static List<string> Ids(IEnumerable<Person> people) => people.Select(p => p.Id).OrderBy(x => x).ToList();

    [Fact]
    public void Filters_match_like_mongodb()
    {
        var people = People();
        var f = Builders<Person>.Filter;
        Assert.Equal(new[] { "1", "3" }, Ids(people.Find(f.In(x => x.Id, new[] { "1", "3", "9" })).ToList()));
        Assert.Equal(new[] { "2" }, Ids(people.Find(f.Nin(x => x.Id, new[] { "1", "3" })).ToList()));
        Assert.Equal(new[] { "2" }, Ids(people.Find(x => x.Name.ToLower() == "BOB".ToLower()).ToList()));
        Assert.Equal(new[] { "1", "3" }, Ids(people.Find(f.Regex(x => x.Name, new BsonRegularExpression("^[ac]", "i"))).ToList()));
        Assert.Equal(new[] { "1", "2" }, Ids(people.Find(f.AnyEq(x => x.Roles, "user_o1")).ToList()));
        Assert.Equal(new[] { "1", "3" }, Ids(people.Find(f.AnyIn(x => x.Roles, new[] { "admin_o1", "user_o2" })).ToList()));
        Assert.Equal(new[] { "1", "2" }, Ids(people.Find(f.ElemMatch(x => x.Steps, s => s.State == "b")).ToList()));
        Assert.Equal(new[] { "1" }, Ids(people.Find(new BsonDocument("Steps.State", "a")).ToList()));
        Assert.Equal(new[] { "2" }, Ids(people.Find(f.Gte(x => x.Joined, new DateTime(2024, 3, 1)) & f.Lte(x => x.Age, 30)).ToList()));
        Assert.Equal(new[] { "2", "3" }, Ids(people.Find(x => x.Age < 26 || x.Name != null && x.Age > 40).ToList()));
        Assert.Equal(new[] { "2", "3" }, Ids(people.Find(x => !x.Summaries.Select(s => s.ActionType + s.CampaignId).Contains("CampaignOpened" + "c1")).ToList()));
        Assert.Equal(new[] { "3" }, Ids(people.Find(f.Size(x => x.Steps, 0) & f.Exists("Roles") & f.Ne(x => x.Name, "x")).ToList()));
    }

    [Fact]
    public void Find_sorts_skips_limits_and_pages_with_getMore()
    {
        var items = _db.GetCollection<BsonDocument>("Items");
        items.InsertMany(Enumerable.Range(0, 7).Select(i => new BsonDocument { { "n", i }, { "tag", i % 2 == 0 ? "even" : "odd" } }));
        var page = items.Find(FilterDefinition<BsonDocument>.Empty).Sort(new BsonDocument("n", -1)).Skip(1).Limit(3).ToList();
        Assert.Equal(new[] { 5, 4, 3 }, page.Select(d => d["n"].AsInt32));
        var all = items.Find(new BsonDocument(), new FindOptions { BatchSize = 2 }).SortBy(d => d["n"]).ToList();
        Assert.Equal(Enumerable.Range(0, 7), all.Select(d => d["n"].AsInt32));
        Assert.Equal(4, items.CountDocuments(new BsonDocument("tag", "even")));
        var projected = items.Find(new BsonDocument("n", 2)).Project(new BsonDocument { { "tag", 1 }, { "_id", 0 } }).Single();
        Assert.Equal(new BsonDocument("tag", "even"), projected);
    }

    [Fact]
    public async Task Updates_apply_operators_and_upsert()
    {
        var people = People();
        var f = Builders<Person>.Filter;
        var u = Builders<Person>.Update;
        await people.UpdateOneAsync(f.Eq(x => x.Id, "1"), u.Inc(x => x.Age, 2).PushEach(x => x.Roles, new[] { "r1", "r2" }).Pull(x => x.Roles, "user_o1"));
        await people.UpdateManyAsync(f.AnyEq(x => x.Roles, "user_o1"), u.AddToSetEach(x => x.Roles, new[] { "user_o1", "x" }));
        await people.UpdateOneAsync(f.ElemMatch(x => x.Steps, s => s.State == "b") & f.Eq(x => x.Id, "1"), new BsonDocument("$set", new BsonDocument("Steps.$.Sent", true)));
        var anna = people.Find(x => x.Id == "1").Single();
        Assert.Equal(32, anna.Age);
        Assert.Equal(new[] { "admin_o1", "r1", "r2" }, anna.Roles);
        Assert.Equal(new[] { false, true }, anna.Steps.Select(s => s.Sent));
        Assert.Equal(new[] { "user_o1", "x" }, people.Find(x => x.Id == "2").Single().Roles);

        await people.UpdateOneAsync(f.Eq(x => x.Id, "2"), u.PullAll(x => x.Roles, new[] { "x" }).Unset(x => x.Name));
        var bob = people.Find(x => x.Id == "2").Single();
        Assert.Equal(new[] { "user_o1" }, bob.Roles);
        Assert.Null(bob.Name);

        var result = await people.UpdateOneAsync(f.Eq(x => x.Id, "4") & f.Eq(x => x.Name, "Dora") & f.Eq(x => x.Age, 50), u.Set(x => x.Roles, new List<string> { "new" }), new UpdateOptions { IsUpsert = true });
        Assert.Equal("4", result.UpsertedId);
        var dora = people.Find(x => x.Name == "Dora").Single();
        Assert.Equal((50, "new"), (dora.Age, dora.Roles.Single()));
    }

    [Fact]
    public async Task Replace_find_and_modify_and_bulk_write()
    {
        var people = People();
        await people.ReplaceOneAsync(x => x.Id == "9", new Person { Id = "9", Name = "Nine" }, new ReplaceOptions { IsUpsert = true });
        var replaced = await people.FindOneAndReplaceAsync(Builders<Person>.Filter.Eq(x => x.Id, "9"), new Person { Id = "9", Name = "Nine2" }, new FindOneAndReplaceOptions<Person> { ReturnDocument = ReturnDocument.After });
        Assert.Equal("Nine2", replaced.Name);
        var before = await people.FindOneAndUpdateAsync(x => x.Id == "3", Builders<Person>.Update.Set(x => x.Age, 42));
        Assert.Equal(41, before.Age);
        var docs = _db.GetCollection<BsonDocument>("Persons");
        var bulk = await docs.BulkWriteAsync(new WriteModel<BsonDocument>[]
        {
            new ReplaceOneModel<BsonDocument>(new BsonDocument("_id", "10"), new BsonDocument { { "_id", "10" }, { "Name", "Ten" } }) { IsUpsert = true },
            new DeleteOneModel<BsonDocument>(new BsonDocument("_id", "1")),
        });
        Assert.Equal((1, 1L), (bulk.Upserts.Count, bulk.DeletedCount));
        Assert.Equal(new[] { "10", "2", "3", "9" }, Ids(people.Find(FilterDefinition<Person>.Empty).ToList()));
        Assert.Equal(2, (await people.DeleteManyAsync(x => x.Age < 30)).DeletedCount);
    }

    [Fact]
    public async Task Duplicate_id_is_error_11000()
    {
        var people = People();
        var e = await Assert.ThrowsAsync<MongoWriteException>(() => people.InsertOneAsync(new Person { Id = "1" }));
        Assert.Equal(ServerErrorCategory.DuplicateKey, e.WriteError.Category);
        var bulk = Assert.Throws<MongoBulkWriteException<Person>>(() => people.InsertMany(new[] { new Person { Id = "7" }, new Person { Id = "2" }, new Person { Id = "8" } }));
        Assert.Equal(11000, bulk.WriteErrors.Single().Code);
        Assert.Equal(4, people.CountDocuments(FilterDefinition<Person>.Empty));
    }

    [Fact]
    public async Task Aggregate_group_lookup_and_collections()
    {
        var people = People();
        var counts = await people.Aggregate().Match(x => x.Age < 40).Group(x => x.Roles.Count, g => new { Roles = g.Key, Count = g.Count() }).ToListAsync();
        Assert.Equal(new[] { (1, 1), (2, 1) }, counts.Select(c => (c.Roles, c.Count)).OrderBy(c => c.Item1));

        var answers = _db.GetCollection<BsonDocument>("Answers");
        await answers.InsertManyAsync(new[] { new BsonDocument("LeadId", "1"), new BsonDocument("LeadId", "2"), new BsonDocument("LeadId", "5") });
        var found = await answers.Aggregate().Match(new BsonDocument())
            .Lookup<Person, BsonDocument>("Persons", "LeadId", "_id", "Leads")
            .Match(Builders<BsonDocument>.Filter.Nin<object>("Leads", new object[] { null, new object[] { } }) &
                   Builders<BsonDocument>.Filter.ElemMatch<BsonDocument>("Leads", Builders<BsonDocument>.Filter.Regex("Name", new BsonRegularExpression("AN", "i"))))
            .Skip(0).Limit(5).ToListAsync();
        Assert.Equal("Anna", found.Single()["Leads"][0]["Name"].AsString);

        Assert.Equal(new[] { "Answers", "Persons" }, (await _db.ListCollectionNames().ToListAsync()).Order());
        await _db.DropCollectionAsync("Answers");
        Assert.Equal(new[] { "Persons" }, await _db.ListCollectionNames().ToListAsync());
        await people.Indexes.CreateOneAsync(new CreateIndexModel<Person>(Builders<Person>.IndexKeys.Ascending(x => x.Name)));
    }
}

// Stand-in for the maker's framework library (DalsalixBlocks.Genesis.Framework): bus event contracts, written from the callers in src/.
namespace DalsalixBlocks.Genesis.Framework.Bus.Contracts
{
    /// <summary>The sender's identity carried with an event.</summary>
    public class AuthData
    {
        public string TenantId { get; set; }
        public string UserId { get; set; }
        public List<string> Roles { get; set; } = new();
    }
}

namespace DalsalixBlocks.Genesis.Framework.Bus.Contracts.Event
{
    public class BlocksEvent
    {
        public string TenantId { get; set; }
        public string UserId { get; set; }
        public AuthData AuthData { get; set; }
    }
}

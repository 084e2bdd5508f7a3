/*
 * Holds a type string for a shop mapping fix, and a list of rows each pairing an email with a shop
 * name and id.
 */
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class FixTorveraShopMappingCommand
    {
        public string Type { get; set; }
    }

    public class FixSpecificLeadShopCommand
    {
        public List<ShopData> Data { get; set; }
    }

    public class ShopData
    {
        public string Email { get; set; }
        public string ShopName { get; set; }
        public string ShopId { get; set; }
    }
}

/*
 * Reads a flat JSON object of string values into one property per key, each key matched to the
 * property of the same name. OptIn serialization means only members marked [JsonProperty] take
 * part, and every property here carries the attribute, so all seventeen are read and written.
 */
using Newtonsoft.Json;

namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace.LanguageDeserializer
{
    /// <summary>
    /// A key missing from the JSON leaves its property null, and a new property without
    /// [JsonProperty] is ignored.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class LanguageDeserializer
    {
        [JsonProperty] public string COMPANY_NAME { get; set; }
        [JsonProperty] public string POSTBOX_ADDRESS { get; set; }
        [JsonProperty] public string COMPANY_ADDRESS { get; set; }
        [JsonProperty] public string INVOICE { get; set; }
        [JsonProperty] public string ROAD_NO { get; set; }
        [JsonProperty] public string PAYMENT_DATE { get; set; }
        [JsonProperty] public string TRANSACTION_ID { get; set; }
        [JsonProperty] public string DESCRIPTION { get; set; }
        [JsonProperty] public string SERVICE_PERIOD { get; set; }
        [JsonProperty] public string TOTAL { get; set; }
        [JsonProperty] public string PACKAGE { get; set; }
        [JsonProperty] public string CURRENCY { get; set; }
        [JsonProperty] public string SUBTOTAL { get; set; }
        [JsonProperty] public string TAX_PERCENTAGE { get; set; }
        [JsonProperty] public string TOTAL_CAPITALIZE { get; set; }
        [JsonProperty] public string PAYMENT_METHOD { get; set; }
        [JsonProperty] public string CREDIT_CARD_ENDING_IN { get; set; }
    }
}

/*
 * Stores a MongoDB configuration document with an email address, an email template name, a sign-in
 * URI template and a URL-shortening service URI; undeclared stored fields are ignored on read.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities
{
    [BsonIgnoreExtraElements]
    public class ArcConfiguration
    {
        [BsonId]
        public string ItemId { get; set; }
        public string ArcEmail { get; set; }
        public string EmailTemplateName { get; set; }
        public string ClickOnceSignInUriTemplate { get; set; }
        public string UrlShortnerServiceUriWithVersion { get; set; }
    }
}

/*
 * Flat record describing one expired marketplace plan: license feature and app, owning
 * organization, success flag, quantity, expiry, transaction and payment detail ids, creator, app
 * name and language, all independent settable fields.
 */
using System;
using MongoDB.Bson;

namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace
{
    public class ExpiredMarketplacePlansReponse
    {
        public string ItemId { get; set; }
        public string LicenseFeatureId  { get; set; }
        public string LicenseAppName { get; set; }
        public string OrganizationIdentity { get; set; }
        public bool Success { get; set; }
        public int Quantity { get; set; }
        public DateTime ExpiredOn { get; set; }
        public string TransactionId { get; set; }
        public string PaymentDetailId { get; set; }
        public string CreatedBy { get; set; }
        public string AppName { get; set; }
        public string Language { get; set; }
        
    }
}

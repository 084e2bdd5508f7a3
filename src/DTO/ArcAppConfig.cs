/*
 * Settings for the Arc sign-in flow: organization, a click-once sign-in URI template and its
 * variables, URL shortener endpoint, login-link expiry kept as text, and a shortener switch.
 */
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.DTO
{
    public class ArcAppConfig
    {

        public string OrganizationId { get; set; }
        public string ClickOnceSignInUriTemplate { get; set; }
        public string UrlShortnerServiceUriWithVersion { get; set; }
        public string LogInLinkExpirationTimeInHours { get; set; }
        public List<string> ClickOnceSignInUriVariables { get; set; }

        public bool OffUrlShortner { get; set; }
    }
}

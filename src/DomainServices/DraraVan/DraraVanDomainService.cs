/*
 * Turns a base64, possibly URL-encoded, signed XML token into a claims object, checks that token's
 * XML signature against a configured certificate, and issues a short-lived HMAC-signed JWT from
 * claims. GetClaimsFromToken and ValidateSamlToken each decode the input on their own and neither
 * calls the other, so a caller that needs both checking and reading must call both.
 * MakeJwtTokenFromClaims takes a claims object, fills in defaults for one fixed test email through
 * MockForTestUser, and signs with a key read from configuration. The only shared state is the
 * injected configuration, read for the JWT key and the identity provider certificate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Web;
using Microsoft.Extensions.Configuration;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;

namespace Dalsalix.Blocks.Business.Signature.Services.DomainServices.DraraVan
{
    public class DraravanDomainService : IDraravanDomainService
    {
        /// <summary>
        /// Read on every call rather than cached: DraravanJwtSigningKey for JWT signing and
        /// DraravanIdpCertificate for signature checks; a missing setting makes the byte
        /// conversions that use it throw.
        /// </summary>
        private readonly IConfiguration _configuration;

        public DraravanDomainService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public DraravanClaims GetClaimsFromToken(string encodedTokenString)
        {
            DraravanClaims claims = new DraravanClaims();
            // Decoding only when a '%' is present matters because UrlDecode also turns '+' into a
            // space, which would corrupt raw base64: "ab+c" stays as is, while "ab%2Bc" becomes
            // "ab+c".
            if (encodedTokenString.Contains('%'))
                encodedTokenString = HttpUtility.UrlDecode(encodedTokenString);

            byte[] bytes = Convert.FromBase64String(encodedTokenString);
            string decoded = Encoding.UTF8.GetString(bytes);
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(decoded);

            XmlNamespaceManager claimsNamespaceManager = new XmlNamespaceManager(doc.NameTable);
            claimsNamespaceManager.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
            SignedXml claimsSignedXml = new SignedXml(doc);
            // The first ds:Signature anywhere in the document is loaded; if there is none, the
            // cast yields null and LoadXml throws.
            claimsSignedXml.LoadXml((XmlElement)doc.SelectSingleNode("//ds:Signature", claimsNamespaceManager));
            string referenceUri = ((Reference)claimsSignedXml.SignedInfo.References[0]).Uri;
            // Claims are read only under the element named by the signature's first reference: an
            // empty URI means the whole document, while "#_a1" is trimmed to "_a1" and resolved by
            // its Id.
            XmlElement signedElement = string.IsNullOrEmpty(referenceUri)
                ? doc.DocumentElement
                : claimsSignedXml.GetIdElement(doc, referenceUri.TrimStart('#'));

            foreach (XmlNode node in signedElement.GetElementsByTagName("AttributeStatement"))
            {
                if (node.HasChildNodes)
                {
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        // Each child of a statement must be an element with a Name attribute, or
                        // this lookup throws; names not matched below are ignored, and a repeated
                        // scalar name keeps its last value.
                        string name = childNode.Attributes["Name"].Value;
                        switch (name)
                        {
                            case "email":
                                claims.email = childNode.InnerText;
                                break;
                            case "display_name":
                                claims.display_name = childNode.InnerText;
                                break;
                            case "phone_number":
                                claims.phone_number = childNode.InnerText;
                                break;
                            case "profile_image_url":
                                claims.profile_image_url = childNode.InnerText;
                                break;
                            case "organization_id":
                                claims.organization_id = childNode.InnerText;
                                break;
                            case "role":
                                claims.role = childNode.InnerText;
                                break;
                            case "access":
                                // Each child of the access attribute adds one entry, so three
                                // values yield three list items, and access entries from several
                                // statements accumulate.
                                foreach (XmlNode innerNode in childNode.ChildNodes)
                                {
                                    claims.access.Add(innerNode.InnerText);
                                }
                                break;
                            case "external_provider_user_id":
                                claims.external_provider_user_id = childNode.InnerText;
                                break;
                        }
                    }
                }
            }

            return claims;
        }

        public string MakeJwtTokenFromClaims(DraravanClaims claims)
        {
            // Only this exact test email gets defaults filled in; all other claims pass through
            // unchanged.
            if (claims.email == "adfs.testuser@mail.example")
            {
                claims = MockForTestUser(claims);
            }

            JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
            var key = Encoding.ASCII.GetBytes(_configuration["DraravanJwtSigningKey"]);

            // Claim rejects null values, so every scalar field here must be non-null;
            // MockForTestUser maps a null or empty profile image to an empty string but copies
            // display_name unchanged.
            var claimsIdentity = new ClaimsIdentity(new[] {
            new Claim("email", claims.email),
            new Claim("display_name", claims.display_name),
            new Claim("phone_number", claims.phone_number),
            new Claim("profile_image_url", claims.profile_image_url),
            new Claim("organization_id", claims.organization_id),
            new Claim("role", claims.role),
            new Claim("external_provider_user_id", claims.external_provider_user_id),

            new Claim("iss", "vendor-business-app"),
            });

            //appending the access claims
            Claim[] accessClaims = claims.access.Select(x => new Claim("access", x)).ToArray();

            // Access entries become repeated "access" claims, one per list item, added after the
            // fixed claims.
            claimsIdentity.AddClaims(accessClaims);

            // The token lives seven minutes from issue: issued at 10:00:00 UTC, it expires at
            // 10:07:00 UTC.
            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = claimsIdentity,
                Expires = DateTime.UtcNow.AddMinutes(7),
                SigningCredentials = new SigningCredentials(
                    new SymmetricSecurityKey(key),
                    SecurityAlgorithms.HmacSha256Signature)
            };

            var token = tokenHandler.CreateToken(tokenDescriptor);
            // WriteToken returns the compact header.payload.signature string.
            return tokenHandler.WriteToken(token);
        }

        /// <summary>
        /// Builds a new object instead of changing the input; each null or empty field takes a
        /// fixed default, and access is replaced by three default entries only when it is null or
        /// empty.
        /// </summary>
        private DraravanClaims MockForTestUser(DraravanClaims claims)
        {
            DraravanClaims mockedClaims = new DraravanClaims
            {
                email = claims.email,
                display_name = claims.display_name,
                phone_number = string.IsNullOrEmpty(claims.phone_number) ? "+10000000000" : claims.phone_number,
                profile_image_url = string.IsNullOrEmpty(claims.profile_image_url) ? "" : claims.profile_image_url,
                organization_id = string.IsNullOrEmpty(claims.organization_id) ? "036ca4ce-9a30-427e-bb0b-7a6ebaf03abc" : claims.organization_id,
                role = string.IsNullOrEmpty(claims.role) ? "USER" : claims.role,
                access = claims.access != null && claims.access.Count > 0 ? claims.access : new List<string> { "CONTACT", "FILE_MANAGER", "SIMPLE_SIGNATURE" },
                external_provider_user_id = string.IsNullOrEmpty(claims.external_provider_user_id) ? "74c82f60-4435-4287-ad66-368ed42fc8f2" : claims.external_provider_user_id
            };

            return mockedClaims;
        }

        public bool ValidateSamlToken(string encodedTokenString)
        {
            // Same decoding steps as GetClaimsFromToken, including the '%' rule, so both methods
            // parse the same document from the same input.
            if (encodedTokenString.Contains('%'))
                encodedTokenString = HttpUtility.UrlDecode(encodedTokenString);

            byte[] bytes = Convert.FromBase64String(encodedTokenString);
            string decoded = Encoding.UTF8.GetString(bytes);
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(decoded);

            SignedXml signedXml = new SignedXml(doc);
            XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(doc.NameTable);
            xmlNamespaceManager.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
            XmlNode signature = doc.SelectSingleNode("//ds:Signature", xmlNamespaceManager);
            signedXml.LoadXml((XmlElement)signature);
            // Only the identity provider's certificate from the settings is trusted, never a key
            // that the token carries itself.
            X509Certificate2 trustedCertificate = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(_configuration["DraravanIdpCertificate"]));
            // With the second argument true, only the signature is checked against the
            // certificate's public key; the certificate's chain and validity dates are not
            // checked. A mismatch returns false rather than throwing.
            return signedXml.CheckSignature(trustedCertificate, true);
        }
    }
}

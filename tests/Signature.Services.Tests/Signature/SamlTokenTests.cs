/*
 * Tests DraravanDomainService directly, without the service host. The constructor makes a fresh
 * 2048-bit RSA key, wraps it in a self-signed certificate, and hands the service the base64
 * certificate and a JWT signing key through in-memory configuration. The tests then check that
 * SAML validation turns on that configured certificate and that issued JWTs verify with the
 * configured key.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices.DraraVan;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Signature.Services.Tests.Signature;

public class SamlTokenTests
{
    private readonly RSA _idpKey = RSA.Create(2048);
    private readonly DraravanDomainService _service;

    public SamlTokenTests()
    {
        // The validity window runs from a day ago to a day ahead, so the certificate is current
        // while the tests run; Export with X509ContentType.Cert carries only the public part.
        var certificate = new CertificateRequest("CN=idp", _idpKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        _service = new DraravanDomainService(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["DraravanIdpCertificate"] = Convert.ToBase64String(certificate.Export(X509ContentType.Cert)),
            ["DraravanJwtSigningKey"] = "a-signing-key-of-this-deployment-only-32",
        }).Build());
    }

    /// <summary>
    /// Builds a minimal response, signs the whole document with an enveloped signature (the empty
    /// reference URI), embeds the signer's public key in KeyInfo, and returns the UTF-8 XML as
    /// base64.
    /// </summary>
    private static string SignedResponse(RSA key)
    {
        var doc = new XmlDocument();
        doc.LoadXml("<Response><AttributeStatement /></Response>");
        var signedXml = new SignedXml(doc) { SigningKey = key };
        var reference = new Reference("");
        reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
        signedXml.AddReference(reference);
        signedXml.KeyInfo.AddClause(new RSAKeyValue(key));
        signedXml.ComputeSignature();
        doc.DocumentElement.AppendChild(signedXml.GetXml());
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(doc.OuterXml));
    }

    [Fact]
    public void ValidateSamlToken_trusts_the_identity_providers_certificate_and_not_a_key_the_token_carries()
    {
        Assert.True(_service.ValidateSamlToken(SignedResponse(_idpKey)));
        // This response is validly signed by its own key and carries that key, so its rejection
        // shows that validation ignores the embedded key.
        Assert.False(_service.ValidateSamlToken(SignedResponse(RSA.Create(2048))));
    }

    [Fact]
    public void MakeJwtTokenFromClaims_signs_with_the_configured_key()
    {
        var token = _service.MakeJwtTokenFromClaims(new DraravanClaims { email = "sso@127.0.0.1", role = "USER" });

        // ValidateToken throws if the signature does not match; issuer and audience checks are
        // off, and the key bytes must equal the configured string.
        new JwtSecurityTokenHandler().ValidateToken(token, new TokenValidationParameters
        {
            IssuerSigningKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes("a-signing-key-of-this-deployment-only-32")),
            ValidateIssuer = false,
            ValidateAudience = false,
        }, out _);
    }
}

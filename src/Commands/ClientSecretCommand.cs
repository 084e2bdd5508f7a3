/*
 * Groups the request and response shapes for client secrets: tagging one by id, setting a client's
 * active state through a boolean, listing an organization's credentials, and deleting by id.
 */
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class ClientSecretCommand
    {
        public string Id { get; set; }
        public string[] Tags { get; set; }
    }

    public class ActiveDeactiveClientSecretCommand
    {
        public string ClientId { get; set; }
        public bool Action { get; set; }
    }

    public class ActiveDeactiveClientSecretResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    public class GetClientSecretCommand
    {
        public string OrganizationId { get; set; }
    }

    public class GetClientSecretResponse
    {
        /// <summary>
        /// Starts as an empty list, so callers can iterate it without a null check.
        /// </summary>
        public List<ClientCredentialDto> ClientCredentials { get; set; } = new List<ClientCredentialDto>();
    }

    public class DeleteSecretCommand
    {
        public string Id { get; set; }
    }
}

/*
 * Looks up a stored result string in the key store by the query's correlation id; only the
 * asynchronous path works.
 */
using Dalsalix.Blocks.Business.Signature.Services.Queries;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.QueryHandlers.RestIntegration
{
    public class GetResultQueryHandler : IQueryHandler<GetResultQuery, string>
    {
        private readonly IKeyStore keyStore;

        public GetResultQueryHandler(IKeyStore keyStore)
        {
            this.keyStore = keyStore;
        }

        /// <summary>
        /// Returns the stored result for the query's correlation id
        /// </summary>
        /// <param name="query">QueryHandler model</param>
        public Task<string> HandleAsync(GetResultQuery query)
        {
            // The key store's task is returned directly without awaiting, so its exceptions
            // surface at the caller's await rather than inside this method.
            return keyStore.GetValueAsync(query.MessageCoRrelationId);
        }

        public string Handle(GetResultQuery query)
        {
            throw new NotSupportedException();
        }
    }
}

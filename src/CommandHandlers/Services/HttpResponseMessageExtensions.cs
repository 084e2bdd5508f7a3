/*
 * Reads an HTTP response body either synchronously as raw text or asynchronously as JSON
 * deserialized into a given type.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Services
{
    public static class HttpResponseMessageExtensions
    {
        public static string ToJsonString(this HttpResponseMessage httpResponseMessage)
        {
            // Blocks until the body has been read.
            return httpResponseMessage.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }

        public static async Task<T> ReadAsAsync<T>(this HttpResponseMessage httpResponseMessage)
        {
            var httpResponseString = await httpResponseMessage.Content.ReadAsStringAsync();

            // An empty or whitespace body yields default(T), null for reference types, instead of
            // being passed to the deserializer.
            return string.IsNullOrWhiteSpace(httpResponseString) ? default : JsonConvert.DeserializeObject<T>(httpResponseString);
        }
    }
}

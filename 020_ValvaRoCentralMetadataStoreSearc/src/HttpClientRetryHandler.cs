/*
 * Wraps an inner handler and resends any request whose status is not a success, up to MaxRetries
 * attempts in all. It returns the first successful response, or else the last failed one.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ValvaRo.CentralMetadataStore.SearchUtilities
{
    public class HttpClientRetryHandler : DelegatingHandler
    {
        private const int MaxRetries = 3;

        public HttpClientRetryHandler(HttpMessageHandler innerHandler)
            : base(innerHandler)
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = null;
            for (var i = 0; i < MaxRetries; i++)
            {
                response = await base.SendAsync(request, cancellationToken);
                if (response.IsSuccessStatusCode)
                {
                    return response;
                }

                // Waits 1, 2 and then 4 seconds after attempts 0, 1 and 2. The wait also follows
                // the final failure, so three failures cost 7 seconds before returning. An
                // exception thrown by the send ends the loop at once, with no retry.
                await Task.Delay(1000 * (int)Math.Pow(2, i));
            }

            return response;
        }
    }
}

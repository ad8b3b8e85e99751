/*
 * Builds Graph clients whose requests pass through a pipeline: a handler that stamps a fixed ISV
 * User-Agent, then a retry handler, then the supplied transport. CreateClient wraps that pipeline
 * in an HttpClient and attaches the given bearer token to each request, using the base URL from
 * UserSettings. CreatePipeline can also be used on its own with any inner handler.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;
using System;
using System.Collections.Generic;
using System.Security;
using Common;
using Microsoft.Identity.Client;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Threading;
using System.Reflection;
using System.Net.Http;
using Microsoft.Kiota.Http.HttpClientLibrary.Middleware;
using Microsoft.Kiota.Http.HttpClientLibrary.Middleware.Options;
using ValvaRo.Authentication;

namespace ValvaRo.Mmo365
{
    public static class Mmo365GraphClientFactory
    {
        private const string IsvAppName = "ValvaRoDesktop";

        public static string BuildIsvUserAgent()
        {
            var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
            return $"ISV|Jalroro|{IsvAppName}/{assemblyVersion}";
        }

        public static GraphServiceClient CreateClient(string accessToken)
        {
            // Both null and "" are rejected before any handler is built.
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new ArgumentException("A Graph access token is required.", nameof(accessToken));
            }

            // Passing true makes disposing the HttpClient also dispose the whole handler chain.
            return new GraphServiceClient(
                new HttpClient(CreatePipeline(new HttpClientHandler()), true),
                new DelegateAuthenticationProvider(requestMessage =>
                {
                    // The token is captured once, so every request from this client uses it; a new
                    // token needs a new client.
                    requestMessage.Headers.Add("Authorization",
                        new AuthenticationHeaderValue("bearer", accessToken).ToString());
                    return Task.CompletedTask;
                }),
                global::Common.Registry.UserSettings.GraphBaseUrl
            );
        }

        public static HttpMessageHandler CreatePipeline(HttpMessageHandler innerHandler)
        {
            if (innerHandler == null)
            {
                throw new ArgumentNullException(nameof(innerHandler));
            }

            // The User-Agent handler wraps the retry handler, so the header is set before the
            // retry handler sees the request.
            var retryHandler = new RetryHandler(new RetryHandlerOption()) { InnerHandler = innerHandler };
            return new UserAgentHandler(BuildIsvUserAgent(), retryHandler);
        }

        private sealed class UserAgentHandler : DelegatingHandler
        {
            private readonly string _userAgent;

            public UserAgentHandler(string userAgent, HttpMessageHandler innerHandler)
            {
                _userAgent = userAgent;
                InnerHandler = innerHandler;
            }

            protected override Task<HttpResponseMessage> SendAsync(
                HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Removing first replaces any agent already on the request, and adding without
                // validation sends the built string as is.
                request.Headers.Remove("User-Agent");
                request.Headers.TryAddWithoutValidation("User-Agent", _userAgent);
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}

using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Authentication;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ValvaRo.Authentication
{
    /// <summary>
    /// Lets each Graph request be signed by the given delegate before it is sent.
    /// </summary>
    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        private readonly Func<RequestInformation, Task> authenticate;

        public DelegateAuthenticationProvider(Func<RequestInformation, Task> authenticate)
        {
            this.authenticate = authenticate;
        }

        public Task AuthenticateRequestAsync(RequestInformation request, Dictionary<string, object> additionalAuthenticationContext = null, CancellationToken cancellationToken = default)
        {
            return authenticate(request);
        }
    }
}

// Stand-in for a WS-Trust STS that takes one-way token requests (contract
// SecurityTokenRequestService, which wsMeldavel's SecurityTokenRequestServiceClient calls): it keeps
// each request it receives, in order, for its host to read.
using System.Collections.Concurrent;
using System.ServiceModel;
using System.Threading.Tasks;
using wsMeldavel.WSTEP;

namespace STS
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SecurityTokenRequestStandIn : SecurityTokenRequestService
    {
        /// <summary>The RequestSecurityToken and RequestSecurityTokenCollection messages received.</summary>
        public readonly BlockingCollection<object> Received = new BlockingCollection<object>();

        public void RequestSecurityToken(RequestSecurityToken request)
        {
            Received.Add(request);
        }

        public Task RequestSecurityTokenAsync(RequestSecurityToken request)
        {
            RequestSecurityToken(request);
            return Task.CompletedTask;
        }

        public void RequestSecurityTokenCollection(RequestSecurityTokenCollection request)
        {
            Received.Add(request);
        }

        public Task RequestSecurityTokenCollectionAsync(RequestSecurityTokenCollection request)
        {
            RequestSecurityTokenCollection(request);
            return Task.CompletedTask;
        }
    }
}

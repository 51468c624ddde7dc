// Stand-in for IIS, which hosts wsMeldavel in production: opens the XCEP and WSTEP services on the
// settings' loopback addresses and stands in for IIS Windows authentication by taking the user
// name of an HTTP Basic header as the caller (no password check).
using System;
using System.Configuration;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Threading;

namespace IISHost
{
    class BasicSignIn : IDispatchMessageInspector, IEndpointBehavior
    {
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            object p;
            string auth = null;
            if (request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out p))
                auth = ((HttpRequestMessageProperty)p).Headers["Authorization"];
            string user = "";
            if (auth != null && auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                string pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim()));
                user = pair.Split(':')[0];
            }
            // An empty name makes an unauthenticated identity.
            Thread.CurrentPrincipal = new GenericPrincipal(user.Length > 0 ? new GenericIdentity(user, "Basic") : new GenericIdentity(""), new string[0]);
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState) { }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }

    class Program
    {
        static ServiceHost Open(Type service, Type contract, string address)
        {
            Binding binding = new CustomBinding(new TextMessageEncodingBindingElement(MessageVersion.Soap12WSAddressing10, Encoding.UTF8), new HttpTransportBindingElement { HostNameComparisonMode = HostNameComparisonMode.Exact });
            ServiceHost host = new ServiceHost(service);
            host.AddServiceEndpoint(contract, binding, address).Behaviors.Add(new BasicSignIn());
            host.Open();
            Console.WriteLine("listening on " + address);
            return host;
        }

        static void Main(string[] args)
        {
            Open(typeof(wsMeldavel.XCEP.wsMeldavelXCEP), typeof(wsMeldavel.XCEP.IwsMeldavelXCEP), ConfigurationManager.AppSettings["XCEPURI"]);
            Open(typeof(wsMeldavel.WSTEP.wsMeldavelWSTEP), typeof(wsMeldavel.WSTEP.IwsMeldavelWSTEP), ConfigurationManager.AppSettings["WSTEPURI"]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

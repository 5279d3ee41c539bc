/*
 * A WCF client proxy using WSHttpBinding with message-level security, where each method forwards
 * its call to the channel for IServiceContract. The endpoint address comes from formatting
 * ipAddress and port, then formatting that result together with timeout.
 */
using System.ServiceModel;

internal sealed class WsHttpServiceClient : ClientBase<IServiceContract>, IServiceContract
{

    public WsHttpServiceClient(string ipAddress, string port, int timeout)
        : base(new WSHttpBinding(SecurityMode.Message),
               new EndpointAddress(string.Format(l.dn(-975074862), string.Format(l.dn(-975074912), ipAddress, port), timeout)))
    {
    }

    public bool ValidateSingle(string UserName)
    {
        return Channel.ValidateSingle(UserName);
    }

    public bool ValidatePair(string UserName, string Password)
    {
        return Channel.ValidatePair(UserName, Password);
    }

    public bool VerifySingle(string UserName)
    {
        return Channel.VerifySingle(UserName);
    }

    public bool VerifyPair(string UserName, string Password)
    {
        return Channel.VerifyPair(UserName, Password);
    }
}

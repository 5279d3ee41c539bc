using System.ServiceModel;

/// <summary>
/// The contract of the outside sign-in service that WsHttpServiceClient calls. Only the client
/// side is in this library.
/// </summary>
[ServiceContract]
public interface IServiceContract
{
    [OperationContract]
    bool ValidateSingle(string UserName);

    [OperationContract]
    bool ValidatePair(string UserName, string Password);

    [OperationContract]
    bool VerifySingle(string UserName);

    [OperationContract]
    bool VerifyPair(string UserName, string Password);
}

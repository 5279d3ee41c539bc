using System.ServiceModel;

/// <summary>
/// The user check service that WsHttpServiceClient calls: each operation answers whether the
/// user name, or the user name and password, passes the check.
/// </summary>
[ServiceContract]
internal interface IServiceContract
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

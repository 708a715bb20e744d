/*
 * WCF contract with one request-reply operation, RestartService, whose Boolean result the caller
 * waits for and receives.
 */
using PELDERIX.PrintAgent3.Models.SignalR;
using PrintServerSharedModels;
using System;
using System.ServiceModel;

namespace PELDERIX.PrintAgent3.Models.Interfaces
{
    [ServiceContract(Namespace = "http://ps3.printservice.example/")]
    public interface ICrashHandlerNamedPipeService
    {
        [OperationContract]
        Boolean RestartService();

    }
}

/*
 * Session-based WCF contract through which a client drives the agent: querying status, version,
 * settings, print queue and data folder, triggering printing, reconnect, restart and shutdown, and
 * detecting, testing or saving proxy settings. Its callback side,
 * INamedPipeServiceInboundCallback, declares only a one-way operation.
 */
using PELDERIX.PrintAgent3.Models.SignalR;
using PrintServerSharedModels;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace PELDERIX.PrintAgent3.Models.Interfaces
{
    [ServiceContract(Namespace = "http://ps.printservice.example/", SessionMode = SessionMode.Required, CallbackContract = typeof(INamedPipeServiceInboundCallback))]
    public interface INamedPipeServiceInbound
    {
        [OperationContract]
        void RegisterCallbacks();

        [OperationContract]
        String UrlLinkForAdmin();

        [OperationContract]
        string CurrentConnectionStatus();

        [OperationContract]
        void Print();

        [OperationContract]
        Boolean RefreshPrinters();

        /// <summary>
        /// Not one-way, so the client blocks until the service replies even though nothing is
        /// returned.
        /// </summary>
        [OperationContract]
        void Reconnect();

        [OperationContract]
        bool Restart();

        [OperationContract]
        void Shutdown();

        [OperationContract]
        String CurrentVersion();

        [OperationContract]
        List<PrintJob> PrintQueue();

        [OperationContract]
        ConnectionTest DetectProxy();

        /// <summary>
        /// Takes the same seven arguments as TestProxyCredentials but reports only a Boolean rather
        /// than a full ConnectionTest.
        /// </summary>
        [OperationContract]
        Boolean SaveProxyCredentials(bool useProxy, String proxy, String port, bool useAuthentication, String username, String password, String domain);

        /// <summary>
        /// Answers with a ConnectionTest so the caller gets IsSuccess plus Message and Details
        /// text.
        /// </summary>
        [OperationContract]
        ConnectionTest TestProxyCredentials(bool useProxy, String proxy, String port, bool useAuthentication, String username, String password, String domain);

        [OperationContract]
        LocalSettings CurrentSettings();

        [OperationContract]
        void AddEvent(String msg);

        [OperationContract]
        PrintAgentV3 CurrentPrintAgent();

        [OperationContract]
        String CurrentDataFolder();

    }

}

/*
 * Drives the Home tab: it shows the service connection state and forwards button commands to the
 * query connection. The first state is read from the query connection, or taken as Disconnected
 * when there is none, and later states arrive through the events connector's status event. Each
 * state change raises notifications for the state, the message and the background brush, since the
 * last two are computed from the state on every read. Both connectors come from the main view
 * model, which must have created them before this constructor runs.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using PELDERIX.PrintAgent3.Metro.Utils;
using PrintServerSharedModels;

namespace PELDERIX.PrintAgent3.Metro.ViewModels;

public class HomeTabViewModel : ViewModelBase {
    public MainWindowViewModel MainContext;

    public HomeTabViewModel(MainWindowViewModel context) {
        MainContext = context;
        Init();
    }

    private void Init() {
        // Status pushes from the events connector keep this tab current after the initial read
        // below.
        MainContext.EConnector.OnStatusChanged += Connector_OnStatusChanged;

        StatusUpdate(MainContext.QConnector.Connection?.CurrentConnectionStatus() ?? "Disconnected");
    }

    private void Connector_OnStatusChanged(string newStatus) {
        StatusUpdate(newStatus);
    }

    internal void StatusUpdate(string newStatus) {
        ConnectionState = newStatus;
        // ConnectionState has no notification of its own, so all three bound values are raised
        // here.
        RaisePropertyChanged("ConnectionStateMessage");
        RaisePropertyChanged("ConnectionState");
        RaisePropertyChanged("ConnectionStateBackground");
    }

    public string ConnectionState { get; set; }

    public string ConnectionStateMessage {
        get {
            var pa = MainContext.QConnector.Connection?.CurrentPrintAgent();
            var appendStr = pa == null ? "" : "\nSite: " + pa.SiteName + "\nInstallation: " + pa.AgentName;
            // Example: state Connected with site A and installation B gives three lines: the
            // online text, Site: A and Installation: B. Any state not listed, such as
            // Reconnecting, gives ????.
            switch (ConnectionState) {
                case "Connected":
                    return "You are connected - Online." + appendStr;
                case "Connecting":
                    return "Trying to connect..." + appendStr;
                case "Disconnected":
                    return "Disconnected - Offline!!!" + appendStr;
                default:
                    return "????";
            }
        }
    }

    public LinearGradientBrush ConnectionStateBackground {
        get {
            // Only Connected gets the green gradient; every other state, null included, falls
            // through to the orange one. Both run left to right from the colour at offset 0 to
            // white at offset 1, and a new brush is built on every read.
            if (ConnectionState == "Connected")
                return new LinearGradientBrush {
                    StartPoint = new System.Windows.Point(0, 0.5),
                    EndPoint = new System.Windows.Point(1, 0.5),
                    GradientStops = new GradientStopCollection {
                        new() { Color = Colors.White, Offset = 1 },
                        new() { Color = Colors.LimeGreen, Offset = 0 }
                    }
                };
            // alert color
            return new LinearGradientBrush {
                StartPoint = new System.Windows.Point(0, 0.5),
                EndPoint = new System.Windows.Point(1, 0.5),
                GradientStops = new GradientStopCollection {
                    new() { Color = Colors.White, Offset = 1 },
                    new() { Color = Colors.Orange, Offset = 0 }
                }
            };
        }
    }

    /// <summary>
    /// Each read builds a new RelayCommand.
    /// </summary>
    public ICommand PrintCommand => new RelayCommand(PrintCommandExecute);

    private void PrintCommandExecute() {
        // Any exception, including one from an absent connection, is only written to Trace and the
        // user sees nothing.
        try {
            Console.WriteLine("PrintCommandExecute executed");
            MainContext.QConnector.Connection.Print();
        }
        catch (Exception e) {
            Trace.Write(e);
        }
    }

    public ICommand RefreshPrintersCommand => new RelayCommand(RefreshPrintersCommandExecute);

    private void RefreshPrintersCommandExecute() {
        try {
            Console.WriteLine("RefreshPrintersCommandExecute executed");
            MainContext.QConnector.Connection.RefreshPrinters();
        }
        catch (Exception e) {
            Trace.Write(e);
        }
    }

    public ICommand ReconnectCommand => new RelayCommand(ReconnectCommandExecute);

    private void ReconnectCommandExecute() {
        try {
            Console.WriteLine("ReconnectCommandExecute executed");
            MainContext.QConnector.Connection.Reconnect();
        }
        catch (Exception e) {
            Trace.Write(e);
        }
    }

    public ICommand RestartCommand => new RelayCommand(RestartCommandExecute);

    private void RestartCommandExecute() {
        try {
            Console.WriteLine("RestartCommandExecute executed");
            MainContext.QConnector.Connection.Restart();
        }
        catch (Exception e) {
            Trace.Write(e);
        }
    }

    public ICommand OpenWebAdminCommand => new RelayCommand(OpenWebAdminCommandExecute);

    private void OpenWebAdminCommandExecute() {
        try {
            Console.WriteLine("OpenWebAdminCommandExecute executed");
            // The admin URL returned by the service is passed straight to Process.Start.
            Process.Start(MainContext.QConnector.Connection.UrlLinkForAdmin());
        }
        catch (Exception e) {
            Trace.Write(e);
        }
    }
}

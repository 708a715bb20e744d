/*
 * Root view model that opens the query and events pipe connectors, reads the initial status, then
 * builds the four tab view models around itself. The tabs read the connectors in their own
 * constructors, so the connectors must exist before the tabs are created. Status changes go
 * through UpdateStatus, which sets the status bar text and the coloured connection state and
 * forwards the state to the Home tab once it exists. Button commands here raise events for outside
 * handlers rather than calling the service.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using PELDERIX.PrintAgent3.Metro.Utils;
using PELDERIX.PrintAgent3.Models;

namespace PELDERIX.PrintAgent3.Metro.ViewModels;

public class MainWindowViewModel : ViewModelBase {
    private string _connectionState;
    private string _connectionStateColor;

    private string _statusBarMessage;

    /// <summary>
    /// These visibility flags and WindowsServiceRunning have no change notification, so the view
    /// only shows values present when it binds.
    /// </summary>
    public bool ServiceDownTabVisible { get; set; }
    public bool LoginTabVisible { get; set; }
    public bool LogsTabVisible { get; set; }
    public bool ProxyTabVisible { get; set; }
    public string Title { get; set; }
    public string VersionText { get; set; }
    public int SelectedTab { get; set; }

    /// <summary>
    /// Raises its own change so the bound status bar follows UpdateStatus.
    /// </summary>
    public string StatusBarMessage {
        get => _statusBarMessage;
        set {
            _statusBarMessage = value;
            RaisePropertyChanged("StatusBarMessage");
        }
    }

    public bool WindowsServiceRunning { get; set; }

    public string ConnectionState {
        get => _connectionState;
        set {
            _connectionState = value;
            RaisePropertyChanged("ConnectionState");
            // Connected maps to green; the three other listed states share one yellow value; any
            // other string leaves the previous colour in place.
            switch (value) {
                case "Connected":
                    ConnectionStateColor = "#149214";
                    break;
                case "Connecting":
                case "Reconnecting":
                case "Disconnected":
                    ConnectionStateColor = "#FFE4D21B";
                    break;
            }
        }
    }

    /// <summary>
    /// Holds a colour string for the view to bind; the ConnectionState setter is its only writer in
    /// this class.
    /// </summary>
    public string ConnectionStateColor {
        get => _connectionStateColor;
        set {
            _connectionStateColor = value;
            RaisePropertyChanged("ConnectionStateColor");
        }
    }

    public QueryConnector QConnector { get; set; }
    public EventsConnector EConnector { get; set; }

    public HomeTabViewModel TabHome { get; set; }
    public TabEventsViewModel TabEvents { get; set; }
    public TabQueueViewModel TabQueue { get; set; }
    public TabProxyViewModel TabProxy { get; set; }

    public MainWindowViewModel() {
        // Query connector first, since its IsConnected decides whether the initial status and
        // event log are fetched below.
        QConnector = new QueryConnector();
        QConnector.Connect();

        EConnector = new EventsConnector();
        EConnector.Connect();
        if (QConnector.IsConnected()) {
            var connectionStatus = QConnector.Connection.CurrentConnectionStatus();
            // TabHome is still null here, so UpdateStatus only sets the status bar and connection
            // state.
            UpdateStatus(connectionStatus);

            var eventLog = EConnector.Connection.EventLog();
            UpdateEventsList(eventLog);
        }

        // Disconnected only when the service could not be asked above.
        ConnectionState ??= "Disconnected";
        
        // Title and tab index are plain auto-properties set before the window binds, since
        // MainWindow assigns this object only after the constructor returns.
        Title = "Print Agent 3";
        SelectedTab = 0;
        // Tab view models are created after both connectors and receive this instance, which they
        // keep as MainContext.
        TabHome = new HomeTabViewModel(this);
        TabEvents = new TabEventsViewModel(this);
        TabQueue = new TabQueueViewModel(this);
        TabProxy = new TabProxyViewModel(this);

        // With no connection the null-conditional yields null and the text is just version
        // followed by a space.
        VersionText = "version " + QConnector.Connection?.CurrentVersion();
    }

    public delegate void ShutdownRequestHandler();

    public event ShutdownRequestHandler OnShutdownRequested;

    private void ShutdownRequested() {
        if (OnShutdownRequested != null)
            OnShutdownRequested();
    }

    public delegate void AttemptPrintRequestHandler();

    public event AttemptPrintRequestHandler OnAttemptPrintRequested;

    private void AttemptPrintRequested() {
        if (OnAttemptPrintRequested != null)
            OnAttemptPrintRequested();
    }

    public delegate void RefreshPrintersRequestHandler();

    public event RefreshPrintersRequestHandler OnRefreshPrintersRequested;

    private void RefreshPrintersRequested() {
        if (OnShutdownRequested != null)
            OnRefreshPrintersRequested();
    }

    public delegate void ReconnectRequestHandler();

    public event ReconnectRequestHandler OnReconnectRequested;

    private void ReconnectRequested() {
        if (OnShutdownRequested != null)
            OnReconnectRequested();
    }

    public delegate void RestartRequestHandler();

    public event RestartRequestHandler OnRestartRequested;

    private void RestartRequested() {
        if (OnShutdownRequested != null)
            OnRestartRequested();
    }

    public delegate void OpenWebAdminRequestHandler();

    public event OpenWebAdminRequestHandler OnOpenWebAdminRequested;

    private void OpenWebAdminRequested() {
        if (OnShutdownRequested != null)
            OnOpenWebAdminRequested();
    }

    /// <summary>
    /// Setting ConnectionState also updates ConnectionStateColor; the Home tab is skipped while it
    /// is null during construction.
    /// </summary>
    public void UpdateStatus(string newStatus) {
        StatusBarMessage = newStatus;

        ConnectionState = newStatus;
        if (TabHome != null)
            TabHome.StatusUpdate(newStatus);
    }

    public void UpdateEventsList(List<EventMessage> list) { }

    /// <summary>
    /// Each read builds a new RelayCommand that raises the matching event.
    /// </summary>
    public ICommand PrintCommand => new RelayCommand(PrintCommandExecute);

    private void PrintCommandExecute() {
        try {
            Console.WriteLine("PrintCommandExecute executed");
            // If no handler is attached, the invocation throws and the catch writes the exception
            // to Trace.
            OnAttemptPrintRequested();
        }
        catch (Exception e) {
            System.Diagnostics.Trace.Write(e);
        }
    }

    public ICommand RefreshPrintersCommand => new RelayCommand(RefreshPrintersCommandExecute);

    private void RefreshPrintersCommandExecute() {
        try {
            Console.WriteLine("RefreshPrintersCommandExecute executed");
            OnRefreshPrintersRequested();
        }
        catch (Exception e) {
            System.Diagnostics.Trace.Write(e);
        }
    }

    public ICommand ReconnectCommand => new RelayCommand(ReconnectCommandExecute);

    private void ReconnectCommandExecute() {
        try {
            Console.WriteLine("ReconnectCommandExecute executed");
            OnReconnectRequested();
        }
        catch (Exception e) {
            System.Diagnostics.Trace.Write(e);
        }
    }

    public ICommand RestartCommand => new RelayCommand(RestartCommandExecute);

    private void RestartCommandExecute() {
        try {
            Console.WriteLine("RestartCommandExecute executed");
            OnRestartRequested();
        }
        catch (Exception e) {
            System.Diagnostics.Trace.Write(e);
        }
    }

    public ICommand OpenWebAdminCommand => new RelayCommand(OpenWebAdminCommandExecute);

    private void OpenWebAdminCommandExecute() {
        try {
            Console.WriteLine("OpenWebAdminCommandExecute executed");
            OnOpenWebAdminRequested();
        }
        catch (Exception e) {
            System.Diagnostics.Trace.Write(e);
        }
    }
}

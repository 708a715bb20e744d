/*
 * Edits the service's proxy settings. Init copies the current settings, or the defaults of a new
 * LocalSettings when there is no connection, into the bound properties. The commands then send
 * these unsaved values to the service to test them, save them and reconnect, or ask it to detect a
 * proxy. Only the two toggles raise change notifications, so the text fields rely on being filled
 * before the window binds.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using PELDERIX.PrintAgent3.Models;

namespace PELDERIX.PrintAgent3.Metro.ViewModels;

public class TabProxyViewModel : ViewModelBase {
    public MainWindowViewModel MainContext;
    private bool useProxyServer;
    private bool useProxyAuthentication;
    public TabProxyViewModel(MainWindowViewModel context) {
        MainContext = context;
        Init();
    }

    private void Init() {
        var currentConfig = MainContext.QConnector.Connection?.CurrentSettings() ?? new LocalSettings();
        UseProxyServer = currentConfig.HasProxy;
        ProxyServerAddress = currentConfig.ProxyServer;
        ProxyServerPort = currentConfig.ProxyPort;
        // Authentication is shown as on only when a proxy is used and a username is set: HasProxy
        // true with an empty username gives false.
        UseProxyAuthentication = currentConfig.HasProxy && !String.IsNullOrEmpty(currentConfig.ProxyUsername);
        ProxyUsername = currentConfig.ProxyUsername;
        // ProxyDomain is not loaded here and stays null until the view sets it.
        ProxyPassword = currentConfig.ProxyPassword;
    }


    public bool UseProxyServer {
        get => useProxyServer;
        set {
            useProxyServer = value;
            RaisePropertyChanged("UseProxyServer");
        }
    }

    public bool UseProxyAuthentication {
        get => useProxyAuthentication;
        set {
            useProxyAuthentication = value;
            RaisePropertyChanged("UseProxyAuthentication");
        }
    }

    public string ProxyServerAddress { get; set; }
    public string ProxyServerPort { get; set; }
    public string ProxyUsername { get; set; }
    public string ProxyPassword { get; set; }
    public string ProxyDomain { get; set; }

    public ICommand ApplyChangesCommand => new RelayCommand(ApplyChangesCommandExecute);

    private void ApplyChangesCommandExecute() {
        try {
            Console.WriteLine("ApplyChangesCommandExecute executed");


            Trace.Write(UseProxyServer);
            MainContext.QConnector.Connection.SaveProxyCredentials(UseProxyServer, ProxyServerAddress
                , ProxyServerPort, UseProxyAuthentication, ProxyUsername, ProxyPassword, ProxyDomain);
            // Reconnect runs only after the save call returns; if either throws, the message goes
            // to a message box as well as Trace, unlike the other commands.
            MainContext.QConnector.Connection.Reconnect();
        }
        catch (Exception e) {
            Trace.Write(e);
            MessageBox.Show(e.Message, "Proxy Settings", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    public ICommand DetectCommand => new RelayCommand(DetectCommandExecute);

    private void DetectCommandExecute() {
        try {
            Console.WriteLine("DetectCommandExecute executed");

            Trace.Write(UseProxyServer);
            // Shows the Details text of the service's proxy detection result.
            MessageBox.Show(
                MainContext.QConnector.Connection.DetectProxy().Details, "Proxy Check"
                , MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        catch (Exception e) {
            Trace.Write(e);
        }
    }

    public ICommand TestCommand => new RelayCommand(TestCommandExecute);

    private void TestCommandExecute() {
        // Failures here are only traced, so a failed test shows no dialog.
        try {
            Console.WriteLine("TestCommandExecute executed");

            Trace.Write(UseProxyServer);
            // Tests the current form values, which need not have been saved yet.
            MessageBox.Show(
                MainContext.QConnector.Connection.TestProxyCredentials(UseProxyServer, ProxyServerAddress
                , ProxyServerPort, UseProxyAuthentication, ProxyUsername, ProxyPassword, ProxyDomain).Details, "Proxy Check"
                , MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        catch (Exception e) {
            Trace.Write(e);
        }
    }

    public ICommand OpenConfigFolderCommand => new RelayCommand(OpenConfigFolderCommandExecute);

    private void OpenConfigFolderCommandExecute() {
        try {
            Console.WriteLine("OpenConfigFolderCommandExecute executed");

            Trace.Write(UseProxyServer);
            string fileLocation = MainContext.QConnector.Connection.CurrentDataFolder(); 
            // The folder path is wrapped in quotes so Explorer gets it as one argument even when
            // it has spaces.
            Process.Start(new ProcessStartInfo() {Arguments= "\"" + fileLocation + "\"", FileName = "explorer.exe"});
        }
        catch (Exception e) {
            Trace.Write(e);
        }
    }
}

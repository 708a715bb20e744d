/*
 * Holds the Events tab list, replaced whole each time the events connector pushes a new log.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using PELDERIX.PrintAgent3.Metro.Utils;
using PELDERIX.PrintAgent3.Models;

namespace PELDERIX.PrintAgent3.Metro.ViewModels;

public class TabEventsViewModel : ViewModelBase {
    public MainWindowViewModel MainContext;

    private List<EventMessage> _events;

    public TabEventsViewModel(MainWindowViewModel context) {
        MainContext = context;
        Init();
    }

    private void Init() {
        MainContext.EConnector.OnLogMessageReceived += Connector_OnLogMessageReceived;

        // When the query connection exists, records the UI opening as an event in the service.
        MainContext.QConnector.Connection?.AddEvent("Opened UI Interface");
    }

    private void Connector_OnLogMessageReceived(List<EventMessage> list) {
        EventLogs = list;
    }

    public List<EventMessage> EventLogs {
        // Never returns null, so bindings see an empty list before the first push.
        get { return _events ?? new List<EventMessage>(); }
        set {
            _events = value;
            RaisePropertyChanged("EventLogs");
        }
    }
}

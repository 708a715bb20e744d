/*
 * Shows the print queue, read once from the query connection when the tab is built.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using PrintServerSharedModels;

namespace PELDERIX.PrintAgent3.Metro.ViewModels;

public class TabQueueViewModel : ViewModelBase {
    public MainWindowViewModel MainContext;

    private List<PrintJob> _queue;

    public TabQueueViewModel(MainWindowViewModel context) {
        MainContext = context;
        Init();
    }

    private void Init() {
        CurrentQueue = MainContext.QConnector.Connection?.PrintQueue();
    }

    public List<PrintJob> CurrentQueue {
        // A null queue, as when there is no connection, reads as an empty list.
        get { return _queue ?? new List<PrintJob>(); }
        set {
            _queue = value;
            RaisePropertyChanged("CurrentQueue");
        }
    }
}

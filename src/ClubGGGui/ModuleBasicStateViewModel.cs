/*
 * Binding source of the main window: the language picker from LanguagesViewModel, plus the native
 * module's hand totals and the tables it serves. Every setter raises a change notification, so the
 * window follows each updater tick.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Common.App;

namespace ClubGGGui
{
    class ModuleBasicStateViewModel : LanguagesViewModel
    {
        private int _handsTotal;
        private int _errorHands;
        private int _processPID;

        public int HandsTotal
        {
            get { return _handsTotal; }
            set
            {
                _handsTotal = value;
                OnPropertyChanged();
            }
        }

        public int ErrorHands
        {
            get { return _errorHands; }
            set
            {
                _errorHands = value;
                OnPropertyChanged();
            }
        }

        public int ProcessPID
        {
            get { return _processPID; }
            set
            {
                _processPID = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<ModuleBasicTableStateViewModel> OpenedTables { get; } = new ObservableCollection<ModuleBasicTableStateViewModel>();
    }

    /// <summary>
    /// One row of the tables grid, matched to the module's tables by window handle.
    /// </summary>
    class ModuleBasicTableStateViewModel : INotifyPropertyChanged
    {
        private IntPtr _hWnd;
        private int _nHands;
        private bool _isNeedReopen;
        private string _tableDescription;

        public IntPtr HWnd
        {
            get { return _hWnd; }
            set
            {
                _hWnd = value;
                OnPropertyChanged();
            }
        }

        public int NHands
        {
            get { return _nHands; }
            set
            {
                _nHands = value;
                OnPropertyChanged();
            }
        }

        public bool IsNeedReopen
        {
            get { return _isNeedReopen; }
            set
            {
                _isNeedReopen = value;
                OnPropertyChanged();
            }
        }

        public string TableDescription
        {
            get { return _tableDescription; }
            set
            {
                _tableDescription = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
    }
}

/*
 * Holds one coordinate row of a transformation group: a source and a target CoordinateViewModel,
 * the warnings or error from transforming it, and a status that picks the row's background brush.
 * The group supplies the service provider and the conversion's from and to coordinate systems, and
 * SetGroup passes these into both coordinate view models. When the static AddedCoordinateGroup is
 * set, it overrides the group a cell ends up in. Changes inside FromCoordinate are raised again as
 * a change of the FromCoordinate property, and InfoCommand opens an error or warnings dialog
 * through the group's dialog service, depending on Status.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GTransGUI.ViewModel.Dialogs;

namespace GTransGUI.ViewModel
{
    public class CellData : ViewModelBase
    {

        #region Constructor
        /// <summary>
        /// Creates both coordinate view models without a service provider or coordinate systems;
        /// SetGroup has to run later to set them up.
        /// </summary>
        public CellData()
        {
            FromCoordinate = new CoordinateViewModel();
            ToCoordinate = new CoordinateViewModel();
            Warnings = new List<GTransCLR.GTransWarning>();
            FromCoordinate.PropertyChanged += FromCoordinateChanged;
        }

        /// <summary>
        /// Sets up the coordinates with the group's from and to systems, then calls SetGroup, which
        /// runs the same setup again and also assigns Group.
        /// </summary>
        public CellData(GroupInfo groupInfo)
        {
            FromCoordinate = new CoordinateViewModel(groupInfo.ServiceProvider,
                    groupInfo.Conversion.FromCoordinateSystem);

            ToCoordinate = new CoordinateViewModel(groupInfo.ServiceProvider,
                    groupInfo.Conversion.ToCoordinateSystem);

            Warnings = new List<GTransCLR.GTransWarning>();
            FromCoordinate.PropertyChanged += FromCoordinateChanged;

            SetGroup(groupInfo);
        }
        #endregion Constructor

        #region Public functions

        /// <summary>
        /// Re-runs Setup on both existing coordinate view models and clears the selection. Group is
        /// first set to groupInfo, but if the static AddedCoordinateGroup is non-null it ends up as
        /// that group, while the coordinates keep the systems taken from groupInfo.
        /// </summary>
        public void SetGroup(GroupInfo groupInfo)
        {
            Group = groupInfo;
            FromCoordinate.Setup(groupInfo.ServiceProvider, groupInfo.Conversion.FromCoordinateSystem);
            ToCoordinate.Setup(groupInfo.ServiceProvider, groupInfo.Conversion.ToCoordinateSystem);
            IsSelected = false;
            if (AddedCoordinateGroup != null)
                Group = AddedCoordinateGroup;
        }
        #endregion Public functions


        #region Public properties
        /// <summary>
        /// Filled by code outside this class; only ShowInfo reads it here, when Status is Warnings.
        /// </summary>
        public List<GTransCLR.GTransWarning> Warnings { get; private set; }
        public GTransCLR.GTransError Error { get; set; }
        public bool HasWarnings => Warnings.Any();

        /// <summary>
        /// Only a real change recomputes the brush and raises notifications, and IsStatusOk is
        /// raised too because it is derived from _status.
        /// </summary>
        public StatusEnum Status
        {
            get => _status;
            set
            {
                if(_status != value)
                {
                    _status = value;
                    SetBackgroundColor();
                    OnPropertyChanged(nameof(Status));
                    OnPropertyChanged(nameof(IsStatusOk));
                }
            }
        }

        public bool IsStatusOk => _status == StatusEnum.Ok;
        
        public string StatusString 
        {
            get => _statusString;
            set
            {
                if(_statusString != value)
                {
                    _statusString = value;
                    OnPropertyChanged(nameof(StatusString));
                }
            }
        }
        

        /// <summary>
        /// Written only by SetBackgroundColor, which runs whenever Status changes.
        /// </summary>
        public System.Windows.Media.Brush BackgroundColor 
        { 
            get => _backgroundColor;
            private set
            {
                if(_backgroundColor != value)
                {
                    _backgroundColor = value;
                    OnPropertyChanged(nameof(BackgroundColor));
                }
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if(_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public enum StatusEnum
        {
            NotComputed,
            Ok,
            Warnings,
            Error
        }

        #endregion Public properties

        #region Private methods
        /// <summary>
        /// Maps Error to red, Warnings to yellow, Ok to white and NotComputed to chocolate. A new
        /// cell already holds NotComputed, the enum's first value, so the chocolate brush appears
        /// only after the status moves back to NotComputed from another value.
        /// </summary>
        private void SetBackgroundColor()
        {
            if (Status == StatusEnum.Error)
            {
                BackgroundColor = Brushes.Red;
                return;
            }
            if (Status == StatusEnum.Warnings)
            {
                BackgroundColor = Brushes.Yellow;
                return;
            }
            if (Status == StatusEnum.Ok)
            {
                BackgroundColor = Brushes.White;
                return;
            }
            if(Status == StatusEnum.NotComputed)
            {
                BackgroundColor = Brushes.Chocolate;
                return;
            }
        }
        #endregion Private methods

        #region Event handlers
        /// <summary>
        /// Any property change inside the source coordinate is reported as a change of the whole
        /// FromCoordinate property, so bindings on the row refresh.
        /// </summary>
        private void FromCoordinateChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(FromCoordinate), true);
        }
        #endregion Event handlers



        #region ICommands

        /// <summary>
        /// The command is created on first access and reused afterwards; it can always execute.
        /// </summary>
        public ICommand InfoCommand
        {
            get
            {
                if (_infoCommand == null)
                    _infoCommand = new RelayCommand(param =>
                    {
                        ShowInfo();
                    }, param => true);

                return _infoCommand;
            }
        }

        /// <summary>
        /// Does nothing unless Group, its service provider and the dialog service are all present.
        /// For Error it shows an OK-only message box with StatusString as the message. For Warnings
        /// it shows the warnings dialog built from the Warnings list. Ok and NotComputed open no
        /// dialog.
        /// </summary>
        private void ShowInfo()
        {
            if (Group != null && Group.ServiceProvider !=null && Group.ServiceProvider.DialogService != null)
            {
                string caption = "";
                if (Status == StatusEnum.Error)
                {
                    caption = Properties.ResourceKeys.CoordinateError;

                    var vm = new GTransMessageBoxViewModel();
                    vm.Caption = caption;
                    vm.Message = this.StatusString;
                    vm.Header = Properties.ResourceKeys.Message;
                    vm.OkOnly = true;

                    // Both dialogs are owned by the workspace that the workspace handler currently
                    // has selected.
                    var workspace = Group.ServiceProvider.WorkspaceHandler.SelectedWorkSpace;

                    Group.ServiceProvider.DialogService.ShowDialog(workspace, vm);

                    return;

                }
                if (Status == StatusEnum.Warnings)
                {

                    var vm = new GTransWarningMessageViewModel(Warnings, Group.ServiceProvider);

                    var workspace = Group.ServiceProvider.WorkspaceHandler.SelectedWorkSpace;

                    Group.ServiceProvider.DialogService.ShowDialog(workspace, vm);

                    return;
                }
                caption = Properties.ResourceKeys.Ok;
            }
            return;
        }
        #endregion ICommands



        #region Fields
        private string _id;
        CoordinateViewModel _fromCoordinate;
        CoordinateViewModel _toCoordinate;
        GroupInfo _groupInfo;
        bool _isSelected;
        StatusEnum _status;
        string _statusString;
        Brush _backgroundColor;
        /// <summary>
        /// Static, so one value is shared by every CellData instance; SetGroup reads it on each
        /// call.
        /// </summary>
        public static GroupInfo AddedCoordinateGroup;
        RelayCommand _infoCommand;
        #endregion Fields

        #region Public properties

        public string Id 
        { 
            get => _id;
            set
            {
                if(value != _id)
                {
                    _id = value;
                    OnPropertyChanged(nameof(Id), true);
                }
            }
        }
        /// <summary>
        /// Assigned by SetGroup and by GroupInfo.AddRange, which points added cells back at their
        /// group.
        /// </summary>
        public GroupInfo Group 
        { 
            get => _groupInfo;
            set
            {
                if(value != _groupInfo)
                {
                    _groupInfo = value;
                    OnPropertyChanged(nameof(Group), true);
                }
            }
        }
        /// <summary>
        /// Detaches the handler from the old coordinate before attaching it to the new one, so the
        /// replaced view model no longer raises changes on this cell.
        /// </summary>
        public CoordinateViewModel FromCoordinate 
        { 
            get => _fromCoordinate;
            set
            {
                if(_fromCoordinate != value)
                {
                    if (_fromCoordinate != null)
                        _fromCoordinate.PropertyChanged -= FromCoordinateChanged;

                    _fromCoordinate = value;
                    FromCoordinate.PropertyChanged += FromCoordinateChanged;
                    OnPropertyChanged(nameof(FromCoordinate), true);
                }
            }
        }
        /// <summary>
        /// Unlike FromCoordinate, no handler is attached here, so changes inside the target
        /// coordinate are not raised again on this cell.
        /// </summary>
        public CoordinateViewModel ToCoordinate 
        { 
            get => _toCoordinate;
            set
            {
                if(_toCoordinate != value)
                {
                    _toCoordinate = value;
                    OnPropertyChanged(nameof(ToCoordinate), true);
                    

                }

            }
        }
        #endregion Public properties
    }
}

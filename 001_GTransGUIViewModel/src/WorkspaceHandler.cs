using GTransCLR;
using GTransGUI.ViewModel;
using GTransGUI.ViewModel.CoordinateConversionCreate;
using GTransGUI.ViewModel.Dialogs;
using GTransGUI.ViewModel.Events;
using MvvmDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace GTransGUI.ViewModel
{
    /// <summary>
    /// Functionality for handling the different types of workspaces in the GUI.
    /// Each workspace is a new ViewModel that is shown in the LHS panel in the GUI
    /// </summary>
    public class WorkspaceHandler : ViewModelBase, IWorkspaceHandler, ISubscribeTo<DatabaseChangedEvent>
    {
        /// <summary>
        /// The names of the different workspaces used
        /// If you add a new workspace with a new workspaceName, you will need to edit the setWorkspace method in the workspace handler
        /// </summary>
        public enum WorkspaceNames
        {
            /// <summary>
            /// These values index _workSpaces: FindConversionWS 0, TransformWS 1,
            /// CreateConversionWS 2, EstimateWS 3. Setup adds the workspaces in exactly this order,
            /// so reordering the enum breaks every WorkSpaces[(int)name] lookup.
            /// </summary>
            FindConversionWS,
            TransformWS,
            CreateConversionWS,
            EstimateWS
        }

        #region Public Properties

        /// <summary>
        /// This is the definition of the conversion mode
        /// Create - we are creating a new conversion
        /// Edit - editing the metaData of an existing conversion
        /// </summary>
        public SelectedConversionModeEnum SelectedConversionMode { get; set; }

        /// <summary>
        /// Describes if any of the opened conversions are in a modified state
        /// </summary>
        public bool CurrentConversionModified
        {
            // This is based on the conversion's CanSave, not on membership in
            // _modifiedConversions.
            get
            { return SelectedCoordinateConversionVM != null && SelectedCoordinateConversionVM.CanSave; }
        }

        /// <summary>
        /// Describes if any of the conversions have been modified
        /// </summary>
        public bool HasModifiedConversions
        {
            // Locked conversions count here too, because the property-changed handler records
            // Locked as well as Modified.
            get { return _modifiedConversions.Count > 0; }
        }

        /// <summary>
        /// All the workspaces with index corresponding to the workspaceNames
        /// </summary>
        public ObservableCollection<WorkSpaceBase> WorkSpaces
        {
            // Slots 1 and 2 (Transform and Create) hold null. Those workspaces exist per
            // conversion in the two dictionaries.
            get { return _workSpaces; }
        }

        /// <summary>
        /// The selected work space
        /// </summary>
        public WorkSpaceBase SelectedWorkSpace
        {
            // No PropertyChanged is raised for this property. Changes are announced only through
            // WorkspaceSelectedEvent.
            get { return _selectedWorkspace; }
        }

        /// <summary>
        /// The selected coordinate conversion
        /// The getter just returns the underlying variable
        /// When we set the SelectedCoordinateConversionVM, we perform additional functionality, such as adding a Transform and Create workspace
        /// and assigning this handler as a subscriber of all conversionsVMs modified events
        /// </summary>
        public CoordinateConversionViewModel SelectedCoordinateConversionVM
        {
            get { return _selectedConversionVM; }
            private set
            {
                // Assigning the same reference again does nothing, and no selection event is
                // published.
                if (this._selectedConversionVM != value)
                {
                    this._selectedConversionVM = value;

                    //if this set function is called multiple times with the same input, we don't want to do anything:
                    if (_selectedConversionVM != null && _selectedConversionVM.CoordinateConversion != null
                        && !_transformWSDictionary.ContainsKey(_selectedConversionVM))
                    {
                        // A conversion that was already modified before it was first selected
                        // would otherwise be missed, since its earlier change raised no event
                        // here.
                        if (_selectedConversionVM.CurrentStatus == GTransObjectViewModel.ObjectStatus.Modified)
                            _modifiedConversions.Add(_selectedConversionVM);

                        // Each close path in CloseCoordinateConversions unsubscribes this handler
                        // again.
                        _selectedConversionVM.PropertyChanged += CoordinateConversionVM_PropertyChanged;
                        var transformWS = new WSTransformCoordinateConversionViewModel(_serviceProvider, _selectedConversionVM);
                        // Dictionary.Add throws on a duplicate key. The ContainsKey check above
                        // ensures this block runs once per conversion.
                        _transformWSDictionary.Add(_selectedConversionVM, transformWS);

                        // The create dictionary is not checked separately. It stays in step with
                        // the transform dictionary because both are filled here together.
                        var createWS = new WSCreateCoordinateConversionViewModel(_serviceProvider, _selectedConversionVM);
                        _createWSDictionary.Add(_selectedConversionVM, createWS);
                    }

                    // This is also published when the selection becomes null.
                    _eventAggregator.PublishEvent(new CoordinateConversionsSelectedEvent { SelectedCoordinateConversion = _selectedConversionVM });
                }
            }
        }

        #endregion Public Properties

        #region Public Functions

        /// <summary>
        /// Keeps track of the conversions that become modified or locked
        /// </summary>
        private void CoordinateConversionVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Senders of any other type are ignored.
            var conversionVM = sender as CoordinateConversionViewModel;
            if (conversionVM != null)
            {
                // Any property change re-checks the status. Entries are never removed here; they
                // leave the list only through a save or a close.
                if (conversionVM.CurrentStatus == GTransObjectViewModel.ObjectStatus.Modified
                    || conversionVM.CurrentStatus == GTransObjectViewModel.ObjectStatus.Locked)
                {
                    // Checking Contains keeps each conversion in the list at most once.
                    if (!_modifiedConversions.Contains(conversionVM))
                        _modifiedConversions.Add(conversionVM);
                }
            }
        }

        /// <summary>
        /// Checks if the conversion can be saved,
        /// </summary>
        /// <returns></returns>
        public bool LockCurrentConversion()
        {
            // A conversion must be selected, or this throws. A false result can follow a
            // successful lock if status propagation then fails.
            if (SelectedCoordinateConversionVM.CoordinateConversion.LockConversion())
            {
                if (!SelectedCoordinateConversionVM.PropagateStatus(GTransObjectViewModel.ObjectStatus.Locked))
                    return false;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// This removes the conversion and the corresponding Transform WS
        /// </summary>
        /// <param name="conversionVM"></param>
        private void RemoveConversion(CoordinateConversionViewModel conversionVM)
        {
            if (_transformWSDictionary.ContainsKey(conversionVM))
                _transformWSDictionary.Remove(conversionVM);
        }

        /// <summary>
        /// generic method for adding a susbcriber to this handler
        /// </summary>
        /// <typeparam name="T">Type of event</typeparam>
        /// <param name="subscriber"></param>
        public void AddSubscriber<T>(ISubscribeTo<T> subscriber)
        {
            // Subscribers receive the CoordinateConversionsSelectedEvent and
            // WorkspaceSelectedEvent published by this handler.
            _eventAggregator.AddSubscriber<T>(subscriber);
        }

        /// <summary>
        /// Whenever we have a conversion open and we want to edit it, we call this.
        /// </summary>
        /// <param name="coordinateConversionVM">Input conversion VM</param>
        /// <param name="parent">The Window from where this method is called</param>
        public void EditCoordinateConversion(CoordinateConversionViewModel coordinateConversionVM, ViewModelBase parent)
        {
            // The mode is set before switching, so it is already Edit when WorkspaceSelectedEvent
            // goes out.
            SelectedConversionMode = SelectedConversionModeEnum.Edit;
            SetWorkspace(WorkspaceNames.CreateConversionWS, parent, coordinateConversionVM);
        }

        /// <summary>
        /// From the selection workspace, we can call this method to open one or more conversions
        /// </summary>
        /// <param name="coordinateConversionVM">The conversion to be opened</param>
        /// <param name="parent">The Window from where this method is called</param>
        /// <param name="openWorkspace">Flag determining we should open a dependent workspace. We might want to load a conversion without opening a dependent workspace (for instance in multi load)</param>
        public void OpenCoordinateConversion(CoordinateConversionViewModel coordinateConversionVM, ViewModelBase parent, bool openWorkspace)
        {
            // Selecting the conversion creates its transform and create workspaces even when
            // openWorkspace is false.
            SelectedCoordinateConversionVM = coordinateConversionVM;

            // Opening returns to the find workspace, not the transform workspace.
            if (openWorkspace)
                SetWorkspace(WorkspaceNames.FindConversionWS, parent, coordinateConversionVM);

        }

        /// <summary>
        /// Selects the conversion (null clears the selection) without switching workspace.
        /// </summary>
        public void OpenCoordinateConversion(CoordinateConversionViewModel coordinateConversionVM)
        {
            OpenCoordinateConversion(coordinateConversionVM, null, false);
        }

        /// <summary>
        /// Closes conversions on one of three criteria as described in the enum ConversionSelectionEnum
        /// </summary>
        /// <param name="selection"> Input selection between Current, All, and AllButCurrent</param>
        /// <param name="owner">The owner of the dialog, given as the calling for the question on wether to save or not</param>
        /// <param name="force">Overrides the question on whether or not to save conversions </param>
        /// <returns>False if user pressed cancel when questioned on whether or not to save</returns>
        public bool CloseCoordinateConversions(ConversionSelectionEnum selection, ViewModelBase owner, bool force = false)
        {
            //in all cases, we create a list of all the conversions from the selection workspace wanted to close
            List<CoordinateConversionViewModel> openConversions = _selectionWS.OpenConversions.ToList();

            //firstly, if there are unsaved conversions, we add a question dilogbox and allow the user to cancel any interaction
            if(HasModifiedConversions && !force)
            {
                // With Current, the question is skipped when only other conversions are modified.
                bool showQuestion = true;
                if (selection == ConversionSelectionEnum.Current)
                    if (!CurrentConversionModified)
                    {
                        showQuestion = false;
                    }
                if(selection == ConversionSelectionEnum.AllButCurrent)
                {
                    // With AllButCurrent, the question is skipped when the current conversion is
                    // the only modified one.
                    if (CurrentConversionModified && _modifiedConversions.Count == 1 && _modifiedConversions.Contains(SelectedCoordinateConversionVM))
                        showQuestion = false;
                }
                if (showQuestion)
                {
                    //question dialog
                    var dialog = new GTransMessageBoxViewModel();
                    dialog.Caption = Properties.ResourceKeys.Warning;
                    dialog.Message = Properties.Resource.WarningCloseModifiedConversions;
                    dialog.Header = Properties.ResourceKeys.Message;
                    // ShowDialog returns bool?. A null result, such as the dialog being closed, is
                    // treated as cancel.
                    var messageResult = _serviceProvider.DialogService.ShowDialog(owner, dialog);

                    //using the return value from the OK dialog we distinguish between pressing OK/YES and cancel.
                    if (messageResult != true)
                        //return if we press cancel
                        return false;
                }
            }

            //if we get to this point we want to close at least some conversions
            bool returnStatus = true; //retVal gets returned; from the closing of the conversions in the selection WS
            // Using &= still calls every close, so one failure does not stop the rest from
            // closing.
            if (selection == ConversionSelectionEnum.All)
            {
                // The create workspace of the conversion being edited is taken before closing
                // clears the selection.
                var createWorkspaceVM = _createWSDictionary.FirstOrDefault(ws => ws.Key == SelectedCoordinateConversionVM).Value;
                // Iterating a snapshot keeps closing from altering the sequence being enumerated.
                foreach (CoordinateConversionViewModel coordinateConversionVM in openConversions.ToList())
                {
                    coordinateConversionVM.PropertyChanged -= CoordinateConversionVM_PropertyChanged;
                    returnStatus &= _selectionWS.CloseCoordinateConversion(coordinateConversionVM);
                }

                //if we close all, we also reset the cwsc VM in the same way we do with the selection case
                createWorkspaceVM?.DiscardConversion(false);
                // The list is cleared whether or not each close succeeded.
                _modifiedConversions.Clear();
                // This publishes a selection event with a null conversion.
                SelectedCoordinateConversionVM = null;
            }
            else if (selection == ConversionSelectionEnum.Current)
            {
                // Requires a selected conversion. The selection is not cleared after it is closed.
                SelectedCoordinateConversionVM.PropertyChanged -= CoordinateConversionVM_PropertyChanged;
                if (CurrentConversionModified)
                    _modifiedConversions.Remove(SelectedCoordinateConversionVM);
                returnStatus &= _selectionWS.CloseCoordinateConversion(SelectedCoordinateConversionVM);
            }
            else if (selection == ConversionSelectionEnum.AllButCurrent)
            {
                // Conversions are compared by reference.
                var toBeClosed = openConversions.Where(t => t != SelectedCoordinateConversionVM).ToArray();

                foreach (CoordinateConversionViewModel coordinateConversionVM in toBeClosed.ToList())
                {
                    coordinateConversionVM.PropertyChanged -= CoordinateConversionVM_PropertyChanged;
                    returnStatus &= _selectionWS.CloseCoordinateConversion(coordinateConversionVM);
                    // Each conversion is removed from the modified list even if its close returned
                    // false.
                    _modifiedConversions.Remove(coordinateConversionVM);
                }
            }

            // False if any close failed. The cancel path has already returned false above.
            return returnStatus;
        }

        /// <summary>
        /// Method for saving one or more conversions from the selection workspace
        /// </summary>
        /// <param name="selection"></param>
        public void SaveCoordinateConversions(ConversionSelectionEnum selection)
        {
            // Collects the names of conversions whose save failed, for a single error dialog.
            List<string> messages = new List<string>();
            //this selection is straightforward; call the save command directly through the conversion VM
            if (selection == ConversionSelectionEnum.Current)
            {
                // Requires a selected conversion.
                if (SelectedCoordinateConversionVM.Save())
                    _modifiedConversions.Remove(SelectedCoordinateConversionVM);
                else
                    messages.Add(SelectedCoordinateConversionVM.Name);
            }
            else if (selection == ConversionSelectionEnum.All)
            {
                List<CoordinateConversionViewModel> successConversions = new List<CoordinateConversionViewModel>();
                // Successes are collected first, because removing from _modifiedConversions inside
                // this loop would break the enumeration.
                foreach (var conversion in _modifiedConversions)
                {
                    if (conversion.Save())
                        successConversions.Add(conversion);
                    else
                        messages.Add(conversion.Name);
                }
                //if save was successful; remove it from the modifiedConversions list
                foreach (var conversion in successConversions)
                {
                    // This compares by name. A saved conversion that shares a name with a failed
                    // one stays in the list.
                    if (!messages.Contains(conversion.Name))
                        _modifiedConversions.Remove(conversion);
                }
            }

            // Failures are shown in one dialog owned by the main window, whichever window started
            // the save.
            if (messages.Count > 0)
            {
                // For example, failures "A" and "B" become "A\nB", one name per line.
                var s = string.Join("\n", messages);
                //message dialog
                var dialog = new GTransMessageBoxViewModel();
                dialog.Caption = Properties.ResourceKeys.Error;
                dialog.Message = String.Format(Properties.Resource.ErrorCouldNotSaveConversions, s);
                dialog.Header = Properties.ResourceKeys.Message;
                dialog.OkOnly = true;
                _serviceProvider.DialogService.ShowDialog(_mainWindow, dialog);
            }
        }

        /// <summary>
        /// Set the workspace in the GUI
        /// This method is called from all places in the GUI whenever we change the workspace
        /// </summary>
        /// <param name="workspaceName"> Workspace to change to</param>
        /// <param name="parent"> Windows from which this method is called</param>
        /// <param name="coordinateConversionVM"> The conversion to open, optional. If null, the SelectedCoordinateConversionVM is used to select workspace (or the current conversion in the transformation WS)</param>
        /// <returns>False when the workspace needs a selected conversion and none is selected.</returns>
        public bool SetWorkspace(WorkspaceNames workspaceName, ViewModelBase parent, CoordinateConversionViewModel coordinateConversionVM = null)
        {

            // The transform workspace needs a selected conversion. Without one, a warning is shown
            // and no event is published.
            if (workspaceName == WorkspaceNames.TransformWS)
            {
                if (_selectedConversionVM == null)
                {
                    var dialog = new GTransMessageBoxViewModel();
                    dialog.Caption = Properties.ResourceKeys.Warning;
                    dialog.Message = Properties.Resource.WarningConversionNotSelected;
                    dialog.Header = Properties.ResourceKeys.Message;
                    dialog.OkOnly = true;
                    _serviceProvider.DialogService.ShowDialog(parent, dialog);
                    return false;
                }
                else
                {
                    // Throws if the selected conversion has no entry, which happens when its
                    // CoordinateConversion was null at selection time.
                    var workspace = _transformWSDictionary[_selectedConversionVM];
                    _selectedWorkspace = workspace;
                }
            }

            else if (workspaceName == WorkspaceNames.CreateConversionWS)
            {
                if (coordinateConversionVM != null)
                {
                    // The setter builds this conversion's workspaces, so the lookup below finds an
                    // entry whenever CoordinateConversion is not null.
                    SelectedCoordinateConversionVM = coordinateConversionVM;
                    //...and configure it if we send an input conversion
                    var workspace = _createWSDictionary[_selectedConversionVM];
                    _selectedWorkspace = workspace;
                }
                else
                {
                    // With no input conversion, the current selection is used. If there is none,
                    // this warns and returns.
                    if (_selectedConversionVM == null)
                    {
                        var dialog = new GTransMessageBoxViewModel();
                        dialog.Caption = Properties.ResourceKeys.Warning;
                        dialog.Message = Properties.Resource.WarningConversionNotSelected;
                        dialog.Header = Properties.ResourceKeys.Message;
                        dialog.OkOnly = true;
                        _serviceProvider.DialogService.ShowDialog(parent, dialog);
                        return false;
                    }
                    else
                    {
                        var workspace = _createWSDictionary[_selectedConversionVM];
                        _selectedWorkspace = workspace;
                    }
                }


            }

            else
                _selectedWorkspace = _workSpaces[(int)workspaceName];
            // Only reached when a workspace was chosen. The early returns above skip this event.
            _eventAggregator.PublishEvent(new WorkspaceSelectedEvent { WorkspaceName = workspaceName, SelectedWorkspace = _selectedWorkspace });
            return true;
        }


        /// <summary>
        /// Clearing first makes HasModifiedConversions false, so the close below asks no question
        /// and unsaved changes are discarded.
        /// </summary>
        public void Handle(DatabaseChangedEvent e)
        {
            _modifiedConversions.Clear();

            // The handler itself is passed as the owner because no window is available here.
            CloseCoordinateConversions(ConversionSelectionEnum.All, this);

            SetWorkspace(WorkspaceNames.FindConversionWS, this);
        }

        #endregion Public Functions

        #region Member Variables

        /// <summary>
        /// All the ViewModels that take care of presenting the workspaces in the GUI
        /// </summary>
        ObservableCollection<WorkSpaceBase> _workSpaces;

        /// <summary>
        /// The workspace for selecting which conversions to open or close
        /// This is the only workspace where specific functionality in the workspace handler exists
        /// </summary>
        WSCoordinateConversionSelectionViewModel _selectionWS;

        /// <summary>
        /// Observable collection of te conversion metadata
        /// </summary>
        ObservableCollection<CoordinateConversionMetaData> _coordinateConversionsMetaData;

        /// <summary>
        /// Observable collection of all coordinate systems
        /// </summary>
        private ObservableCollection<CoordinateSystem> _coordinateSystems;

        /// <summary>
        /// Private reference to the selected workspace
        /// </summary>
        WorkSpaceBase _selectedWorkspace;

        /// <summary>
        /// Private reference to the selected conversion VM
        /// </summary>
        CoordinateConversionViewModel _selectedConversionVM;

        /// <summary>
        /// Functionality for managing and distributing events between the handler a subscribers
        /// </summary>
        EventAggregator _eventAggregator;

        /// <summary>
        /// Dictionary for mapping Coordinate Convresion VMs and Transform view models
        /// </summary>
        Dictionary<CoordinateConversionViewModel, WSTransformCoordinateConversionViewModel> _transformWSDictionary;

        /// <summary>
        /// Dictionary for mapping Coordinate Convresion VMs and Create view models
        /// </summary>
        Dictionary<CoordinateConversionViewModel, WSCreateCoordinateConversionViewModel> _createWSDictionary;

        /// <summary>
        /// List of conversions that have been modified and have (possibly) unsaved information
        /// We use this to determine whether ot not to ask the user to save when the app is closing
        /// </summary>
        List<CoordinateConversionViewModel> _modifiedConversions;

        IGTServiceProvider _serviceProvider;

        //current view, needs to be injected to get the Dialog service right.
        ViewModelBase _mainWindow;

        #endregion Member Variables

        #region Constructors

        /// <summary>
        /// Everything is null until Setup runs, so no other member may be used before then.
        /// </summary>
        public WorkspaceHandler() { }
        /// <summary>
        /// Setup function
        /// </summary>
        /// <param name="serviceProvider">GT service provider</param>
        /// <param name="mainWindow">The main window view model, used as owner of dialogs</param>
        public void Setup(IGTServiceProvider serviceProvider, ViewModelBase mainWindow)
        {
            _serviceProvider = serviceProvider;
            _mainWindow = mainWindow;

            // The handler subscribes for database changes before its own collections are created.
            _serviceProvider.DatabaseHandler.AddSubscriber<DatabaseChangedEvent>(this);
            _workSpaces = new ObservableCollection<WorkSpaceBase>();
            _modifiedConversions = new List<CoordinateConversionViewModel>();

            // Must exist before the SetWorkspace call at the end of Setup, which publishes an
            // event.
            _eventAggregator = new EventAggregator();

            //#1 FindConversionWS
            _selectionWS = new WSCoordinateConversionSelectionViewModel(_serviceProvider);
            // Index 0. The add order must match WorkspaceNames.
            _workSpaces.Add(_selectionWS);

            //#2 Transform_Coordinate_Conversion - this is in selection through a judicious comprimise, since the selection mode has to have information of which conversions are open
            _workSpaces.Add(null);

            //#3 Create_Edit_Coordinate_Conversion
            _workSpaces.Add(null);

            //#4 Transformation_Estimation
            _workSpaces.Add(new WSTransformationEstimationViewModel(_serviceProvider));

            // Both dictionaries start empty. They are filled only when a conversion is first
            // selected.
            _transformWSDictionary = new Dictionary<CoordinateConversionViewModel, WSTransformCoordinateConversionViewModel>();
            _createWSDictionary = new Dictionary<CoordinateConversionViewModel, WSCreateCoordinateConversionViewModel>();

            //the default
            SetWorkspace(WorkspaceHandler.WorkspaceNames.FindConversionWS, null);
        }
        #endregion Constructors
    }
}

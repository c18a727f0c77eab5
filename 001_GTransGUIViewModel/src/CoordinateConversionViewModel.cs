/*
 * Wraps a GTransCLR coordinate conversion for the GUI. It mirrors the model's operator list as
 * child operator view models and builds view models for the from and to coordinate systems, the
 * height conversion and the from and to extent validators. It also tracks whether the conversion
 * can be saved and whether it is correct. A change reported by a child through NeedsRefreshUpdated
 * travels up to the root, which rechecks correctness and raises ConversionChangedEvent. Only an
 * instance whose Parent is null during construction creates a Lua helper, which IsValid uses to
 * ask the model whether the conversion is correct. Assigning a different model instance rebuilds
 * the children, and when a model was already set it also moves the subscriptions and regenerates
 * every other view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using GTransCLR;

namespace GTransGUI.ViewModel
{
   /// <summary>
   /// Root or nested conversion node in the operator tree; a nested node forwards change notices to
   /// its Parent instead of rechecking itself.
   /// </summary>
   public class CoordinateConversionViewModel : CoordinateOperatorViewModel
   {
      /// <summary>
      /// Raised only by a root node, after a forwarded refresh has rechecked correctness, and after
      /// ReplaceConversion swaps the model; listeners use it to follow the new state.
      /// </summary>
      public event EventHandler ConversionChangedEvent;

      private GTransCLR.CoordinateConversion _coordinateConversion;
      private CoordinateConversionViewModel _heightConversionVM;
      private CommonControls.CoordinateConversionTreeViewVM _heightConversionTreeVM;
      private ObservableCollection<CoordinateOperatorViewModel> _childOperators;
      /// <summary>
      /// Backing field for IsLockedChanged; any real change through the setter also sets CanSave.
      /// </summary>
      private bool _isLockedChanged;
      /// <summary>
      /// Set by operator-list changes, refreshes and lock changes; cleared by a successful Save and
      /// by ReplaceConversion.
      /// </summary>
      private bool _canSave;

      private CoordinateSystemViewModel _fromCoordinateSystemViewModel;
      private CoordinateSystemViewModel _toCoordinateSystemViewModel;
      private ICommand _selectFromSystemCommand;
      private ICommand _selectToSystemCommand;

      private ObservableCollection<ValidatorViewModel> _fromValidators;
      private ObservableCollection<ValidatorViewModel> _toValidators;

      private RelayCommand _addFromValidatorCommand;
      private RelayCommand _addToValidatorCommand;
      private RelayCommand _removeFromValidatorCommand;
      private RelayCommand _removeToValidatorCommand;

      private ValidatorViewModel _selectedFromValidator;
      private ValidatorViewModel _selectedToValidator;
      private bool _correctConversion;
      /// <summary>
      /// Created only when Parent is null at construction; IsValid builds its ConversionInformation
      /// from it.
      /// </summary>
      private GTransHelperLuaCLR _luaHelper;
      /// <summary>
      /// Holds the translated error code and description from the last failed model check; IsValid
      /// writes it only when the check fails.
      /// </summary>
      private string _internalError;
      private bool _heightConversionExpanded;

      public CoordinateConversionViewModel(GTransViewModelService viewModelService, GTransCLR.CoordinateConversion coordinateConversion)
          : base(viewModelService, coordinateConversion)
      {
         // Parent is whatever the base constructor set; only that root case gets a Lua helper.
         if (Parent == null)
         {
            if (viewModelService != null && viewModelService.Settings != null)
            {
               // The helper is given the configured data path; without a service or settings it is
               // given an empty path instead.
               _luaHelper = new GTransHelperLuaCLR(viewModelService.Settings.AppSettings.DataPath);
            }
            else
            {
               _luaHelper = new GTransHelperLuaCLR(string.Empty);
            }

            // The extended Lua libraries are opened once here, before any IsValid call can use the
            // helper.
            _luaHelper.OpenExtendedLuaLibs();
         }

         // Must run before the operator subscription and the model's view models below, because
         // this setter builds _childOperators and the following steps read CoordinateConversion.
         CoordinateConversion = coordinateConversion;

         // The setter only subscribes when it replaces an earlier model, so the first model is
         // subscribed here.
         CoordinateConversion.CoordinateOperators.CollectionChanged += CoordinateOperatorsChanged;

         // The field already defaults to false, so this assignment does not reach the setter's
         // body and CanSave stays false for a freshly loaded conversion.
         IsLockedChanged = false;
         GenerateModelViewModels();
      }

      /// <summary>
      /// Builds the view models of the model's systems, height conversion and validators, then
      /// works out the status. The constructor and a replaced model both come here.
      /// </summary>
      private void GenerateModelViewModels()
      {
         // A missing system leaves its view model null, which the indexer then reports as a
         // missing coordinate system.
         _fromCoordinateSystemViewModel = FromCoordinateSystem == null ? null : GenerateViewModels.CreateCoordinateSystemViewModel(ViewModelService, FromCoordinateSystem);
         _toCoordinateSystemViewModel = ToCoordinateSystem == null ? null : GenerateViewModels.CreateCoordinateSystemViewModel(ViewModelService, ToCoordinateSystem);

         // Cleared first so that the HeightConversionVM setter sees a new value and rebuilds the
         // tree view model, and so a model without a height conversion drops the previous one.
         _heightConversionVM = null;
         if (HeightConversion != null)
         {
            // The child is created with this node as parent; the setter writes the same instance
            // back to the model, so HeightConversion raises no change.
            HeightConversionVM = GenerateViewModels.Apply(HeightConversion, ViewModelService, this) as CoordinateConversionViewModel;
         }
         GenerateValidatorViewModels();

         InitializeStatus();

         // Runs last because it may override the status set by InitializeStatus, for example to
         // Broken.
         CheckCorrectConversion();
      }

      public GTransHelperLuaCLR LuaHelper
      {
         get { return _luaHelper; }
      }

      public bool CorrectConversion
      {
         get { return _correctConversion; }
         set
         {
            if (_correctConversion != value)
            {
               _correctConversion = value;
               OnPropertyChanged("CorrectConversion", false);
            }
         }
      }

      public bool CanSave
      {
         get { return _canSave; }
         set
         {
            if (_canSave != value)
            {
               _canSave = value;
               OnPropertyChanged("CanSave", false);
            }
         }
      }

      /// <summary>
      /// Joins this node's own checks (the indexer with a null column runs all of them) and every
      /// child's Error with newlines; gives an empty string when nothing is wrong.
      /// </summary>
      public override string Error
      {
         get
         {


            IList<string> errors = new List<string>();
            string errorhere = this[null];
            if (!string.IsNullOrEmpty(errorhere))
            {
               errors.Add(errorhere);
            }

            if (_childOperators != null)
            {
               foreach (CoordinateOperatorViewModel operatorViewModel in _childOperators)
               {
                  string error = operatorViewModel.Error;
                  if (!string.IsNullOrEmpty(error))
                  {
                     errors.Add(error);
                  }
               }
            }

            return string.Join("\n", errors);
         }
      }

      private void GenerateValidatorViewModels()
      {
         // Each side is rebuilt as a whole: old view models are unhooked, new ones are created
         // from the model's array; a null or empty array gives an empty collection.
         if (CoordinateConversion.FromValidators != null && CoordinateConversion.FromValidators.Length > 0)
         {
            if (FromValidators != null)
            {
               foreach (ValidatorViewModel vw in FromValidators)
               {
                  vw.PropertyChanged -= Validator_PropertyChanged;
               }
            }

            // Each validator view model gets this conversion as its owner.
            FromValidators = new ObservableCollection<ValidatorViewModel>(CoordinateConversion.FromValidators.Select(validator => GenerateViewModels.CreateValidatorViewModel(
                              validator, ViewModelService, this)).ToList());
            foreach (ValidatorViewModel validatorViewModel in FromValidators)
            {
               validatorViewModel.PropertyChanged += Validator_PropertyChanged;
            }
         }
         else
         {
            FromValidators = new ObservableCollection<ValidatorViewModel>();
         }

         if (CoordinateConversion.ToValidators != null && CoordinateConversion.ToValidators.Length > 0)
         {
            if (ToValidators != null)
            {
               foreach (ValidatorViewModel vw in ToValidators)
               {
                  vw.PropertyChanged -= Validator_PropertyChanged;
               }
            }
            ToValidators = new ObservableCollection<ValidatorViewModel>(CoordinateConversion.ToValidators.Select(validator => GenerateViewModels.CreateValidatorViewModel(validator, ViewModelService, this)).ToList());
            foreach (ValidatorViewModel validatorViewModel in ToValidators)
            {
               validatorViewModel.PropertyChanged += Validator_PropertyChanged;
            }
         }
         else
         {
            ToValidators = new ObservableCollection<ValidatorViewModel>();
         }
      }

      private void Validator_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
      }

      /// <summary>
      /// Matches the base fields first, then the names of the from and to systems, all
      /// case-insensitive; a null or empty search string matches nothing.
      /// </summary>
      public override bool SearchContainingText(string searchString)
      {
         if (!string.IsNullOrEmpty(searchString))
         {
            if (base.SearchContainingText(searchString))
            {
               return true;
            }

            string searchstringLower = searchString.ToLower();
            // A system that is not set yet does not match.
            if (FromCoordinateSystem?.Name?.ToLower().Contains(searchstringLower) == true)
            {
               return true;
            }

            if (ToCoordinateSystem?.Name?.ToLower().Contains(searchstringLower) == true)
            {
               return true;
            }
         }

         return false;
      }

      public ObservableCollection<ValidatorViewModel> FromValidators
      {
         get { return _fromValidators; }
         set
         {
            // ShowFromValidators depends on the collection, so it is announced together with it.
            if (!ReferenceEquals(_fromValidators, value))
            {
               _fromValidators = value;

               OnPropertyChanged("FromValidators");
               OnPropertyChanged("ShowFromValidators");
            }
         }
      }

      public ObservableCollection<ValidatorViewModel> ToValidators
      {
         get { return _toValidators; }
         set
         {
            if (!ReferenceEquals(_toValidators, value))
            {
               _toValidators = value;

               OnPropertyChanged("ToValidators");
               OnPropertyChanged("ShowToValidators");
            }
         }
      }

      /// <summary>
      /// Setting a selection enables RemoveFromValidatorCommand while the node is editable.
      /// </summary>
      public ValidatorViewModel SelectedFromValidator
      {
         get { return _selectedFromValidator; }
         set
         {
            if (!ReferenceEquals(_selectedFromValidator, value))
            {
               _selectedFromValidator = value;

               OnPropertyChanged("SelectedFromValidator");
            }
         }
      }

      public ValidatorViewModel SelectedToValidator
      {
         get { return _selectedToValidator; }
         set
         {
            if (!ReferenceEquals(_selectedToValidator, value))
            {
               _selectedToValidator = value;

               OnPropertyChanged("SelectedToValidator");
            }
         }
      }

      private void ValidatorChanged(object sender, NotifyCollectionChangedAction e)
      {
         CoordinateConversion.resetUnmanagedConversion();
      }

      public bool ShowFromValidators
      {
         // An editable conversion shows the section even when it is empty so a validator can be
         // added; a read-only one shows it only when a validator exists.
         get { return FromValidators.Count > 0 || !IsReadOnly; }
      }

      public bool ShowToValidators
      {
         get { return ToValidators.Count > 0 || !IsReadOnly; }
      }

      /// <summary>
      /// True when either side is shown.
      /// </summary>
      public bool ShowValidators
      {
         get { return (ShowFromValidators || ShowToValidators); }
      }

      #region Commands

      /// <summary>
      /// Enabled only while editable and with no from validator, so this command never adds a
      /// second one.
      /// </summary>
      public ICommand AddFromValidatorCommand
      {
         get
         {
            return _addFromValidatorCommand ?? (_addFromValidatorCommand = new RelayCommand(param => AddFromValidator(),
                 param => (!IsReadOnly && FromValidators.Count == 0)));
         }
      }

      public ICommand AddToValidatorCommand
      {
         get
         {
            return _addToValidatorCommand ?? (_addToValidatorCommand = new RelayCommand(param => AddToValidator(),
                 param => (!IsReadOnly && ToValidators.Count == 0)));
         }
      }

      public ICommand RemoveFromValidatorCommand
      {
         get
         {
            return _removeFromValidatorCommand ?? (_removeFromValidatorCommand = new RelayCommand(param => RemoveFromValidator(),
                 param => (!IsReadOnly && SelectedFromValidator != null)));
         }
      }

      public ICommand RemoveToValidatorCommand
      {
         get
         {
            return _removeToValidatorCommand ?? (_removeToValidatorCommand = new RelayCommand(param => RemoveToValidator(),
                 param => (!IsReadOnly && SelectedToValidator != null)));
         }
      }

      private void AddFromValidator()
      {
         // A new ExtentValidator replaces the whole array on the model, after which the view
         // models are regenerated from it.
         ExtentValidator validator = new ExtentValidator();

         CoordinateConversion.FromValidators = new Validator[] { validator };
         GenerateValidatorViewModels();
      }

      private void AddToValidator()
      {
         ExtentValidator validator = new ExtentValidator();

         CoordinateConversion.ToValidators = new Validator[] { validator };
         GenerateValidatorViewModels();
      }

      private void RemoveFromValidator()
      {
         // An empty array rather than null; regeneration then takes the empty branch and yields an
         // empty collection.
         CoordinateConversion.FromValidators = new Validator[] { };
         GenerateValidatorViewModels();
      }

      private void RemoveToValidator()
      {
         CoordinateConversion.ToValidators = new Validator[] { };
         GenerateValidatorViewModels();
      }

      /// <summary>
      /// Adds the conversion when its UUID is uninitialized and modifies it otherwise. On success a
      /// Locked status becomes DatabaseLocked and any other becomes Database, pushed down to
      /// systems and children, and CanSave is cleared. On failure nothing changes and false is
      /// returned.
      /// </summary>
      public bool Save()
      {
         bool success = false;
         IDatabaseHandler databaseHandler = ViewModelService.DatabaseHandler;

         if (CoordinateConversion.UUID.IsUninitialized)
         {
            success = databaseHandler.ChangeConversion(CoordinateConversion, DomainModel.ChangeObject.Add);
         }
         else
         {
            success = databaseHandler.ChangeConversion(CoordinateConversion, DomainModel.ChangeObject.Modify);
         }

         if (success)
         {
            if (CurrentStatus == ObjectStatus.Locked)
            {
               PropagateStatus(ObjectStatus.DatabaseLocked);
            }
            else
            {
               PropagateStatus(ObjectStatus.Database);
            }
            CanSave = false;
         }

         return success;
      }
      #endregion

      /// <summary>
      /// Checks name, from system, to system and IsValid in that order, skipping later checks after
      /// the first failure, so the Lua-based check in IsValid runs only when the first three pass.
      /// On success only a Broken status is lifted, to Locked or Modified depending on IsLocked;
      /// other statuses are kept. On failure the status becomes Broken.
      /// </summary>
      private void CheckCorrectConversion()
      {
         bool correctConversion = true;
         if (String.IsNullOrEmpty(Name)) { correctConversion = false; }
         if (correctConversion && FromCoordinateSystem == null) { correctConversion = false; }
         if (correctConversion && ToCoordinateSystem == null) { correctConversion = false; }
         if (correctConversion && !IsValid) { correctConversion = false; }

         if (correctConversion)
         {
            CorrectConversion = true;

            if (CurrentStatus == ObjectStatus.Broken)
            {
               if (IsLocked)
               {
                  CurrentStatus = ObjectStatus.Locked;
               }
               else
               {
                  CurrentStatus = ObjectStatus.Modified;
               }
            }
         }
         else
         {
            CorrectConversion = false;
            CurrentStatus = ObjectStatus.Broken;
         }
      }

      public string InternalError
      {
         get { return _internalError; }
         private set
         {
            if (_internalError != value)
            {
               _internalError = value;

               OnPropertyChanged("InternalError");
            }
         }
      }

      /// <summary>
      /// Combines base validity, the validity of every child (all are evaluated) and, if still
      /// valid, the model's own check. As a side effect it updates CorrectConversion and, on a
      /// failed model check, InternalError.
      /// </summary>
      public override bool IsValid
      {
         get
         {
            bool correctConversion = base.IsValid;
            if (correctConversion && _childOperators.Count > 0)
            {
               foreach (CoordinateOperatorViewModel operatorViewModel in _childOperators)
               {
                  correctConversion &= operatorViewModel.IsValid;
               }
            }

            if (correctConversion && CoordinateConversion != null)
            {
               // Fresh information from the Lua helper is passed in and receives the error code
               // and description when the model check fails.
               ConversionInformation informationIn = _luaHelper.MakeConversionInformation();
               CorrectConversion = CoordinateConversion.CorrectConversion(informationIn);
               if (!CorrectConversion)
               {
                  // The error code is translated with the sv-SE culture before the description is
                  // appended on a new line.
                  Utilities.GTransUtilities _utilities = new Utilities.GTransUtilities("sv-SE");
                  String translatedmessage = _utilities.TranslateGTransLibCode(informationIn.Error.Error);
                  InternalError = translatedmessage + "\n" + informationIn.Error.Description;
               }

               correctConversion &= CorrectConversion;
            }

            return correctConversion;
         }
      }

      /// <summary>
      /// Falls back to the NotSet resource key when no system is set or its name is empty.
      /// </summary>
      public string FromSystemName
      {
         get
         {
            if (FromCoordinateSystem != null && !string.IsNullOrEmpty(FromCoordinateSystem.Name))
            {
               return FromCoordinateSystem.Name;
            }
            return Properties.ResourceKeys.NotSet;
         }
      }

      public string ToSystemName
      {
         get
         {
            if (ToCoordinateSystem != null && !string.IsNullOrEmpty(ToCoordinateSystem.Name))
            {
               return ToCoordinateSystem.Name;
            }
            return Properties.ResourceKeys.NotSet;
         }
      }

      #region Commands
      public ICommand SelectFromSystemCommand
      {
         get
         {
            return _selectFromSystemCommand ?? (_selectFromSystemCommand = new RelayCommand(param => SelectFromSystem(),
                 param => !IsReadOnly));
         }
      }

      private void SelectFromSystem()
      {
         // A null result (nothing chosen) leaves the current from system unchanged.
         CoordinateSystemViewModel coordinateSystemViewModel = UserSelect.SelectCoordinateSystem(ViewModelService, true);
         if (coordinateSystemViewModel != null)
         {
            FromCoordinateSystemViewModel = coordinateSystemViewModel;
         }
      }

      public ICommand SelectToSystemCommand
      {
         get
         {
            return _selectToSystemCommand ?? (_selectToSystemCommand = new RelayCommand(param => SelectToSystem(),
                 param => !IsReadOnly));
         }
      }

      private void SelectToSystem()
      {
         CoordinateSystemViewModel coordinateSystemViewModel = UserSelect.SelectCoordinateSystem(ViewModelService, true);
         if (coordinateSystemViewModel != null)
         {
            ToCoordinateSystemViewModel = coordinateSystemViewModel;
         }
      }
      #endregion

      /// <summary>
      /// Any real change, back to false as well, marks the conversion as saveable.
      /// </summary>
      public bool IsLockedChanged
      {
         get { return _isLockedChanged; }
         set
         {
            if (_isLockedChanged != value)
            {
               _isLockedChanged = value;
               CanSave = true;
               OnPropertyChanged("IsLockedChanged");
            }
         }
      }

      /// <summary>
      /// Each level resets its unmanaged conversion on the way up. Only the root rechecks
      /// correctness and raises ConversionChangedEvent, so listeners see one event for a change
      /// anywhere in the tree.
      /// </summary>
      public override void NeedsRefreshUpdated(GTransObjectViewModel sender)
      {
         CanSave = true; //Always assume something is changed if needs refresh has been updated...
         CoordinateConversion.resetUnmanagedConversion();

         if (Parent != null)
         {
            Parent.NeedsRefreshUpdated(sender);
         }
         else
         {
            CheckCorrectConversion();
            EventHandler handler = ConversionChangedEvent;
            if (handler != null)
            {
               EventArgs args = new EventArgs();
               handler(this, args);
            }
         }
      }

      private void CoordinateOperatorsChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         CanSave = true;

         // Removed operators are matched to their view model through GTransObject; Single throws
         // unless exactly one view model matches.
         if (e.OldItems != null)
         {
            foreach (GTransCLR.CoordinateOperator item in e.OldItems)
            {
               _childOperators.Remove(_childOperators.Where(s => s.GTransObject == item).Single());
            }
         }

         // Removals run before insertions so that the indices computed next match the model's
         // current list.
         if (e.NewItems != null)
         {
            foreach (GTransCLR.CoordinateOperator coordinateOperator in e.NewItems)
            {
               // The insertion index is the new operator's position in the model list, found by
               // comparing with ==; an operator third in the model list gives index 2.
               int index = 0;
               foreach (GTransCLR.CoordinateOperator currentOperator in CoordinateConversion.CoordinateOperators)
               {
                  if (currentOperator == coordinateOperator)
                  {
                     break;
                  }
                  index++;
               }

               CoordinateOperatorViewModel opViewModel = GenerateViewModels.Apply(coordinateOperator, ViewModelService, this);
               _childOperators.Insert(index, opViewModel);
            }
         }

         // The operator list affects IsValid, so correctness is rechecked before the tree is told
         // ChildOperators changed.
         CheckCorrectConversion();
         OnPropertyChanged("ChildOperators", true);
      }

      /// <summary>
      /// Reads through the field but writes through CoordinateConversion; the private setter
      /// notifies only when the model's value actually changes.
      /// </summary>
      public GTransCLR.CoordinateConversion HeightConversion
      {
         get { return _coordinateConversion.HeightConversion; }
         private set
         {
            if (CoordinateConversion.HeightConversion != value)
            {
               CoordinateConversion.HeightConversion = value;
               OnPropertyChanged("HeightConversion", true);
            }
         }
      }

      /// <summary>
      /// Setting a view model also stores its conversion on the model and builds a fresh tree view
      /// model with this node as owner.
      /// </summary>
      public CoordinateConversionViewModel HeightConversionVM
      {
         get { return _heightConversionVM; }
         set
         {
            if (_heightConversionVM != value)
            {
               _heightConversionVM = value;
               HeightConversion = _heightConversionVM.CoordinateConversion;
               HeightConversionTreeViewVM = new CommonControls.CoordinateConversionTreeViewVM(HeightConversionVM, this);
               OnPropertyChanged("HeightConversionVM", true);
            }
         }
      }

      /// <summary>
      /// Setting null stores it but leaves the existing child view models in place.
      /// </summary>
      public GTransCLR.CoordinateConversion CoordinateConversion
      {
         get { return _coordinateConversion; }
         set
         {
            // Only a new model instance rebuilds _childOperators. A model that replaces another
            // one (Cancel in the Create workspace restores the stored conversion) takes over the
            // subscriptions and the system, height and validator view models.
            if (!ReferenceEquals(_coordinateConversion, value))
            {
               // The earlier model is kept so ReplaceConversion can unhook its events.
               GTransCLR.CoordinateConversion replaced = _coordinateConversion;
               _coordinateConversion = value;
               if (_coordinateConversion != null)
               {
                  // Every child view model is created with this node as parent.
                  _childOperators = new ObservableCollection<CoordinateOperatorViewModel>(
                      _coordinateConversion.CoordinateOperators.Select(childOp => GenerateViewModels.Apply(childOp, ViewModelService, this)).ToList());
                  if (replaced != null)
                  {
                     ReplaceConversion(replaced);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Moves this view model from the replaced model to the current one, announces every
      /// property and raises ConversionChangedEvent, so the tab and the transform follow.
      /// </summary>
      private void ReplaceConversion(GTransCLR.CoordinateConversion replaced)
      {
         // Handlers leave the old model before GTransObject changes, so events from the discarded
         // model no longer reach this view model.
         replaced.PropertyChanged -= DomainModelPropertyChanged;
         replaced.CoordinateOperators.CollectionChanged -= CoordinateOperatorsChanged;
         GTransObject = _coordinateConversion;
         _coordinateConversion.PropertyChanged += DomainModelPropertyChanged;
         _coordinateConversion.CoordinateOperators.CollectionChanged += CoordinateOperatorsChanged;
         GenerateModelViewModels();
         // Cleared after regeneration, which may itself have set CanSave, because the replacing
         // model counts as unchanged.
         CanSave = false;
         // An empty property name tells bindings that all properties changed.
         OnPropertyChanged(string.Empty, false);
         ConversionChangedEvent?.Invoke(this, EventArgs.Empty);
      }

      /// <summary>
      /// Sets the status on this node, both system view models and every child; the result is the
      /// AND of the children's results only, as the system results are not used.
      /// </summary>
      public override bool PropagateStatus(ObjectStatus status)
      {
         bool success = true;
         CurrentStatus = status;
         FromCoordinateSystemViewModel.PropagateStatus(status);
         ToCoordinateSystemViewModel.PropagateStatus(status);
         foreach (CoordinateOperatorViewModel op in ChildOperators)
         {
            success &= op.PropagateStatus(status);
         }
         return success;
      }

      /// <summary>
      /// Returns this class's own collection, which the operator-list handlers keep in step with
      /// the model.
      /// </summary>
      public override ObservableCollection<CoordinateOperatorViewModel> ChildOperators
      {
         get { return _childOperators; }
      }

      /// <summary>
      /// A fixed string that base search also matches against.
      /// </summary>
      public override string ClassName
      {
         get { return "CoordinateConversion"; }
      }

      public override string DisplayName
      {
         get { return Properties.ResourceKeys.CoordinateConversion; }
      }

      public GTransCLR.CoordinateSystem FromCoordinateSystem
      {
         get { return CoordinateConversion.FromCoordinateSystem; }
      }

      public GTransCLR.CoordinateSystem ToCoordinateSystem
      {
         get { return CoordinateConversion.ToCoordinateSystem; }
      }

      /// <summary>
      /// Writes the chosen system, or null, into the model, rechecks correctness, then announces
      /// the view model, the raw system and the display name.
      /// </summary>
      public CoordinateSystemViewModel FromCoordinateSystemViewModel
      {
         get { return _fromCoordinateSystemViewModel; }
         set
         {
            if (!ReferenceEquals(_fromCoordinateSystemViewModel, value))
            {
               _fromCoordinateSystemViewModel = value;
               CoordinateConversion.FromCoordinateSystem = _fromCoordinateSystemViewModel?.CoordinateSystem;
               CheckCorrectConversion();

               OnPropertyChanged("FromCoordinateSystemViewModel");
               OnPropertyChanged("FromCoordinateSystem");
               OnPropertyChanged("FromSystemName");
            }
         }
      }

      /// <summary>
      /// Mirrors the from side for the to system.
      /// </summary>
      public CoordinateSystemViewModel ToCoordinateSystemViewModel
      {
         get { return _toCoordinateSystemViewModel; }
         set
         {
            if (!ReferenceEquals(_toCoordinateSystemViewModel, value))
            {
               _toCoordinateSystemViewModel = value;
               CoordinateConversion.ToCoordinateSystem = _toCoordinateSystemViewModel?.CoordinateSystem;
               CheckCorrectConversion();

               OnPropertyChanged("ToCoordinateSystemViewModel");
               OnPropertyChanged("ToCoordinateSystem");
               OnPropertyChanged("ToSystemName");
            }
         }
      }

      /// <summary>
      /// The tree built for the height conversion always has its search hidden.
      /// </summary>
      public CommonControls.CoordinateConversionTreeViewVM HeightConversionTreeViewVM
      {
         get { return _heightConversionTreeVM; }
         set
         {
            if (_heightConversionTreeVM != value)
            {
               _heightConversionTreeVM = value;
               _heightConversionTreeVM.ShowSearch = false;
               OnPropertyChanged("HeightConversionTreeViewVM", true);
            }
         }
      }

      public string Checksum
      {
         get { return CoordinateConversion.Checksum; }
      }

      public bool IsHeightConversion
      {
         get { return CoordinateConversion.IsHeightConversion; }
      }

      /// <summary>
      /// LINQ Last throws when there are no child operators.
      /// </summary>
      public CoordinateOperatorViewModel GetLastCoordinateOperatorViewModel()
      {
         return _childOperators.Last();
      }

      public bool HeightConversionExpanded
      {
         get { return _heightConversionExpanded; }
         set
         {
            if (_heightConversionExpanded != value)
            {
               _heightConversionExpanded = value;
               OnPropertyChanged("HeightConversionExpanded", false);
            }
         }
      }

      /// <summary>
      /// A null or empty column runs all three checks; a named column runs only its own. Messages
      /// are joined by newlines with the trailing one removed, and null is returned when nothing
      /// fails. Example: no name and no to system gives the name message, a newline, then the
      /// system message. The system checks look at the view models, not the model.
      /// </summary>
      public override string this[string columnName]
      {
         get
         {
            var result = new System.Text.StringBuilder();

            if (String.IsNullOrEmpty(columnName) || columnName == "Name")
            {
               if (String.IsNullOrEmpty(Name))
               {
                  result.Append(Properties.Resource.CreateEnterName + "\n");
               }
            }

            if (String.IsNullOrEmpty(columnName) || columnName == "FromSystemName")
            {
               if (FromCoordinateSystemViewModel == null)
               {
                  result.Append(Properties.Resource.CreateEnterCoordinateSystem + "\n");
               }
            }

            if (String.IsNullOrEmpty(columnName) || columnName == "ToSystemName")
            {
               if (ToCoordinateSystemViewModel == null)
               {
                  result.Append(Properties.Resource.CreateEnterCoordinateSystem + "\n");
               }
            }

            return result.Length > 0 ? result.Remove(result.Length - 1, 1).ToString() : null;
         }
      }
   }
}

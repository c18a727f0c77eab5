/*
 * Keeps the coordinate rows of a transformation workspace and sorts them into groups. It converts
 * each group through the current coordinate conversion, then writes results, warnings and errors
 * back onto the rows and into four counters. Rows arrive in one of two ways.
 * AddCoordinateContainer loads a whole container as its own group and puts the workspace in
 * ReadOnly state. Rows added to the Coordinates collection are moved by its change handler into
 * the default paste group, and the workspace becomes Editable. The two ways exclude each other
 * until the rows are cleared, and a change of conversion in the view model reconverts every group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using GTransCLR;
using Properties;
using GTransGUI.ViewModel.Utilities;

namespace GTransGUI.ViewModel
{
  using GroupCollection = ObservableCollection<GroupInfo>;

  public class CoordinateHandler : ViewModelBase
  {
    #region Delegates and Enums

    public delegate void CoordinatesChangedDelegate(object sender, NotifyCollectionChangedEventArgs e);
    public delegate void CoordinateChangedDelegate(object sender, PropertyChangedEventArgs e);
    public delegate void GroupChangedDelegate(object sender, PropertyChangedEventArgs e);

    /// <summary>
    /// Uninitialized means either way of adding rows is open; a container load moves to ReadOnly
    /// and the first paste to Editable.
    /// </summary>
    public enum TransformationWorkspaceState
    {
      Uninitialized,
      ReadOnly,
      Editable
    }

    /// <summary>
    /// Outcome of one group's last conversion; UpdateWarningsAndErrors counts the groups in Error
    /// and Warnings.
    /// </summary>
    public enum TransformationStatusEnum
    {
        NotComputed,
        Ok,
        Warnings,
        Error
    }

    #endregion

    CoordinateHandler.TransformationWorkspaceState _currentState;

    #region Fields

    CoordinateConversion _coordinateConversion;
    ConversionInformation _conversionInformation;
    /// <summary>
    /// Created once in the constructor; SetCoordinateConversion only resets its contents, so the
    /// same collection object is kept for LuaPromptItems.
    /// </summary>
    private readonly ObservableCollection<string> _luaPromptItems;
    /// <summary>
    /// Starts as an empty list so SelectedItemsList is not null before the view assigns one.
    /// </summary>
    private IList _selectedCoordinates = new ArrayList();

    /// <summary>
    /// Present in CoordinatesView.GroupDescriptions only while UseGrouping is true.
    /// </summary>
    PropertyGroupDescription _propertyGroup;
    private CoordinateConversionViewModel _coordinateConversionVM;

    CoordinateContainer _addedCoordinatesContainer;
    /// <summary>
    /// Default group for rows that come in without a group; it joins Groups only with the first
    /// paste.
    /// </summary>
    private GroupInfo _addedCoordinatesGroup;

    bool _canUserPasteToNewRows;
    bool _useGrouping;
    bool _isReadOnly;
    bool _hasIds;
    bool _hasFlags;

    CoordinateSystemInfo _fromSystemInfo;
    CoordinateSystemInfo _toSystemInfo;

    /// <summary>
    /// Recomputed from all groups by UpdateWarningsAndErrors: the coordinate counters count rows,
    /// the conversion counters count groups.
    /// </summary>
    int _nrCoordinateWarnings;
    int _nrCoordinateErrors;
    int _nrConversionAndContainerWarnings;
    int _nrConversionAndContainerErrors;

    bool _hasResult;
    bool _hasTransformedResult;

    /// <summary>
    /// Taken from the view model; it runs prompt lines and makes the ConversionInformation for each
    /// conversion.
    /// </summary>
    private GTransHelperLuaCLR _luaHelper;
    #endregion

    #region Constructor

    /// <summary>
    /// The order matters: SetCoordinateConversion builds the collections and the default group
    /// before the Lua helper and the conversion information are taken from the view model.
    /// TransformData gives every conversion a new conversion information of the Lua helper.
    /// </summary>
    public CoordinateHandler(CoordinateConversionViewModel coordinateConversionVM, IGTServiceProvider serviceProvider)
    {
      // Set first because SetCoordinateConversion below passes the service provider to
      // SetSystemInfo.Apply and GroupInfo.
      _serviceProvider = serviceProvider;
      // Must exist before SetCoordinateConversion, which clears it and writes the prompt banner.
      _luaPromptItems = new ObservableCollection<string>();

      _coordinateConversionVM = coordinateConversionVM;
      _coordinateConversionVM.ConversionChangedEvent += ConversionChanged;

      CurrentState = TransformationWorkspaceState.Uninitialized;


      SetCoordinateConversion(coordinateConversionVM.CoordinateConversion);
      _luaHelper = coordinateConversionVM.LuaHelper;
      // Only a starting value; TransformData replaces it with a new one for each group it
      // converts.
      _conversionInformation = _luaHelper.MakeConversionInformation();

      // Starts true although nothing has been converted yet; PerformUpdate sets it false when the
      // conversion is broken or incorrect.
      HasResult = true;
      HasTransformedResult = true;
      UseGrouping = false;
      HasIds = true;
      HasFlags = true;
    }

    public CoordinateConversionViewModel CoordinateConversionVM { get { return _coordinateConversionVM; } }

    private IGTServiceProvider _serviceProvider;

    public delegate void ShowSelectedCoordinatesOnMapDelegate(IList items);
    /// <summary>
    /// ShowSelectedCoordinatesOnMap calls this without a null check, so it has to be set before
    /// that method is used.
    /// </summary>
    public ShowSelectedCoordinatesOnMapDelegate ShowSelectedCoordinatesOnMapChanged { get; set; }
    /// <summary>
    /// Single-subscriber callbacks; each is checked for null before it is called, so leaving one
    /// unset only skips that notification.
    /// </summary>
    public CoordinatesChangedDelegate CoordinatesChanged { get; set; }

    public CoordinateChangedDelegate CoordinateChanged { get; set; }
    public GroupChangedDelegate GroupChanged { get; set; }


    public delegate string[] LuaOutputDelegate();
    public LuaOutputDelegate LuaOutput { get; set; }

    #endregion

    #region Public properties

    public int NrCoordinateWarnings
    {
      get { return _nrCoordinateWarnings; }
      set
      {
        if (_nrCoordinateWarnings != value)
        {
          _nrCoordinateWarnings = value;
          OnPropertyChanged("NrCoordinateWarnings");
        }
      }
    }

    public int NrCoordinateErrors
    {
      get { return _nrCoordinateErrors; }
      set
      {
        if (_nrCoordinateErrors != value)
        {
          _nrCoordinateErrors = value;
          OnPropertyChanged("NrCoordinateErrors");
        }
      }
    }

    public int NrConversionAndContainerWarnings
    {
      get { return _nrConversionAndContainerWarnings; }
      set
      {
        if (_nrConversionAndContainerWarnings != value)
        {
          _nrConversionAndContainerWarnings = value;
          OnPropertyChanged("NrConversionAndContainerWarnings");
        }
      }
    }

    public int NrConversionAndContainerErrors
    {
      get { return _nrConversionAndContainerErrors; }
      set
      {
        if (_nrConversionAndContainerErrors != value)
        {
          _nrConversionAndContainerErrors = value;
          OnPropertyChanged("NrConversionAndContainerErrors");
        }
      }
    }

    public CoordinateHandler.TransformationWorkspaceState CurrentState
    {
      get
      {
        return _currentState;
      }
      set
      {
        if (_currentState != value)
        {
          _currentState = value;
          // Pasting into new rows is switched off only in ReadOnly state; Uninitialized and
          // Editable allow it.
          if (CurrentState == TransformationWorkspaceState.ReadOnly)
          {
            CanUserPasteToNewRows = false;
          }
          else
          {
            CanUserPasteToNewRows = true;
          }

          OnPropertyChanged("CurrentState");
        }
      }
    }

    /// <summary>
    /// Runs on every conversion change reported by the view model. PerformUpdate runs even when the
    /// conversion object is unchanged, so edits to the same conversion reconvert all groups.
    /// </summary>
    void ConversionChanged(object sender, EventArgs e)
    {
      // A conversion that the view model has replaced (Cancel in the Create workspace) starts
      // the workspace over on it.
      if (CoordinateConversion != _coordinateConversionVM.CoordinateConversion)
      {
        ClearCoordinates();
        // Assigning the property runs SetCoordinateConversion, which replaces the row and group
        // collections and both views; ClearCoordinates above has already emptied the old ones.
        CoordinateConversion = _coordinateConversionVM.CoordinateConversion;
        // By the PropertyChanged convention, an empty name marks every property as changed, so
        // bindings re-read the new views, names and system infos.
        OnPropertyChanged(string.Empty);
      }
      PerformUpdate(sender as CoordinateConversionViewModel);
    }

    public bool HasIds
    {
      get { return _hasIds; }
      set
      {
        if (_hasIds != value)
        {
          _hasIds = value;
          OnPropertyChanged("HasIds");
        }
      }
    }

    public bool HasFlags
    {
      get { return _hasFlags; }
      set
      {
        if (_hasFlags != value)
        {
          _hasFlags = value;
          OnPropertyChanged("HasFlags");
        }
      }
    }
    #endregion

    #region Private member functions

    /// <summary>
    /// Builds a fresh workspace for the conversion. It creates new row and group collections with
    /// their views and a default paste group, and resets the flags, the Lua prompt and the state.
    /// Because the CoordinateConversion setter calls it for any new non-null conversion, setting a
    /// conversion drops all existing rows.
    /// </summary>
    void SetCoordinateConversion(CoordinateConversion coordinateConversion)
    {
      CoordinateConversion = coordinateConversion;
      CoordinateConversion.PropertyChanged += DomainModelPropertyChanged;

      _propertyGroup = new PropertyGroupDescription("Group.GroupName");

      IsReadOnly = false;
      UseGrouping = false;
      HasIds = true;
      HasFlags = true;


      Coordinates = new WpfObservableRangeCollection<CellData>();
      // Every insert and removal in Coordinates passes through this handler, which applies the
      // paste rules and keeps group membership in step.
      Coordinates.CollectionChanged += TrulyObservableCollection_CollectionChanged;

      CoordinatesView = new ListCollectionView(Coordinates);
      CoordinatesView.IsLiveGrouping = true;

      // Groups
      Groups = new GroupCollection();
      GroupsView = new ListCollectionView(Groups);

      // Create the "Added Coordinates" container
      _addedCoordinatesContainer = new CoordinateContainer("UserCopyAndPaste");

      // The paste container gets no input system when the conversion has no source system yet.
      if (CoordinateConversion.FromCoordinateSystem != null)
      {
        _addedCoordinatesContainer.InCoordinateSystem =
          (CoordinateSystem)CoordinateConversion.FromCoordinateSystem.Clone();
      }

      ConversionInformation conversionInformation = ConversionInformation.MakeConversionInformation();
      // The system infos are refreshed only for a correct conversion; otherwise the fields keep
      // their earlier values.
      if (CoordinateConversion.CorrectConversion(conversionInformation))
      {
        SetSystemInfo.Apply(CoordinateConversion, _serviceProvider, out _fromSystemInfo, out _toSystemInfo);
      }

      // Groups was created empty just above, so Groups.Count is 0 here and both color assignments
      // give LightSkyBlue; Path is null because pasted rows have no source.
      _addedCoordinatesGroup = new GroupInfo(_addedCoordinatesContainer, CoordinateConversion, _serviceProvider)
                                 {
                                   IsExpanded = true,
                                   GroupName = ResourceKeys.DefaultContainerName,
                                   GroupColor = GetGroupColor(Groups.Count),
                                   Status = TransformationStatusEnum.NotComputed,
                                   Path = null
                                 };
      _addedCoordinatesGroup.WriteName = ResourceKeys.DefaultContainerName;
      _addedCoordinatesGroup.GroupColor = GetGroupColor(0);
      // Assigned through the CellData type, so all CellData instances see the paste group of the
      // latest handler that ran this.
      CellData.AddedCoordinateGroup = _addedCoordinatesGroup;

      // The prompt starts with a blank line followed by a two-line banner.
      _luaPromptItems.Clear();
      _luaPromptItems.Add(string.Empty);
      _luaPromptItems.Add("GTrans Lua prompt");
      _luaPromptItems.Add("Type a line and press ENTER, results will be added to the output...");

      // The default group is not in Groups yet; the collection change handler adds it on the first
      // paste.
      CurrentState = TransformationWorkspaceState.Uninitialized;
      OnPropertyChanged("FromSystemInfo");
      OnPropertyChanged("ToSystemInfo");
}

    public CoordinateSystemInfo FromSystemInfo
    {
      get { return _fromSystemInfo; }
      set
      {
        if (_fromSystemInfo != value)
        {
          _fromSystemInfo = value;
          OnPropertyChanged("FromSystemInfo");
        }
      }
    }

    public CoordinateSystemInfo ToSystemInfo
    {
      get { return _toSystemInfo; }
      set
      {
        if (_toSystemInfo != value)
        {
          _toSystemInfo = value;
          OnPropertyChanged("ToSystemInfo");
        }
      }
    }

    public bool HasResult
    {
      get
      {
        return _hasResult;
      }
      set
      {
        if (_hasResult != value)
        {
          _hasResult = value;
          OnPropertyChanged("HasResult");
        }
      }
    }

    public bool HasTransformedResult
    {
      get
      {
        return _hasTransformedResult;
      }
      set
      {
        if (_hasTransformedResult != value)
        {
          _hasTransformedResult = value;
          OnPropertyChanged("HasTransformedResult");
        }
      }
    }

    public bool CanUserPasteToNewRows
    {
      get { return _canUserPasteToNewRows; }
      set
      {
        if (_canUserPasteToNewRows != value)
        {
          _canUserPasteToNewRows = value;
          OnPropertyChanged("CanUserPasteToNewRows");
        }
      }
    }
    /// <summary>
    /// Returns false when the view model marks the conversion Broken or when CorrectConversion
    /// rejects it, and true otherwise.
    /// </summary>
    bool CheckIfValidResult(CoordinateConversionViewModel conversionVM)
    {
      ConversionInformation conversionInformation = ConversionInformation.MakeConversionInformation();

      if (conversionVM.CurrentStatus == GTransObjectViewModel.ObjectStatus.Broken)
      {
        return false;
      }
      else
        if (!CoordinateConversion.CorrectConversion(conversionInformation))
        {
          return false;
        }

      return true;
    }

    /// <summary>
    /// Re-checks the conversion after a change. If it is invalid, HasResult goes false and both
    /// system infos are cleared, while the rows keep their earlier results. If it is valid, the
    /// system infos are recomputed and every group is converted again. The fields are set directly,
    /// so the two notifications at the end are the only ones raised for them.
    /// </summary>
    void PerformUpdate(CoordinateConversionViewModel conversionVM)
    {
      ConversionInformation conversionInformation = ConversionInformation.MakeConversionInformation();

      if (!CheckIfValidResult(conversionVM))
      {
        HasResult = false;
        _fromSystemInfo = null;
        _toSystemInfo = null;
      }
      else
      {
        SetSystemInfo.Apply(CoordinateConversion, _serviceProvider, out _fromSystemInfo, out _toSystemInfo);
        TransformData();
        HasResult = true;
      }

      OnPropertyChanged("FromSystemInfo");
      OnPropertyChanged("ToSystemInfo");
    }

    private void DomainModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// Empties the whole workspace and returns it to Uninitialized, so both pasting and loading
    /// containers are allowed again. The paste group outlives clears, so its cells are emptied
    /// here. With Groups empty, the recount sets all four counters to zero.
    /// </summary>
    public void ClearCoordinates()
    {
      Coordinates.Clear();
      Groups.Clear();
      _addedCoordinatesGroup.Cells.Clear();
      IsReadOnly = false;
      CurrentState = TransformationWorkspaceState.Uninitialized;
      HasFlags = true;
      HasIds = true;
      HasTransformedResult = true;
      UpdateWarningsAndErrors();
    }

    /// <summary>
    /// Collects the group's rows first, because removing from Coordinates while enumerating it
    /// would throw. When no rows remain, the workspace resets as in ClearCoordinates; otherwise the
    /// state stays, so a ReadOnly workspace with a group removed still ignores pasted rows.
    /// </summary>
    public void ClearGroup(GroupInfo group)
    {
      List<CellData> removedItems = new List<CellData>();

      foreach (CellData data in Coordinates)
      {
        if (data.Group == group)
        {
          removedItems.Add(data);
        }
      }

      Coordinates.RemoveRange(removedItems);
      Groups.Remove(group);
      if (Coordinates.Count == 0)
      {
        IsReadOnly = false;
        CurrentState = TransformationWorkspaceState.Uninitialized;
        HasTransformedResult = true;
        HasFlags = true;
        HasIds = true;
      }
      UpdateWarningsAndErrors();
    }
    #endregion

    #region Public properties

    /// <summary>
    /// Counts every row in Coordinates across all groups; no change notification is raised for it.
    /// </summary>
    public int NrCoordinates
    {
      get { return Coordinates.Count; }
    }

    public bool IsReadOnly
    {
      get { return _isReadOnly; }
      set
      {
        if (_isReadOnly != value)
        {
          _isReadOnly = value;
          OnPropertyChanged("IsReadOnly");
        }
      }
    }

    /// <summary>
    /// Turning grouping on or off adds or removes the group-name description on CoordinatesView.
    /// </summary>
    public bool UseGrouping
    {
      get { return _useGrouping; }
      set
      {
        if (_useGrouping != value)
        {
          _useGrouping = value;
          if (!_useGrouping)
          {
            CoordinatesView.GroupDescriptions.Remove(_propertyGroup);
          }
          else
          {
            CoordinatesView.GroupDescriptions.Add(_propertyGroup);
          }

          OnPropertyChanged("UseGrouping");
        }
      }
    }

    public ObservableCollection<string> LuaPromptItems
    {
      get { return _luaPromptItems; }
    }

    /// <summary>
    /// Echoes the line with a ":&gt;" prefix and runs it through the Lua helper. On failure it adds
    /// an "Error: " line with the helper's last message, and then appends any output. For example,
    /// the input x = 1 adds ":&gt;x = 1" first.
    /// </summary>
    public void ExecuteLuaPromptItem(string test)
    {
      _luaPromptItems.Add(":>" + test);

      if (!_luaHelper.RunLuaCode(test))
      {
        // Lua execution failed....
        _luaPromptItems.Add("Error: " + _luaHelper.LuaLatestErrorMessage);
      }

      FlushLuaItems();
    }

    /// <summary>
    /// Output is read and then cleared on the helper, so each line is appended once; TransformData
    /// also calls this, so output waiting after a conversion shows up in the prompt.
    /// </summary>
    public void FlushLuaItems()
    {
      string[] luaOutput = _luaHelper.LuaOutput;
      _luaHelper.ClearLuaOutput();
      foreach (string line in luaOutput)
      {
        _luaPromptItems.Add(line);
      }
    }

    public void ExpandAll()
    {
      foreach (GroupInfo group in Groups)
      {
        group.IsExpanded = true;
      }
    }

    public void CollapseAll()
    {
      foreach (GroupInfo group in Groups)
      {
        @group.IsExpanded = false;
      }
    }

    public void ShowSelectedCoordinatesOnMap(IList items)
    {
      ShowSelectedCoordinatesOnMapChanged(items);
    }

    /// <summary>
    /// Appends " (n)" to the container's name when a group already has that name. Suffixes 1 to
    /// Groups.Count are tried; one group holds the bare name, so at most Groups.Count - 1 suffixed
    /// names are taken and a free one exists. With groups "A" and "A (1)", a container "A" becomes
    /// "A (2)".
    /// </summary>
    void SetCoordinateContainerName(CoordinateContainer container)
    {
      // Check if there's already a group with this name...
      var containerName = container.Name;
      if (Groups.Any(n => n.GroupName == containerName))
      {
        // Going to need to create a unique name
        int count = 1;
        while (count <= Groups.Count)
        {
          string newName = containerName + " (" + count.ToString() + ")";
          if (!Groups.Any(n => n.GroupName == newName))
          {
            container.Name = newName;
          }
          count++;
        }
      }
    }

    /// <summary>
    /// As below, with the container's source as the group's path.
    /// </summary>
    public bool AddCoordinateContainer(CoordinateContainer coordinateContainer)
    {
      return AddCoordinateContainer(coordinateContainer, coordinateContainer.Source);
    }

    /// <summary>
    /// Loads a whole container as a new group and converts it. It returns false, with nothing
    /// changed, when the container's input system name differs from FromCoordinateSystemName, when
    /// pasted rows have made the workspace Editable, or when the container is empty. Otherwise it
    /// returns true whatever the conversion gives, which is kept in the group's Status. While
    /// ReadOnly, further containers are accepted.
    /// </summary>
    public bool AddCoordinateContainer(CoordinateContainer coordinateContainer, string path)
    {
      if (coordinateContainer.InCoordinateSystem.Name != FromCoordinateSystemName ||
          (CurrentState == TransformationWorkspaceState.Editable) || (coordinateContainer.NrCoordinates == 0))
      {
        return false;
      }

      IsReadOnly = true;
      // Only the first container resets HasIds and HasFlags; later containers can only switch them
      // on, so they stay true if any loaded container uses ids or flags.
      if (CurrentState != CoordinateHandler.TransformationWorkspaceState.ReadOnly)
      {
        // We can only have 1 type of ids etc. so reset these only during the initial adding...
        CurrentState = CoordinateHandler.TransformationWorkspaceState.ReadOnly;
        HasIds = false;
        HasFlags = false;
      }

      SetCoordinateContainerName(coordinateContainer);

      // The color comes from the number of groups already present, so the first container in an
      // empty workspace gets LightSkyBlue.
      GroupInfo group = new GroupInfo(coordinateContainer, CoordinateConversion, _serviceProvider)
                          {
                            IsExpanded = true,
                            GroupName = coordinateContainer.Name,
                            GroupColor = GetGroupColor(Groups.Count),
                            Status = TransformationStatusEnum.NotComputed,
                            Path = path
                          };

      group.PropertyChanged += Group_PropertyChanged;
      
      Groups.Add(group);

      List<CellData> list = new List<CellData>(coordinateContainer.NrCoordinates);

      if (coordinateContainer.UsingIds)
      {
        HasIds = true;
      }
      if (coordinateContainer.UsingFlags)
      {
        HasFlags = true;
      }
      
      // Only the columns the container has are copied; row i reads index i of each present array,
      // so every present array needs NrCoordinates entries.
      for (int i = 0; i < coordinateContainer.NrCoordinates; i++)
      {
        CellData data = new CellData(group);

        if (coordinateContainer.HasCoordinatesCoordString)
        {
          data.FromCoordinate.CoordString = coordinateContainer.CoordString[i];
        }
        if (coordinateContainer.HasCoordinatesX)
        {
          data.FromCoordinate.X = coordinateContainer.X[i];
        }
        if (coordinateContainer.HasCoordinatesY)
        {
          data.FromCoordinate.Y = coordinateContainer.Y[i];
        }
        if (coordinateContainer.HasCoordinatesZ)
        {
          data.FromCoordinate.Z = coordinateContainer.Z[i];
        }
        if (coordinateContainer.HasCoordinatesTIn)
        {
          data.FromCoordinate.TIn = coordinateContainer.TIn[i];
        }
        if (coordinateContainer.HasCoordinatesTOut)
        {
          data.FromCoordinate.TOut = coordinateContainer.TOut[i];
        }

        if (coordinateContainer.UsingIds)
        {
          data.Id = coordinateContainer.Ids[i];
        }

        if (coordinateContainer.UsingFlags)
        {
          data.FromCoordinate.Flag = coordinateContainer.Flags[i];
        }

        list.Add(data);
      }

      // The state is already ReadOnly, so the Coordinates change handler leaves these rows in this
      // group and does not hook them for edits.
      group.AddRange(list);
      Coordinates.AddRange(list);

      // Only this group is converted, so other groups keep their results; the recount inside still
      // covers all groups.
      TransformData(group);

      return true;
    }

    /// <summary>
    /// Only GroupColor and GroupName changes of a group are passed on to GroupChanged.
    /// </summary>
    private void Group_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName=="GroupColor" || e.PropertyName =="GroupName")
      {
        if (GroupChanged != null)
        {
          GroupChanged(sender, e);
        }
      }
    }

    /// <summary>
    /// Converts one group and spreads the outcome over its rows. The input is the group's
    /// OriginalCoordinates when that holds coordinates, otherwise a container built from the rows.
    /// If neither exists, HasTransformedResult goes false and the method returns before the
    /// recount, so the counters and the group's Status keep their old values. Exceptions are logged
    /// and not rethrown, and the recount is then skipped.
    /// </summary>
    void TransformData(GroupInfo group)
    {
      _serviceProvider.LoggingService.LogMessage("Entering transform data");
      CoordinateContainer coordinateContainer = null;

      try
      {
        group.Warnings.Clear(); // If there are any warnings from previous transforms...
        group.Error = null; // If there was an error from previously...

        // Create a tmp coordinate container first
        // This is necessary since there's no way right now to pass in all information to
        //  a Convert without checking the "flags" etc. first. This will for sure create
        //  unnecessary overhead.... But for now we'll have to live with this solution, 
        //  due to lack of time for fixing it..
        if (group.OriginalCoordinates == null || group.OriginalCoordinates.NrCoordinates == 0)
        {
          coordinateContainer = CreateCoordinateContainerFromGroup(group);
        }
        else
        {
          coordinateContainer = group.OriginalCoordinates;
        }

        if (coordinateContainer == null)
        {
          HasTransformedResult = false;
          return;
        }

        // Rows are reset first, so a row that now converts cleanly loses the warnings and status
        // text of an earlier run.
        if (coordinateContainer.NrCoordinates > 0)
        {
          // Make sure none has an error or warning from previous transforms...
          foreach (CellData cellData in group.Cells)
          {
            cellData.Warnings.Clear();
            cellData.Status = CellData.StatusEnum.NotComputed;
            cellData.StatusString = null;
          }

          // Each conversion gets its own ConversionInformation, which its group keeps for the
          // transformation details.
          _conversionInformation = _luaHelper.MakeConversionInformation();
          CoordinateContainer conversionResult = null;
          var res = CoordinateConversion.Convert(_conversionInformation, coordinateContainer, out conversionResult);
          // A failed call or a reported error marks as Error only the rows listed in the error's
          // indices, but clears the output of every row in the group.
          if (_conversionInformation.HasError || !res)
          {
            if (_conversionInformation.Error.Indices != null)
            {
              foreach (int index in _conversionInformation.Error.Indices)
              {
                group.Cells[index].Status = CellData.StatusEnum.Error;
                group.Cells[index].Error = _conversionInformation.Error;
                // The cell's info box shows this text.
                group.Cells[index].StatusString = _serviceProvider.GTransUtilities.TranslateGTransLibCode(_conversionInformation.Error.Error) + ": " + _conversionInformation.Error.Description;
              }
            }

            foreach (CellData cellData in group.Cells)
            {
              cellData.ToCoordinate.Clear();
            }

            group.Status = TransformationStatusEnum.Error;
            group.ConversionInformation = _conversionInformation;
          }
          else
          {
            // Status is first set from the overall flags; the loops below mark single rows, and
            // warnings without indices keep the group at Warnings.
            if (_conversionInformation.HasWarnings || _conversionInformation.HasOperatorWarnings)
            {
              group.Status = TransformationStatusEnum.Warnings;
            }
            else
            {
              group.Status = TransformationStatusEnum.Ok;
            }

            group.TransformedCoordinates = conversionResult;

            // Results are matched to rows by position. Entry i of each result column goes to the
            // i-th cell of group.Cells, so the result needs one entry per row in the same order.
            // Ids from the result overwrite the rows' ids.
            int index2 = 0;
            foreach (CellData data in group.Cells)
            {
              // Every row starts as Ok here; the warning loops below switch the listed rows to
              // Warnings.
              data.Status = CellData.StatusEnum.Ok;
              if (conversionResult.HasCoordinatesCoordString)
              {
                data.ToCoordinate.CoordString = conversionResult.CoordString[index2];
              }
              if (conversionResult.HasCoordinatesX)
              {
                data.ToCoordinate.X = conversionResult.X[index2];
              }
              if (conversionResult.HasCoordinatesY)
              {
                data.ToCoordinate.Y = conversionResult.Y[index2];
              }
              if (conversionResult.UsingFlags)
              {
                data.ToCoordinate.Flag = conversionResult.Flags[index2];
              }
              if (conversionResult.UsingIds)
              {
                data.Id = conversionResult.Ids[index2];
              }
              if (conversionResult.HasCoordinatesZ)
              {
                data.ToCoordinate.Z = conversionResult.Z[index2];
              }
              if (conversionResult.HasCoordinatesTIn)
              {
                data.ToCoordinate.TIn = conversionResult.TIn[index2];
              }
              if (conversionResult.HasCoordinatesTOut)
              {
                data.ToCoordinate.TOut = conversionResult.TOut[index2];
              }

              index2++;
            }

            if (_conversionInformation.HasOperatorWarnings)
            {
              // Ok, some coordinate might have warnings.....
              foreach (GTransWarning operatorWarning in _conversionInformation.OperatorWarnings)
              {
                foreach (int index in operatorWarning.Indices)
                {
                  CellData cell = group.Cells[index];
                  cell.Status = CellData.StatusEnum.Warnings;
                  cell.Warnings.Add(operatorWarning);
                }
              }
            }

            if (_conversionInformation.HasWarnings)
            {
              foreach (GTransWarning warning in _conversionInformation.Warnings)
              {
                // A warning with row indices is attached to those rows; one without indices
                // applies to the whole group and goes to group.Warnings.
                if (warning.Indices != null && warning.Indices.Length > 0)
                {
                  foreach (int index in warning.Indices)
                  {
                    CellData cell = group.Cells[index];
                    cell.Status = CellData.StatusEnum.Warnings;
                    cell.Warnings.Add(warning);
                  }
                }
                else
                {
                  group.Status = TransformationStatusEnum.Warnings;
                  group.Warnings.Add(warning);
                }
              }
            }

            group.ConversionInformation = _conversionInformation;
          }
          // Runs only for a group that had coordinates, after either outcome.
          FlushLuaItems();
        }

        UpdateWarningsAndErrors();

        // True only when no group ended in Error and at least one row exists. For example, with
        // two groups where one failed, NrConversionAndContainerErrors is 1, so this is false even
        // though the other group has results.
        HasTransformedResult = NrConversionAndContainerErrors == 0 && NrCoordinates > 0;
      }
      catch (AccessViolationException ex)
      {
        _serviceProvider.LoggingService.LogMessage("Caught access violation exception");
        _serviceProvider.LoggingService.LogMessage(ex.Message);
        _serviceProvider.LoggingService.LogMessage(ex.StackTrace);
        _serviceProvider.LoggingService.LogMessage(ex.Source);
      }
      catch (Exception ex)
      {
        _serviceProvider.LoggingService.LogMessage("Caught exception");
        _serviceProvider.LoggingService.LogMessage(ex.Message);
        _serviceProvider.LoggingService.LogMessage(ex.StackTrace);
        _serviceProvider.LoggingService.LogMessage(ex.Source);
      }
      _serviceProvider.LoggingService.LogMessage("Leaving transform data");
    }

    /// <summary>
    /// Converts groups in Groups order, and each call recounts all groups.
    /// </summary>
    void TransformData()
    {
      foreach (GroupInfo group in Groups)
      {
        TransformData(group);
      }
    }

    /// <summary>
    /// Recounts from scratch. The coordinate counters count rows that have warnings or Error
    /// status, and the conversion counters count groups whose Status is Warnings or Error. A group
    /// with three rows, one warned, and Status Warnings gives NrCoordinateWarnings 1 and
    /// NrConversionAndContainerWarnings 1. Null cells are skipped.
    /// </summary>
    void UpdateWarningsAndErrors()
    {
      int nrConversionWarnings = 0;
      int nrConversionErrors = 0;
      int nrCoordinateWarnings = 0;
      int nrCoordinateErrors = 0;

      foreach (GroupInfo group in Groups)
      {
        foreach (CellData cell in group.Cells)
        {
          if (cell != null && cell.HasWarnings)
          {
            nrCoordinateWarnings++;
          }
          if (cell != null && cell.Status == CellData.StatusEnum.Error)
          {
            nrCoordinateErrors++;
          }
        }

        if (group.Status == TransformationStatusEnum.Error)
        {
          nrConversionErrors++;
        }
        if (group.Status == TransformationStatusEnum.Warnings)
        {
          nrConversionWarnings++;
        }
      }

      NrCoordinateWarnings = nrCoordinateWarnings;
      NrCoordinateErrors = nrCoordinateErrors;
      NrConversionAndContainerWarnings = nrConversionWarnings;
      NrConversionAndContainerErrors = nrConversionErrors;
    }

    /// <summary>
    /// This is the "key" part, if the paste (add) is done and the workspace is "editable", 
    /// then we will convert the data...
    /// </summary>
    void TrulyObservableCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.NewItems != null)
      {
        // The first added rows turn an Uninitialized workspace Editable. In ReadOnly state new
        // rows get no handling here: they are neither hooked for edits nor moved into the paste
        // group.
        if (CurrentState == CoordinateHandler.TransformationWorkspaceState.Uninitialized)
        {
          CurrentState = CoordinateHandler.TransformationWorkspaceState.Editable;
        }

        if (CurrentState == CoordinateHandler.TransformationWorkspaceState.Editable)
        {
          foreach (CellData item in e.NewItems)
          {
            //Add event handler for newly added items
            item.PropertyChanged += MyType_PropertyChanged;

            // Rows without a group get the paste group, and that group enters Groups, with its
            // change handler, on the first paste only.
            if (item.Group == null)
            {
              item.SetGroup(_addedCoordinatesGroup);
            }
            if (Groups.Count == 0)
            {
              Groups.Add(_addedCoordinatesGroup);
              _addedCoordinatesGroup.PropertyChanged += Group_PropertyChanged;
            }
            item.IsSelected = true;
          }

          // The whole batch joins the paste group's cells, and the group is converted once per
          // batch rather than once per row.
          _addedCoordinatesGroup.AddRange(e.NewItems.Cast<CellData>());
          TransformData(_addedCoordinatesGroup);
        }
      }

      // Removed rows leave their group and stop triggering reconversion, in every state.
      if (e.OldItems != null)
      {
        foreach (CellData cell in e.OldItems)
        {
          cell.Group.Remove(cell);
          cell.PropertyChanged -= MyType_PropertyChanged;
        }
      }

      if (CoordinatesChanged != null)
      {
        CoordinatesChanged(sender, e);
      }
    }

    /// <summary>
    /// Builds the conversion input from the group's rows. It returns null when the group is empty,
    /// when any row lacks an input coordinate, or when a row misses a column the container has. Ids
    /// and flags columns are used when at least one row has a non-empty value.
    /// </summary>
    CoordinateContainer CreateCoordinateContainerFromGroup(GroupInfo group)
    {
      int nrCoords = group.Cells.Count;
      if (nrCoords == 0)
      {
        return null;
      }

      if (group.Cells.Any(n => n.FromCoordinate == null))
      {
        // At least some coordinate has no data, this will result in an error...
        return null;
      }

      bool usingIds = group.Cells.Any(n => !string.IsNullOrEmpty(n.Id));
      bool usingFlags = group.Cells.Any(n => !string.IsNullOrEmpty(n.FromCoordinate.Flag));

      CoordinateSystemInfo fromSystemInfo;
      CoordinateSystemInfo toSystemInfo;
      // System infos are computed into locals, so the FromSystemInfo and ToSystemInfo fields are
      // left unchanged.
      SetSystemInfo.Apply(CoordinateConversion, _serviceProvider, out fromSystemInfo, out toSystemInfo);

      var container = ConversionAndValidationUtilities.CreateCoordinateContainer(group.GroupName, nrCoords,
                                                                        fromSystemInfo,
                                                                        usingIds, usingFlags);
      int index = 0;

      foreach (CellData cell in group.Cells)
      {
        if (!AddCellToContainer(container, index, cell, usingIds, usingFlags))
        {
          return null;
        }
        index++;
      }

      return container;
    }

    /// <summary>
    /// Copies one row into slot index. A value the row has is written; a missing value fails the
    /// row only when the container has that column. In a container with X and Y, a row with X but
    /// no Y returns false, and the whole group gets no input. Missing ids and flags are written as
    /// empty strings.
    /// </summary>
    private bool AddCellToContainer(CoordinateContainer container, int index, CellData cell, bool usingIds,
                                    bool usingFlags)
    {
      // We're only adding those things that's present in the domain model...
      if (!string.IsNullOrEmpty(cell.FromCoordinate.CoordString))
      {
        container.CoordString[index] = cell.FromCoordinate.CoordString;
      }
      else
        if (container.HasCoordinatesCoordString)
        {
          return false;
        }

      if (cell.FromCoordinate.X.HasValue)
      {
        container.X[index] = cell.FromCoordinate.X.Value;
      }
      else
        if (container.HasCoordinatesX)
        {
          return false;
        }
      
      if (cell.FromCoordinate.Y.HasValue)
      {
        container.Y[index] = cell.FromCoordinate.Y.Value;
      }
      else
        if (container.HasCoordinatesY)
        {
          return false;
        }

      if (cell.FromCoordinate.Z.HasValue)
      {
        container.Z[index] = cell.FromCoordinate.Z.Value;
      }
      else
        if (container.HasCoordinatesZ)
        {
          return false;
        }

      if (cell.FromCoordinate.TIn.HasValue)
      {
        container.TIn[index] = cell.FromCoordinate.TIn.Value;
      }
      else
        if (container.HasCoordinatesTIn)
        {
          return false;
        }

      if (cell.FromCoordinate.TOut.HasValue)
      {
        container.TOut[index] = cell.FromCoordinate.TOut.Value;
      }
      else
        if (container.HasCoordinatesTOut)
        {
          return false;
        }

      if (usingIds)
      {
        container.Ids[index] = cell.Id??"";
      }
      if (usingFlags)
      {
        container.Flags[index] = cell.FromCoordinate.Flag??"";
      }

      return true;
    }

    /// <summary>
    /// Handles the editing of coordinates...
    /// </summary>
    void MyType_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only a change of FromCoordinate triggers a reconversion, and it reconverts the row's whole
      // group; other property names are ignored.
      if (e.PropertyName == "FromCoordinate")
      {
        CellData cellData = sender as CellData;
        TransformData(cellData.Group);
        if (CoordinateChanged != null)
        {
          CoordinateChanged(sender, e);
        }
      }
    }

    #endregion

    #region Private and Public properties

    /// <summary>
    /// Replaced with a new collection each time SetCoordinateConversion runs.
    /// </summary>
    WpfObservableRangeCollection<CellData> Coordinates { get; set; }

    public IList SelectedItemsList
    {
      get
      {
        return _selectedCoordinates;
      }
      set
      {
        if (_selectedCoordinates != value)
        {
          _selectedCoordinates = value;
          OnPropertyChanged("SelectedItemsList");
        }
      }
    }

    /// <summary>
    /// Goes through Coordinates, so the change handler's paste rules apply: rows join the paste
    /// group in Uninitialized or Editable state and get no group handling in ReadOnly state.
    /// </summary>
    public void AddCoordinates(IEnumerable<CellData> coords)
    {
      Coordinates.AddRange(coords);
    }

    /// <summary>
    /// The default paste group, which is also set on the CellData type.
    /// </summary>
    public GroupInfo GetPasteGroup
    {
      get
      {
        return _addedCoordinatesGroup;
      }
    }
    /// <summary>
    /// Replaced, together with GroupsView, whenever SetCoordinateConversion runs.
    /// </summary>
    GroupCollection Groups { get; set; }

    public ListCollectionView CoordinatesView { get; private set; }

    public ListCollectionView GroupsView { get; private set; }

    public CoordinateConversion CoordinateConversion
    {
      get { return _coordinateConversion; }
      private set
      {
        // A new non-null conversion rebuilds the whole workspace through SetCoordinateConversion;
        // setting null keeps the old collections and only raises the notifications.
        if (_coordinateConversion != value)
        {
          _coordinateConversion = value;
          if (_coordinateConversion != null)
          {
            SetCoordinateConversion(_coordinateConversion);
          }

          OnPropertyChanged("CoordinateConversion");
          OnPropertyChanged("FromCoordinateSystemName");
          OnPropertyChanged("ToCoordinateSystemName");
        }
      }
    }

    /// <summary>
    /// Null when there is no conversion or no source system; AddCoordinateContainer compares
    /// container system names against it.
    /// </summary>
    public string FromCoordinateSystemName
    {
      get { return CoordinateConversion?.FromCoordinateSystem?.Name; }
    }


    public string ToCoordinateSystemName
    {
      get { return CoordinateConversion?.ToCoordinateSystem?.Name; }
    }

    #endregion

    #region Coordinate colors

    /// <summary>
    /// Chooses by the number of groups present when a group is made. Indexes 0 to 5 get six
    /// distinct colors and anything higher gets Yellow. A group added when two exist gets
    /// PeachPuff, and the seventh and later groups all get Yellow.
    /// </summary>
    Color GetGroupColor(int index)
    {
      if (index == 0)
      {
        return Colors.LightSkyBlue;
      }

      if (index == 1)
      {
        return Colors.Plum;
      }

      if (index == 2)
      {
        return Colors.PeachPuff;
      }

      if (index == 3)
      {
        return Colors.SlateGray;
      }

      if (index == 4)
      {
        return Colors.OrangeRed;
      }

      if (index == 5)
      {
        return Colors.DarkKhaki;
      }

      return Colors.Yellow;
    }
    #endregion
  }
}

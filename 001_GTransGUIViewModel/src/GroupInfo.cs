/*
 * Represents one group of coordinates that share a coordinate conversion. It owns the list of
 * CellData rows, keeps the original coordinate container and an assignable transformed one, and
 * holds the group's status, warnings, error and display settings. GroupName reads and writes the
 * Name of the original container, so renaming the group renames that container. The add and remove
 * methods change the cell list and raise NrCoordinates, which is simply the list count. Two
 * commands open dialogs through the service provider: one shows the conversion information, the
 * other picks a colour and rebuilds GroupColorBrush.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Media;
using GTransCLR;
using GTransGUI.ViewModel.Dialogs;

namespace GTransGUI.ViewModel
{
    public class GroupInfo : ViewModelBase
    {
        


        #region Constructor
        /// <summary>
        /// Starts with no cells, no warnings and no error; TransformedCoordinates stays unset until
        /// a caller assigns it.
        /// </summary>
        public GroupInfo(CoordinateContainer container, CoordinateConversion conversion,  IGTServiceProvider serviceProvider)
        {
            _cells = new List<CellData>();
            Warnings = new List<GTransWarning>();
            Error = null;
            _serviceProvider = serviceProvider;
            _conversion = conversion;
            OriginalCoordinates = container;
        }
        #endregion Constructor

        #region Public properties

        public GridMetaInfo GridMetaInfo { get => _metaInfo; }

        public IGTServiceProvider ServiceProvider { get => _serviceProvider; }

        public CoordinateConversion Conversion { get => _conversion; }

        
        /// <summary>
        /// Leaves cell.Group unchanged, whereas AddRange points each added cell back at this group.
        /// </summary>
        public void Add(CellData cell)
        {
            _cells.Add(cell);
            OnPropertyChanged(nameof(NrCoordinates), true);
        }

        public void AddRange(IEnumerable<CellData> newItems)
        {
            
            _cells.AddRange(newItems);
            // newItems is enumerated a second time here to set each cell's Group after the list
            // already holds them.
            foreach(var cell in newItems)
            {
                cell.Group = this;
            }
            OnPropertyChanged(nameof(NrCoordinates), true);
        }

        public void Remove(CellData cell)
        {
            _cells.Remove(cell);
            
            OnPropertyChanged(nameof(NrCoordinates), true);
        }

        /// <summary>
        /// Each item goes through Remove, so NrCoordinates is raised once per item and once more at
        /// the end; removing three cells raises it four times.
        /// </summary>
        public void RemoveRange(IList<CellData> items)
        {
            foreach(var cell in items)
            {
                Remove(cell);
            }
            OnPropertyChanged(nameof(NrCoordinates), true);
        }

        /// <summary>
        /// Returns the internal list itself, so adding or removing through it skips the
        /// NrCoordinates notification.
        /// </summary>
        public List<CellData> Cells { get => _cells; }

        public CoordinateContainer OriginalCoordinates { get;  }

        public CoordinateContainer TransformedCoordinates { get; set; }

        public List<GTransWarning> Warnings { get; private set; }

        public GTransError Error { get; set; }

        public ConversionInformation ConversionInformation 
        { 
            get => _conversionInformation;
            set
            {
                if(value !=_conversionInformation)
                {
                    _conversionInformation = value;
                    OnPropertyChanged(nameof(ConversionInformation), true);
                }
            }
        }

        public bool IsExpanded 
        { 
            get => _isExpanded;
            set
            {
                if(value!=_isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded), true);
                }

            }
        }
        /// <summary>
        /// No backing field: the name lives in OriginalCoordinates, so a change here is visible to
        /// anything holding that container.
        /// </summary>
        public string GroupName 
        {
            get => OriginalCoordinates.Name;
            set
            {
                if(value != OriginalCoordinates.Name)
                {
                    OriginalCoordinates.Name = value;
                    OnPropertyChanged(nameof(GroupName), true);
                }

            }  
        }

        public string WriteName
        {
            get => _writeName;
            set
            {
                if(value != _writeName)
                {
                    _writeName = value;
                    OnPropertyChanged(nameof(WriteName), true);
                }
            }
        }

        

        /// <summary>
        /// Each colour change builds a new SolidColorBrush, and its change is raised before the
        /// GroupColor change.
        /// </summary>
        public Color GroupColor 
        {
            get => _color;
            set
            {
                if(value != _color)
                {
                    _color = value;
                    GroupColorBrush = new SolidColorBrush(GroupColor);
                    OnPropertyChanged(nameof(GroupColor), true);
                }

            }
        }
        public Brush GroupColorBrush 
        {
            get => _brush;
            private set
            {
                if(_brush != value)
                {
                    _brush = value;
                    OnPropertyChanged(nameof(GroupColorBrush), true);
                }
            }
        }

        /// <summary>
        /// StatusString is derived from Status, so it is raised alongside it.
        /// </summary>
        public CoordinateHandler.TransformationStatusEnum Status 
        { 
            get => _status;
            set
            {
                if(value != _status)
                {
                    _status = value;
                    OnPropertyChanged(nameof(Status), true);
                    OnPropertyChanged(nameof(StatusString), true);
                }
            }
        }

        /// <summary>
        /// Looks up the resource key made from the prefix "TransformationStatusEnum" followed by
        /// the enum value's name; ResourceManager.GetString returns null when no such key exists.
        /// </summary>
        public string StatusString => Properties.ResourceKeys
            .ResourceManager.GetString("TransformationStatusEnum" + Status.ToString());

        public string Path 
        {
            get => _path;
            set
            {
                if(value != _path)
                {
                    _path = value;
                    OnPropertyChanged(nameof(Path), true);
                }

            }
        }


        public int NrCoordinates { get => _cells.Count; }
        #endregion Public properties
            
        #region ICommands

        public System.Windows.Input.ICommand ShowTransformationDetailsCommand
        {
            get
            {
                if (_showTransformationDetailsCommand == null)
                    _showTransformationDetailsCommand = new RelayCommand(param =>
                    {
                        ShowTransformationDetails();
                    }, param => true);

                return _showTransformationDetailsCommand;
            }
        }

        /// <summary>
        /// Shows nothing until ConversionInformation has been assigned, since the details dialog is
        /// built from it.
        /// </summary>
        private void ShowTransformationDetails()
        {
            if (ServiceProvider != null && ServiceProvider.DialogService != null
                && ConversionInformation != null)
            {
                var vm = new ShowTransformationDetailsViewModel(ServiceProvider, ConversionInformation);
                var workspace = ServiceProvider.WorkspaceHandler.SelectedWorkSpace;
                ServiceProvider.DialogService.ShowDialog(workspace, vm);
            }
        }

        public System.Windows.Input.ICommand SelectColorCommand
        {
            get
            {
                if (_selectColorCommand == null)
                    _selectColorCommand = new RelayCommand(param =>
                    {
                        SelectColor();
                    }, param => true);

                return _selectColorCommand;
            }
        }

        /// <summary>
        /// The dialog starts from the current colour. ShowDialog returns a nullable bool, and only
        /// true applies vm.SelectedColor; false or null leaves the colour and brush unchanged.
        /// </summary>
        private void SelectColor()
        {
            if (ServiceProvider != null && ServiceProvider.DialogService != null)
            {
                var vm = new SelectColorViewModel(ServiceProvider, this.GroupColor);
                var workspace = ServiceProvider.WorkspaceHandler.SelectedWorkSpace;
                var result = ServiceProvider.DialogService.ShowDialog(workspace, vm);

                if(result == true)
                {
                    this.GroupColor = vm.SelectedColor;
                }
            }
        }

        #endregion ICommands

        #region Fields
        bool _isExpanded;
        Color _color;
        Brush _brush;
        string _writeName;
        string _path;
        CoordinateHandler.TransformationStatusEnum _status;
        GTransCLR.ConversionInformation _conversionInformation;
        GridMetaInfo _metaInfo;
        List<CellData> _cells;
        IGTServiceProvider _serviceProvider;
        CoordinateConversion _conversion;
        RelayCommand _showTransformationDetailsCommand;
        RelayCommand _selectColorCommand;
        #endregion Fields
    }
}

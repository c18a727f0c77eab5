/*
 * Edits the list of background maps held by a maps handler. It works on its own
 * ObservableCollection filled from the handler's maps, and ApplyChanges hands that list back to
 * the handler and saves it in the regional settings. Commands add application, WMS and image maps,
 * each set up with the service provider and this view model as owner, and delete the selected map.
 * One map coordinate system name is kept in the regional settings and pushed onto every map in the
 * list whenever it changes.
 */
using BruTile.Wmts;
using GTransGUI.Model;
using GTransGUI.Model.Maps;
using GTransGUI.ViewModel.Dialogs.BackgroundMaps;
using Properties;
using MvvmDialogs;
using Mapsui.Extensions;
using Mapsui.Utilities;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using GTransGUI.ViewModel.Dialogs;

namespace GTransGUI.ViewModel.Dialogs
{
    public class ManageBackgroundMapsViewModel : ModalDialogBase
    {
        private IGTServiceProvider _serviceProvider;
        private IBackgroundMapsHandler _mapsHandler;

        private ObservableCollection<IBackgroundMap> _backgroundMapsCollection;
        private ICollectionView _backgroundMapsView;
        private IBackgroundMap _selectedMap;
        private ICommand _addAppMapClickedCommand;
        private ICommand _addWMSClickedCommand;
        private ICommand _addImageClickedCommand;
        private ICommand _deleteMapClickedCommand;
        private ICommand _selectMapCoordinateSystemCommand;
        string _mapCoordinateSystemName;

        public ManageBackgroundMapsViewModel(IGTServiceProvider serviceProvider,IBackgroundMapsHandler mapsHandler)
        {
            _serviceProvider = serviceProvider;
            _mapsHandler = mapsHandler;
            // Adds and removes change only this collection until ApplyChanges hands it to the
            // handler.
            _backgroundMapsCollection = new ObservableCollection<IBackgroundMap>(_mapsHandler.BackgroundMaps);
            // Maps read from the settings get their service provider and owner here, as new ones
            // do when added.
            foreach (IBackgroundMap map in _backgroundMapsCollection)
            {
                map.Setup(_serviceProvider, this);
            }
            BackgroundMaps = CollectionViewSource.GetDefaultView(_backgroundMapsCollection);
            // The setter writes the name onto every map already in the collection, so this must
            // run after the collection has been filled.
            MapCoordinateSystemName = _serviceProvider.Settings.RegionalSettings.MapCoordinateSystem;
        }


        public void CleanUp()
        {
        }

        /// <summary>
        /// The count does not raise its own change, so add and remove raise it by name.
        /// </summary>
        public int NrMaps
        {
            get { return _backgroundMapsCollection.Count; }
        }

        /// <summary>
        /// The handler and the settings get the maps in the collection's current order, and then
        /// the settings are saved.
        /// </summary>
        public void ApplyChanges()
        {
            IBackgroundMap[] backgroundMaps = _backgroundMapsCollection.ToArray();
            _mapsHandler.SetBackgroundMaps(_backgroundMapsCollection.ToArray());
            _serviceProvider.Settings.RegionalSettings.BackgroundMaps = backgroundMaps;
            _serviceProvider.Settings.Save();
        }

        #region MapCoordinateSystem
        public string MapCoordinateSystemName
        {
            get
            {
                // A null or empty name reads as the NotSet resource text, so the getter never
                // returns an empty string.
                if (!string.IsNullOrEmpty(_mapCoordinateSystemName))
                {
                    return _mapCoordinateSystemName;
                }
                else
                {
                    return Properties.ResourceKeys.NotSet;
                }
            }
            set
            {
                if (_mapCoordinateSystemName != value)
                {
                    _mapCoordinateSystemName = value;
                    foreach(IBackgroundMap map in _backgroundMapsCollection)
                    {
                        // This uses the getter, so a null or empty name writes the NotSet resource
                        // text onto each map. AddBackgroundMap, by contrast, leaves a new map
                        // unchanged when no name is set.
                        map.CoordinateSystemName = MapCoordinateSystemName;
                    }
                    OnPropertyChanged();
                }
            }
        }

        public ICommand SelectMapCoordinateSystemCommand
        {
            get
            {
                if (_selectMapCoordinateSystemCommand == null)
                {
                    _selectMapCoordinateSystemCommand = new RelayCommand(param => SelectMapCoordinateSystem(), param => true);
                }
                return _selectMapCoordinateSystemCommand;
            }
        }

        private void SelectMapCoordinateSystem()
        {
            // The selection dialog gets a service with only the database, the dialog service and
            // this view model as owner.
            GTransViewModelService viewModelService = new()
            { 
                DatabaseHandler = _serviceProvider.DatabaseHandler,
                DialogService = _serviceProvider.DialogService,
                Owner = this,
            };
            CoordinateSystemViewModel referenceSystem = UserSelect.SelectCoordinateSystem(viewModelService, true);
            // A null result means the selection was cancelled, and the current name stays as it
            // is.
            if (referenceSystem != null)
            {
                MapCoordinateSystemName = referenceSystem.Name;
                // The name is saved to the settings at once, unlike the map list, which waits for
                // ApplyChanges.
                _serviceProvider.Settings.RegionalSettings.MapCoordinateSystem = MapCoordinateSystemName;
                _serviceProvider.Settings.Save();
            }
        }
        #endregion

        private void AddBackgroundMap(IBackgroundMap map)
        {
            _backgroundMapsCollection.Add(map);
            // Setup runs after the map is in the collection and before its coordinate system is
            // set.
            map.Setup( _serviceProvider,this);
            // A new map is in the maps' coordinate system too, when one is set.
            if (!string.IsNullOrEmpty(_mapCoordinateSystemName)) map.CoordinateSystemName = _mapCoordinateSystemName;
            OnPropertyChanged("NrMaps");
        }

        private void RemoveBackgroundMap(IBackgroundMap map)
        {
            _backgroundMapsCollection.Remove(map);
            OnPropertyChanged("NrMaps");
        }

        /// <summary>
        /// Builds a new array with the maps in collection order, so changes to the array do not
        /// affect the collection.
        /// </summary>
        public IBackgroundMap[] AllBackgroundMaps()
        {
            IBackgroundMap[] backgroundMaps = new IBackgroundMap[NrMaps];
            for (int i = 0; i < NrMaps; i++)
            {
                backgroundMaps[i] = _backgroundMapsCollection[i];
            }
            return backgroundMaps;
        }

        public ICollectionView BackgroundMaps
        {
            get
            {
                // The default view of the local collection, so the view shows adds and removes as
                // soon as they happen.
                return _backgroundMapsView;
            }
            set
            {
                if (_backgroundMapsView != value)
                {
                    _backgroundMapsView = value;
                    OnPropertyChanged();
                }
            }
        }

   
        public IBackgroundMap SelectedMap
        {
            get
            {
                return _selectedMap;
            }
            set
            {
                if (_selectedMap != value)
                {
                    _selectedMap = value;
                    OnPropertyChanged();
                }
            }
        }

        #region Commands
        //Add AppMap

        public ICommand AddAppMapClickedCommand
        {
            get
            {
                if (_addAppMapClickedCommand == null)
                {
                    _addAppMapClickedCommand = new RelayCommand(param => AddAppMap(), param => true);
                }
                return _addAppMapClickedCommand;
            }
        }

        void AddAppMap()
        {
            ApplicationBackgroundMapViewModel appMap = new();
            AddBackgroundMap(appMap);
        }

        //Add WMS

        public ICommand AddWMSClickedCommand
        {
            get
            {
                if (_addWMSClickedCommand == null)
                {
                    _addWMSClickedCommand = new RelayCommand(param => AddWMS(), param => true);
                }
                return _addWMSClickedCommand;
            }
        }

        void AddWMS()
        {
            WMSBackgroundMapViewModel appMap = new();
            AddBackgroundMap(appMap);
        }

        //Add image

        public ICommand AddImageClickedCommand
        {
            get
            {
                if (_addImageClickedCommand == null)
                {
                    _addImageClickedCommand = new RelayCommand(param => AddImage(), param => true);
                }
                return _addImageClickedCommand;
            }
        }

        void AddImage()
        {
            // Image maps start with an empty name, while application and WMS maps keep their
            // default values.
            ImageBackgroundMapViewModel imageMap = new() 
            { 
                Name = "",
            };
            AddBackgroundMap(imageMap);
        }

        //Delete

        public ICommand DeleteMapClickedCommand
        {
            get
            {
                if (_deleteMapClickedCommand == null)
                {
                    // Delete is enabled only while a map is selected.
                    _deleteMapClickedCommand = new RelayCommand(param => DeleteMap(), param => SelectedMap!=null);
                }
                return _deleteMapClickedCommand;
            }
        }

        void DeleteMap()
        {
            RemoveBackgroundMap(SelectedMap);
            // Clearing the selection disables delete until another map is picked.
            SelectedMap = null;
        }

        #endregion

        /// <summary>
        /// Sets the coordinate system of one map only. The shared map coordinate system name and
        /// the settings are left unchanged.
        /// </summary>
        private void SelectCoordinateSystemEvent(BackgroundMapViewModel backgroundMap)
        {
            GTransViewModelService viewModelService = new()
            {
                DatabaseHandler = _serviceProvider.DatabaseHandler,
                DialogService = _serviceProvider.DialogService,
                Owner = this
            };
            CoordinateSystemViewModel referenceSystem = UserSelect.SelectCoordinateSystem(viewModelService, true);
            if (referenceSystem != null)
            {
                backgroundMap.CoordinateSystemName = referenceSystem.Name;
            }
        }

    }
}

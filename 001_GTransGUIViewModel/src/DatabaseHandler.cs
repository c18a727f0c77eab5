/*
 * Wraps the native database services for the view models. It opens the database named in user
 * settings and mirrors its coordinate systems and conversion metadata into observable collections.
 * Every other query and edit is forwarded to the services. Each Change method, ClearDatabase and
 * SetDatabase refill those collections afterwards so bound views follow the database. SetDatabase
 * also saves the new location and notifies subscribers registered through AddSubscriber with a
 * DatabaseChangedEvent.
 */
using GTransCLR;
using GTransGUI.DomainModel;
using GTransGUI.ViewModel.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MvvmDialogs;

namespace GTransGUI.ViewModel
{
    public class DatabaseHandler : ViewModelBase, IDatabaseHandler
    {
        private DatabaseServices _databaseServices;
        private IDialogService _dialogService;
        private GTransSettings.ISettings _settings;
        private ObservableCollection<CoordinateConversionMetaData> _coordinateConversionsMetaData;
        private ObservableCollection<CoordinateSystem> _coordinateSystems;

        /// <summary>
        /// Private to this handler, so DatabaseChangedEvent reaches only the subscribers added
        /// through this instance's AddSubscriber.
        /// </summary>
        private EventAggregator _eventAggregator;

        /// <summary>
        /// Builds its own services object and event aggregator and keeps the dialog service and
        /// settings; SetDatabase later writes back to those settings.
        /// </summary>
        public DatabaseHandler(IDialogService dialogService, GTransSettings.ISettings settings)
        {
            _dialogService = dialogService;
            _settings = settings;

            _eventAggregator = new EventAggregator();

            _databaseServices = new DatabaseServices(
                settings.UserSettings.DatabaseDirectory,
                settings.UserSettings.DatabaseName,
                settings.AppSettings.DataPath
                );

            // A null list from the services becomes an empty collection, so both collection
            // properties are never null. RefreshDataFromDatabase relies on that when it calls
            // Clear.
            if (_databaseServices.CoordinateSystems != null)
            {
                CoordinateSystems = new ObservableCollection<CoordinateSystem>(_databaseServices.CoordinateSystems);
            }
            else
            {
                CoordinateSystems = new ObservableCollection<CoordinateSystem>();
            }

            if (_databaseServices.CoordinateConversionsMetaData != null)
            {
                CoordinateConversionsMetaData = new ObservableCollection<CoordinateConversionMetaData>(_databaseServices.CoordinateConversionsMetaData);
            }
            else
            {
                CoordinateConversionsMetaData = new ObservableCollection<CoordinateConversionMetaData>();
            }
        }

        /// <summary>
        /// Registers a handler for events of type T; within this class, SetDatabase is the only
        /// publisher, with DatabaseChangedEvent.
        /// </summary>
        public void AddSubscriber<T>(ISubscribeTo<T> subscriber)
        {
            _eventAggregator.AddSubscriber(subscriber);
        }

        /// <summary>
        /// These read through to the services on each access rather than caching. Only DatabasePath
        /// and DatabaseName get change notifications, which SetDatabase raises.
        /// </summary>
        public bool HasDatabaseConnection
        {
            get
            {
                return _databaseServices.HasDatabaseConnection;
            }
        }

        public string DatabasePath
        {
            get
            {
                return _databaseServices.DatabasePath;
            }
        }

        public string DatabaseName
        {
            get
            {
                return _databaseServices.DatabaseName;
            }
        }

        public string Version
        {
            get
            {
                return _databaseServices.Version;
            }
        }

        public ObservableCollection<CoordinateConversionMetaData> CoordinateConversionsMetaData
        {
            get
            {
                return _coordinateConversionsMetaData;
            }

            // Set only in the constructor. Later updates refill the same instance, so bindings
            // keep pointing at one collection. The inequality check compares references.
            private set
            {
                if (_coordinateConversionsMetaData != value)
                {
                    _coordinateConversionsMetaData = value;
                    OnPropertyChanged(nameof(CoordinateConversionsMetaData));
                }
            }
        }

        public ObservableCollection<CoordinateSystem> CoordinateSystems
        {
            get
            {
                return _coordinateSystems;
            }

            private set
            {
                if (_coordinateSystems != value)
                {
                    _coordinateSystems = value;
                    OnPropertyChanged(nameof(CoordinateSystems));
                }
            }
        }

        /// <summary>
        /// Returned as the services give them, not wrapped in observable collections, so views get
        /// no notice when they change.
        /// </summary>
        public Ellipsoid[] Ellipsoids
        {
            get
            {
                return _databaseServices.Ellipsoids;
            }
        }

        public string[] GeoidModelNames
        {
            get
            {
                return _databaseServices.GeoidModelNames;
            }
        }

        public ReferenceSystem[] ReferenceSystems
        {
            get
            {
                return _databaseServices.ReferenceSystems;
            }
        }

        /// <summary>
        /// The reload runs whether or not the change succeeded, so the lists are reloaded even
        /// after a failed change. The services' result is passed back unchanged.
        /// </summary>
        public bool ChangeConversion(CoordinateConversion conversion, GTransGUI.DomainModel.ChangeObject change)
        {
            bool success = _databaseServices.ChangeConversion(conversion, change);
            RefreshDataFromDatabase();
            return success;
        }

        public bool ChangeReferenceSystem(ReferenceSystem referenceSystem, ChangeObject change)
        {
            bool success = _databaseServices.ChangeReferenceSystem(referenceSystem, change);
            RefreshDataFromDatabase();
            return success;
        }

        public bool ChangeCoordinateSystem(CoordinateSystem coordinateSystem, ChangeObject change)
        {
            bool success = _databaseServices.ChangeCoordinateSystem(coordinateSystem, change);
            RefreshDataFromDatabase();
            return success;
        }

        public bool ChangeEllipsoid(Ellipsoid ellipsoid, ChangeObject change)
        {
            bool success = _databaseServices.ChangeEllipsoid(ellipsoid, change);
            RefreshDataFromDatabase();
            return success;
        }

        public bool ChangeGeoid(GeoidModel geoidModel, ChangeObject change)
        {
            bool success = _databaseServices.ChangeGeoid(geoidModel, change);
            RefreshDataFromDatabase();
            return success;
        }

        /// <summary>
        /// Clears through the services, then reloads the collections from whatever the services now
        /// report.
        /// </summary>
        public void ClearDatabase()
        {
            _databaseServices.ClearDatabase();
            RefreshDataFromDatabase();
        }

        /// <summary>
        /// The Find and Get methods forward by system object or by name and do not reload the
        /// collections.
        /// </summary>
        public CoordinateConversionChain FindCoordinateConversionChain(CoordinateSystem fromSystem, CoordinateSystem toSystem)
        {
            return _databaseServices.FindCoordinateConversionChain(fromSystem, toSystem);
        }

        public CoordinateConversionChain FindCoordinateConversionChain(string fromSystemName, string toSystemName)
        {
            return _databaseServices.FindCoordinateConversionChain(fromSystemName, toSystemName);
        }
        
        public List<CoordinateConversionChain> FindCoordinateConversionChains(CoordinateSystem fromSystem, CoordinateSystem toSystem)
        {
            return _databaseServices.FindCoordinateConversionChains(fromSystem, toSystem);
        }

        public List<CoordinateConversionChain> FindCoordinateConversionChains(string fromSystemName, string toSystemName)
        {
            return _databaseServices.FindCoordinateConversionChains(fromSystemName, toSystemName);
        }

        public CoordinateConversion GetConversionFromChain(ConversionInformation information, CoordinateConversionChain chain)
        {
            return _databaseServices.GetConversionFromChain(information, chain);
        }

        public CoordinateConversion GetCoordinateConversion(ConversionInformation information, string coordinateConversionName)
        {
            return _databaseServices.GetCoordinateConversion(information, coordinateConversionName);
        }

        /// <summary>
        /// Forwards to the services without reloading the collections.
        /// </summary>
        public void RefreshChecksums(IEnumerable<string> conversions)
        {
            _databaseServices.RefreshChecksums(conversions);
        }

        public CoordinateConversionChain[] FindCompleteChains(CoordinateConversion conversion, string fromHeightName, string toHeightName)
        {
            return _databaseServices.FindCompleteChains(conversion, fromHeightName, toHeightName);
        }

        public CoordinateConversionChain FindCompleteChain(CoordinateConversion conversion, string fromHeightName, string toHeightName)
        {
            return _databaseServices.FindCompleteChain(conversion, fromHeightName, toHeightName);
        }

        public GeoidModel GetGeoidModel(string geoidModelName)
        {
            return _databaseServices.GetGeoidModel(geoidModelName);
        }

        /// <summary>
        /// Order matters here. The services switch first, then the directory and name are saved to
        /// user settings and the collections are reloaded. Subscribers are told next, and only then
        /// do the DatabasePath and DatabaseName notifications fire, so anything reacting sees the
        /// new data.
        /// </summary>
        public void SetDatabase(string databasePath, string databaseName)
        {
            _databaseServices.SetDatabase(databasePath, databaseName);
            
            // Saving here means the next construction from these settings opens this same
            // database.
            _settings.UserSettings.DatabaseDirectory = databasePath;
            _settings.UserSettings.DatabaseName = databaseName;
            _settings.Save();

            RefreshDataFromDatabase();
            _eventAggregator.PublishEvent(new DatabaseChangedEvent());

            OnPropertyChanged(nameof(DatabasePath));
            OnPropertyChanged(nameof(DatabaseName));
        }

        /// <summary>
        /// Clears and refills the existing collections instead of assigning new ones. This bypasses
        /// the property setters and their PropertyChanged, so views see collection-change
        /// notifications instead. A null list from the services leaves a collection empty; for
        /// example, five reported systems give one Clear followed by five Add calls.
        /// </summary>
        private void RefreshDataFromDatabase()
        {
            CoordinateSystems.Clear();
            if (_databaseServices.CoordinateSystems != null)
            {
                foreach (CoordinateSystem system in _databaseServices.CoordinateSystems)
                {
                    CoordinateSystems.Add(system);
                }
            }
            
            CoordinateConversionsMetaData.Clear();
            if (_databaseServices.CoordinateConversionsMetaData != null)
            {
                foreach (CoordinateConversionMetaData conversion in _databaseServices.CoordinateConversionsMetaData)
                {
                    CoordinateConversionsMetaData.Add(conversion);
                }
            }
        }
    }
}

using GTransCLR;
using GTransGUI.ViewModel.CoordinateConversionSelection;
using Mapsui;
using Mapsui.Layers;
using Mapsui.Providers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace GTransGUI.ViewModel.CoordinateConversionTransform
{
	/// <summary>
	/// Plots the input coordinates on the background map and keeps the map in step with changes to
	/// the coordinate grid.
	/// </summary>
	public class TransformMapHandler : MapHandlerBase
	{
		private CoordinateHandler _coordinateHandler;
        private IWorkspaceHandler _workspaceHandler;

		/// <summary>
		/// _showMapCoordinateList either is the same list object as _allMapCoordinateList or is a
		/// filtered copy of it; the layers are built from the shown list.
		/// </summary>
		private List<TransformMapCoordinate> _allMapCoordinateList;
		private List<TransformMapCoordinate> _showMapCoordinateList;
        private MemoryLayer? _mapCoordinatesLayer;
		private MemoryLayer? _idLayer;
        private MemoryLayer? _groupLayer;
		private bool _backgroundMapVisible;
		private bool _coordinatesOverlayVisible;
		private bool _idOverlayVisible;
		private bool _nameOverlayVisible;
		private bool _isShowOnlySelected;
		private List<CellData>? _selectedCoordinates;
		/// <summary>
		/// Maps each grid cell to its map point so edits and removals can find the point to
		/// replace.
		/// </summary>
		private Dictionary<CellData,TransformMapCoordinate> _coordinateDictionary;
		private IGTServiceProvider _serviceProvider;
		
		public TransformMapHandler(
			 
			CoordinateHandler coordinateHandler,
			IGTServiceProvider serviceProvider,
			CoordinateSystem fromSystem) : base(serviceProvider,fromSystem)
		{
			_coordinateHandler = coordinateHandler;
			// The handler subscribes to both collection-level and per-cell change events from the
			// coordinate handler.
			_coordinateHandler.CoordinatesChanged += CoordinatesChanged;
			_coordinateHandler.CoordinateChanged += CoordinateChanged;
            _serviceProvider = serviceProvider;
			_allMapCoordinateList = new List<TransformMapCoordinate>();
			// Showing starts out as the full list itself, not a copy.
			_showMapCoordinateList = _allMapCoordinateList;
			_coordinateDictionary = new Dictionary<CellData, TransformMapCoordinate>();
			// Setting the overlay flags before any layer exists only stores the values;
			// UpdateCoordinateLayer applies them when the layers are built.
			IsBackgroundMapVisible = true;
			IsCoordinatesOverlayVisible = true;
			IsIdOverlayVisible = true;
            IsGroupsOverlayVisible = false;
		}


        public IGTServiceProvider ServiceProvider
        {
            get { return _serviceProvider; }
        }

        /// <summary>
        /// Getter for the number of coordinates that Map handler refers to.
        /// </summary>
        public int NrCoordinates
        {
            get { return _coordinateHandler.NrCoordinates; }
        }

        /// <summary>
        /// Getter for the number of selected items in the map.
        /// </summary>
        public int NrSelectedItems
        {
            get
            {
                if (SelectedCoordinates != null)
                {
                    return SelectedCoordinates.Count;
                }
                else
                {
                    return 0;
                }
            }
        }


        /// <summary>
        /// List of coordinates that are clicked through the mouse
        /// </summary>
        public ObservableCollection<CellData> ClickedCoordinates { get; set; }

		public void ZoomToExtent()
		{
            // Sets the view to the extent of the plotted points and notifies the view about the
            // change.
            CurrentViewport = Extent;
            OnPropertyChanged(nameof(CurrentViewport), true);
        }


        /// <summary>
        /// When adding new coordinates we will use the cell-data,
        /// when adding coordinates it is highly beneficial to do this in a block and not one-by-one.
        /// This will generate the coordinate container that is sent to the coordinate conversion in the tiling service.
        /// </summary>
        /// <param name="cells">cells with data likely to be added.</param>
        /// <returns>the coordinate container containing the points</returns>
		private CoordinateContainer? GenerateContainerFromCells(CellData[] cells)
		{ // the size of the array:
			// Returns null for an empty array, so nothing is sent on for conversion.
			int s = cells.Length;
            if (s == 0)
            {
                return null;
            }
				
			// this is the number of coordinates (three dimensions if not flat systems) that we can use in the map handler.
			string? [] cStr = null;
            double[]? cX = null;
			double[]? cY = null;
			// is use the z if I am in a dimension different from two.
			double[]? cZ = (FromSystem.Is2dSystem) ? null : new double[s];
			double[]? cTIn = (cells.First().FromCoordinate.TIn == null) ? null  : new double[s];
			double[]? cTOut = (cells.First().FromCoordinate.TOut == null) ? null : new double[s];
            // The first cell decides the input form: a coordinate string if it has one, and X/Y
            // numbers otherwise. Cells of mixed form are not handled separately.
            if(string.IsNullOrEmpty(cells.First().FromCoordinate.CoordString))
            {
                cX = new double[s];
                cY = new double[s];
            }
            else
            {
                cStr = new string[s];
            }
            int i = 0;
			foreach(var c in cells)
            {
				if (cStr != null)
				{
					cStr[i] = c.FromCoordinate.CoordString;
				}
				if (cX != null)
				{
					// The casts from nullable values throw if a cell of the chosen form lacks X,
					// Y, Z or a time value.
					cX[i] = (double)c.FromCoordinate.X;
				}
                if (cY != null)
                {
                    cY[i] = (double)c.FromCoordinate.Y;
                }
                if (cZ != null)
                {
                    cZ[i] = (double)c.FromCoordinate.Z;
                }
                if (cTIn != null)
                {
                    cTIn[i] = (double)c.FromCoordinate.TIn;
                }
                if (cTOut != null)
                {
                    cTOut[i] = (double)c.FromCoordinate.TOut;
                }
                i++;
            }
            // Create the input system - in case it is required to do some transformations.
            CoordinateContainer c_X = new CoordinateContainer("TransformationMapHandler")
            {
              InCoordinateSystem = FromSystem.Clone() as CoordinateSystem,
				CoordString = cStr,
               X = cX,
               Y = cY,
               Z = cZ,
               TIn = cTIn,
               TOut = cTOut

            };
            return c_X;
        }

        /// <summary>
        /// Getter for the coordinate layer at the map handler.
        /// </summary>
        public MemoryLayer? MapCoordinatesLayer
        {
            get { return _mapCoordinatesLayer; }
        }

        /// <summary>
        /// Getter for the id-part of the layer at the map handler.
        /// </summary>
        public MemoryLayer? IdsLayer
        {
            get { return _idLayer; }
        }


        /// <summary>
        /// Getter for the Groups-part of the layer at the map handler.
        /// </summary>
        public MemoryLayer? GroupsLayer
        {
            get { return _groupLayer; }
        }


        /// <summary>
        /// Update coordinate of the layer whan a cell is chnaged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CoordinateChanged(Object? sender, PropertyChangedEventArgs e)
		{
			// Without a map service, edits to a cell are ignored.
			if (!HasMapService)
			{
				return;
			}
			// The sender must be a CellData; other senders fail at this cast.
			var cell = (CellData)sender;
			if (_coordinateDictionary.ContainsKey(cell))
			{
				if (cell.FromCoordinate.X != null && cell.FromCoordinate.Y != null && _coordinateDictionary[cell] != null)
                {
                    var coordinate = _coordinateDictionary[cell];
                    _coordinateDictionary.Remove(cell);
                    _allMapCoordinateList.Remove(coordinate);
                    var cells = new CellData[] { cell };
                    AddCells(cells);
                    return;
                }
			}
            // A cell that was not plotted yet is added once it has both X and Y.
            if (cell.FromCoordinate != null && cell.FromCoordinate.X != null && cell.FromCoordinate.Y != null)
            {
                var cells = new CellData[] { cell };
                AddCells(cells);
            }
        }
# region layers

		/// <summary>
		/// All three layers are rebuilt from the shown list on every change, and the view is then
		/// zoomed to the new extent.
		/// </summary>
		private void UpdateCoordinateLayer()
		{
			SetExtent(_showMapCoordinateList);
			var provider = new MemoryProvider(_showMapCoordinateList);
			_mapCoordinatesLayer = new MemoryLayer
			{
				Name = "Coordinates",
				DataSource = provider,
				Style = null,

			};
			// New layers take their on/off state from the overlay flags, so toggles keep working
			// across rebuilds.
			_mapCoordinatesLayer.Enabled = IsCoordinatesOverlayVisible;
			var provider2 = new MemoryProvider(_showMapCoordinateList);
			_idLayer = new MemoryLayer
			{
				Name = "Ids",
				DataSource = provider2,
				Style = null
			};
			_idLayer.Enabled = IsIdOverlayVisible;
			var provider3 = new MemoryProvider(_showMapCoordinateList);
			_groupLayer = new MemoryLayer
			{
				Name = "Groups",
				DataSource = provider3,
				Style = null,
			};
			_groupLayer.Enabled = IsGroupsOverlayVisible;
			ZoomToExtent();

		}


        /// <summary>
        /// This will add the cell data as coordinates on the map.
        /// </summary>
        /// <param name="cells">The cell data from the grid-view.</param>
		private void AddCells(CellData[] cells)
		{
			CoordinateContainer? coords = GenerateContainerFromCells(cells);
			CoordinateContainer? backgroundCoords =  null;
			// The input points are converted to background map coordinates; the output is read by
			// index, in the same order as the cells.
			FromCoordinatesToBackgroundMapConversion.Convert(coords,out backgroundCoords);			
			TransformMapCoordinate[] newlyAddedCoordinates = new TransformMapCoordinate[cells.Length];
            int i = 0;
			foreach (var cell in cells)
            {
				Vector2<double> backgroundCoord = new Vector2<double>(backgroundCoords.X[i], backgroundCoords.Y[i]);
				var mapCoordinate = new TransformMapCoordinate(_serviceProvider, backgroundCoord, cell);
                // The dictionary entry is overwritten if the cell is already present, so each cell
                // maps to at most one point.
                if (_coordinateDictionary.ContainsKey(cell))
                {
                    _coordinateDictionary[cell] = mapCoordinate;
                }
                else
                {
                    _coordinateDictionary.Add(cell, mapCoordinate);
                }
                newlyAddedCoordinates[i] = mapCoordinate;
                i++;
            }
			_allMapCoordinateList.AddRange(newlyAddedCoordinates);
            UpdateSelectedCoordinates();
        }

		/// <summary>
		/// The event is called when we update coordinate collection.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CoordinatesChanged(object? sender, NotifyCollectionChangedEventArgs e)
		{
			// On a reset both the list and the dictionary are cleared in bulk instead of removing
			// the points one by one.
			if (e.Action == NotifyCollectionChangedAction.Reset)
			{ // the very big dataset GTrans.dat was incredible slow when clearing.
				_allMapCoordinateList.Clear();
				_coordinateDictionary.Clear();
			}
			else if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
			{
                // The points are placed from the conversion's from-system as it is now.
                FromSystem = _coordinateHandler.CoordinateConversion.FromCoordinateSystem;
                // Only the first new item decides whether the batch is added; the items without a
                // valid coordinate are left out of it.
                if (FromCoordinatesToBackgroundMapConversion != null && e.NewItems.Count > 0 && ((CellData)e.NewItems[0]).FromCoordinate.IsValid)
                {
                    var cells = e.NewItems.Cast<CellData>().Where(c => c.FromCoordinate.IsValid).ToArray();
					AddCells(cells);
                }
            }
			else if (e.Action == NotifyCollectionChangedAction.Remove)
			{
                if (e.OldItems != null) { 
					// Points are removed from the list in a first pass and dictionary entries in a
					// second pass, since the first pass still needs the dictionary to find the
					// points.
					foreach (CellData cell in e.OldItems)
					{
                    	if (_coordinateDictionary.ContainsKey(cell))
						{
							var mapcoordinate = _coordinateDictionary[cell];
							_allMapCoordinateList.Remove(mapcoordinate);
						}
					}
					foreach (CellData cell in e.OldItems)
                    {
						if(_coordinateDictionary.ContainsKey(cell))
						{
							_coordinateDictionary.Remove(cell);
						}
					}
				}	
			}
			// The layers are rebuilt after every collection event, including actions that are not
			// handled above.
			UpdateSelectedCoordinates();
		}

		#region overlay
		public bool IsCoordinatesOverlayVisible
		{
			get { return _coordinatesOverlayVisible; }
			set
			{
				if (_coordinatesOverlayVisible != value)
				{
					_coordinatesOverlayVisible = value;
					if (_mapCoordinatesLayer != null)
					{
						_mapCoordinatesLayer.Enabled = _coordinatesOverlayVisible;
					}
					OnPropertyChanged(nameof(IsCoordinatesOverlayVisible), true);
				}
			}
		}

		public bool IsIdOverlayVisible
		{
			get { return _idOverlayVisible; }
			set
			{
				if (_idOverlayVisible != value)
				{
					_idOverlayVisible = value;
					if (IdsLayer != null)
					{
						IdsLayer.Enabled = _idOverlayVisible;
					}
					OnPropertyChanged(nameof(IsIdOverlayVisible), true);
				}
			}
		}

        /// <summary>
        /// This overlay is shown to the user as groups but is stored in _nameOverlayVisible, and it
        /// starts hidden.
        /// </summary>
        public bool IsGroupsOverlayVisible
		{
			get { return _nameOverlayVisible; }
			set
			{
				if (_nameOverlayVisible != value)
				{
					_nameOverlayVisible = value;
					if (_mapCoordinatesLayer != null)
					{
						_groupLayer.Enabled = _nameOverlayVisible;
					}
					OnPropertyChanged(nameof(IsGroupsOverlayVisible), true);
				}
			}
		}

        #region selected items
        /// <summary>
        /// When we are selecting points in one of the two maps we only show those.
        /// </summary>
        private void UpdateSelectedCoordinates()
		{
			// The list is filtered only when filtering is on and the selection is not empty;
			// otherwise every point is shown.
			if (_selectedCoordinates != null && _selectedCoordinates.Count > 0 && ShowOnlySelected)
			{
				// Contains on a List makes this filter take time proportional to points times
				// selected cells.
				var listSelectedCoordinates = from s in _allMapCoordinateList
											  where _selectedCoordinates.Contains(s.Cell)
											  select s;
				_showMapCoordinateList = listSelectedCoordinates.ToList();
			}
			else
			{
				_showMapCoordinateList = _allMapCoordinateList;
			}
			UpdateCoordinateLayer();
		}
		/// <summary>
		/// Setting or getter for only the selected items in the transformation grid are to be presented.
		/// </summary>
		public bool ShowOnlySelected
		{ 
			get { return _isShowOnlySelected; }
			set
			{
				if (_isShowOnlySelected != value)
				{

					_isShowOnlySelected = value;
					UpdateSelectedCoordinates();
					OnPropertyChanged(nameof(ShowOnlySelected), true);
				}
			}
		}

		/// <summary>
		/// When we are selecting the lists we should also update the map to highlight those.
		/// </summary>
		public List<CellData>? SelectedCoordinates 
		{
			get { return _selectedCoordinates; }
			set 
			{
				// Reference comparison: a new list with the same selection still triggers a
				// rebuild.
				if (_selectedCoordinates != value)
				{
					_selectedCoordinates = value;
					UpdateSelectedCoordinates();
					OnPropertyChanged(nameof(SelectedCoordinates), true);
				}
			}
		}
        #endregion
        #endregion
        #endregion

    }
}

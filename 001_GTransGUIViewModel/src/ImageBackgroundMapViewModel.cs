/*
 * Represents a background map made from one image file and a bounding box in degrees. Selecting a
 * file copies it into a fixed folder under the application data path and keeps only its file name.
 * GetLayer reads that copy, converts the bounds to Web Mercator metres and wraps the image in an
 * in-memory Mapsui layer. Cleanup deletes the copy.
 */
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Providers;
using MvvmDialogs.FrameworkDialogs;
using MvvmDialogs.FrameworkDialogs.OpenFile;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Input;

namespace GTransGUI.ViewModel
{
    public class ImageBackgroundMapViewModel : BackgroundMapViewModel
    {
        private string _imageFile;
        /// <summary>
        /// Folder under AppSettings.DataPath where copies are kept. Its leading and trailing
        /// slashes let the data path, this folder and the file name be joined by plain
        /// concatenation.
        /// </summary>
        private readonly string _mapLocation = $"/GTransData/ImageBackgroundMaps/";
        private double _minX;
        private double _minY;
        private double _maxX;
        private double _maxY;
        [Newtonsoft.Json.JsonIgnore]
        private ICommand _selectImageFileCommand;

        public ImageBackgroundMapViewModel() { }

        public override void Cleanup()
        {
            if (System.IO.File.Exists(ImageFileFullPath))
            {
                System.IO.File.Delete(ImageFileFullPath);
            }
        }

        /// <summary>
        /// When no file name is set, the getter returns the NotSet resource text instead of null or
        /// empty, and ImageFileFullPath then uses that text.
        /// </summary>
        public string ImageFile
        {
            get
            {
                if (!string.IsNullOrEmpty(_imageFile))
                {
                    return _imageFile;
                }
                else return Properties.ResourceKeys.NotSet;
            }
            set
            {
                if (_imageFile != value)
                {
                    _imageFile = value;
                    OnPropertyChanged(nameof(ImageFile));
                }
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        private string ImageFileFullPath
        {
            get { return ServiceProvider.Settings.AppSettings.DataPath + _mapLocation + ImageFile; }
        }

        /// <summary>
        /// The four bounds are degrees. GetLayer reads MinX and MaxX as latitudes and MinY and MaxY
        /// as longitudes.
        /// </summary>
        public double MinX
        {
            get { return _minX; }
            set
            {
                if (_minX != value)
                {
                    _minX = value;
                    OnPropertyChanged(nameof(MinX));
                }
            }
        }

        public double MinY
        {
            get { return _minY; }
            set
            {
                if (_minY != value)
                {
                    _minY = value;
                    OnPropertyChanged(nameof(MinY));
                }
            }
        }

        public double MaxX
        {
            get { return _maxX; }
            set
            {
                if (_maxX != value)
                {
                    _maxX = value;
                    OnPropertyChanged(nameof(MaxX));
                }
            }
        }

        public double MaxY
        {
            get { return _maxY; }
            set
            {
                if (_maxY != value)
                {
                    _maxY = value;
                    OnPropertyChanged(nameof(MaxY));
                }
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public ICommand SelectImageFileCommand
        {
            get
            {
                if (_selectImageFileCommand == null)
                {
                    _selectImageFileCommand = new RelayCommand(param => SelectImageFile(), param => true);
                }
                return _selectImageFileCommand;
            }
        }

        private void SelectImageFile()
        {
            OpenFileDialogSettings settings = new OpenFileDialogSettings();
            settings.Title = "Select an image file";
            settings.Filter = "PNG files|*.png|Jpeg files|*.jpg;*.jpeg|All files|*.*";
            settings.DefaultExt = ".png";
            settings.InitialDirectory = ServiceProvider.Settings.UserSettings.GeneralFileDirectory;

            var result = ServiceProvider.DialogService.ShowOpenFileDialog(Owner, settings);
            if (result.HasValue && result.Value)
            {
                string filename = settings.FileName;
                // Remembers the chosen file's folder as the next starting directory and saves the
                // settings.
                ServiceProvider.Settings.UserSettings.GeneralFileDirectory = System.IO.Path.GetDirectoryName(filename);
                ServiceProvider.Settings.Save();

                // The old copy's path must be read before ImageFile changes, because afterwards
                // the path points at the new name.
                string existingMapFilePath = ImageFileFullPath;
                if (System.IO.File.Exists(existingMapFilePath))
                {
                    System.IO.File.Delete(existingMapFilePath);
                }

                ImageFile = System.IO.Path.GetFileName(filename);

                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(ImageFileFullPath)))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(ImageFileFullPath));
                }

                // Overwrite is allowed, so picking a file whose name already exists in the folder
                // replaces that copy.
                System.IO.File.Copy(filename, ImageFileFullPath, true);
            }
        }

        public override BaseLayer GetLayer(IGTServiceProvider serviceProvider)
        {
            // Builds the same path as ImageFileFullPath but from the given provider; a missing
            // file yields null instead of a layer.
            string mapFileName = serviceProvider.Settings.AppSettings.DataPath + _mapLocation + ImageFile;

            if (!System.IO.File.Exists(mapFileName))
            {
                return null;
            }

            // The image is re-encoded into a memory stream in its original format and disposed at
            // once. The raster then owns its own bytes, and the file on disk is not held open.
            Image img = Image.FromFile(mapFileName);
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            img.Save(ms, img.RawFormat);
            img.Dispose();

            // Converts longitude degrees to Web Mercator x on a sphere of radius 6378137 m, using
            // x = R·lon·π/180; for example, 18° gives about 2003751 m.
            double _minX_ = MinY * 6378137.0 * Math.PI / 180;
            double _maxX_ = MaxY * 6378137.0 * Math.PI / 180;

            // Converts latitude degrees to Web Mercator y = R·ln(tan(π/4 + lat/2)). Latitude 0°
            // gives 0. Latitude 60° gives tan 75° ≈ 3.732, whose ln is ≈ 1.317, so y ≈ 8399738 m.
            double _minY_ = 6378137.0 * Math.Log(Math.Tan(Math.PI / 4.0 + 0.5 * MinX * Math.PI / 180.0));
            double _maxY_ = 6378137.0 * Math.Log(Math.Tan(Math.PI / 4.0 + 0.5 * MaxX * Math.PI / 180.0));

            Raster raster = new Raster(ms, new BoundingBox(_minX_, _minY_, _maxX_, _maxY_));

            MemoryLayer layer = new MemoryLayer
            {
                DataSource = new MemoryProvider((Geometry)raster)
            };
            // Declares the layer in EPSG:3857 to match the metre bounds computed above.
            layer.CRS = "EPSG:3857";

            return layer;
        }
    }
}

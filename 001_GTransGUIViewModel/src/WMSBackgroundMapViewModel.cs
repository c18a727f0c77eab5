/*
 * Describes a WMS background map: the service address, the layer names to request and optional
 * credentials, all exposed as notifying properties for editing. GetLayer turns them into a Mapsui
 * image layer on demand. It reads Url and Layers at call time, so edits take effect on the next
 * call.
 */
using Mapsui.Layers;
using Mapsui.Providers.Wms;
using System;

namespace GTransGUI.ViewModel
{
    public class WMSBackgroundMapViewModel : BackgroundMapViewModel
    {
        private string _url;
        private string _id;
        private string _name;
        private string[] _layers;

        private bool _useCredentials;
        private string _username;
        private string _password;


        public WMSBackgroundMapViewModel() { }

        public string Url
        {
            get { return _url; }
            set
            {
                if (_url != value)
                {
                    _url = value;
                    OnPropertyChanged(nameof(Url));
                }
            }
        }

        public string Id
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    OnPropertyChanged(nameof(Id));
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string[] Layers
        {
            get
            {
                return _layers;
            }
            set
            {
                if (_layers != value)
                {
                    _layers = value;
                    OnPropertyChanged(nameof(Layers));
                }
            }
        }

        /// <summary>
        /// Text view of Layers joined with semicolons; for example, Layers {"roads", "water"} reads
        /// as "roads;water". A null Layers reads as empty text.
        /// </summary>
        public string LayerNames
        {
            get
            {
                if (Layers == null)
                {
                    return String.Empty;
                }
                else
                {
                    return string.Join(";", Layers);
                }
            }
            set
            {
                // Setting goes through Layers, so both Layers and LayerNames raise notifications.
                // The comparison is against the joined text, so entering the same text again does
                // nothing.
                if (LayerNames != value)
                {
                    Layers = value.Split(';');
                    OnPropertyChanged(nameof(LayerNames));
                }
            }
        }

        public bool UseCredentials
        {
            get { return _useCredentials; }
            set
            {
                if (_useCredentials != value)
                {
                    _useCredentials = value;
                    OnPropertyChanged(nameof(UseCredentials));
                }
            }
        }

        public string Username
        {
            get { return _username; }
            set
            {
                if (_username != value)
                {
                    _username = value;
                }
                OnPropertyChanged(nameof(Username));
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (_password != value)
                {
                    _password = value;
                }
                OnPropertyChanged(nameof(Password));
            }
        }

        public void SetCredentials()
        {
            if (UseCredentials && !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password))
            {
            }
        }

        public override Mapsui.Layers.BaseLayer GetLayer(IGTServiceProvider serviceProvider)
        {
            // A null Layers becomes an empty array, so the provider is built with no layers added.
            string[] vLayers = Layers ?? new string[0];
            // Images are requested in EPSG:3006, unlike the image background map, which declares
            // EPSG:3857.
            WmsProvider vTileSource = new WmsProvider(Url, null)
            {
                ContinueOnError = true,
                TimeOut = 20000,
                CRS = "EPSG:3006"
            };
            foreach(var layer in vLayers)
            {
                vTileSource.AddLayer(layer);
            }
            
            // Picks the first entry of the provider's OutputFormats list as the image format.
            vTileSource.SetImageFormat(vTileSource.OutputFormats[0]);
            // The provider becomes the data source of a new image layer, so a new provider and a
            // new layer are built on every call.
            return new ImageLayer("foo")
            {
                DataSource = vTileSource
            };
        }
    }
}

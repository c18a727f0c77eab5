/*
 * Keeps the list of background maps offered to the UI. It fills the list from the regional
 * settings at construction and replaces it whole through SetBackgroundMaps, and both paths share
 * one helper that builds a new collection.
 */
using System.Collections.ObjectModel;

namespace GTransGUI.ViewModel
{
    public class BackgroundMapsHandler : ViewModelBase, IBackgroundMapsHandler
    {
        private GTransSettings.ISettings _settings;

        public BackgroundMapsHandler(GTransSettings.ISettings settings)
        {
            _settings = settings;
            IBackgroundMap[] maps = _settings.RegionalSettings.BackgroundMaps;
            CheckAndAddMaps(maps);
        }

        /// <summary>
        /// Always builds a new collection, empty when maps is null, then raises PropertyChanged so
        /// bindings switch to the new instance.
        /// </summary>
        private void CheckAndAddMaps(IBackgroundMap[] maps)
        {
            ObservableCollection<IBackgroundMap> newMaps = null;
            if (maps == null)
            {
                newMaps = new ObservableCollection<IBackgroundMap>();
            }
            else
            {
                newMaps = new ObservableCollection<IBackgroundMap>(maps);
            }
            BackgroundMaps = newMaps;
            OnPropertyChanged(nameof(BackgroundMaps));
        }

        public ObservableCollection<IBackgroundMap> BackgroundMaps { get; private set; }

        public void SetBackgroundMaps(IBackgroundMap[] newMaps)
        {
            CheckAndAddMaps(newMaps);
        }
    }
}

/*
 * Exports coordinate containers, the transformed coordinates of the given groups, to files in a
 * chosen folder. Files are written either as Lua files or through Lua export plugins loaded from
 * the Coordinates/Export plugin folder. Setup builds the list of formats, restores the last format
 * and folder from the user settings, and wraps each container in a ContainerExt whose export name
 * starts as the container's name. WriteContainers writes each container separately or merges them
 * into one first. Every write builds a header, picks a file name that does not clash, and
 * dispatches on the format. Lua helper failures are shown as message boxes owned by the parent
 * view model.
 */
using GTransCLR;
using GTransGUI.DomainModel;
using GTransGUI.ViewModel.Utilities;
using MvvmDialogs;
using MvvmDialogs.FrameworkDialogs.FolderBrowser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace GTransGUI.ViewModel.Dialogs
{
	public class ExportCoordinatesViewModel : ModalDialogBase
	{
		/// <summary>
		/// Pairs a container with an export file name that the user can edit, initialised to the
		/// container's name.
		/// </summary>
		public class ContainerExt : ViewModelBase
		{
			private CoordinateContainer _c;
			private string _filename;

			public ContainerExt(CoordinateContainer c)
			{
				_c = c;
				ExportedFilename = Name;
			}
			public string Name
			{
				get
				{
					return _c.Name;
				}
			}

			public int NrCoordinates
			{
				get
				{
					return _c.NrCoordinates;
				}
			}

			public CoordinateContainer Container
			{
				get
				{
					return _c;
				}
			}

			public string ExportedFilename
			{
				get
				{
					return _filename;
				}
				set
				{
					if( _filename != value)
					{
						_filename = value;
						OnPropertyChanged("ExportedFilename");
					}
				}
			}
		}

		private IGTServiceProvider _serviceProvider;
		private CoordinateConversionViewModel _conversionVM;
		private string _pluginLocation;
		private LuaPluginCoordinates[] _plugins;
		private List<FileFormat> _fileFormats;
		private FileFormat _selectedFileFormat;
		private PairObservableCollection<string, string> _fileFormatOptions;
		private List<ContainerExt> _containers;
		private GTransHelperLuaCLR _luaHelper;
		private ICommand _selectOutputPathCommand;
		private bool _mergeContainers;
		private string _outputPath;
		private string _mergedFilename;
		private bool _exportIds;
		private bool _exportFlags;
		private bool _useInteractiveMode;
		private ViewModelBase _parent;

		public ExportCoordinatesViewModel(IGTServiceProvider serviceProvider, CoordinateConversionViewModel conversionVM, GroupInfo[] groups, ViewModelBase parent)
		{
			_serviceProvider = serviceProvider;
			_conversionVM = conversionVM;
			_luaHelper = conversionVM.LuaHelper;
			_pluginLocation = _serviceProvider.Settings.AppSettings.PluginLocation + "/Coordinates/Export";
			_plugins = UIDataProvider.CoordinatesImportPlugins(_conversionVM.LuaHelper, _pluginLocation);
			_fileFormats = new List<FileFormat>();
			_containers = new List<ContainerExt>();
			_parent = parent;

			UseInteractiveMode = true;
			Setup(groups);
		}

		/// <summary>
		/// The Lua format is always first in the list. The saved format is matched by Name, and Lua
		/// is used when no name is saved or none matches.
		/// </summary>
		private void Setup(GroupInfo[] groups)
		{
			FileFormat lua = new FileFormat(Properties.ResourceKeys.LuaFiles, "lua");
			_fileFormats.Add(lua);

			foreach (var p in _plugins)
			{
				_fileFormats.Add(new FileFormat(p));
			}

			if( string.IsNullOrEmpty(_serviceProvider.Settings.UserSettings.LastUsedExportCoordinates))
			{
				// Assigning through the property also saves the choice back to the user settings.
				SelectedFileFormat = lua;
			}
			else
			{
				var format = _fileFormats.Find(n => n.Name == _serviceProvider.Settings.UserSettings.LastUsedExportCoordinates);
				if( format != null)
				{
					SelectedFileFormat = format;
				}
				else
				{
					SelectedFileFormat = lua;
				}
			}

			foreach(var g in groups)
			{
				_containers.Add(new ContainerExt(g.TransformedCoordinates));
			}

			if( !string.IsNullOrEmpty(_serviceProvider.Settings.UserSettings.ExportCoordinatesDirectory))
			{
				OutputPath = _serviceProvider.Settings.UserSettings.ExportCoordinatesDirectory;
			}

			// Ids and flags are turned on by default when at least one container uses them.
			ExportIds = _containers.Any(n => n.Container.UsingIds);
			ExportFlags = _containers.Any(n => n.Container.UsingFlags);
		}

		public List<ContainerExt> Containers
		{
			get
			{
				return _containers;
			}
		}
		public override bool IsOkEnabled
		{
			get
			{
				// The folder must exist when OK is checked. A merged file name is required only
				// when merging.
				if( string.IsNullOrEmpty(OutputPath) || !System.IO.Directory.Exists(OutputPath))
				{
					return false;
				}

				if( MergeContainers && string.IsNullOrEmpty(MergedFilename))
				{
					return false;
				}

				return true;
			}
		}

		public string OutputPath
		{
			get
			{
				return _outputPath;
			}
			set
			{
				if (_outputPath != value)
				{
					_outputPath = value;
					OnPropertyChanged("OutputPath");
				}
			}
		}

		public ICommand SelectOutputPathCommand
		{
			get
			{
				if (_selectOutputPathCommand == null)
				{
					_selectOutputPathCommand = new RelayCommand(
						(param) =>
						{
							SelectOutputPath();
						},
						(param) =>
						{
							return true;
						}
						);
				}

				return _selectOutputPathCommand;
			}
		}

		/// <summary>
		/// The browser starts in the last saved export folder. Only a confirmed choice updates
		/// OutputPath and is saved to the settings.
		/// </summary>
		private void SelectOutputPath()
		{
			FolderBrowserDialogSettings settings = new FolderBrowserDialogSettings();

			settings.Description = Properties.Resource.SelectOutputFolder;
			settings.ShowNewFolderButton = true;
			settings.SelectedPath = _serviceProvider.Settings.UserSettings.ExportCoordinatesDirectory;

			var res = _serviceProvider.DialogService.ShowFolderBrowserDialog(this, settings);
			if (res.HasValue && res.Value)
			{
				OutputPath = settings.SelectedPath;
				// save directory to settings
				_serviceProvider.Settings.UserSettings.ExportCoordinatesDirectory = settings.SelectedPath;
				_serviceProvider.Settings.Save();
			}
		}

		public bool CanMergeContainers
		{
			get
			{
				// Merging is offered only when there are at least two containers.
				return _containers.Count > 1;
			}
		}
		public bool MergeContainers
		{
			get
			{
				return _mergeContainers;
			}
			set
			{
				if (_mergeContainers != value)
				{
					_mergeContainers = value;
					OnPropertyChanged("MergeContainers");
				}
			}
		}

		public string MergedFilename
		{
			get
			{
				return _mergedFilename;
			}
			set
			{
				if (_mergedFilename != value)
				{
					_mergedFilename = value;
					OnPropertyChanged("MergedFilename");
				}
			}

		}

		public List<FileFormat> FileFormats
		{
			get
			{
				return _fileFormats;
			}
		}
		public FileFormat SelectedFileFormat
		{
			get
			{
				return _selectedFileFormat;
			}
			set
			{
				if (_selectedFileFormat != value)
				{
					_selectedFileFormat = value;

					// Every change is saved to the settings immediately, including the one Setup
					// makes.
					_serviceProvider.Settings.UserSettings.LastUsedExportCoordinates = _selectedFileFormat.Name;
					_serviceProvider.Settings.Save();

					OnPropertyChanged("SelectedFileFormat");
				}
			}
		}
		public PairObservableCollection<string, string> FileFormatOptions
		{
			get
			{
				return _fileFormatOptions;
			}
			private set
			{
				if (_fileFormatOptions != value)
				{
					_fileFormatOptions = value;
					OnPropertyChanged("FileFormatOptions");
				}
			}
		}

		/// <summary>
		/// Entry point for writing, and it uses the current OutputPath, format and export options.
		/// </summary>
		public void WriteContainers()
		{
			if (MergeContainers)
			{
				WriteMergedContainers();
			}
			else
			{
				WriteAllContainers();
			}
		}

		private void WriteAllContainers()
		{
			foreach( var c in Containers)
			{
				WriteContainer(c.Container, c.ExportedFilename);
			}
		}

		/// <summary>
		/// Removes invalid file-name characters and returns the full path including the extension.
		/// When that file exists, it tries "(1)", "(2)" and so on. For example, "data" with
		/// data.lua and data(1).lua already present gives data(2).lua.
		/// </summary>
		private string GetUniqueFilename(string path, string filename, string extension)
		{
			foreach (char c in System.IO.Path.GetInvalidFileNameChars())
			{
				var s = c.ToString();
				filename = filename.Replace(s, "");
			}

			string filepath = System.IO.Path.Combine(path, filename);
			string filepathandfilename = filepath + "." + extension;

			if (!System.IO.File.Exists(filepathandfilename))
			{
				return filepathandfilename;
			}

			int cc = 1;
			string newfilepathandfilename = filepath + "(" + cc.ToString() + ")" + "." + extension;
			while (System.IO.File.Exists(newfilepathandfilename))
			{
				cc++;
				newfilepathandfilename = filepath + "(" + cc.ToString() + ")" + "." + extension;
			}

			return newfilepathandfilename;
		}

		public bool ExportIds
		{
			get
			{
				return _exportIds;
			}
			set
			{
				if (_exportIds != value)
				{
					_exportIds = value;
					OnPropertyChanged("ExportIds");
				}
			}

		}

		public bool EnableExportIds
		{
			get
			{
				// Worked out from the containers on each read, unlike ExportIds, which holds the
				// user's choice.
				return _containers.Any(n => n.Container.UsingIds);
			}
		}

		public bool ExportFlags
		{
			get
			{
				return _exportFlags;
			}
			set
			{
				if (_exportFlags != value)
				{
					_exportFlags = value;
					OnPropertyChanged("ExportFlags");
				}
			}
		}

		public bool EnableExportFlags
		{
			get
			{
				return _containers.Any(n => n.Container.UsingFlags);
			}
		}

		public bool UseInteractiveMode
		{
			get
			{
				return _useInteractiveMode;
			}
			set
			{
				if (_useInteractiveMode != value)
				{
					_useInteractiveMode = value;
					OnPropertyChanged("UseInteractiveMode");
				}
			}
		}

		private void WriteContainer(CoordinateContainer container, string exportedFilename)
		{
			string loggedInUser = Environment.UserName;
			string computerName = Environment.MachineName;

			// The header records the time, user, machine, conversion name and checksum, both
			// system names and the application version.
			string header = string.Format(Properties.Resource.ExportContainerHeader, DateTime.Now.ToString(), loggedInUser, computerName, _conversionVM.Name, _conversionVM.CoordinateConversion.CalculateChecksum(), _conversionVM.FromCoordinateSystem.Name, _conversionVM.ToCoordinateSystem.Name, _serviceProvider.Settings.AppSettings.Version);

			string filename = GetUniqueFilename(OutputPath, exportedFilename, SelectedFileFormat.Extension);

			// The filename already includes OutputPath, and when that path is rooted Path.Combine
			// returns its second argument unchanged.
			string file = System.IO.Path.Combine(OutputPath, filename);

			// The plain "lua" extension is written directly; any other format goes through its
			// plugin, and with no plugin nothing is written.
			if (SelectedFileFormat.Extension == "lua")
			{
				WriteLuaFile(file, container, header);
			}
			else if (SelectedFileFormat.LuaPlugin != null)
			{
				WritePlugin(file, container, header);
			}
		}

		/// <summary>
		/// Gets the system info for the conversion and merges all containers into one named
		/// MergedFilename using the target system. That merged container is then written under the
		/// same name.
		/// </summary>
		private void WriteMergedContainers()
		{
			Utilities.CoordinateSystemInfo coordinateSystemFrom = null;
			Utilities.CoordinateSystemInfo coordinateSystemTo = null;

			SetSystemInfo.Apply(_conversionVM.CoordinateConversion, _serviceProvider, out coordinateSystemFrom, out coordinateSystemTo);

			var mergedContainer = ConversionAndValidationUtilities.MergeContainers(Containers.Select(s => s.Container).ToList(), coordinateSystemTo, MergedFilename);

			WriteContainer(mergedContainer, MergedFilename);
		}

		/// <summary>
		/// Writes without interactive mode and with empty options. On failure the Lua error message
		/// is preferred over the helper's general error, and nothing is shown when both are empty.
		/// </summary>
		private void WriteLuaFile(string filename, CoordinateContainer container, string header)
		{
			LuaPluginExportUserInfo info = new LuaPluginExportUserInfo()
			{
				Container = container,
				UseIds = ExportIds,
				UseFlags = ExportFlags,
				Filename = filename,
				CultureInfo = _serviceProvider.Settings.AppSettings.CultureInfo,
				Header = header,
				WindowsHwnd = 0,
				Options = ""
			};

			if (!_luaHelper.WriteContainerToLuaFile(info))
			{
				if (!string.IsNullOrEmpty(_luaHelper.LuaLatestErrorMessage))
				{
					GTransMessageBoxViewModel box = new GTransMessageBoxViewModel()
					{
						Caption = Properties.ResourceKeys.ErrorLua,
						OkOnly = true,
						Message = string.Format(Properties.Resource.ErrorLuaFileRun, filename, _luaHelper.LuaLatestErrorMessage),
						Header = Properties.ResourceKeys.Message
					};
					_serviceProvider.DialogService.ShowDialog(_parent, box);
				}
				else if (!string.IsNullOrEmpty(_luaHelper.LatestError))
				{
					GTransMessageBoxViewModel box = new GTransMessageBoxViewModel()
					{
						Caption = Properties.ResourceKeys.ErrorLua,
						OkOnly = true,
						Message = string.Format(Properties.Resource.ErrorLuaExportContainer, container.Name, _luaHelper.LatestError),
						Header = Properties.ResourceKeys.Message
					};
					_serviceProvider.DialogService.ShowDialog(_parent, box);
				}
			}
		}

		/// <summary>
		/// A null input gives an empty dictionary. A key that appears twice makes Dictionary.Add
		/// throw.
		/// </summary>
		private static Dictionary<string, string> ConvertOptions(IEnumerable<Pair<string, string>> original)
		{
			Dictionary<string, string> outPut = new Dictionary<string, string>();
			if (original == null)
			{
				return outPut;
			}

			foreach (var o in original)
			{
				outPut.Add(o.Key, o.Value);
			}

			return outPut;
		}

		/// <summary>
		/// Options saved for this plugin file are used when they are not empty; otherwise the
		/// plugin's own defaults are used.
		/// </summary>
		private void WritePlugin(string filename, CoordinateContainer container, string header)
		{
			LuaPluginCoordinates plugin = SelectedFileFormat.LuaPlugin;

			LuaPluginExportUserInfo info = new LuaPluginExportUserInfo()
			{
				Container = container,
				UseIds = ExportIds,
				UseFlags = ExportFlags,
				InteractiveMode = UseInteractiveMode,
				Filename = filename,
				CultureInfo = _serviceProvider.Settings.AppSettings.CultureInfo,
				Header = header,
				WindowsHwnd = 0,
				Options = ""
			};

			if (_serviceProvider.Settings.UserSettings.PluginOptions.ContainsKey(plugin.PluginFile) && !string.IsNullOrEmpty(_serviceProvider.Settings.UserSettings.PluginOptions[plugin.PluginFile]))
			{
				info.Options = _serviceProvider.Settings.UserSettings.PluginOptions[plugin.PluginFile];
			}
			else
			{
				info.Options = plugin.Options;
			}

			if (!_luaHelper.RunCoordinatesExportPlugin(SelectedFileFormat.LuaPlugin, info))
			{
				var msg = _luaHelper.LuaLatestErrorMessage;
				if (!string.IsNullOrEmpty(msg))
				{
					GTransMessageBoxViewModel box = new GTransMessageBoxViewModel()
					{
						Caption = Properties.ResourceKeys.ErrorLuaPlugin,
						OkOnly = true,
						Message = string.Format(Properties.Resource.ErrorLuaPluginExportFileRun, filename, container.Name, msg),
						Header = Properties.ResourceKeys.Message
					};
					_serviceProvider.DialogService.ShowDialog(_parent, box);
				}
				else if (!string.IsNullOrEmpty(_luaHelper.LatestError))
				{
					GTransMessageBoxViewModel box = new GTransMessageBoxViewModel()
					{
						Caption = Properties.ResourceKeys.ErrorLuaPlugin,
						OkOnly = true,
						Message = string.Format(Properties.Resource.ErrorLuaFileParse, filename, _luaHelper.LatestError),
						Header = Properties.ResourceKeys.Message
					};
					_serviceProvider.DialogService.ShowDialog(_parent, box);
				}
			}
			else
			{
				// save options
				if (_serviceProvider.Settings.UserSettings.PluginOptions.ContainsKey(plugin.PluginFile))
				{
					// After a successful run, whatever info.Options holds is stored under the
					// plugin file and saved, so the next export starts from it.
					_serviceProvider.Settings.UserSettings.PluginOptions[plugin.PluginFile] = info.Options;
				}
				else
				{
					_serviceProvider.Settings.UserSettings.PluginOptions.Add(plugin.PluginFile, info.Options);
				}

				_serviceProvider.Settings.Save();
			}
		}
	}
}

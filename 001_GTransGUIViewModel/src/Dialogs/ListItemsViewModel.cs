/*
 * Lets the user pick one item from a list of GTransObjectViewModel items, or add, edit, lock and
 * remove items, and records each pending change in the added, edited or removed list for the code
 * that opened the dialog to act on. Adding and editing both go through ShowModifyItemDialog, which
 * edits a copy of the object in a child dialog with its own service, so the shown item is replaced
 * only when that dialog is confirmed. The Items collection passed in is changed in place, and its
 * default view is sorted by Name. In select mode the shared service is switched to read-only, and
 * edit, lock and delete are disabled.
 */
using GTransCLR;
using Properties;
using MvvmDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Resources;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace GTransGUI.ViewModel.Dialogs
{
    public class ListItemsViewModel : ModalDialogBase
    {
        private GTransViewModelService _viewModelService;
        private ObservableCollection<GTransObjectViewModel> _items;
        private ICollectionView _itemsView;
        private RelayCommand _addItemCommand;
        private RelayCommand _deleteItemCommand;
        private RelayCommand _editItemCommand;
        private RelayCommand _lockItemCommand;
        private RelayCommand _applyCommand;
        private RelayCommand _cancelCommand;

        private GTransObjectViewModel _selectedItem;
        private string _title;
        bool _pureSelect;
        /// <summary>
        /// Holds the service's IsReadOnly value from before select mode set it to true.
        /// </summary>
        bool _initialReadOnlyStatus;
        /// <summary>
        /// Called with a null object to make a blank item for Add, and with a copied object to wrap
        /// that copy for the edit dialog.
        /// </summary>
        private Func<GTransViewModelService, GTransObject, GTransObjectViewModel> _creator;
        /// <summary>
        /// Turns the wrapped copy into the view model that AddItemViewModel shows.
        /// </summary>
        private Func<GTransViewModelService, GTransObjectViewModel, GTransObjectViewModel> _editor;

        /// <summary>
        /// Pending changes since the dialog opened. Each item sits in at most one of these lists,
        /// as add, edit and remove move items between them.
        /// </summary>
        private List<GTransObjectViewModel> _addedItems;
        private List<GTransObjectViewModel> _editedItems;
        private List<GTransObjectViewModel> _removedItems;

        public bool IsSelectMode { get { return _pureSelect;} }
        public ObservableCollection<GTransObjectViewModel> Items { get { return _items; } private set { if (_items != value) { _items = value; OnPropertyChanged(); } } }
        public bool InitialReadOnlyStatus { get { return _initialReadOnlyStatus; } }
        public GTransViewModelService ViewModelService { get { return _viewModelService; } }
        public ICollectionView ItemsView { get { return _itemsView; } set { if (_itemsView != value) { _itemsView = value; OnPropertyChanged(); } } }
        public GTransObjectViewModel SelectedItem { get { return _selectedItem; } set { if (_selectedItem != value) { _selectedItem = value; OnPropertyChanged(); } } }

        public List<GTransObjectViewModel> AddedItems { get { return _addedItems; } set { if (_addedItems != value) { _addedItems = value; OnPropertyChanged(); } } }
        public List<GTransObjectViewModel> EditedItems { get { return _editedItems;} set { if (_editedItems != value) { _editedItems = value; OnPropertyChanged(); } } }
        public List<GTransObjectViewModel> RemovedItems { get { return _removedItems; } set { if (_removedItems != value) { _removedItems = value; OnPropertyChanged(); } } }

        public ListItemsViewModel(ObservableCollection<GTransObjectViewModel> items, GTransViewModelService viewModelService, Func<GTransViewModelService, GTransObject, GTransObjectViewModel> creator, Func<GTransViewModelService,GTransObjectViewModel, GTransObjectViewModel> editor, bool pureSelect=false)
        {
            Items = items;
            // GetDefaultView returns the one view shared by every binding to this collection, so
            // the Name sort added next applies to all of them.
            ItemsView = CollectionViewSource.GetDefaultView(Items);
            ItemsView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            _viewModelService = viewModelService;
            _creator = creator;
            _editor = editor;
            _addedItems = new();
            _editedItems = new();
            _removedItems = new();
            // Read before the select-mode branch below overwrites it.
            _initialReadOnlyStatus = _viewModelService.IsReadOnly;
            _pureSelect = pureSelect;
            if (_pureSelect)
            {
                _viewModelService.IsReadOnly = true;
            }
        }

        #region Commands

        //Apply

        public ICommand ApplyClickedCommand
        {
            get
            {
                if (_applyCommand == null)
                {
                    // In select mode Apply needs a selection. Otherwise it needs a pending change:
                    // after one add AddedItems.Count is 1 and Apply is enabled, but removing that
                    // same item empties the added list without adding to the removed list, so
                    // Apply is disabled again.
                    _applyCommand = new RelayCommand(param => ApplyClicked(), param => _pureSelect ? SelectedItem != null : AddedItems.Count > 0 || RemovedItems.Count > 0 || EditedItems.Count > 0);
                }
                return _applyCommand;
            }
        }

        private void ApplyClicked()
        {

            // DialogResult is set first, so it already holds the outcome when the IsClosed change
            // is raised.
            DialogResult = true;
            IsClosed = true;
        }
       
        //Cancel

        public ICommand CancelClickedCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(param => CancelClicked(), param => true);
                }
                return _cancelCommand;
            }
        }

        private void CancelClicked()
        {
            DialogResult = false;
            IsClosed = true;
        }

        //Add

        public ICommand AddClickedCommand
        {
            get
            {
                if (_addItemCommand == null)
                {
                    _addItemCommand = new RelayCommand(param => AddItem(), param => true);
                }
                return _addItemCommand;
            }
        }

        void AddItem()
        {
                // A null result from the creator means there is nothing to add, and no dialog is
                // shown.
                GTransObjectViewModel item = _creator(_viewModelService, null);
                if (item != null)
                {
                    // The title is the Add resource text followed by the new item's DisplayName.
                    GTransObjectViewModel newItem = ShowModifyItemDialog(item,Properties.ResourceKeys.Add+" "+item.DisplayName);
                    // Null means the child dialog was cancelled, so neither list changes.
                    if (newItem != null)
                    {
                        Items.Add(newItem);
                        AddedItems.Add(newItem);
                    }
                }
        }

        //Edit

        public ICommand EditClickedCommand
        {
            get
            {
                if (_editItemCommand == null)
                {
                    // Edit needs a selected item whose status is neither DatabaseLocked nor
                    // Locked, and is never enabled in select mode.
                    _editItemCommand = new RelayCommand(param => EditItem(), param => (!_pureSelect && SelectedItem != null && SelectedItem.CurrentStatus!=GTransObjectViewModel.ObjectStatus.DatabaseLocked && SelectedItem.CurrentStatus != GTransObjectViewModel.ObjectStatus.Locked));
                }
                return _editItemCommand;
            }
        }

        public ICommand LockClickedCommand
        {
            get
            {
                if (_lockItemCommand == null)
                {
                    // Lock uses the same rule as Edit, so an item that is already locked cannot be
                    // locked again from here.
                    _lockItemCommand = new RelayCommand(param => LockItem(), param => (!_pureSelect && SelectedItem != null && SelectedItem.CurrentStatus != GTransObjectViewModel.ObjectStatus.DatabaseLocked && SelectedItem.CurrentStatus != GTransObjectViewModel.ObjectStatus.Locked));
                }
                return _lockItemCommand;
            }
        }

        //Remove   

        public ICommand DeleteClickedCommand
        {
            get
            {
                if (_deleteItemCommand == null)
                {
                    // Delete needs only a selection, so locked items can still be removed.
                    _deleteItemCommand = new RelayCommand(param => RemoveSelectedItem(), param => (!_pureSelect && SelectedItem!=null));
                }
                return _deleteItemCommand;
            }
        }

        public void  RemoveSelectedItem()
        {
            if (SelectedItem != null)
            {
                GTransMessageBoxViewModel vModel = new()
                {
                    Caption = Properties.ResourceKeys.Warning,
                    Message = string.Format(Properties.Resource.RemoveItem, SelectedItem.Name),
                    Header = Properties.ResourceKeys.Message
                };

                // Only an explicit true confirms the removal. A null or false result leaves the
                // item and all three lists as they were.
                bool? deleteResult = _viewModelService.DialogService.ShowDialog(this, vModel);

                if (deleteResult.HasValue && deleteResult.Value)
                {
                    // The removed item is taken out of the edited and added lists so each list
                    // holds only pending changes. An item that was only added is just dropped from
                    // the added list, as nothing stored is there to remove.
                    if (!AddedItems.Remove(SelectedItem))
                    {
                        RemovedItems.Add(SelectedItem);
                    }
                    Items.Remove(SelectedItem);
                    if (EditedItems.Contains(SelectedItem))
                    {
                        EditedItems.Remove(SelectedItem);
                    }
                    // Clearing the selection disables edit, lock and delete until another item is
                    // picked.
                    SelectedItem = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// Marks the selected item as the one being edited on its service while the dialog is open,
        /// and clears the mark afterwards, whether the edit is confirmed or cancelled.
        /// </summary>
        void EditItem()
        {
            //Locking edited object
            SelectedItem.ViewModelService.EditItem = SelectedItem;
            // The title uses the runtime type name of the wrapped object, not the item's
            // DisplayName as Add does.
            GTransObjectViewModel editedItem = ShowModifyItemDialog(SelectedItem,Properties.ResourceKeys.Edit+" "+SelectedItem.GTransObject.GetType().Name);
            if (editedItem != null)
            {
                // The edited copy replaces the original at the same position, so the original
                // object is no longer in the collection. The copy also replaces the original in
                // the added or edited list, so each item appears there once.
                GTransObjectViewModel original = SelectedItem;
                int index = Items.IndexOf(original);
                Items.Remove(original);
                Items.Insert(index,editedItem);
                if (AddedItems.Remove(original))
                {
                    AddedItems.Add(editedItem);
                }
                else
                {
                    EditedItems.Remove(original);
                    EditedItems.Add(editedItem);
                }
                SelectedItem = editedItem;
            }
            // After a confirmed edit SelectedItem is the copy, and ShowModifyItemDialog gave it
            // back the original's service, so this clears the same service's EditItem that was set
            // above.
            SelectedItem.ViewModelService.EditItem = null;
        }

        /// <summary>
        /// Locks the shown object directly, not a copy, and records it as edited so Apply becomes
        /// enabled.
        /// </summary>
        void LockItem()
        {
            SelectedItem.GTransObject.IsLocked = true;
            EditedItems.Add(SelectedItem);
        }


        private GTransObjectViewModel ShowModifyItemDialog(GTransObjectViewModel item,string title)
        {
            // The copy lets the child dialog change fields freely, and a cancel leaves the
            // original object untouched.
            GTransObject copy = item.GTransObject.Copy();
            GTransViewModelService parent = item.ViewModelService;
           
            // The child service reuses the parent's database, dialog service, settings and owner,
            // but its Items are this dialog's list, and it is read-only whenever this dialog is in
            // select mode.
            GTransViewModelService viewModelService = new()
            { 
                Items = Items,
                DatabaseHandler = parent.DatabaseHandler,
                DialogService = parent.DialogService,
                UniqueEditMode = parent.UniqueEditMode,
                Settings = parent.Settings,
                EditItem = parent.EditItem,
                Owner= parent.Owner,
                IsReadOnly = IsSelectMode,
            };


            GTransObjectViewModel copyViewModel = _creator(viewModelService, copy);       
            // The status is carried over so the copy shows the same state as the item it came
            // from.
            copyViewModel.CurrentStatus = item.CurrentStatus;
            AddItemViewModel vModel = new(_editor(viewModelService, copyViewModel), title);

            bool? retVal = _viewModelService.DialogService.ShowDialog(this, vModel);
            if(retVal.HasValue && retVal.Value)
            {               
                // The result gets the original's service back in place of the temporary child
                // service, so it sits in the list like any other item.
                vModel.SelectedItem.ViewModelService = parent; 
                return vModel.SelectedItem;                
            }

            // Null tells AddItem and EditItem that the dialog was cancelled or closed without a
            // result.
            return null;
        }
    }
}

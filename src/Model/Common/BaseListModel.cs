/*
 * Generic list-with-selection model over GUID-identified items. Items is serialized; SelectedItem
 * is not, and it is restored by SelectGuid, which falls back to SelectFirst. AddItem reuses an
 * item with a blank Label instead of appending another one. SelectFirst creates an item when the
 * list is empty, so after any selection method SelectedItem points at a member of Items.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace VelroLor.Edm.Model.Common
{
    [DataContract(Namespace = "")]
    public abstract class BaseListModel<T> : DataContractObservableObject where T : BaseGuidItem, new()
    {
        private ObservableCollection<T> _items = new ObservableCollection<T>();
        /// <summary>
        /// Starts as a detached new T that is not in Items until a selection method runs.
        /// </summary>
        private T _selectedItem = new T();

        [DataMember]
        public ObservableCollection<T> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public T SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        public void SelectFirst()
        {
            if (Items.Count < 1)
            {
                AddItem();
            }
            SelectedItem = Items[0];
        }
        public void SelectGuid(string guid)
        {
            var guidValid = false;

            if (!string.IsNullOrWhiteSpace(guid))
            {
                foreach (var item in Items)
                {
                    if (item.Guid == guid)
                    {
                        SelectedItem = item;
                        guidValid = true;
                        break;
                    }
                }
            }
            if (!guidValid)
            {
                // A null, blank or unmatched guid all end here; for example, a stale saved GUID
                // selects Items[0].
                SelectFirst();
            }
        }
        public void AddItem()
        {
            // don't add to list if there's already a blank one:
            foreach (var item in Items)
            {
                // A blank Label counts as an unused entry, so repeated AddItem calls select the
                // same blank item instead of growing the list.
                if (string.IsNullOrWhiteSpace(item.Label))
                {
                    SelectedItem = item;
                    return;
                }
            }

            var newItem = new T();
            Items.Add(newItem);
            SelectedItem = newItem;
        }
        public void DeleteSelected()
        {
            if (SelectedItem == null)
                return;

            Items.Remove(SelectedItem);
            // Remove does nothing when the selection is not in Items. Either way the first item
            // becomes selected, or a fresh one if the list is now empty.
            SelectFirst();
        }
        public void ResetSelected()
        {
            // If the delete emptied the list, SelectFirst has already added a blank item, so
            // AddItem finds it and selects it rather than adding a second one.
            DeleteSelected();
            AddItem();
        }
    }
}

/*
 * Gives the saved models one change-notification path: a property setter hands its field and new
 * value to SetProperty, which stores the value and raises PropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace VelroLor.Edm.Model.Common
{
    /// <summary>
    /// Base of the saved models: change notification that survives DataContract serialization.
    /// </summary>
    [DataContract(Namespace = "")]
    public abstract class DataContractObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters pass only the field
        /// and the value.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // An equal value returns false and raises nothing, so bindings are not refreshed when
            // nothing changed.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}

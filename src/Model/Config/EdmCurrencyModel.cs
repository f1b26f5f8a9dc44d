/*
 * Plain currency conversion record: a currency code, a float conversion factor, a date kept as a
 * string, a selection flag and an EDM-conversion flag. It does not derive from the observable
 * base, so setting a property raises no change notification. Only CountryCurrencyName and
 * IsEdmConversion carry DataMember.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace VelroLor.Edm.Model.Config
{
    public class EdmCurrencyModel
    {
        private bool _isSelected;
        private string _countryCurrencyName;
        private float _conversionFactor;
        private string _conversionDate;
        private bool _isEdmConversion;
        [DataMember]
        public string CountryCurrencyName
        {
            get => _countryCurrencyName;
            set => _countryCurrencyName = value;
        }
        public float ConversionFactor
        {
            get => _conversionFactor;
            set => _conversionFactor = value;
        }
        public string ConversionDate
        {
            get => _conversionDate;
            set => _conversionDate = value;
        }
        public bool IsSelected
        {
            get => _isSelected;
            set => _isSelected = value;
        }
        [DataMember]
        public bool IsEdmConversion
        {
            get => _isEdmConversion;
            set => _isEdmConversion = value;
        }
        #region ctor
        /// <summary>
        /// Sets every field except IsSelected, which stays false.
        /// </summary>
        public EdmCurrencyModel(string countryCurrencyName, float conversionFactor, string conversionDate,
            bool isEdmConversion)
        {
            _countryCurrencyName = countryCurrencyName;
            _conversionFactor = conversionFactor;
            _conversionDate = conversionDate;
            _isEdmConversion = isEdmConversion;
        }
        /// <summary>
        /// Default record: code US with factor 1.0, a null date, and both flags false.
        /// </summary>
        public EdmCurrencyModel()
        {
            _countryCurrencyName = "US";
            _conversionFactor = 1.0f;
        }
        #endregion
    }
}

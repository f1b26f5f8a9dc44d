using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using VelroLor.DataManager.Lib.Helpers;
using VelroLor.Edm.Constants;
using VelroLor.Edm.Model.Common;

namespace VelroLor.Edm.Model.Config
{
    /// <summary>
    /// One lookup rule: the values in InputColumns pick a row from an XML table under the EDM
    /// version folder, and OutputColumn names the value read from that row.
    /// </summary>
    [DataContract(Namespace = "")]
    public class EdmVersionTranslatorItemModel : DataContractObservableObject
    {
        #region Instance Variables

        private ObservableCollection<string> _inputColumns = new ObservableCollection<string>();
        private string _outputColumn;
        private string _path;
        private TranslationCache _translator;

        #endregion

        #region Properties

        [DataMember]
        public ObservableCollection<string> InputColumns
        {
            get { return _inputColumns; }
            set { SetProperty(ref _inputColumns, value); }
        }

        [DataMember]
        public string OutputColumn
        {
            get { return _outputColumn; }
            set { SetProperty(ref _outputColumn, value); }
        }

        [DataMember]
        public string Path
        {
            get { return _path; }
            set
            {
                SetProperty(ref _path, value);
                // FullPath is set only here, so it stays null until Path is assigned, which
                // deserialization also does.
                FullPath = System.IO.Path.Combine(FileConstants.FolderEdmVersion, _path);
            }
        }

        public string FullPath { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the file at most once per item and at most once per full path across all items,
        /// through the static cache.
        /// </summary>
        public void Load()
        {
            // Already loaded?
            if( _translator != null ) return;

            // Check the cache
            if( Cache.ContainsKey(FullPath) )
            {
                // Items that share a file path share one TranslationCache and so one result cache.
                _translator = Cache[FullPath];   
                return;
            }

            var doc = new XmlDocument(); 
            doc.Load( FullPath );
            // Any error opening or parsing the XML propagates to the caller, and nothing is cached
            // for that path.
            _translator = new TranslationCache( doc );

            Cache[FullPath] = _translator;
        }

        public string Translate( IDictionary<string, string> inputs )
        {
            // Each call loads the file on demand, so the first Translate for a path pays the file
            // read.
            Load();
            return _translator.Translate( inputs, OutputColumn );
        }

        #endregion

        #region Static Member Variables

        // Cache of translation files.  Referenced by file path.
        private static readonly Dictionary<string, TranslationCache> Cache = new Dictionary<string, TranslationCache>();

        /// <summary>
        /// Keeps one parsed document and memoises results per output column and filter string, so
        /// repeated input combinations skip the XPath query.
        /// </summary>
        private class TranslationCache
        {
            // Data caching, search key is the output column and a serialized key value pair.  Search value is translation result
            // Any additional columns require reprocessing
            private readonly Dictionary<string, string> _cache;
            private readonly XmlDocument _doc;

            public TranslationCache( XmlDocument doc )
            {
                _doc = doc;
                _cache = new Dictionary<string, string>();
            }

            public string Translate( IDictionary<string, string> inputs, string output )
            {
                var properties = new List<string>();
                // The key follows dictionary enumeration order, so the same values in a different
                // key order produce two cache entries for the same lookup.
                // A value holding an apostrophe is written as concat('O', "'", 'B'), so it stays one
                // XPath string literal.
                foreach( var key in inputs.Keys )
                    properties.Add( string.Format( "{0} = {1}", key, inputs[key].Contains( "'" ) ? "concat('" + inputs[key].Replace( "'", "', \"'\", '" ) + "')" : "'" + inputs[key] + "'" ) );
                // For example, Code = 'A' and Peril = 'EQ' becomes the filter string used inside the
                // XPath predicate and, with the output column, as the cache key.
                var searchKey = string.Join( " and ", properties );
                var cacheKey = output + ": " + searchKey;

                // Already in cache
                if( _cache.ContainsKey( cacheKey ) )
                    return _cache[cacheKey];

                // Not in cache, so lookup the input value
                var searchXpath = string.Format( "//row[{0}]", searchKey );
                // When no row matches, the first row in the document acts as the default, so an
                // unknown code still gets a value from the first row.
                var result = (_doc.SelectSingleNode( searchXpath ) ?? _doc.SelectSingleNode( "//row" )).GetInnerText( output );

                // Cache the results
                _cache[cacheKey] = result;

                return result;
            }
        }
        #endregion
    }
}

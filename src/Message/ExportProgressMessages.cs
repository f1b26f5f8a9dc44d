/*
 * Carries one export progress event: an Actions step, plus an optional portfolio name and row
 * count that default to an empty string and zero. Action is fixed when the object is built, while
 * the name and count can still be changed afterwards.
 */
namespace VelroLor.Edm.Message
{
    public class ExportProgressMessages
    {
        #region Enums

        /// <summary>
        /// Members take implicit values 0 to 19 in declaration order, so inserting a member
        /// renumbers every member after it.
        /// </summary>
        public enum Actions
        {
            ExportStart,
            PortfolioStart,
            ImportConfigStart,
            ImportConfigComplete,
            PolicyStart,
            PolicyExportRowCount,
            PolicyComplete,
            ReinsuranceStart,
            ReinsuranceExportRowCount,
            ReinsuranceComplete,
            LocationStart,
            LocationsExportRowCount,
            LocationsComplete,
            UploadingStart,
            UploadingComplete,
            ImportStart,
            ImportComplete,
            PortfolioComplete,
            ExportComplete,
            AskClose
        }

        #endregion

        #region Constructors

        public ExportProgressMessages( Actions action, string portfolioName = "", long countRows = 0 )
        {
            Action = action;
            PortfolioName = portfolioName;
            CountRows = countRows;
        }

        #endregion


        #region Properties

        public Actions Action { get; private set; }
        public long CountRows { get; set; }

        public string PortfolioName { get; set; }

        #endregion
    }
}

namespace VelroLor.Edm.ViewModel.Page
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using CommonServiceLocator;
    using GalaSoft.MvvmLight.Messaging;
    using VelroLor.Edm.Constants;
    using VelroLor.Edm.Message;
    using VelroLor.Edm.Model.Config;
    using VelroLor.Edm.Service;
    using VelroLor.Edm.ViewModel.Common;
    using VelroLor.Edm.ViewModel.Dialogs;

    /// <summary>
    ///     Lists the server's conversion currencies and lets the export currency be chosen; without a usable
    ///     currency table the export goes on without conversion.
    /// </summary>
    public class ChooseCurrencyViewModel : BaseWizardPage<ExportConfigModel>
    {
        // view indexes for which view is visible: loading, the list, the text shown when there is no list
        private const int IndexLoading = 0;
        private const int IndexList = 1;
        private const int IndexText = 2;

        private ObservableCollection<EdmCurrencyModel> _currencyList;
        private EdmCurrencyModel _selectedCurrency;
        private string _currencyMessage;
        private int _showViewIndex;

        public ChooseCurrencyViewModel()
        {
            PageTitle = Properties.Resources.PageTitleChooseCurrency;
        }

        /// <summary>
        ///     Gets or sets the listed currencies; null when there is no usable currency table.
        /// </summary>
        public ObservableCollection<EdmCurrencyModel> CurrencyList
        {
            get { return _currencyList; }
            set { Set(() => CurrencyList, ref _currencyList, value); }
        }

        /// <summary>
        ///     Gets or sets the chosen currency, which becomes the export's currency model.
        /// </summary>
        public EdmCurrencyModel SelectedCurrency
        {
            get { return _selectedCurrency; }
            set
            {
                if (CurrencyList != null)
                {
                    foreach (EdmCurrencyModel currency in CurrencyList)
                    {
                        currency.IsSelected = currency == value;
                    }
                }

                Set(() => SelectedCurrency, ref _selectedCurrency, value);

                // Without a list there is no choice to take: the export keeps its currency model.
                if (CurrencyList != null)
                {
                    Model.EdmExport.CurrencyModel = _selectedCurrency;
                }

                Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.UpdateBackNext));
            }
        }

        /// <summary>
        ///     Gets or sets the text telling whether the currencies could be listed.
        /// </summary>
        public string CurrencyMessage
        {
            get { return _currencyMessage; }
            set { Set(() => CurrencyMessage, ref _currencyMessage, value); }
        }

        public int ShowViewIndex
        {
            get { return _showViewIndex; }
            set { Set(() => ShowViewIndex, ref _showViewIndex, value); }
        }

        /// <inheritdoc />
        public override void OnShowNext()
        {
            LoadList();

            base.OnShowNext();
        }

        /// <inheritdoc />
        public override bool CanNext()
        {
            return Model != null && Model.EdmExport != null && Model.EdmExport.CurrencyModel != null && base.CanNext();
        }

        private async void LoadList()
        {
            ShowViewIndex = IndexLoading;

            IUiNotificationService notification = ServiceLocator.Current.GetInstance<IUiNotificationService>();
            ISqlServerService service = ServiceLocator.Current.GetInstance<ISqlServerService>();
            string modelName = Model.EdmExport.EdmDatabase.ModelName;

            await notification.ShowProgress(Properties.Resources.ProgressLoadingCurrencies, null);

            System.Exception error = null;
            bool isCurrencyCreated = true;
            ObservableCollection<EdmCurrencyModel> list = null;
            try
            {
                // A CEDE server without the AIR settings database gets the currency table from the
                // script that ships with the EDM version files.
                if (modelName == "CEDE" && !await Task.Run(() => service.IsAIRSettingExist(Model.SqlServerAuthItem)))
                {
                    isCurrencyCreated = await Task.Run(() =>
                    {
                        service.CreateCurrency(Model.SqlServerAuthItem, FileConstants.FileCedeCurrencyScript);
                        return service.IsAIRSettingExist(Model.SqlServerAuthItem);
                    });
                }

                list = await service.ListEdmCurrencyConversion(Model.SqlServerAuthItem, Model.EdmExport.CurrencyModel, modelName);
            }
            catch (System.Exception e)
            {
                error = e;
            }

            string message = null;
            if (error != null)
            {
                CurrencyMessage = Properties.Resources.CurrencyTableInvalidMessage;
                message = string.Format(Properties.Resources.ErrorCurrencyFailValidation, error.Message);
            }
            else if (list == null || list.Count < 1)
            {
                CurrencyMessage = Properties.Resources.CurrencyUnavailableMessage;
                message = isCurrencyCreated ? Properties.Resources.ErrorNoCurrFxTable : Properties.Resources.ErrorExportCreateCurrencyConversion;
            }
            else
            {
                CurrencyMessage = Properties.Resources.CurrencyAvailableMessage;
            }

            if (message == null)
            {
                // a currency chosen before comes back selected
                string saved = Model.EdmExport.CurrencyModel != null && Model.EdmExport.CurrencyModel.IsEdmConversion
                    ? Model.EdmExport.CurrencyModel.CountryCurrencyName : null;
                CurrencyList = list;
                SelectedCurrency = list.FirstOrDefault(c => c.CountryCurrencyName == saved);
                ShowViewIndex = IndexList;
            }
            else
            {
                // the export goes on without conversion, keeping the currency code chosen before
                CurrencyList = null;
                Model.EdmExport.IsEdmConversion = false;
                Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.UpdateBackNext));
                ShowViewIndex = IndexText;
            }

            await notification.HideProgress();

            if (message != null)
            {
                await notification.ShowMessage(SkMessageDialogStyle.Information, message, Properties.Resources.TitleErrorCurrencyListError);
            }
        }
    }
}

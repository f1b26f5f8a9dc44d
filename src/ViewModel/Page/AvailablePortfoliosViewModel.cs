namespace VelroLor.Edm.ViewModel.Page
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using CommonServiceLocator;
    using GalaSoft.MvvmLight.Messaging;
    using VelroLor.Edm.Message;
    using VelroLor.Edm.Model.Config;
    using VelroLor.Edm.Service;
    using VelroLor.Edm.ViewModel.Common;
    using VelroLor.Edm.ViewModel.Dialogs;

    /// <summary>
    ///     Lists the portfolios (for CEDE, the exposure sets) of the chosen database and lets the ones to export be chosen.
    /// </summary>
    public class AvailablePortfoliosViewModel : BaseWizardPage<ExportConfigModel>
    {
        // view indexes for which view is visible: loading, the list, the text shown when there is no list
        private const int IndexLoading = 0;
        private const int IndexList = 1;
        private const int IndexText = 2;

        private ObservableCollection<PortfolioItemModel> _portfolioList;
        private int _showViewIndex;

        public AvailablePortfoliosViewModel()
        {
            PageTitle = Properties.Resources.PageTitleAvailablePortfolios;
        }

        /// <summary>
        ///     Gets or sets the listed portfolios; null when the database has none.
        /// </summary>
        public ObservableCollection<PortfolioItemModel> PortfolioList
        {
            get { return _portfolioList; }
            set { Set(() => PortfolioList, ref _portfolioList, value); }
        }

        public int ShowViewIndex
        {
            get { return _showViewIndex; }
            set { Set(() => ShowViewIndex, ref _showViewIndex, value); }
        }

        /// <inheritdoc />
        public override void OnShowNext()
        {
            // The list reloads each time the page is entered from the previous page, so another
            // database chosen there is picked up.
            LoadList();

            base.OnShowNext();
        }

        /// <inheritdoc />
        public override bool CanNext()
        {
            return PortfolioList != null && PortfolioList.Any(p => p.IsSelected) && base.CanNext();
        }

        /// <summary>
        /// The chosen portfolios become the ones the export runs through.
        /// </summary>
        public override void OnNext()
        {
            Model.EdmExport.Portfolios = new ObservableCollection<PortfolioItemModel>(PortfolioList.Where(p => p.IsSelected));
            base.OnNext();
        }

        private async void LoadList()
        {
            ShowViewIndex = IndexLoading;

            IUiNotificationService notification = ServiceLocator.Current.GetInstance<IUiNotificationService>();
            ISqlServerService service = ServiceLocator.Current.GetInstance<ISqlServerService>();

            await notification.ShowProgress(Properties.Resources.ProgressLoadingPortfolios, null);

            System.Exception error = null;
            ObservableCollection<PortfolioItemModel> list = null;
            try
            {
                list = await service.ListEdmPortfolios(Model.SqlServerAuthItem, Model.EdmExport.EdmDatabase);
            }
            catch (System.Exception e)
            {
                error = e;
            }

            UpdateSelectionFromList(list);

            ShowViewIndex = PortfolioList != null ? IndexList : IndexText;

            await notification.HideProgress();

            if (error != null)
            {
                await notification.ShowMessage(
                    SkMessageDialogStyle.Information,
                    string.Format(Properties.Resources.ErrorPortfolioListFail, error.Message),
                    Properties.Resources.TitlePortfolioListError);
            }
            else if (PortfolioList == null)
            {
                await notification.ShowMessage(
                    SkMessageDialogStyle.Information,
                    Properties.Resources.ErrorNoPortfolios,
                    Properties.Resources.TitlePortfolioListError);
            }
        }

        /// <summary>
        ///     Portfolios chosen before (matched by id) come back selected; a change of choice refreshes Back/Next.
        /// </summary>
        private void UpdateSelectionFromList(ObservableCollection<PortfolioItemModel> list)
        {
            if (list == null || list.Count < 1)
            {
                PortfolioList = null;
            }
            else
            {
                foreach (PortfolioItemModel portfolio in list)
                {
                    portfolio.IsSelected = Model.EdmExport.Portfolios.Any(p => p.PortfolioId == portfolio.PortfolioId);
                    portfolio.PropertyChanged += OnPortfolioPropertyChanged;
                }

                PortfolioList = list;
            }

            Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.UpdateBackNext));
        }

        private void OnPortfolioPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.UpdateBackNext));
        }
    }
}

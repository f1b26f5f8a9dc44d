using VelroLor.Edm.ViewModel.Dialogs;
namespace VelroLor.Edm.Service.Mock
{
    partial class MockUiNotificationService : IUiNotificationService
    {
    }
}

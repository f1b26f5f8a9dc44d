/*
 * View model for a message dialog with up to three buttons whose captions and visibility follow
 * the chosen style. Setting DialogStyle fills in the button properties, and each of them raises
 * its own change notification. Each button's command closes the dialog with its matching
 * SkMessageDialogResult, which completes the Task awaited by the caller. Init must run before a
 * button is pressed, as the base class requires.
 */
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using MahApps.Metro.Controls.Dialogs;
using VelroLor.DataManager.Lib;
using VelroLor.DataManager.Lib.Message;
using VelroLor.Edm.Constants;
using VelroLor.Edm.Message;
using VelroLor.Edm.Properties;
using VelroLor.Edm.Service;
using VelroLor.Edm.ViewModel.Common;

namespace VelroLor.Edm.ViewModel.Dialogs
{
    public class MessageDialogViewModel : DialogViewModel<SkMessageDialogResult>
    {
        #region model properties

        private string _message;
        private string _title;
        private SkMessageDialogStyle _dialogStyle;
        private string _textAffirmative;
        private string _textNegative;
        private string _textReport;
        /// <summary>
        /// Before DialogStyle is set, no button is visible: Report and Negative start false, and
        /// Affirmative defaults to false.
        /// </summary>
        private bool _visibleReport = false;
        private bool _visibleAffirmative;
        private bool _visibleNegative = false;

        public RelayCommand AffirmativeCommand { get; private set; }
        public RelayCommand NegativeCommand { get; private set; }
        public RelayCommand ReportCommand { get; private set; }

        public string Title
        {
            get { return (_title); }
            set { Set(() => Title, ref _title, value); }
        }


        public string Message 
        {
            get { return (_message); }
            set { Set(() => Message, ref _message, value); }
        }
        public SkMessageDialogStyle DialogStyle
        {
            get { return (_dialogStyle); }
            set
            {
                // The buttons are reconfigured after the style is stored, even when the same style
                // is set again.
                Set(() => DialogStyle, ref _dialogStyle,value);
                // A style that matches no case leaves every button property as it was.
                switch (_dialogStyle)
                {
                    // Information: only the affirmative button shows, with the MessageTextClose
                    // caption; the other captions are cleared.
                    case SkMessageDialogStyle.Information:
                        VisibleAffirmative = true;
                        VisibleNegative = false;
                        VisibleReport = false;
                        TextAffirmative = Resources.MessageTextClose;
                        TextNegative = "";
                        TextReport = "";
                        break;
                    // Question: affirmative and negative buttons with the Yes and No captions, so
                    // the caller can tell the answers apart by the result.
                    case SkMessageDialogStyle.Question:
                        VisibleAffirmative = true;
                        VisibleNegative = true;
                        VisibleReport = false;
                        TextAffirmative = Resources.MessageTextYes;
                        TextNegative = Resources.MessageTextNo;
                        TextReport = "";
                        break;
                    // Report: a close button plus a Report button that closes with
                    // SkMessageDialogResult.Report.
                    case SkMessageDialogStyle.Report:
                        VisibleAffirmative = true;
                        VisibleNegative = false;
                        VisibleReport = true;
                        TextAffirmative = Resources.MessageTextClose;
                        TextNegative = "";
                        TextReport = Resources.MessageTextReport;
                        break;
                }
            }
        }
        public bool VisibleAffirmative
        {
            get { return (_visibleAffirmative); }
            set { Set(() => VisibleAffirmative, ref _visibleAffirmative, value); }
        }
        public bool VisibleNegative
        {
            get { return (_visibleNegative); }
            set { Set(() => VisibleNegative, ref _visibleNegative, value); }
        }
        public bool VisibleReport
        {
            get { return (_visibleReport); }
            set { Set(() => VisibleReport, ref _visibleReport, value); }
        }
        public string TextAffirmative
        {
            get { return (_textAffirmative); }
            set { Set(() => TextAffirmative, ref _textAffirmative, value); }
        }
        public string TextNegative
        {
            get { return (_textNegative); }
            set { Set(() => TextNegative, ref _textNegative, value); }
        }
        public string TextReport
        {
            get { return (_textReport); }
            set { Set(() => TextReport, ref _textReport, value); }
        }

        #endregion
        #region business actions

        /// <summary>
        /// The commands have no CanExecute test; only the Visible properties keep hidden buttons
        /// out of reach.
        /// </summary>
        public MessageDialogViewModel()
        {
            AffirmativeCommand = new RelayCommand(OnAffirmative);
            NegativeCommand = new RelayCommand(OnNegative);
            ReportCommand = new RelayCommand(OnReport);
        }

        /// <summary>
        /// Affirmative is the result for both the close and the Yes caption, depending on the
        /// style.
        /// </summary>
        public void OnAffirmative()
        {
            Close(SkMessageDialogResult.Affirmative);
        }
        
        public void OnNegative()
        {
            Close(SkMessageDialogResult.Negative);
        }
        
        public void OnReport()
        {
            Close(SkMessageDialogResult.Report);
        }
        
        #endregion
    }
}

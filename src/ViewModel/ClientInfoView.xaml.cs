/*
 * Runs a dialog window that collects an optional company name and email, prefilled from stored
 * details, and binds the window to its own properties. Each click of the download button first
 * saves or clears the stored details according to the remember flag. It then shows an error label,
 * relabels the button so that a second click goes ahead, or closes the window. The public
 * IsCancelled and AreDetailsShared fields record how the dialog ended, and closing by Escape
 * leaves both at their initial true.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrinoRix.Model;
using BrinoRix.Services;

namespace BrinoRix.ViewModel
{
    public partial class ClientInfoView : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region ObservalbleData

        private string companyName = string.Empty;
        private string email = string.Empty;
        private bool isRememberInfo = true;

        private string errorLabel = string.Empty;

        /// <summary>
        /// CallerMemberName fills in the caller's name when no argument is given, though every
        /// caller shown passes the name explicitly.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string LegalStatement => @"Providing your company name and email is voluntary. Any email address entered above will receive periodic updates and announcements about your GALRETIA equipment and software.

The information collected is solely for customer support and will not be used for marketing or sales purposes. You have the option to opt-out of these communications by contacting bts-support@valtelin.example.

VALTELIN complies with all applicable data privacy laws.";

        public string ErrorLabel
        {
            get => this.errorLabel;
            set
            {
                // Returning early on an equal value keeps bindings from being notified when
                // nothing changed; the same pattern guards each setter below.
                if (this.errorLabel == value)
                    return;

                this.errorLabel = value;
                NotifyPropertyChanged(nameof(ErrorLabel));
            }
        }

        public bool IsRememberInfo
        {
            get => this.isRememberInfo;
            set
            {
                if (this.isRememberInfo == value)
                    return;

                this.isRememberInfo = value;
                NotifyPropertyChanged(nameof(IsRememberInfo));
            }
        }

        public string CompanyName
        {
            get => this.companyName;
            set
            {
                if (this.companyName == value)
                    return;

                this.companyName = value;
                NotifyPropertyChanged(nameof(CompanyName));
            }
        }

        public string Email
        {
            get => this.email;
            set
            {
                if (this.email == value)
                    return;

                this.email = value;
                NotifyPropertyChanged(nameof(Email));
            }
        }

        /// <summary>
        /// This auto-property raises no change event, so code that changes it must call
        /// NotifyPropertyChanged("ErrorLabelVisibility") itself, as the click handler does.
        /// </summary>
        public Visibility ErrorLabelVisibility { get; set; }

        #endregion

        //States
        public bool AreDetailsShared = true;
        /// <summary>
        /// Both stay true unless a download path runs, so a window closed any other way still
        /// reports IsCancelled as true.
        /// </summary>
        public bool IsCancelled = true;

        public ClientInfoView()
        {
            ErrorLabelVisibility = Visibility.Hidden;

            // The stored details fill the fields before InitializeComponent, and DataContext is
            // set after it, so the bindings read the prefilled values once the context is
            // assigned.
            var companyDetails = CompanyDetailsConfigModel.INSTANCE.FetchCompanyDetails();
            this.CompanyName = companyDetails.CompanyName;
            this.Email = companyDetails.CompanyEmail;

            Height = 450;
            Width = 600;
            ResizeMode = ResizeMode.NoResize;
            Owner = MainWindow.INSTANCE;

            InitializeComponent();

            DataContext = this;
        }

        void DownloadBtn_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button == null)
                return;
            var buttonText = button.Content;

            // This runs on every click, before any validation, so the stored details follow the
            // current entry even when an error is then shown.
            if (this.IsRememberInfo)
            {
                CompanyDetailsConfigModel.INSTANCE.SaveCompanyDetails(new CompanyDetailsModel(this.CompanyName, this.Email));
            }
            else
            {
                CompanyDetailsConfigModel.INSTANCE.ForgetCompanyDetails();
            }

            // Content is an object, and Equals compares by text when it holds a string. Only the
            // recommendation branch below sets this text, so this branch runs on the click after
            // that warning.
            if (buttonText.Equals("Download Anyway"))
            {
                // With at least one field filled, CloseDialog also clears AreDetailsShared; with
                // both fields empty, it stays true.
                if (!string.IsNullOrEmpty(companyName) || !string.IsNullOrEmpty(email))
                {
                    CloseDialog();
                }
                IsCancelled = false;
                this.Close();
            }
            else if (!ValidInput())
            {
                ErrorLabel = "Please enter a valid email address.";
                ErrorLabelVisibility = Visibility.Visible;
                NotifyPropertyChanged("ErrorLabelVisibility");
            }
            else if (string.IsNullOrEmpty(companyName) || string.IsNullOrEmpty(email))
            {
                ErrorLabel = "VALTELIN would recommend sending this information for better support and user experience.";
                ErrorLabelVisibility = Visibility.Visible;
                NotifyPropertyChanged("ErrorLabelVisibility");
                button.Content = "Download Anyway";
            }
            else
                CloseDialog();
        }

        private void CloseDialog()
        {
            AreDetailsShared = false;
            IsCancelled = false;
            this.Close();
        }

        private bool ValidInput()
        {
            // An empty email counts as valid, so only a non-empty, malformed address fails: "abc"
            // fails, and "" passes.
            return HelperMethods.IsValidEmailAddress(this.email) || string.IsNullOrEmpty(this.email);
        }

        private void EscapeKey_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                // A failure in Close is logged with the class name and the handler name rather
                // than propagated.
                LogService.WriteToErrorLog(GetType().ToString(), "EscapeKey_Executed", ex.Message, ex.StackTrace);
            }
        }
    }
}

using System.ComponentModel;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// One page of a WizardDialog. The dialog activates a page with the shared wizard data when it
    /// is shown and asks it to save its entries when the user leaves it by Next or Finish.
    /// </summary>
    public abstract class WizardPage : INotifyPropertyChanged
    {
        private bool _valid;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The data handed to the last OnActivate; null before the page is first shown.
        /// </summary>
        public WizardData WizardData { get; private set; }

        /// <summary>
        /// Whether the entries allow the user to go on (Next or Finish).
        /// </summary>
        public bool Valid
        {
            get { return _valid; }
            set
            {
                if (_valid == value)
                    return;

                _valid = value;
                SendPropertyChanged(nameof(Valid));
            }
        }

        public virtual void OnActivate(WizardData wizardData)
        {
            WizardData = wizardData;
            UpdateValidity();
        }

        public abstract void SaveEntries();

        /// <summary>
        /// A page without its own rule is always valid.
        /// </summary>
        public virtual void UpdateValidity()
        {
            Valid = true;
        }

        protected void SendPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

using System.ComponentModel;

namespace Bravatec.Core.Models
{
    /// <summary>
    /// The base of every model: raises PropertyChanged under the name each setter gives.
    /// </summary>
    public class NotifyChangedProperty : INotifyPropertyChanged
    {
        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Public Events

        #region Protected Methods

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Protected Methods
    }
}

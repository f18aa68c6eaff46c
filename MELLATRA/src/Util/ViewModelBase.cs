using System.ComponentModel;

namespace MELLATRA.Util
{
    /// <summary>
    /// Base of the models and controllers bound to the views: raises PropertyChanged by name.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

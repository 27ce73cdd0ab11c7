/*
 * View model of the example window: three values kept in the property store, and a command that
 * shows them in a message box.
 */
namespace ZalmeFen.Controls.Components.Example
{
    public class MainViewModel : PropertyStoreViewModelBase
    {
        public MainViewModel()
        {
            ShowValuesCommand = new DelegateCommand(ShowValues);
        }

        public double? Price
        {
            get { return GetFromStore(() => Price); }
            set { SetToStore(() => Price, value); }
        }

        public int? Count
        {
            get { return GetFromStore(() => Count); }
            set { SetToStore(() => Count, value); }
        }

        public float? Ratio
        {
            get { return GetFromStore(() => Ratio); }
            set { SetToStore(() => Ratio, value); }
        }

        public DelegateCommand ShowValuesCommand { get; private set; }

        private void ShowValues()
        {
            MessageBoxUtil.ShowInfo("Price: {0}, count: {1}, ratio: {2}", Price, Count, Ratio);
        }
    }
}

using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Tormera.Common.Gui.ViewModel
{
    /// <summary>
    /// One progress bar with its text: CurrentStep of TotalSteps.
    /// </summary>
    public class ProgressViewModel : INotifyPropertyChanged
    {
        private int _currentStep;
        private int _totalSteps;
        private string _description = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public int CurrentStep
        {
            get => _currentStep;
            set => Set(ref _currentStep, value);
        }

        public int TotalSteps
        {
            get => _totalSteps;
            set => Set(ref _totalSteps, value);
        }

        public string Description
        {
            get => _description;
            set => Set(ref _description, value);
        }

        /// <summary>
        /// Empties the bar; the text is kept unless clearDescription is set, so a closing message
        /// stays on show.
        /// </summary>
        public void Reset(bool clearDescription)
        {
            CurrentStep = 0;
            TotalSteps = 0;
            if (clearDescription) Description = string.Empty;
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Progress of a long job with a cancel button: Secondary is the bar of the item in hand, and
    /// the cancel goes through CancellationTokenSource.
    /// </summary>
    public class DualProgressWithCancelViewModel
    {
        public ProgressViewModel Secondary { get; } = new ProgressViewModel();

        public System.Threading.CancellationTokenSource CancellationTokenSource { get; private set; }

        /// <summary>
        /// Gives a fresh source when there is none or the last one was cancelled, so a new job is
        /// not cancelled by an old cancel.
        /// </summary>
        public void ResetCancellationTokenSourceIfNecessary()
        {
            if (CancellationTokenSource == null || CancellationTokenSource.IsCancellationRequested)
            {
                CancellationTokenSource = new System.Threading.CancellationTokenSource();
            }
        }
    }
}

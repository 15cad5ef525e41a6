using System.Threading;

namespace Telbeno.Zalsatia.Helper.ViewModels
{
    /// <summary>
    /// The state of the progress screen of a long call: its progress, its message and whether the
    /// user may cancel. Its owner cancels the call through Cancel.
    /// </summary>
    public class ProgressFormViewModel
    {
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public CancellationToken CancelToken
        {
            get { return _cancellation.Token; }
        }

        public bool IsCancelEnabled { get; set; }
        public int Progress { get; private set; }
        public string ProgressMessage { get; private set; }

        public void Cancel()
        {
            _cancellation.Cancel();
        }

        public void UpdateProgress(int progress)
        {
            Progress = progress;
        }

        public void UpdateProgress(int progress, string message)
        {
            Progress = progress;
            ProgressMessage = message;
        }
    }
}

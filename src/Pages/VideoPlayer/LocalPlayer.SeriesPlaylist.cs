/*
 * Starts a series playlist load. It cancels any earlier logo work, shows a breadcrumb notice and a
 * cancellable wait overlay, then runs RunLoadAsync on a thread-pool thread with that overlay.
 * Cancelling resets series mode to 1, cancels both token sources and removes the overlay.
 */
namespace belreren.Pages.VideoPlayer
{
    using libmpv.Extensions;
    using System.ComponentModel;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Controls;
    using Helpers;
    using Other;

    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {
        public async void LoadPlaylistAsync(int mode, string seriesId, string title, string extraInfo)
        {
            if (_logoCancelToken != null)
            {
                if (!_logoCancelToken.IsCancellationRequested)
                {
                    // Cancel before dropping the reference so an earlier load holding this token
                    // sees the request.
                    _logoCancelToken.Cancel();
                    _logoCancelToken = null;
                }
            }

            if (FilterText.Any()) SearchBoxClear();

            // Without a series id no overlay is shown and nothing loads; only series mode is
            // reset.
            if (seriesId.IsNullOrEmpty())
            {
                _modeSeries = 1;
                return;
            }

            if (!title.IsNullOrEmpty()) NotificationMessage = _playerCategoryString + Properties.Resources.GrdSeriesHeaderBreadcrumb_Tbl_Last_to_ + title;

            _magCancelToken = new CancellationTokenSource();
            _logoCancelToken = new CancellationTokenSource();

            var pleaseWaitContent = new PleaseWait();
            pleaseWaitContent.CancelClick += (sender, args) =>
            {
                _modeSeries = 1;
                if (_magCancelToken != null) if (!_magCancelToken.IsCancellationRequested) _magCancelToken.Cancel();
                if (_logoCancelToken != null) if (!_logoCancelToken.IsCancellationRequested) _logoCancelToken.Cancel();

                // The overlay is torn down through the dispatcher helper so it runs on the UI
                // thread.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    pleaseWaitContent.IsArcsActive = false;
                    RemovePage();
                });
            };
            AddPage(pleaseWaitContent);

            // The token only prevents the task from starting if it is already cancelled; after
            // that, a running load stops only if RunLoadAsync checks the tokens.
            await Task.Run(() => RunLoadAsync(mode, seriesId, title, extraInfo, pleaseWaitContent), _magCancelToken.Token);
        }

        private async void LoadTracksAsync()
        {
            await DispatcherHelper.RunAsyncOnUI(PopulateTrackMenus);
        }
    }
}

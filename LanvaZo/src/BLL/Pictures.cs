/*
 * Drives the picture gallery: it posts a request built from the shared config and keeps the reply
 * string in application settings. It hands that reply to XmlParser and DataService, then fills
 * each PictureItemViewModel's preview and full-size bitmaps from isolated storage or the web.
 * After a successful reply the order is: store, parse, show previews from disk, download missing
 * previews, then queue the full-size pictures as background transfers. After a failed one, only
 * previews already on disk are shown. Downloads run on thread-pool threads, one at a time, each
 * loop blocking on a reset event until its completion handler sets it. Stored files are named by
 * the MD5 of their address.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Phone.BackgroundTransfer;
using LanvaZo.Framework;
using System.Net;
using System.Threading;
using LanvaZo.ViewModel;
using LanvaZo.Framework.Helpers;

namespace LanvaZo.BLL
{
    using System;

    /// <summary>
    /// Gallery logic: fetches the list, caches the last reply in settings and loads pictures from
    /// storage or the web.
    /// </summary>
    public class Pictures
    {
        /// <summary>
        /// Shared by all download loops so each waits for one download to finish before starting
        /// the next.
        /// </summary>
        static ManualResetEvent _event = new ManualResetEvent(false);
        /// <summary>
        /// Replaced with a new WebClientMaker on every StartRequest or StartRequestWithOnSuccessful
        /// call, so it only ever holds the maker of the latest request.
        /// </summary>
        public static IWebClientMaker  WebClientMaker;

        /// <summary>
        /// Assigned a fresh DialogService each time a request fails, just before the message box is
        /// shown.
        /// </summary>
        public static IDialogService DialogService;

        /// <summary>
        /// Public and static, but the LastWebRequestResult accessors overwrite it with a new
        /// IsolatedStorageHelper on every get and set, so a value assigned from outside does not
        /// survive a read of that property.
        /// </summary>
        public static IIsolatedStorageHelper IsolatedStorageHelper;

        /// <summary>
        /// Holds the body of the most recent request; both start methods rebuild it from the config
        /// before posting.
        /// </summary>
        public static string PostStr;


        /// <summary>
        /// Lets a caller decide whether the gallery can be rebuilt offline from
        /// LastWebRequestResult before any request is made.
        /// </summary>
        public static bool HasCachedWebRequestResult
        {
            get
            {
                // Checks for the cached reply without reading it, using the same key as
                // LastWebRequestResult.
                return IsolatedStorageSettings.ApplicationSettings.Contains("PictureLastWebRequestResult");
            }
        }

        /// <summary>
        /// The reply is kept under the "PictureLastWebRequestResult" settings key; when nothing has
        /// been stored the getter returns null, because GetSetting returns null for a missing key.
        /// </summary>
        public static string LastWebRequestResult
        {
            get
            {
                // A new helper is created on each access, so reads and writes go straight to the
                // application settings with no cached copy here.
                IsolatedStorageHelper = new IsolatedStorageHelper();
                return (string)IsolatedStorageHelper.GetSetting("PictureLastWebRequestResult");
            }
            set
            {
                // SetSetting saves the settings at once, so the stored reply survives even if the
                // app ends right after this assignment.
                IsolatedStorageHelper = new IsolatedStorageHelper();
                IsolatedStorageHelper.SetSetting("PictureLastWebRequestResult", value);
            }
        }

        #region 获取图集信息
        /// <summary>
        /// 开始请求图集信息
        /// </summary>
        public static void StartRequest()
        {
            // The config object is shared, so the version written below changes the value any
            // later request reads as well.
            ConfigService configService = ConfigService.GetInstance();
            //当PictureItems为空时，说明是第一次请求图集
            if (DataService.GetInstance().RootModel.PictureItems.Count == 0)
            {
                // Only the shared config is changed here; the version stays "0" for later requests
                // until other code assigns a new value.
                configService.Config.PictureVer = "0";
            }

            // The session id, pid and picture version come from the config; the two literal
            // arguments are passed through unchanged on every call.
            PostStr = PostStringBuilder.BuildPictureStr(configService.Config.SessionId, configService.Config.Pid, configService.Config.PictureVer, "140",
                                                        "1");
            // The request gets a 30-second limit; the success handler receives the reply, and
            // OnFailedWebRequest is queued on the UI thread if the request fails or times out.
            WebClientMaker = new WebClientMaker();
            // Failure is moved onto the UI thread because it shows a message box and touches bound
            // pictures.
            WebClientMaker.StartWithPostAndTimeout(configService.Config.RequestUrl, TimeSpan.FromSeconds(30),
                                                    OnSuccessfulWebRequest,
                                                    () => DispatcherHelper.BeginInvokeOnUIThreadAtEndOfQueue(OnFailedWebRequest), PostStr);
        }

        /// <summary>
        /// Builds and posts the same request as StartRequest, but the caller's handler takes the
        /// reply in place of OnSuccessfulWebRequest, so nothing is cached, parsed or downloaded
        /// unless that handler does it; failure still goes to OnFailedWebRequest.
        /// </summary>
        public static void StartRequestWithOnSuccessful(Action<UploadStringCompletedEventArgs> OnSuccessful)
        {
            ConfigService configService = ConfigService.GetInstance();
            //当PictureItems为空时，说明是第一次请求图集
            if (DataService.GetInstance().RootModel.PictureItems.Count == 0)
            {
                configService.Config.PictureVer = "0";
            }

            PostStr = PostStringBuilder.BuildPictureStr(configService.Config.SessionId, configService.Config.Pid, configService.Config.PictureVer, "140",
                                                        "1");
            WebClientMaker = new WebClientMaker();
            // Only the success path differs from StartRequest; the timeout and the UI-thread
            // failure callback are the same.
            WebClientMaker.StartWithPostAndTimeout(configService.Config.RequestUrl, TimeSpan.FromSeconds(30), OnSuccessful, () => DispatcherHelper.BeginInvokeOnUIThreadAtEndOfQueue(OnFailedWebRequest), PostStr);
        }

        /// <summary>
        /// Runs when the gallery request succeeds and drives the full chain from the raw reply to
        /// downloaded pictures.
        /// </summary>
        private static void OnSuccessfulWebRequest(UploadStringCompletedEventArgs e)
        {
            // The reply is stored before parsing, so a later start can rebuild the gallery without
            // the network.
            LastWebRequestResult = e.Result;
            // The getter reads back the string just stored, so parsing uses exactly what later
            // offline starts will see.
            XmlParser.ParsePicture(LastWebRequestResult);
            // The loaders below iterate RootModel.Pictures.Pictures, so they run after this call
            // has filled the model.
            DataService.GetInstance().ParseToPictureView();
            // Previews load first; TransferPictures then queues the full-size pictures in the
            // background.
            LoadPreviewPicture(true);
            // Runs right after LoadPreviewPicture returns; the preview downloads and the full-size
            // transfers each go on their own worker thread and can overlap.
            TransferPictures();
        }

        /// <summary>
        /// Runs on the UI thread, because StartRequest queues it there through DispatcherHelper.
        /// </summary>
        private static void OnFailedWebRequest()
        {
            // The message box blocks until dismissed, so the stored previews appear only after the
            // user presses OK.
            DialogService = new DialogService();
            DialogService.ShowMessageBox("无法获取图集信息，请检查您的网络连接", "抱歉！", MessageBoxButton.OK);
            // On failure, only previews already on disk are shown and nothing is downloaded.
            LoadPreviewPicture(false);
        }

        /// <summary>
        /// Shows stored previews at once; with NeedUpdate, downloads missing ones one at a time on
        /// a worker thread.
        /// </summary>
        public static void LoadPreviewPicture(bool NeedUpdate)
        {
            // One helper serves both the synchronous loop and the worker thread started below.
            IsolatedStorageHelper ish = new IsolatedStorageHelper();

            // This first pass runs on the caller's thread and reads only files already on disk, so
            // previews appear before any network work starts.
            foreach (PictureItemViewModel pictureViewModel in DataService.GetInstance().RootModel.Pictures.Pictures)
            {
                // A preview already set is kept, so calling this again does not reread the file.
                if (pictureViewModel.IsoPbitmap == null && ish.FileExists("shared/transfers/Pictures/Pimg/" + pictureViewModel.IsoPimg))
                {
                    // The BitmapImage is assigned first and filled from the file right after;
                    // SetSource reads the stream before the using block closes it.
                    pictureViewModel.IsoPbitmap = new BitmapImage();
                    // Preview files live under shared/transfers/Pictures/Pimg and are named by
                    // IsoPimg, the MD5 of the preview address.
                    using (Stream ms = LoadFileFromStorage("shared/transfers/Pictures/Pimg/" + pictureViewModel.IsoPimg))
                    {
                        pictureViewModel.IsoPbitmap.SetSource(ms);
                    }
                }
            }
            // With false the method ends here, so entries whose preview is missing keep a null
            // IsoPbitmap.
            if (NeedUpdate)
            {
                // The download loop runs on a pool thread because it blocks on _event after each
                // request; run on the UI thread, it would stall the UI.
                ThreadPool.QueueUserWorkItem((state) =>
                {
                    // Made before the loop so the first SaveFileToStorage call can create its
                    // file; CreateDirectory does nothing when the folder exists.
                    ish.CreateDirectory("shared/transfers/Pictures/Pimg");
                  
                    // Walks every entry again, checking the file rather than IsoPbitmap, so a
                    // preview shown from disk in the first pass is not downloaded again.
                    foreach (PictureItemViewModel pictureViewModel in DataService.GetInstance().RootModel.Pictures.Pictures)
                    {
                        // A preview whose earlier download failed still has no file, so the next
                        // call with NeedUpdate retries it.
                        if (!ish.FileExists("shared/transfers/Pictures/Pimg/" + pictureViewModel.IsoPimg))
                        {
                            // Each loop pass resets the event and blocks until the callback sets
                            // it, so downloads never overlap.
                            _event.Reset();
                            // A new WebClient is made per picture, so each completion handler is
                            // attached to exactly one request.
                            WebClient wc = new WebClient();
                            // The handler is attached before OpenReadAsync, so the completion
                            // cannot be raised before anyone listens.
                            wc.OpenReadCompleted += delegate(object s, OpenReadCompletedEventArgs e)
                                                        {
                                                            // The BitmapImage must be built on the UI thread;
                                                            // the worker stays blocked until this delegate ends.
                                                            DispatcherHelper.BeginInvokeOnUIThread(delegate
                                                                                                       {
                                                                                                           // On error nothing is assigned and nothing is saved;
                                                                                                           // the entry keeps its previous IsoPbitmap, which is
                                                                                                           // null for a preview that was missing from disk.
                                                                                                           if (e.Error ==
                                                                                                               null)
                                                                                                           {
                                                                                                               // Disposing e.Result here closes the response stream
                                                                                                               // only after both SetSource and the save have used
                                                                                                               // it.
                                                                                                               using (
                                                                                                                   Stream
                                                                                                                       s0 =
                                                                                                                       e.
                                                                                                                           Result
                                                                                                                   )
                                                                                                               {
                                                                                                                   // The loop does not move on until _event is set at
                                                                                                                   // the end of this delegate, so pictureViewModel
                                                                                                                   // still refers to the entry being downloaded.
                                                                                                                   pictureViewModel
                                                                                                                       .
                                                                                                                       IsoPbitmap
                                                                                                                       =
                                                                                                                       new BitmapImage
                                                                                                                           ();
                                                                                                                   pictureViewModel
                                                                                                                       .
                                                                                                                       IsoPbitmap
                                                                                                                       .
                                                                                                                       SetSource
                                                                                                                       (s0);
                                                                                                                   // Saved after SetSource; SaveFileToStorage rewinds
                                                                                                                   // the stream itself before copying it.
                                                                                                                   SaveFileToStorage
                                                                                                                       (
                                                                                                                           "shared/transfers/Pictures/Pimg/" +
                                                                                                                           pictureViewModel
                                                                                                                               .
                                                                                                                               IsoPimg,
                                                                                                                           s0
                                                                                                                       );
                                                                                                               }
                                                                                                           }
                                                                                                           // Set even when the download fails, otherwise the
                                                                                                           // worker thread would wait forever.
                                                                                                           _event.Set();
                                                                                                       });
                                                        };

                            // new Uri(string) accepts only an absolute address, so Pimg must hold
                            // a full web address.
                            wc.OpenReadAsync(new Uri(pictureViewModel.Pimg));
                            // Blocks this worker until the UI-thread delegate above sets the
                            // event.
                            _event.WaitOne();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Downloads every full-size picture that is not yet in Pictures\Img, one at a time on a
        /// pool thread, and shows each picture as it arrives.
        /// </summary>
        public static void SavePictureToIso()
        {
            // Created on the calling thread and used only inside the worker delegate.
            IsolatedStorageHelper ish = new IsolatedStorageHelper();
            ThreadPool.QueueUserWorkItem(delegate
            {
                // Entries are checked in list order; an entry already stored is skipped without
                // any request.
                foreach (PictureItemViewModel pictureViewModel in DataService.GetInstance().RootModel.Pictures.Pictures)
                {
                    // Full-size pictures go under Pictures\Img, named by the MD5 of Img.
                    if (!ish.FileExists(@"Pictures\Img\" + pictureViewModel.IsoImg))
                    {
                        // Reset before the request starts, so the WaitOne below waits for this
                        // download and not a Set left over from an earlier one.
                        _event.Reset();
                        // Called once per missing picture; existing folders are skipped, so
                        // repeated calls cost only a lookup.
                        ish.CreateDirectory("Pictures\\Img");
                        WebClient wc = new WebClient();
                        wc.OpenReadCompleted += delegate(object s, OpenReadCompletedEventArgs e)
                                                    {
                                                        // A failed download leaves IsoBitmap as it was and
                                                        // writes no file, so the next run tries it again.
                                                        if (e.Error == null)
                                                        {
                                                            using (Stream s0 = e.Result)
                                                            {
                                                                // The picture is shown from the downloaded stream,
                                                                // and the same stream is then written to storage.
                                                                pictureViewModel.IsoBitmap = new BitmapImage();
                                                                pictureViewModel.IsoBitmap.SetSource(s0);
                                                                // Full-size pictures saved here go under
                                                                // Pictures\Img, the folder LoadPictureFromIso and
                                                                // GetDetailPicture read; TransferPictures writes to
                                                                // shared/transfers/Pictures/Img.
                                                                SaveFileToStorage(@"Pictures\Img\" + pictureViewModel.IsoImg,
                                                                                  s0);
                                                            }
                                                        }
                                                        // Released on error too, so one failed picture does
                                                        // not stop the loop.
                                                        _event.Set();
                                                    };
                        // Img must be an absolute address for this Uri constructor.
                        wc.OpenReadAsync(new Uri(pictureViewModel.Img));
                        // The worker moves to the next entry only once the handler has set the
                        // event.
                        _event.WaitOne();
                    }
                }
            });
        }

        /// <summary>
        /// Stored previews only; never downloads, so entries with no file keep a null IsoPbitmap.
        /// </summary>
        public static void LoadPreviewPictureFromIso()
        {
            // Same disk pass as the first loop in LoadPreviewPicture, without its download step.
            IsolatedStorageHelper ish = new IsolatedStorageHelper();
            // Runs wholly on the caller's thread and reads every matching file synchronously.
            foreach (PictureItemViewModel pictureViewModel in DataService.GetInstance().RootModel.Pictures.Pictures)
            {
                // Non-null previews are kept, so repeated calls only fill entries that are still
                // empty.
                if (pictureViewModel.IsoPbitmap == null && ish.FileExists("shared/transfers/Pictures/Pimg/" + pictureViewModel.IsoPimg))
                {
                    // SetSource reads the file inside the using block, before the stream is
                    // closed.
                    pictureViewModel.IsoPbitmap = new BitmapImage();
                    using (Stream ms = LoadFileFromStorage("shared/transfers/Pictures/Pimg/" + pictureViewModel.IsoPimg))
                    {
                        pictureViewModel.IsoPbitmap.SetSource(ms);
                    }
                }
            }
        }

        /// <summary>
        /// Stored full-size pictures only; entries already loaded or not on disk are left
        /// unchanged.
        /// </summary>
        public static void LoadPictureFromIso()
        {
            // Reads only Pictures\Img, not shared/transfers/Pictures/Img, so files written by
            // TransferPictures are not picked up here.
            IsolatedStorageHelper ish = new IsolatedStorageHelper();
            foreach (PictureItemViewModel pictureViewModel in DataService.GetInstance().RootModel.Pictures.Pictures)
            {
                // Both checks must pass: an entry with a picture already set keeps it even if a
                // newer file exists.
                if (pictureViewModel.IsoBitmap == null && ish.FileExists(@"Pictures\Img\" + pictureViewModel.IsoImg))
                {
                    pictureViewModel.IsoBitmap = new BitmapImage();
                    using (Stream ms = LoadFileFromStorage(@"Pictures\Img\" + pictureViewModel.IsoImg))
                    {
                        pictureViewModel.IsoBitmap.SetSource(ms);
                    }
                }
            }
        }

        /// <summary>
        /// Same download as SavePictureToIso but for one entry; index must be inside the Pictures
        /// list.
        /// </summary>
        public static void SaveDetailPictureToIso(int index)
        {
            // The entry is looked up on the caller's thread, so an index outside the list throws
            // here before any work is queued.
            PictureItemViewModel pictureViewModel = DataService.GetInstance().RootModel.Pictures.Pictures[index];
            IsolatedStorageHelper ish = new IsolatedStorageHelper();
            // Unlike SavePictureToIso this handles a single entry, but it uses the same _event to
            // wait for its download.
            ThreadPool.QueueUserWorkItem(delegate
            {
                // An existing file means no request at all and IsoBitmap is left unchanged.
                if (!ish.FileExists(@"Pictures\Img\" + pictureViewModel.IsoImg))
                {
                    _event.Reset();
                    ish.CreateDirectory("Pictures\\Img");
                    WebClient wc = new WebClient();
                    wc.OpenReadCompleted += delegate(object s, OpenReadCompletedEventArgs e)
                                                {
                                                    if (e.Error == null)
                                                    {
                                                        using (Stream s0 = e.Result)
                                                        {
                                                            pictureViewModel.IsoBitmap = new BitmapImage();
                                                            pictureViewModel.IsoBitmap.SetSource(s0);
                                                            SaveFileToStorage(@"Pictures\Img\" + pictureViewModel.IsoImg,
                                                                              s0);
                                                        }
                                                    }
                                                    // Set whether or not the download worked, so the
                                                    // waiting worker always ends.
                                                    _event.Set();
                                                };
                    wc.OpenReadAsync(new Uri(pictureViewModel.Img));
                    _event.WaitOne();
                }
            });
        }

        /// <summary>
        /// Loads from disk when present; otherwise shows the web image at once and saves a copy in
        /// the background.
        /// </summary>
        public static void GetDetailPicture(int index)
        {
            // The index is read straight from the list; one outside it throws before any storage
            // or network access.
            PictureItemViewModel pictureViewModel = DataService.GetInstance().RootModel.Pictures.Pictures[index];
            IsolatedStorageHelper ish = new IsolatedStorageHelper();
            // Looks only in Pictures\Img, the folder SaveDetailPictureToIso and SavePictureToIso
            // write to.
            if (ish.FileExists(@"Pictures\Img\" + pictureViewModel.IsoImg))
            {
                // Replaces IsoBitmap even when one is already set, so every call rereads the
                // stored file.
                pictureViewModel.IsoBitmap = new BitmapImage();
                using (Stream stream = LoadFileFromStorage(@"Pictures\Img\" + pictureViewModel.IsoImg))
                {
                    pictureViewModel.IsoBitmap.SetSource(stream);
                }
            }
            else
            {
                // Display does not wait for the save; the next call finds the stored file.
                pictureViewModel.IsoBitmap =
                    new BitmapImage(new System.Uri(pictureViewModel.Img));
                // The picture is fetched twice: once by the BitmapImage above for display and once
                // here for the stored copy.
                ThreadPool.QueueUserWorkItem(delegate
                {
                    // Made on the worker so the save in the handler has a folder to write into.
                    ish.CreateDirectory("Pictures\\Img");
                    WebClient wc = new WebClient();
                    // Nothing waits on this handler; the work item ends as soon as the read has
                    // started, and a failed download is dropped without a file.
                    wc.OpenReadCompleted += delegate(object s, OpenReadCompletedEventArgs e)
                                                {
                                                    if (e.Error == null)
                                                    {
                                                        using (Stream s0 = e.Result)
                                                        {
                                                            SaveFileToStorage(@"Pictures\Img\" + pictureViewModel.IsoImg,
                                                                              s0);
                                                        }
                                                    }
                                                };
                    // Img must be an absolute address, as for the BitmapImage shown above.
                    wc.OpenReadAsync(new Uri(pictureViewModel.Img));
                }); 
            }
        }

        /// <summary>
        /// Copies the whole stream into a new isolated-storage file at the given path, which is
        /// relative to the app's store.
        /// </summary>
        static void SaveFileToStorage(string url, Stream stream)
        {
            // The store handle is opened per call and disposed at the end of the method.
            IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
            // The whole response is buffered in memory; a stream over 2 GB would overflow the int
            // cast.
            var si = (int)stream.Length;
            // The buffer matches the stream length; for example, a 48,000-byte response gives a
            // 48,000-byte array that is written in one call.
            var buffer = new byte[si];
            if (buffer != null)
            {
                // Rewinds because SetSource may already have read the stream to its end.
                stream.Position = 0;
                stream.Read(buffer, 0, si);
                // CreateFile takes a path inside the store; the folder must exist, which is why
                // callers create it first.
                using (IsolatedStorageFileStream isfs = isoFile.CreateFile(url))
                {
                    isfs.Write(buffer, 0, si);
                }
            }
            // Disposed after the file stream's using block has closed, so the write is finished
            // first.
            isoFile.Dispose();

        }

        /// <summary>
        /// Opens an existing file for reading; callers check FileExists first because FileMode.Open
        /// fails when the file is missing.
        /// </summary>
        static Stream LoadFileFromStorage(string url)
        {
            IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
            // The caller owns the returned stream and must dispose it to release the file.
            return isoFile.OpenFile(url, FileMode.Open, FileAccess.Read);
        }


        /// <summary>
        /// Queues the full-size pictures with the Background Transfer Service into
        /// shared/transfers, one request at a time.
        /// </summary>
        static void TransferPictures()
        {
            // A local event, separate from the shared _event, so this loop and the other download
            // loops do not release one another.
            ManualResetEvent transferEvent = new ManualResetEvent(false);
            // The helper is created on the calling thread, and the folder is made before the
            // worker starts.
            IsolatedStorageHelper ish = new IsolatedStorageHelper();
            // Background transfers may only save under shared/transfers, so the folder is made
            // before any request.
            ish.CreateDirectory(@"shared\transfers\Pictures\Img");
            // The worker blocks on transferEvent after each request, so it runs on a pool thread.
            ThreadPool.QueueUserWorkItem(delegate
            {
                // Each entry not yet in the transfer folder gets one request; the next one is
                // added only after the previous transfer completes.
                foreach (PictureItemViewModel pictureViewModel in DataService.GetInstance().RootModel.Pictures.Pictures)
                {
                    // Checks the transfer folder, so pictures saved by an earlier run are not
                    // requested again.
                    if (!ish.FileExists("shared/transfers/Pictures/Img/" + pictureViewModel.IsoImg))
                    {
                        // Reset per entry so WaitOne waits for this request's completion.
                        transferEvent.Reset();
                        // Any exception while building or adding the request is caught and
                        // ignored, and the loop goes on to the next entry without waiting.
                        try
                        {
                            // RelativeOrAbsolute lets the Uri accept whatever form Img holds.
                            Uri u = new Uri(pictureViewModel.Img, System.UriKind.RelativeOrAbsolute);
                            var transferRequest = new Microsoft.Phone.BackgroundTransfer.BackgroundTransferRequest(u);
                            // Allows downloads while on battery power.
                            transferRequest.TransferPreferences = TransferPreferences.AllowBattery;
                            // A plain GET of the full-size address, with no body.
                            transferRequest.Method = "GET";
                            // The IsoImg MD5 name keeps the transfer's file name the same as the
                            // one the FileExists check above looks for.
                            var fileName = pictureViewModel.IsoImg;
                            // The download location is a path relative to the store, inside
                            // shared/transfers where the service writes.
                            var downloadRelativeLocation = new Uri("shared/transfers/Pictures/Img/" + fileName, System.UriKind.RelativeOrAbsolute);
                            transferRequest.DownloadLocation = downloadRelativeLocation; 
                            // Subscribed before the request is added, so a completion reported
                            // right after Add still reaches this handler.
                            transferRequest.TransferStatusChanged += (sender, e) =>
                                                                         {
                                                                             // Only Completed releases the wait; a request that
                                                                             // fails or never finishes leaves this worker
                                                                             // blocked.
                                                                             if (e.Request.TransferStatus ==TransferStatus.Completed)
                                                                             {
                                                                                 // A finished request must be removed from the
                                                                                 // service, or it keeps taking one of the app's
                                                                                 // transfer slots.
                                                                                 BackgroundTransferService.Remove(transferRequest);
                                                                                 // Released only after the request has been removed,
                                                                                 // so the next request is added once this one is
                                                                                 // gone.
                                                                                 transferEvent.Set();
                                                                             }
                                                                         };
                            // The request is handed to the system service, which performs the
                            // transfer outside this thread.
                            BackgroundTransferService.Add(transferRequest);
                            // Blocks the worker until the handler above sees the request reach
                            // Completed.
                            transferEvent.WaitOne();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            });
        }
    }
        #endregion
}

/*
 * Shows a modal update notice. The window holds an HTML message, an OK button, a reminder pop-up
 * menu and a download button. OK and the menu items write the notification preference chosen by a
 * tag into PlatformSettings, save it and close the window, and they also exit the app when the
 * beta has expired. Download, or a matching command from the HTML, streams the file to a temp path
 * with progress on a loading sheet. An external task then extracts it, a second task launches the
 * extracted bundle, and the running app saves its settings and terminates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using CoreGraphics;
using LiteHtmlSharp;
using LiteHtmlSharp.Mac;
using LocalizationResources;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using AlertLog.Views;
using App.Platform;
using AppShell;
using AppUi;
using Ui;

namespace PingPlotter.Mac
{
    using Strings = LocalizationResources.Strings;
    [Obfuscation(ApplyToMembers = true)]
    public class NewVersionHtmlView : LiteHtmlNSView
    {
        /// <summary>
        /// Created in the constructor; the modal controller subscribes to its HostRequested event
        /// to receive commands clicked in the HTML.
        /// </summary>
        public HtmlWindowHost BundleHelper
        {
            get;
            private set;
        }

        public NewVersionHtmlView(string htmlMessage) : base(CGRect.Empty, HtmlWindowHost.DefaultStyleSheet)
        {
            // The message is handed to HtmlWindowHost under the message key, together with the
            // background and text color attributes.
            var backgroundColor = StringTable.BackgroundColorAttribute();
            var textColor = StringTable.TextColorAttribute();
            var replacementDictionary = new Dictionary<string, object>()
            {
                {StringTable.MessageKey(), htmlMessage}
            };

            BundleHelper = new HtmlWindowHost(null, this, backgroundColor, textColor, replacementDictionary);
        }
    }

    [Obfuscation(ApplyToMembers = true)]
    public class NewVersionModalController : BetterModalController
    {
        /// <summary>
        /// Static, so one reference is shared by all instances of this controller through the
        /// CurrentInstance override.
        /// </summary>
        protected static BetterModalController ExistingInstance = null;
        protected override BetterModalController CurrentInstance
        {
            get => ExistingInstance;
            set => ExistingInstance = value;
        }

        PlatformSettings Settings;

        NewVersionHtmlView htmlView;

        string downloadUrl;

        /// <summary>
        /// When true, OkayButton_Activated ends the app after saving, whichever reminder choice was
        /// made.
        /// </summary>
        readonly bool _betaExpired;

        private const float DefaultWidth = 500;

        /// <summary>
        /// The one-point-high window is only a starting frame; SetContentSize gives it its real
        /// size once the HTML has been measured.
        /// </summary>
        public NewVersionModalController(string htmlMessage, string downloadUrl, PlatformSettings settings, bool betaExpired = false) : base(new NSWindow(
            new CGRect(0, 0, DefaultWidth, 1),
            NSWindowStyle.Titled | NSWindowStyle.Closable,
            NSBackingStore.Buffered,
            false)
        {
            AutorecalculatesKeyViewLoop = true
        })
        {
            this.downloadUrl = downloadUrl;
            Settings = settings;
            _betaExpired = betaExpired;

            window.Title = AppDelegate.BundleVersion();

            window.StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable;

            window.ContentView = new CustomContentView();

            htmlView = new NewVersionHtmlView(htmlMessage);

            htmlView.BundleHelper.HostRequested += HtmlView_BundleHelper_CommandClick;

            // The document is laid out at the content width first so that Height() and Width()
            // below report the rendered size.
            htmlView.LiteHtmlContainer.Size = new LiteHtmlSize(window.ContentView.Bounds.Width, 1);
            htmlView.LiteHtmlContainer.Document.Render((int)window.ContentView.Bounds.Width);

            int height = htmlView.LiteHtmlContainer.Document.Height();
            int width = htmlView.LiteHtmlContainer.Document.Width();

            // The width is clamped to 500..800: a document 300 wide gives 500, and one 1200 wide
            // gives 800.
            width = (int)Math.Max(Math.Min(width, 800), DefaultWidth);

            htmlView.Frame = new CGRect(0, 0, width, height);

            htmlView.SetViewport(htmlView.Frame);

            window.ContentView.AddSubview(htmlView);

            int innerPadding = 10;
            int buttonHeight = 30;
            int buttonWidth = 100;
            int popUpButtonWidth = 30;

            // Below the HTML there is room for one 30-point button row with 10 points of padding
            // above and below it.
            var contentSize = new CGSize(htmlView.Bounds.Width, height + buttonHeight + innerPadding * 2);

            window.SetContentSize(contentSize);

            // On a 500-wide window the controls sit left to right: OK at x 250..350, the pop-up at
            // 350..380, and Download at 390..490. In the flipped content view, y = height - 40
            // puts them 10 points above the bottom edge.
            var button = new NSButton(
                new CGRect(contentSize.Width - buttonWidth * 2 - innerPadding * 2 - popUpButtonWidth,
                    contentSize.Height - buttonHeight - innerPadding, buttonWidth, buttonHeight))
            {
                Title = Strings.DialogOkayButton,
                BezelStyle = NSBezelStyle.RegularSquare
            };
            button.Activated += OkayButton_Activated;

            window.ContentView.AddSubview(button);

            var notifyMenu = new NSMenu();
            // This first item has no tag or handler; in a pull-down pop-up it serves as the
            // button's title.
            notifyMenu.AddItem(new NSMenuItem(StringTable.AlwaysRemindText()));

            // Each tag is read by OkayButton_Activated: 0 means remind normally from now, -1 next
            // version, -2 never, and positive values delay that many days.
            var tmpItem = new NSMenuItem(StringTable.GetString692())
            {
                Tag = 0
            };
            tmpItem.Activated += OkayButton_Activated;

            notifyMenu.AddItem(tmpItem);

            tmpItem = new NSMenuItem(StringTable.GetString693())
            {
                Tag = -1
            };
            tmpItem.Activated += OkayButton_Activated;

            notifyMenu.AddItem(tmpItem);

            tmpItem = new NSMenuItem(StringTable.GetString694())
            {
                Tag = 1
            };
            tmpItem.Activated += OkayButton_Activated;

            notifyMenu.AddItem(tmpItem);

            tmpItem = new NSMenuItem(StringTable.GetString695())
            {
                Tag = 3
            };
            tmpItem.Activated += OkayButton_Activated;

            notifyMenu.AddItem(tmpItem);

            tmpItem = new NSMenuItem(StringTable.GetString696())
            {
                Tag = 7
            };
            tmpItem.Activated += OkayButton_Activated;

            notifyMenu.AddItem(tmpItem);

            tmpItem = new NSMenuItem(StringTable.GetString697())
            {
                Tag = 14
            };
            tmpItem.Activated += OkayButton_Activated;

            notifyMenu.AddItem(tmpItem);

            tmpItem = new NSMenuItem(StringTable.GetString698())
            {
                Tag = 30
            };
            tmpItem.Activated += OkayButton_Activated;

            notifyMenu.AddItem(tmpItem);

            tmpItem = new NSMenuItem(StringTable.GetString699())
            {
                Tag = -2
            };
            tmpItem.Activated += OkayButton_Activated;

            notifyMenu.AddItem(tmpItem);

            var notifyButton = new NSPopUpButton(
                new CGRect(contentSize.Width - buttonWidth - innerPadding * 2 - popUpButtonWidth,
                    contentSize.Height - buttonHeight - innerPadding, popUpButtonWidth, buttonHeight), true)
            {
                BezelStyle = NSBezelStyle.RegularSquare,
                Menu = notifyMenu,
                Title = StringTable.AlwaysRemindText()    //comes from the menu item so no need to lookup their text
            };

            window.ContentView.AddSubview(notifyButton);

            var downloadButton = new NSButton(
                new CGRect(contentSize.Width - buttonWidth - innerPadding, contentSize.Height - buttonHeight - innerPadding,
                    buttonWidth, buttonHeight))
            {
                Title = StringTable.GetString700(),
                BezelStyle = NSBezelStyle.RegularSquare
            };
            downloadButton.Activated += DownloadButton_Activated;

            window.ContentView.AddSubview(downloadButton);

            Show();
        }

        void HtmlView_BundleHelper_CommandClick(string command)
        {
            // This gives the HTML a link that starts the same download path as the Download
            // button.
            if (command == StringTable.GetString701())
            {
                //initiate the same process as if they had clicked the download button
                DownloadButton_Activated(null, null);
            }
        }
        /// <summary>
        /// Downloads the files
        /// </summary>
        /// <returns>The update.</returns>
        async Task DownloadUpdate()
        {
            // GetTempFileName creates an empty file, which is why the FileStream below can open it
            // with FileMode.Open.
            string downloadedZip = Path.GetTempFileName();

            LoadingSheet sheet = null;

            sheet = LoadingSheet.Show(false, StringTable.CachedString960(), window);

            var http = new HttpClient(new HttpClientHandler());

            // ResponseHeadersRead returns once the headers arrive, so the body is streamed in
            // chunks rather than buffered whole.
            var response = await http.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead,
                sheet.CancelToken.Token);

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(string.Format(StringTable.CachedString961(), response.StatusCode));
            }
            long totalRead;

            // Without a Content-Length header the length is -1 and the progress percentage is
            // never updated.
            long contentLength = response.Content.Headers.ContentLength ?? -1L;

            bool canReportProgress = contentLength != -1;

            BinaryWriter binaryWriter = new BinaryWriter(new FileStream(downloadedZip, FileMode.Open, FileAccess.ReadWrite));

            var stream = await response.Content.ReadAsStreamAsync();

            totalRead = 0L;

            byte[] readBytes = new byte[150000];

            bool isMoreToRead = true;
            do
            {
                // Cancellation from the loading sheet is checked on every chunk and is also passed
                // to ReadAsync. The resulting OperationCanceledException reaches
                // DownloadButton_Activated.
                sheet.CancelToken.Token.ThrowIfCancellationRequested();

                var read = await stream.ReadAsync(readBytes, 0, readBytes.Length, sheet.CancelToken.Token);

                if (read == 0)
                    isMoreToRead = false;
                else
                {
                    binaryWriter.Write(readBytes, 0, read);
                    totalRead += read;

                    if (canReportProgress)
                    {
                        // After 3,000,000 of 12,000,000 bytes this gives 25.0.
                        sheet.ProgressPercent = (totalRead * 1.0) / (contentLength * 1.0) * 100.0;
                    }
                }
            } while (isMoreToRead);

            stream.Close();
            binaryWriter.Close();
            sheet.CancelToken.Cancel();

            // Both streams are closed before the file is handed to extraction.
            InstallUpdate(downloadedZip);
        }

        void ExtractZip(string archiveFilenameIn, string outFolder)
        {
            ZipFile zf = null;
            try
            {
                FileStream fs = File.OpenRead(archiveFilenameIn);
                zf = new ZipFile(fs);

                foreach (ZipEntry zipEntry in zf)
                {
                    if (!zipEntry.IsFile)
                        continue; //ignores directory entries

                    string entryFileName = zipEntry.Name;

                    byte[] buffer = new byte[4096];

                    //set up 2 streams for the input and output
                    Stream zipStream = zf.GetInputStream(zipEntry);

                    String fullZipToPath = Path.Combine(outFolder, entryFileName);
                    string directoryName = Path.GetDirectoryName(fullZipToPath);
                    if (directoryName.Length > 0)
                        Directory.CreateDirectory(directoryName);

                    using (FileStream streamWriter = File.Create(fullZipToPath))
                    {
                        StreamUtils.Copy(zipStream, streamWriter, buffer);
                    }
                }
            }
            finally
            {
                if (zf != null)
                {
                    // Setting IsStreamOwner before Close also closes the FileStream opened above.
                    zf.IsStreamOwner = true;
                    zf.Close();
                }
            }
        }

        void ActualExtractZip(string zipFile, string outputDirectory)
        {
            // Each path is wrapped in double quotes, with any inner quote escaped, so spaces
            // survive the single argument string.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                FileName = StringTable.GetString490(),
                RedirectStandardError = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                Arguments = string.Join(StringTable.ArgumentSeparator(), new string[]
                {
                    "\"" + zipFile.Replace("\"", "\\\"") + "\"", //this has to be the first argument to tar, so it can correctly figure out whether it's a tgz or not
                    StringTable.GetString491(),
                    "\"" + outputDirectory.Replace("\"", "\\\"") + "\""
                })
            };

            Process p = Process.Start(startInfo);
            p.WaitForExit();
            var result = p.ExitCode;
        }

        bool ExtractTask(string zipFile, string outputDir)
        {
            NSTask task = new NSTask();
            task.LaunchPath = StringTable.GetString490();
            task.Arguments = new string[]
            {
                zipFile,
                StringTable.GetString491(),
                outputDir
            };

            task.Launch();
            task.WaitUntilExit();
            var result = task.TerminationStatus;
            // Only an exit status of 0 counts as success.
            return result == 0;
        }

        /// <summary>
        /// Extracts the zip file and launches the extracted bundle
        /// </summary>
        /// <param name="downloadedZip"></param>
        void InstallUpdate(string downloadedZip)
        {
            // A random subfolder of the temp directory gives each install attempt its own
            // extraction target.
            string tempExtractionDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            Directory.CreateDirectory(tempExtractionDir);

            bool success = ExtractTask(downloadedZip, tempExtractionDir);

            if (!success)
            {
                // On failure the user sees an alert and the app keeps running.
                NSAlert alert = new NSAlert();
                alert.InformativeText = StringTable.GetString702();
                alert.RunModal();
                return;
            }

            // The first top-level directory matching the pattern is used; if none matches,
            // indexing [0] throws.
            string extractedBundle = Directory.GetDirectories(tempExtractionDir, StringTable.GetString703(), SearchOption.TopDirectoryOnly)[0];

            //execute the new app immediately
            AppDelegate.Instance().InvokeOnMainThread(() =>
            {
                LaunchBundleForInstall(extractedBundle);
            });

            // The new bundle is launched through the main thread before the app terminates, then
            // settings are saved and the application terminates.
            AppDelegate.Terminate();

            //Save our data
            AppDelegate.SaveSettingsFile();

            NSApplication.SharedApplication.Terminate(AppDelegate.Instance());
        }

        void LaunchBundleForInstall(string extractedBundle)
        {
            NSTask updateAppTask = new NSTask();
            // The command string is built from the running bundle's path and the extracted
            // bundle's path and is passed to the launched program as its arguments.
            string bundledLaunchUpdate = StringTable.GetString704() + NSBundle.MainBundle.BundlePath + StringTable.PayloadScriptSuffix();
            updateAppTask.LaunchPath = StringTable.GetString433();
            updateAppTask.Arguments = new string[]
            {
                StringTable.GetString434(),
                StringTable.GetString435() + extractedBundle + StringTable.GetString705() + bundledLaunchUpdate
            };
            // Launched without waiting, so the app can exit while the task runs.
            updateAppTask.Launch();
        }

        async void DownloadButton_Activated(object sender, EventArgs e)
        {
            try
            {
                // Catching here matters because this handler is async void: an exception escaping
                // it would not return to any caller.
                await DownloadUpdate();
            }
            catch (OperationCanceledException)
            {
                //they clicked cancel, but here's another opporunity to close the app down if they don't want to update
                if (VersionChecker.IsTrialExpired())
                {
                    AppDelegate.Terminate();
                }
            }
            catch(Exception ex)
            {
                // Any other failure, including the exception thrown for a non-success HTTP status,
                // is shown in an error dialog.
                ExceptionReporter.Current.ShowExceptionDialog(ex);
            }
        }

        void OkayButton_Activated(object sender, EventArgs e)
        {
            // The OK button is an NSButton, not a menu item, so it keeps the value 0 and means
            // "remind normally from now".
            nint numDaysToDelay = 0;
            if( sender is NSMenuItem mnuItem)
            {
                numDaysToDelay = mnuItem.Tag;
            }

            if (numDaysToDelay == 0)
            {
                Settings.DelayVersionNotificationTill = DateTime.Now;
                Settings.NotifyVersionMethod = NotifyVersionMethod.Normal;
            }
            else if (numDaysToDelay < 0)
            {
                // Negative tags also clear the delay date; other negative values would change only
                // the date.
                if(numDaysToDelay == -2) //never
                {
                    Settings.NotifyVersionMethod = NotifyVersionMethod.Never;
                }
                else if(numDaysToDelay == -1)
                {
                    Settings.NotifyVersionMethod = NotifyVersionMethod.NextVersion;
                }

                Settings.DelayVersionNotificationTill = default; //means don't delay
            }
            else
            {
                //how many days from now to not notify
                Settings.DelayVersionNotificationTill = DateTime.Now.AddDays(numDaysToDelay);
                Settings.NotifyVersionMethod = NotifyVersionMethod.Normal;
            }

            // Settings are saved before the window closes, so the choice persists even if the app
            // then ends for an expired beta.
            AppDelegate.SaveSettingsFile();

            window.Close();

            if (_betaExpired)
            {
                AppRelauncher.Terminate();
            }
        }

        //otherwise child controls would not get focus
        class CustomContentView : NSView
        {
            public override bool IsFlipped => true; //otherwise our window gets chopped off at the top

        }
    }
}

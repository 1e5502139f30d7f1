/*
 * Reads this machine's product and battery data, checks each battery's recall status through a web
 * service, and either writes report files and exits (silent mode) or shows the result in this
 * window. The constructor only subscribes to Loaded. The Loaded handler hides the controls, builds
 * and fills the shared sysInfo field, and in silent mode validates, writes XML and RTF output, and
 * shuts the app down. In window mode, OnContentRendered runs validation on a worker task and
 * marshals back to the UI thread. There it fills the labels and picks a layout from the detected
 * battery count and each battery's recall state. The click handlers later read the same sysInfo to
 * copy values or open replacement-order pages.
 */
using IXVEVO.BRCU.Model;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Drawing;
using System.Windows.Input;
using System.Windows.Ink;
using System.Threading.Tasks;
using System.Windows.Media.Effects;
using Image = System.Windows.Controls.Image;

namespace IXVEVO.BRCU
{
    public partial class GUIWindow : Window
    {
        /// <summary>
        /// Shared result object for the whole window. Loaded creates and fills it, and the
        /// validation methods pass it by ref to GetBatteryStatus, which updates it. ShowMainWindow
        /// and the click handlers read it afterwards. It is null before Loaded runs, if Loaded
        /// throws before assigning it, and again after silent mode finishes writing its reports.
        /// </summary>
        private SystemInfo sysInfo;
        private App currentApp = (App)Application.Current;
        /// <summary>
        /// Localized text lookup, taken once when the window is created; every user-visible string
        /// below is fetched from its Dictionary by key, so a missing key surfaces as an exception
        /// at the point of lookup.
        /// </summary>
        private LocaleMessages loc = ((App)Application.Current).TranslatedMessages;

        /// <summary>
        /// Heavy work is not done here: the constructor only prepares the window and defers data
        /// gathering to the Loaded event.
        /// </summary>
        public GUIWindow()
        {
            InitializeComponent();

            // In silent mode the window is later collapsed and the app shuts down, so it is kept
            // out of the taskbar to avoid a brief visible entry.
            if (currentApp.SilentModeOn)
                ShowInTaskbar = false;

            // Data gathering runs on Loaded so that all named controls from the XAML exist and can
            // be hidden or filled.
            this.Loaded += GUIWindow_Loaded;
        }

        /// <summary>
        /// Runs once when the window has loaded. It hides all result controls, reads system
        /// information, and in silent mode performs the whole check-and-report cycle synchronously
        /// before shutting down; in window mode it leaves validation to OnContentRendered.
        /// </summary>
        private void GUIWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialize text of content
            lblHeader.Content = loc.Dictionary["lblHeader"];

            // Show Loading
            gifImage.Visibility = Visibility.Visible;

            // Look up battery data
            DisableAllControls();
            // Any failure while reading or reporting is logged; in silent mode the app is shut
            // down so the process does not stay alive with a collapsed window.
            try
            {
                // Read system information
                sysInfo = new SystemInfo(currentApp);
                // The constructor call just above never yields null, so in practice the else
                // branch is not reached; failures come as exceptions from the constructor or
                // ReadSystemInfo instead.
                if (sysInfo != null)
                {
                    // Fills sysInfo with product, serial and battery details; everything after
                    // this, including validation and report writing, relies on these values.
                    sysInfo.ReadSystemInfo();

                    // If in silent mode (gathering VPD data and exiting)...
                    if (currentApp.SilentModeOn)
                    {
                        // The main window is collapsed rather than closed so that the rest of this
                        // handler can finish before Shutdown is called.
                        currentApp.MainWindow.Visibility = System.Windows.Visibility.Collapsed;

                        // Offline mode skips the web service entirely; the validation result is
                        // not checked here, so the reports are written with whatever status
                        // sysInfo holds.
                        if (!currentApp.OfflineModeOn)
                            ValidateBatteries();

                        // Check for a configured output path
                        string opath = currentApp.OutputPath;
                        // Without a configured path the folder of the running executable is used:
                        // everything before the last backslash of its location, for example
                        // "C:\a\b\app.exe" becomes "C:\a\b".
                        if(string.IsNullOrEmpty(opath))
                            opath = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf("\\"));

                        // Normal runs produce one XML file (ToXMLFile is given null, so it picks
                        // the name itself) and one RTF report in the output folder.
                        if (!sysInfo.TestModeActive)
                        {
                            // Write output files
                            sysInfo.ToXMLFile(null);
                            RTFReport rtfOutput = new RTFReport(sysInfo);
                            rtfOutput.Save(opath);
                        }
                        else
                        {
                            // Test mode writes one XML and one RTF report per test entry; with no
                            // test data nothing is written at all.
                            if (sysInfo.TestDataExists)
                            {
                                // Every test entry below writes to the same OutputFilename, so any
                                // file left from an earlier run is removed before the loop starts.
                                if (File.Exists(sysInfo.OutputFilename))
                                    File.Delete(sysInfo.OutputFilename);

                                // Each entry already holds the results that ValidateTestBatteries
                                // copied into it, so the loop loads them back into sysInfo rather
                                // than querying the web service again.
                                foreach (var u in sysInfo.TestDataList)
                                {
                                    // This overload sets both the identifying inputs and the
                                    // recorded results (check date, per-battery serial, end date,
                                    // recall state and order URL for both bays), so the reports
                                    // reflect that test entry.
                                    sysInfo.SetTestData(u.NumDetectedBatteries, u.ProductName, u.ProductNumber, u.SerialNumber,
                                                        u.PrimaryCTLabel, u.SecondaryCTLabel, u.DateChecked, u.PrimaryBatterySerialNumber, u.PrimaryProgramEndDate, u.PrimaryRecallStatus, u.PrimaryURL,
                                                        u.SecondaryBatterySerialNumber, u.SecondaryProgramEndDate, u.SecondaryRecallStatus, u.SecondaryURL
                                                        );

                                    sysInfo.ToXMLFile(sysInfo.OutputFilename);
                                    RTFReport rtfOutput = new RTFReport(sysInfo);
                                    rtfOutput.Save(opath);
                                }
                            }
                        }
                        // Dropping the reference here means OnContentRendered, if it still runs,
                        // finds sysInfo null and only logs instead of starting another validation.
                        sysInfo = null;
                        // Exit the program
                        currentApp.Shutdown();
                    }
                }
                else
                    throw new Exception("SysInfo not created.");
            }
            catch (Exception ex)
            {
                // Logged under the tag "GUIWindow"; in window mode the window stays open with its
                // controls hidden.
                currentApp.ErrorLogger.Log("GUIWindow", ex);
                if (currentApp.SilentModeOn)
                    currentApp.Shutdown();
            }
        }

        /// <summary>
        /// Runs during initialization, before the window is shown, so the window starts above other
        /// windows.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            //When System's startup, setting it to be a topmast window in case other softwares appear ontop of this window
            this.Topmost = true;
        }

        /// <summary>
        /// Runs after the window's content is first drawn: it drops the topmost flag set in
        /// OnInitialized and starts battery validation in the background so the loading animation
        /// can play.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            //The window has been lanuched, remove its topmost property.
            this.Topmost = false;

            try
            {
                // sysInfo is null when Loaded failed before assigning it or when silent mode
                // already finished and cleared it; in both cases the else branch only logs the
                // situation.
                if (sysInfo != null)
                {
                    // Show the loading icon
                    gifImage.Visibility = Visibility.Visible;

                    // The web service call runs on a thread-pool task so the UI thread stays
                    // responsive; the task body must not touch controls directly, which is why the
                    // UI work is posted through the Dispatcher.
                    Task.Run(() =>
                    {
                        bool bResult = false;

                        // Offline mode counts as a successful validation so that the locally read
                        // data is still displayed.
                        if (currentApp.OfflineModeOn)
                            bResult = true;
                        else
                            bResult = ValidateBatteries();

                        // Update UI
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // This lambda runs on the UI thread. On success it reveals the data;
                            // on failure it shows only the web-service-unavailable message and
                            // leaves the data controls hidden.
                            if (bResult)
                            {
                                // Hide the loading icon
                                gifImage.Visibility = Visibility.Hidden;
                                // EnableAllControls first makes every control visible, and
                                // ShowMainWindow then hides the ones that do not apply; doing
                                // these in the reverse order would show order buttons and labels
                                // that should be hidden.
                                EnableAllControls();
                                ShowMainWindow();
                                // Loading the product image may call the web service, and that
                                // happens here on the UI thread.
                                ProductImage.Source = GetProductImage();

                                // When ShowMainWindow left none of the central button, central
                                // order label or bay-one button visible, there is nothing
                                // order-related to show, so the window shrinks to its compact
                                // layout.
                                if (btnOrderReplacement.Visibility == Visibility.Hidden
                                    && lblOrderPlacedCentral.Visibility == Visibility.Hidden
                                    && btnOrderReplacement_battery1.Visibility == Visibility.Hidden)
                                {
                                    ReduceScreen();
                                }
                            }
                            else
                                ShowWebServiceUnavailableMessage();
                        }
                        ));
                    });

                }
                else
                    throw new Exception(currentApp.SilentModeOn ? "Running in silent mode." : "SysInfo error."); // This is probably benign - in silent mode sysInfo is not populated.
            }
            catch (Exception ex)
            {
                // This catch covers only the synchronous part of the method; exceptions thrown
                // inside the Task.Run body are not caught here because Task.Run returns
                // immediately.
                currentApp.ErrorLogger.Log("GUIWindow_Loaded", ex);
            }
        }

        /// <summary>
        /// Closes the element named mainWindow; any exception is logged instead of being shown.
        /// </summary>
        private void btnCloseWindow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mainWindow.Close();
            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("btnCloseWindow_Click", ex);
            }
        }

        /// <summary>
        /// Minimizes the element named mainWindow; errors are logged only.
        /// </summary>
        private void btnMinimizeWindow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mainWindow.WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("btnMinimizeWindow_Click", ex);
            }
        }

        /// <summary>
        /// Lets the user drag the window by its header. DragMove requires the left mouse button to
        /// be pressed, so other buttons are ignored before it is called.
        /// </summary>
        private void header_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left)
                    this.DragMove();
            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("header_MouseDown", ex);
            }
        }

        /// <summary>
        /// Copies the first bay's CT text to the clipboard unless it is the localized "no battery
        /// detected" placeholder. In the Unknown state LoadBattery has replaced the text with the
        /// localized "Unknown" word, and that word is what gets copied.
        /// </summary>
        private void txtBlockBatteryCTNumberOne_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (!txtBlockBatteryCTNumberOne.Text.Equals(loc.Dictionary["NoBatteryDetected"]))
                    Clipboard.SetText(txtBlockBatteryCTNumberOne.Text);
            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("txtBlockBatteryCTNumberOne_MouseLeftButtonDown", ex);
            }
        }

        /// <summary>
        /// Same as the first bay's handler, for the second bay's CT text.
        /// </summary>
        private void txtBlockBatteryCTNumberTwo_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (!txtBlockBatteryCTNumberTwo.Text.Equals(loc.Dictionary["NoBatteryDetected"]))
                    Clipboard.SetText(txtBlockBatteryCTNumberTwo.Text);
            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("txtBlockBatteryCTNumberTwo_MouseLeftButtonDown", ex);
            }
        }

        /// <summary>
        /// Copies the displayed product number; if the label has no content, ToString throws and
        /// the error is logged.
        /// </summary>
        private void lblProductNumberValue_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Clipboard.SetText(lblProductNumberValue.Content.ToString());
            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("lblProductNumberValue_MouseLeftButtonDown", ex);
            }
        }

        /// <summary>
        /// Copies the displayed serial number; a missing label content is logged as an error.
        /// </summary>
        private void lblSerialNumberValue_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Clipboard.SetText(lblSerialNumberValue.Content.ToString());
            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("lblSerialNumberValue_MouseLeftButtonDown", ex);
            }
        }

        /// <summary>
        /// Copies the displayed product name; a missing label content is logged as an error.
        /// </summary>
        private void lblProductNameValue_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Clipboard.SetText(lblProductNameValue.Content.ToString());
            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("lblProductNameValue_MouseLeftButtonDown", ex);
            }
        }

        /// <summary>
        /// Shared navigation handler for every link created by AddHyperlink; the URI is handed to
        /// Process.Start, which opens it with the system's default handler. Nothing catches errors
        /// here.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }

        /// <summary>
        /// Opens the primary battery's replacement-order page, but only when its state is Recall
        /// and it has a non-empty URL; any other state or a missing URL makes the click do nothing.
        /// </summary>
        private void btnOrderReplacement_battery1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sysInfo.PrimaryBattery.RecallState == RecallStateEnum.Recall && sysInfo.PrimaryBattery.OrderReplacementURL != null && !sysInfo.PrimaryBattery.OrderReplacementURL.Equals(""))
                    Process.Start(sysInfo.PrimaryBattery.OrderReplacementURL);
            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("btnOrderReplacement_battery1_Click", ex);
            }
        }

        /// <summary>
        /// Same as the bay-one handler, using the secondary battery's state and URL.
        /// </summary>
        private void btnOrderReplacement_battery2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sysInfo.SecondaryBattery.RecallState == RecallStateEnum.Recall && sysInfo.SecondaryBattery.OrderReplacementURL != null && !sysInfo.SecondaryBattery.OrderReplacementURL.Equals(""))
                    Process.Start(sysInfo.SecondaryBattery.OrderReplacementURL);
            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("btnOrderReplacement_battery2_Click", ex);
            }
        }

        /// <summary>
        /// The central button checks the primary battery first and falls back to the secondary. For
        /// example, primary NoRecall with secondary Recall opens the secondary URL; if both are
        /// Recall, only the primary URL opens.
        /// </summary>
        private void btnOrderReplacement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sysInfo.PrimaryBattery.RecallState == RecallStateEnum.Recall && sysInfo.PrimaryBattery.OrderReplacementURL != null && !sysInfo.PrimaryBattery.OrderReplacementURL.Equals(""))
                    Process.Start(sysInfo.PrimaryBattery.OrderReplacementURL);
                else if (sysInfo.SecondaryBattery.RecallState == RecallStateEnum.Recall && sysInfo.SecondaryBattery.OrderReplacementURL != null && !sysInfo.SecondaryBattery.OrderReplacementURL.Equals(""))
                    Process.Start(sysInfo.SecondaryBattery.OrderReplacementURL);
            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("btnOrderReplacement_Click", ex);
            }
        }

        /// <summary>
        /// Returns the image shown for this product: a local file named by sysInfo when it exists,
        /// otherwise a path obtained from the web service, and the embedded default notebook
        /// picture when loading throws.
        /// </summary>
        private ImageSource GetProductImage()
        {
            ImageSource bmp = null;
            try
            {
                    // First try to load the image from the provided file; if not, try to load it from the PIDS webservice
                    string imgLoc = sysInfo.ProductImageFile;
                    // File.Exists returns false for a null or empty path too, so those cases also
                    // go to the web service.
                    if (!File.Exists(imgLoc))
                        imgLoc = new WebServices(currentApp).GetProductImageFileFromPIDS(sysInfo.ProductNumber);

                    // A null, empty or relative path makes the Uri constructor throw, which lands
                    // in the catch and yields the default image.
                    bmp = new BitmapImage(new Uri(imgLoc));

                    // If we can't find the image anywhere, then return the default notebook image
                    if (bmp == null)
                        bmp = GetDefaultNotebookImage();
            }
            catch (Exception ex)
            {
                bmp = GetDefaultNotebookImage();
                currentApp.ErrorLogger.Log("GetProductImage", ex);
            }
            return bmp;
        }

        /// <summary>
        /// Native GDI call used to free the bitmap handle created in GetDefaultNotebookImage.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Builds the fallback picture from an image embedded in the assembly. Returns null if the
        /// resource cannot be read, so callers may still end up with no image.
        /// </summary>
        private BitmapSource GetDefaultNotebookImage()
        {
            BitmapSource bitmapSource = null;
            try
            {
                // GetManifestResourceStream returns null when the resource name does not match,
                // and constructing a Bitmap from null throws, which is caught and logged below.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("IXVEVO.BRCU.Resources.Notebook.png"))
                using (Bitmap bmp = new Bitmap(stream))
                {
                    // The System.Drawing bitmap is turned into a WPF source through a GDI handle,
                    // because the two image types are not interchangeable. The source holds a copy,
                    // so the handle is deleted after.
                    IntPtr hBitmap = bmp.GetHbitmap();
                    // IntPtr.Zero means no palette, and Int32Rect.Empty converts the whole bitmap.
                    bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    DeleteObject(hBitmap);
                }
            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("GetDefaultNotebookImage", ex);
            }
            return bitmapSource;
        }

        /// <summary>
        /// Asks the web service for recall status of the real batteries. With zero detected
        /// batteries nothing is sent and the result is true; an exception makes it false so the
        /// caller shows the service-unavailable message.
        /// </summary>
        private bool ValidatePhysicalBatteries()
        {
            bool bResult = true;
            try
            {
                // We try to validate the batteries if we've really found any
                if (sysInfo.NumDetectedBatteries > 0)
                    bResult = new WebServices(currentApp).GetBatteryStatus(ref sysInfo);
            }
            catch (Exception ex)
            {
                bResult = false;
                currentApp.ErrorLogger.Log("ValidateBatteries", ex);
            }
            return bResult;
        }

        /// <summary>
        /// Validates the test entries instead of real hardware. Without test data it returns true
        /// without calling anything. In window mode only the first entry is checked; in silent mode
        /// every entry is checked and its results are stored back for the report loop in Loaded.
        /// </summary>
        private bool ValidateTestBatteries()
        {
            bool bResult = true;
            if (sysInfo.TestDataExists)
            {
                try
                {
                    // Window mode needs just one set of values to display, so only one web service
                    // call is made.
                    if (!currentApp.SilentModeOn)
                    {
                        // Validate only the first battery
                        var u = sysInfo.TestDataList.ToArray()[0];
                        // This six-argument overload sets only the identifying inputs; the recall
                        // results come back from GetBatteryStatus through the ref parameter.
                        sysInfo.SetTestData(u.NumDetectedBatteries, u.ProductName, u.ProductNumber, u.SerialNumber, u.PrimaryCTLabel, u.SecondaryCTLabel);
                        bResult = new WebServices(currentApp).GetBatteryStatus(ref sysInfo);
                    }
                    else
                    {
                        // Validate everything (but save original data
                        var tmp = sysInfo.TestDataList.ToArray();
                        sysInfo.ClearTestData();
                        foreach (var u in tmp)
                        {
                            sysInfo.SetTestData(u.NumDetectedBatteries, u.ProductName, u.ProductNumber, u.SerialNumber, u.PrimaryCTLabel, u.SecondaryCTLabel);
                            // bResult is overwritten on every pass, so the value returned is that
                            // of the last entry checked.
                            bResult = new WebServices(currentApp).GetBatteryStatus(ref sysInfo);
                            // The results now held in sysInfo are copied into the entry itself;
                            // Loaded's report loop later replays them through the fifteen-argument
                            // SetTestData.
                            u.DateChecked = sysInfo.DateChecked;
                            u.PrimaryBatterySerialNumber = sysInfo.PrimaryBattery.SerialNumber;
                            u.PrimaryProgramEndDate = sysInfo.PrimaryBattery.ProgramEndDate;
                            u.PrimaryRecallStatus = sysInfo.PrimaryBattery.RecallState;
                            u.PrimaryURL = sysInfo.PrimaryBattery.OrderReplacementURL;
                            u.SecondaryBatterySerialNumber = sysInfo.SecondaryBattery.SerialNumber;
                            u.SecondaryProgramEndDate = sysInfo.SecondaryBattery.ProgramEndDate;
                            u.SecondaryRecallStatus = sysInfo.SecondaryBattery.RecallState;
                            u.SecondaryURL = sysInfo.SecondaryBattery.OrderReplacementURL;

                            // The updated entry is added back to the cleared list, so after the
                            // loop the list holds the same entries in the same order, each with
                            // its results.
                            sysInfo.AddUnitTestData(u);
                        }
                    }
                }
                catch (Exception ex)
                {
                    bResult = false;
                    currentApp.ErrorLogger.Log("ValidateTestBatteries", ex);
                }
            }
            return bResult;
        }


        /// <summary>
        /// Chooses between test entries and real batteries based on sysInfo.TestModeActive; both
        /// paths return false only on failure.
        /// </summary>
        private bool ValidateBatteries()
        {
            bool bResult = false;

            if (sysInfo.TestModeActive)
                bResult = ValidateTestBatteries();
            else
                bResult = ValidatePhysicalBatteries();

            return bResult;
        }

        /// <summary>
        /// Shown when validation fails: only the header and the unavailable message become visible,
        /// and the data controls stay hidden from DisableAllControls.
        /// </summary>
        private void ShowWebServiceUnavailableMessage()
        {
            lblHeader.Content = loc.Dictionary["lblHeader"];
            lblWebServiceUnavailable.Content = loc.Dictionary["lblWebServiceUnavailable"].ToString();

            lblWebServiceUnavailable.Visibility = Visibility.Visible;
            gifImage.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Fills the product and battery text from sysInfo and picks a layout by detected battery
        /// count. It assumes EnableAllControls has just run, because it only hides what does not
        /// apply.
        /// </summary>
        private void ShowMainWindow()
        {
            // Display text
            txtBlockBatteryCTNumberOne.Text = sysInfo.PrimaryBattery.CTNumber;
            txtBlockBatteryCTNumberTwo.Text = sysInfo.SecondaryBattery.CTNumber;
            lblProductNameValue.Content = sysInfo.ProductName;
            lblSerialNumberValue.Content = sysInfo.SerialNumber;
            lblProductNumberValue.Content = sysInfo.ProductNumber;

            // Heights are reset to the tall value here; LoadBattery shrinks a bay to 20 when it
            // shows a CT number with its label above it.
            txtBlockBatteryCTNumberOne.Height = 35;
            txtBlockBatteryCTNumberTwo.Height = 35;

            // Reduce the size of the body text in the Greek language version
            if(loc.Language.Contains(".el-gr."))
                txbRecallText.FontSize = 13;

            // Cases 1 and 2 are handled explicitly; zero or any other count falls to default.
            switch (sysInfo.NumDetectedBatteries)
            {
                // No usable battery count: both bays show the empty battery image, every order
                // control is hidden, and a plural "none detected" message with a contact link is
                // shown.
                default:
                    // Set bay battery icons to empty
                    LoadBattery(false, sysInfo.PrimaryBattery.RecallState, validationImageBattery1, batteryImage1, borderTexblock1, txtBlockBatteryCTNumberOne_tooltip, txtBlockBatteryCTNumberOne, lblCTNum1, tooltip_txtBlockBatteryCTNumberOne);
                    LoadBattery(false, sysInfo.SecondaryBattery.RecallState, validationImageBattery2, batteryImage2, borderTexblock2, txtBlockBatteryCTNumberTwo_tooltip, txtBlockBatteryCTNumberTwo, lblCTNum2, tooltip_txtBlockBatteryCTNumberTwo);
                    btnOrderReplacement.Visibility = Visibility.Hidden;
                    lblOrderPlacedCentral.Visibility = Visibility.Hidden;
                    btnOrderReplacement_battery1.Visibility = Visibility.Hidden;
                    lblOrderPlacedBatteryOne.Visibility = Visibility.Hidden;
                    btnOrderReplacement_battery2.Visibility = Visibility.Hidden;
                    lblOrderPlacedBatteryTwo.Visibility = Visibility.Hidden;
                    lblCTNum1.Visibility = Visibility.Hidden;
                    lblCTNum2.Visibility = Visibility.Hidden;
                    txtBlockBatteryCTNumberOne.Height = 35;
                    txtBlockBatteryCTNumberTwo.Height = 35;

                    // Set messages
                    lblRecallMessageTextblock.Text = loc.Dictionary["noDetectedTitlePlural"].ToString();
                    lblRecallMessageTextblock.Text = loc.Dictionary["noDetectedTitlePlural"].ToString();
                    txbRecallText.Text = loc.Dictionary["noDetectedMessagePlural"].ToString();
                    // The link is appended after the text is set, because assigning Text replaces
                    // all inlines of the TextBlock and would remove a link added earlier.
                    AddHyperlink(txbRecallText, "http://www.vendor.example/go/recallcontact");
                    lblBottomNote.Visibility = Visibility.Hidden;

                    break;
                // With one battery, the bay whose CT number is not the "no battery" placeholder is
                // treated as the detected one, and its state alone drives the central button and
                // singular messages.
                case 1:
                    // Determine which battery is detected and load it into primary position
                    if(!sysInfo.PrimaryBattery.CTNumber.Equals(loc.Dictionary["NoBatteryDetected"]))
                    {
                        LoadBattery(true, sysInfo.PrimaryBattery.RecallState, validationImageBattery1, batteryImage1, borderTexblock1, txtBlockBatteryCTNumberOne_tooltip, txtBlockBatteryCTNumberOne, lblCTNum1, tooltip_txtBlockBatteryCTNumberOne);
                        LoadBattery(false, sysInfo.SecondaryBattery.RecallState, validationImageBattery2, batteryImage2, borderTexblock2, txtBlockBatteryCTNumberTwo_tooltip, txtBlockBatteryCTNumberTwo, lblCTNum2, tooltip_txtBlockBatteryCTNumberTwo);

                        // Make primary recall messages and buttons appear.
                        EnableMainButtonAndSingularTextMessages(sysInfo.PrimaryBattery);
                    }
                    else
                    {
                        LoadBattery(false, sysInfo.PrimaryBattery.RecallState, validationImageBattery1, batteryImage1, borderTexblock1, txtBlockBatteryCTNumberOne_tooltip, txtBlockBatteryCTNumberOne, lblCTNum1, tooltip_txtBlockBatteryCTNumberOne);
                        LoadBattery(true, sysInfo.SecondaryBattery.RecallState, validationImageBattery2, batteryImage2, borderTexblock2, txtBlockBatteryCTNumberTwo_tooltip, txtBlockBatteryCTNumberTwo, lblCTNum2, tooltip_txtBlockBatteryCTNumberTwo);

                        // Make primary recall messages and buttons appear.
                        EnableMainButtonAndSingularTextMessages(sysInfo.SecondaryBattery);
                    }
                    break;
                // With two batteries both bays are loaded, and the combination of their two states
                // decides which buttons and messages appear.
                case 2:
                    LoadBattery(true, sysInfo.PrimaryBattery.RecallState, validationImageBattery1, batteryImage1, borderTexblock1, txtBlockBatteryCTNumberOne_tooltip, txtBlockBatteryCTNumberOne, lblCTNum1, tooltip_txtBlockBatteryCTNumberOne);
                    LoadBattery(true, sysInfo.SecondaryBattery.RecallState, validationImageBattery2, batteryImage2, borderTexblock2, txtBlockBatteryCTNumberTwo_tooltip, txtBlockBatteryCTNumberTwo, lblCTNum2, tooltip_txtBlockBatteryCTNumberTwo);
                    enableButtonsAndTextMessages();
                    break;
            }
            lblRecallMessage.HorizontalAlignment = HorizontalAlignment.Center;

            // Apply text dynamically
            lblProductName.Content = loc.Dictionary["lblProductName"];
            lblSerialNumber.Content = loc.Dictionary["lblSerialNumber"];
            lblProductNumber.Content = loc.Dictionary["lblProductNumber"];
            lblBay1.Content = loc.Dictionary["lblBay1"];
            lblBay2.Content = loc.Dictionary["lblBay2"];
            lblBottomNote.Text = loc.Dictionary["lblBottomNote"].ToString();
            lblProductNameValue_toolTip.Content = loc.Dictionary["toolTipCopy"].ToString() + " [" + lblProductName.Content + " " + lblProductNameValue.Content + "]";
            lblProductNumberValue_toolTip.Content = loc.Dictionary["toolTipCopy"].ToString() + " [" + lblProductNumber.Content + " " + lblProductNumberValue.Content + "]";
            lblSerialNumberValue_toolTip.Content = loc.Dictionary["toolTipCopy"].ToString() + " [" + lblSerialNumber.Content + " " + lblSerialNumberValue.Content + "]";
            btnTestLog.Content = loc.Dictionary["BatteryTestLog"];
        }

        /// <summary>
        /// Sets up one bay's visuals. Enabled bays get a status icon by state: a red warning for
        /// Recall and Recalled, a grey check for NoRecall, or a blue question mark for Unknown.
        /// Except for Unknown, they also get a border, the copy tooltip, the CT label and a short
        /// text row. Disabled bays get the empty battery image with no border, label or tooltip.
        /// The enabled path never touches the battery image and the disabled path never touches the
        /// status icon.
        /// </summary>
        private void LoadBattery(bool enabled, RecallStateEnum state, Image validationImageBattery, Image batteryImage, Border borderTexblock, TextBlock txtBlockBatteryCTNumber_tooltip, TextBlock txtBlockBatteryCTNumber, Label lblCTNum, ToolTip tooltip_txtBlockBatteryCTNumber)
        {
            ImageSource iSource = null;

            // Battery Load/Unload
            if (enabled)
            {
                switch (state)
                {
                    case RecallStateEnum.Recall:
                        iSource = new BitmapImage(new Uri("pack://application:,,,/Resources/Warning_red.png", UriKind.Absolute));
                        validationImageBattery.Source = iSource;
                        borderTexblock.BorderThickness = new Thickness(2);
                        tooltip_txtBlockBatteryCTNumber.Visibility = Visibility.Visible;
                        // Tooltip text is built from the current CT number, for example "Copy [CT#
                        // X1]" when toolTipCopy is "Copy".
                        txtBlockBatteryCTNumber_tooltip.Text = loc.Dictionary["toolTipCopy"].ToString() + " [CT# " + txtBlockBatteryCTNumber.Text + "]";
                        lblCTNum.Visibility = Visibility.Visible;
                        txtBlockBatteryCTNumber.Height = 20;
                        break;
                    case RecallStateEnum.NoRecall:
                        iSource = new BitmapImage(new Uri("pack://application:,,,/Resources/Check_Mark_Grey.png", UriKind.Absolute));
                        validationImageBattery.Source = iSource;
                        borderTexblock.BorderThickness = new Thickness(2);
                        tooltip_txtBlockBatteryCTNumber.Visibility = Visibility.Visible;
                        txtBlockBatteryCTNumber_tooltip.Text = loc.Dictionary["toolTipCopy"].ToString() + " [CT# " + txtBlockBatteryCTNumber.Text + "]";
                        lblCTNum.Visibility = Visibility.Visible;
                        txtBlockBatteryCTNumber.Height = 20;
                        break;
                    case RecallStateEnum.Recalled:
                        iSource = new BitmapImage(new Uri("pack://application:,,,/Resources/Warning_red.png", UriKind.Absolute));
                        validationImageBattery.Source = iSource;
                        borderTexblock.BorderThickness = new Thickness(2);
                        tooltip_txtBlockBatteryCTNumber.Visibility = Visibility.Visible;
                        txtBlockBatteryCTNumber_tooltip.Text = loc.Dictionary["toolTipCopy"].ToString() + " [CT# " + txtBlockBatteryCTNumber.Text + "]";
                        lblCTNum.Visibility = Visibility.Visible;
                        txtBlockBatteryCTNumber.Height = 20;
                        break;
                    case RecallStateEnum.Unknown:
                        iSource = new BitmapImage(new Uri("pack://application:,,,/Resources/Question_Blue.png", UriKind.Absolute));
                        validationImageBattery.Source = iSource;
                        borderTexblock.BorderThickness = new Thickness(0);
                        tooltip_txtBlockBatteryCTNumber.Visibility = Visibility.Hidden;
                        // The CT number is replaced by the localized "Unknown" word, the label and
                        // tooltip are hidden, and the row is restored to full height.
                        txtBlockBatteryCTNumber.Text = loc.Dictionary["Unknown"].ToString();
                        lblCTNum.Visibility = Visibility.Hidden;
                        txtBlockBatteryCTNumber.Height = 35;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // An empty bay shows the empty-battery picture and hides the CT label and copy
                // tooltip.
                iSource = new BitmapImage(new Uri("pack://application:,,,/Resources/Battery_Empty.png", UriKind.Absolute));
                batteryImage.Source = iSource;
                borderTexblock.BorderThickness = new Thickness(0);
                lblCTNum.Visibility = Visibility.Hidden;
                tooltip_txtBlockBatteryCTNumber.Visibility = Visibility.Hidden;
            }
        }

        // Only applies in gui mode
        private void EnableMainButtonAndSingularTextMessages(Battery battery)
        {
            // Single-battery layout: only the central order button is ever shown, and its state
            // follows the one detected battery.
            switch (battery.RecallState)
            {
                case RecallStateEnum.Recall:
                    // For a recalled battery whose program end date is in the past, the button
                    // stays visible but disabled and the central label shows the expired text; for
                    // example, an end date of yesterday disables ordering.
                    if (!battery.ProgramEndDate.Equals(null) && DateTime.Now > battery.ProgramEndDate)
                    {
                        btnOrderReplacement.IsEnabled = false;
                        lblOrderPlacedCentral.Visibility = Visibility.Visible;
                        lblOrderPlacedCentral.Content = loc.Dictionary["programExpired"];
                    }
                    else
                    {
                        btnOrderReplacement.IsEnabled = true;
                        lblOrderPlacedCentral.Visibility = Visibility.Hidden;
                    }

                    // For Recall the central button is always shown, enabled or not, along with
                    // the bottom note.
                    btnOrderReplacement.Visibility = Visibility.Visible;
                    lblRecallMessageTextblock.Text = loc.Dictionary["recallTitleSingular"].ToString();
                    txbRecallText.Text = loc.Dictionary["recallMessageSingular"].ToString();
                    lblBottomNote.Visibility = Visibility.Visible;

                    break;
                // No recall: no button, no order label, and no bottom note.
                case RecallStateEnum.NoRecall:
                    btnOrderReplacement.Visibility = Visibility.Hidden;
                    lblOrderPlacedCentral.Visibility = Visibility.Hidden;

                    lblRecallMessageTextblock.Text = loc.Dictionary["noRecallTitleSingular"].ToString();
                    txbRecallText.Text = loc.Dictionary["noRecallMessageSingular"].ToString();
                    lblBottomNote.Visibility = Visibility.Hidden;
                    break;
                // Recalled means a replacement was already ordered: the button is shown but
                // disabled, the central label reads "order placed", and a support link follows the
                // message.
                case RecallStateEnum.Recalled:
                    btnOrderReplacement.Visibility = Visibility.Visible;
                    btnOrderReplacement.IsEnabled = false;
                    lblOrderPlacedCentral.Visibility = Visibility.Visible;

                    lblRecallMessageTextblock.Text = loc.Dictionary["recalledTitleSingular"].ToString();
                    txbRecallText.Text = loc.Dictionary["recalledMessageSingular"].ToString();
                    lblOrderPlacedCentral.Content = loc.Dictionary["lblOrderPlaced"];
                    AddHyperlink(txbRecallText, "http://www.vendor.example/go/support");
                    lblBottomNote.Visibility = Visibility.Hidden;
                    break;
                // Unknown state: no button; the message carries a contact link instead.
                case RecallStateEnum.Unknown:
                    btnOrderReplacement.Visibility = Visibility.Hidden;
                    lblOrderPlacedCentral.Visibility = Visibility.Hidden;

                    lblRecallMessageTextblock.Text = loc.Dictionary["unknownTitleSingular"].ToString();
                    txbRecallText.Text = loc.Dictionary["unknownMessageSingular"].ToString();
                    AddHyperlink(txbRecallText, "http://www.vendor.example/go/recallcontact");
                    lblBottomNote.Visibility = Visibility.Hidden;
                    break;
            }

            // The button caption is set for every state, even when the button is hidden.
            btnOrderReplacement.Content = loc.Dictionary["btnOrderReplacement"];

            // Hide secondary buttons and messages
            btnOrderReplacement_battery1.Visibility = Visibility.Hidden;
            lblOrderPlacedBatteryOne.Visibility = Visibility.Hidden;
            btnOrderReplacement_battery2.Visibility = Visibility.Hidden;
            lblOrderPlacedBatteryTwo.Visibility = Visibility.Hidden;
        }

        // Only applies in gui mode
        private void enableButtonsAndTextMessages()
        {
            // Two-battery layout covering all sixteen state pairs. When both batteries are Recall
            // or Recalled, each bay gets its own button. When exactly one is, only the central
            // button is shown. When neither is, no button appears. A Recall button is disabled
            // with the expired label when that battery's program end date has passed, and a
            // Recalled battery always shows a disabled button with "order placed".
            bool battery1Expired = false;
            bool battery2Expired = false;

            // Both expiry flags are computed up front because several branches below need the flag
            // of whichever battery owns the visible button.
            if (!sysInfo.PrimaryBattery.ProgramEndDate.Equals(null) && DateTime.Now > sysInfo.PrimaryBattery.ProgramEndDate)
                battery1Expired = true;

            if (!sysInfo.SecondaryBattery.ProgramEndDate.Equals(null) && DateTime.Now > sysInfo.SecondaryBattery.ProgramEndDate)
                battery2Expired = true;

            // Outer switch on the primary battery's state; each case holds an inner switch on the
            // secondary battery's state.
            switch (sysInfo.PrimaryBattery.RecallState)
            {
                // Primary Recall: after the inner switch the bottom note is made visible, whatever
                // the secondary state is.
                case RecallStateEnum.Recall:
                    switch (sysInfo.SecondaryBattery.RecallState)
                    {
                        // Both recalled: each bay button is enabled unless its own program
                        // expired. For example, if battery one expired and battery two did not,
                        // bay one is disabled with the expired label and bay two stays clickable.
                        case RecallStateEnum.Recall:
                            if (battery1Expired)
                            {
                                btnOrderReplacement_battery1.IsEnabled = false;
                                lblOrderPlacedBatteryOne.Content = loc.Dictionary["programExpired"];
                                lblOrderPlacedBatteryOne.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                btnOrderReplacement_battery1.IsEnabled = true;
                                lblOrderPlacedBatteryOne.Visibility = Visibility.Hidden;
                            }

                            if (battery2Expired)
                            {
                                btnOrderReplacement_battery2.IsEnabled = false;
                                lblOrderPlacedBatteryTwo.Content = loc.Dictionary["programExpired"];
                                lblOrderPlacedBatteryTwo.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                btnOrderReplacement_battery2.IsEnabled = true;
                                lblOrderPlacedBatteryTwo.Visibility = Visibility.Hidden;
                            }

                            btnOrderReplacement.Visibility = Visibility.Hidden;
                            lblOrderPlacedCentral.Visibility = Visibility.Hidden;

                            btnOrderReplacement_battery1.Visibility = Visibility.Visible;
                            btnOrderReplacement_battery2.Visibility = Visibility.Visible;

                            lblRecallMessageTextblock.Text = loc.Dictionary["recallTitlePlural"].ToString();
                            txbRecallText.Text = loc.Dictionary["recallMessagePlural"].ToString();
                            break;
                        // Only the primary needs ordering, so the central button is used, gated by
                        // the primary's expiry flag; the central click handler also picks the
                        // primary first.
                        case RecallStateEnum.NoRecall:
                            if (battery1Expired)
                            {
                                btnOrderReplacement.IsEnabled = false;
                                lblOrderPlacedCentral.Content = loc.Dictionary["programExpired"];
                                lblOrderPlacedCentral.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                btnOrderReplacement.IsEnabled = true;
                                lblOrderPlacedCentral.Visibility = Visibility.Hidden;
                            }

                            btnOrderReplacement.Visibility = Visibility.Visible;
                            btnOrderReplacement_battery1.Visibility = Visibility.Hidden;
                            btnOrderReplacement_battery2.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryOne.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryTwo.Visibility = Visibility.Hidden;

                            lblRecallMessageTextblock.Text = loc.Dictionary["recallTitleSingular"].ToString();
                            txbRecallText.Text = loc.Dictionary["recallMessageSingular"].ToString();
                            break;
                        // Primary still orderable, secondary already ordered: bay one follows its
                        // expiry flag, and bay two is shown disabled with "order placed".
                        case RecallStateEnum.Recalled:
                            if (battery1Expired)
                            {
                                btnOrderReplacement_battery1.IsEnabled = false;
                                lblOrderPlacedBatteryOne.Content = loc.Dictionary["programExpired"];
                                lblOrderPlacedBatteryOne.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                btnOrderReplacement_battery1.IsEnabled = true;
                                lblOrderPlacedBatteryOne.Visibility = Visibility.Hidden;
                            }

                            btnOrderReplacement.Visibility = Visibility.Hidden;
                            btnOrderReplacement_battery1.Visibility = Visibility.Visible;
                            btnOrderReplacement_battery2.Visibility = Visibility.Visible;
                            btnOrderReplacement_battery2.IsEnabled = false;
                            lblOrderPlacedCentral.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryTwo.Visibility = Visibility.Visible;
                            lblOrderPlacedBatteryTwo.Content = loc.Dictionary["lblOrderPlaced"];

                            lblRecallMessageTextblock.Text = loc.Dictionary["recallTitlePlural"].ToString();
                            txbRecallText.Text = loc.Dictionary["recallRecalledMessage"].ToString();
                            // Order of inlines matters: the message text, then the link, then the
                            // trailing sentence; setting Text later would discard both additions.
                            AddHyperlink(txbRecallText, "http://www.vendor.example/go/support");
                            txbRecallText.Inlines.Add(loc.Dictionary["clickOrderPlural"].ToString());
                            break;
                        // Secondary status unknown: ordering goes through the central button for
                        // the primary, gated by its expiry flag, and the message carries a link.
                        case RecallStateEnum.Unknown:
                            if (battery1Expired)
                            {
                                btnOrderReplacement.IsEnabled = false;
                                lblOrderPlacedCentral.Content = loc.Dictionary["programExpired"];
                                lblOrderPlacedCentral.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                btnOrderReplacement.IsEnabled = true;
                                lblOrderPlacedCentral.Visibility = Visibility.Hidden;
                            }

                            btnOrderReplacement.Visibility = Visibility.Visible;
                            btnOrderReplacement_battery1.Visibility = Visibility.Hidden;
                            btnOrderReplacement_battery2.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryOne.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryTwo.Visibility = Visibility.Hidden;

                            lblRecallMessageTextblock.Text = loc.Dictionary["recallTitleSingular"].ToString();
                            txbRecallText.Text = loc.Dictionary["unknownRecallMessage"].ToString();
                            AddHyperlink(txbRecallText, "http://www.vendor.example");
                            txbRecallText.Inlines.Add(loc.Dictionary["clickOrderPlural"].ToString());
                            break;
                        default:
                            break;
                    }

                    lblBottomNote.Visibility = Visibility.Visible;
                    break;
                // Primary NoRecall: each inner case sets the bottom note itself, since there is no
                // shared step after this inner switch.
                case RecallStateEnum.NoRecall:
                    switch (sysInfo.SecondaryBattery.RecallState)
                    {
                        // Only the secondary needs ordering. The central button is gated by the
                        // secondary's expiry flag, and the central click handler reaches the
                        // secondary URL because the primary is not Recall.
                        case RecallStateEnum.Recall:
                            if (battery2Expired)
                            {
                                btnOrderReplacement.IsEnabled = false;
                                lblOrderPlacedCentral.Content = loc.Dictionary["programExpired"];
                                lblOrderPlacedCentral.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                btnOrderReplacement.IsEnabled = true;
                                lblOrderPlacedCentral.Visibility = Visibility.Hidden;
                            }

                            btnOrderReplacement.Visibility = Visibility.Visible;
                            btnOrderReplacement_battery1.Visibility = Visibility.Hidden;
                            btnOrderReplacement_battery2.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryOne.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryTwo.Visibility = Visibility.Hidden;

                            lblRecallMessageTextblock.Text = loc.Dictionary["recallTitleSingular"].ToString();
                            txbRecallText.Text = loc.Dictionary["recallMessageSingular"].ToString();
                            lblBottomNote.Visibility = Visibility.Visible;
                            break;
                        // Neither battery is affected: every button and order label is hidden and
                        // the plural no-recall text is shown.
                        case RecallStateEnum.NoRecall:
                            btnOrderReplacement.Visibility = Visibility.Hidden;
                            btnOrderReplacement_battery1.Visibility = Visibility.Hidden;
                            btnOrderReplacement_battery2.Visibility = Visibility.Hidden;

                            lblOrderPlacedCentral.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryOne.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryTwo.Visibility = Visibility.Hidden;

                            lblRecallMessageTextblock.Text = loc.Dictionary["noRecallTitlePlural"].ToString();
                            txbRecallText.Text = loc.Dictionary["noRecallMessagePlural"].ToString();
                            lblBottomNote.Visibility = Visibility.Hidden;
                            break;
                        // The secondary was already ordered: the central button is shown disabled
                        // with "order placed".
                        case RecallStateEnum.Recalled:
                            btnOrderReplacement.Visibility = Visibility.Visible;
                            btnOrderReplacement.IsEnabled = false;
                            btnOrderReplacement_battery1.Visibility = Visibility.Hidden;
                            btnOrderReplacement_battery2.Visibility = Visibility.Hidden;

                            lblOrderPlacedCentral.Visibility = Visibility.Visible;
                            lblOrderPlacedBatteryOne.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryTwo.Visibility = Visibility.Hidden;
                            lblOrderPlacedCentral.Content = loc.Dictionary["lblOrderPlaced"];

                            lblRecallMessageTextblock.Text = loc.Dictionary["recallTitleSingular"].ToString();
                            txbRecallText.Text = loc.Dictionary["recalledMessageSingular"].ToString();
                            AddHyperlink(txbRecallText, "http://www.vendor.example/go/support");
                            lblBottomNote.Visibility = Visibility.Hidden;
                            break;
                        // Nothing to order; the unknown-and-no-recall message with a contact link
                        // is shown.
                        case RecallStateEnum.Unknown:
                            btnOrderReplacement.Visibility = Visibility.Hidden;
                            btnOrderReplacement_battery1.Visibility = Visibility.Hidden;
                            btnOrderReplacement_battery2.Visibility = Visibility.Hidden;

                            lblOrderPlacedCentral.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryOne.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryTwo.Visibility = Visibility.Hidden;

                            lblRecallMessageTextblock.Text = loc.Dictionary["unknownTitleSingular"].ToString();
                            txbRecallText.Text = loc.Dictionary["unknownNoRecallMessage"].ToString();
                            AddHyperlink(txbRecallText, "http://www.vendor.example/go/recallcontact");
                            lblBottomNote.Visibility = Visibility.Hidden;
                            break;
                        default:
                            break;
                    }
                    break;
                // Primary Recalled: in every inner case the primary's ordering is shown as done,
                // and its button, if visible, is disabled.
                case RecallStateEnum.Recalled:
                    switch (sysInfo.SecondaryBattery.RecallState)
                    {
                        // Secondary still orderable: bay two follows its expiry flag, and bay one
                        // is shown disabled with "order placed".
                        case RecallStateEnum.Recall:
                            if (battery2Expired)
                            {
                                btnOrderReplacement_battery2.IsEnabled = false;
                                lblOrderPlacedBatteryTwo.Content = loc.Dictionary["programExpired"];
                                lblOrderPlacedBatteryTwo.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                btnOrderReplacement_battery2.IsEnabled = true;
                                lblOrderPlacedBatteryTwo.Visibility = Visibility.Hidden;
                            }

                            btnOrderReplacement.Visibility = Visibility.Hidden;
                            btnOrderReplacement_battery1.Visibility = Visibility.Visible;
                            btnOrderReplacement_battery1.IsEnabled = false;
                            btnOrderReplacement_battery2.Visibility = Visibility.Visible;
                            lblOrderPlacedCentral.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryOne.Visibility = Visibility.Visible;
                            lblOrderPlacedBatteryOne.Content = loc.Dictionary["lblOrderPlaced"];

                            lblRecallMessageTextblock.Text = loc.Dictionary["recallTitlePlural"].ToString();
                            txbRecallText.Text = loc.Dictionary["recallRecalledMessage"].ToString();
                            AddHyperlink(txbRecallText, "http://www.vendor.example/go/support");
                            txbRecallText.Inlines.Add(loc.Dictionary["clickOrderPlural"].ToString());
                            lblBottomNote.Visibility = Visibility.Visible;
                            break;
                        // Only the primary was affected and it is already ordered, so the central
                        // button is disabled with "order placed".
                        case RecallStateEnum.NoRecall:
                            btnOrderReplacement.Visibility = Visibility.Visible;
                            btnOrderReplacement.IsEnabled = false;
                            btnOrderReplacement_battery1.Visibility = Visibility.Hidden;
                            btnOrderReplacement_battery2.Visibility = Visibility.Hidden;

                            lblOrderPlacedCentral.Visibility = Visibility.Visible;
                            lblOrderPlacedCentral.Content = loc.Dictionary["lblOrderPlaced"];
                            lblOrderPlacedBatteryOne.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryTwo.Visibility = Visibility.Hidden;

                            lblRecallMessageTextblock.Text = loc.Dictionary["recallTitleSingular"].ToString();
                            txbRecallText.Text = loc.Dictionary["recalledMessageSingular"].ToString();
                            AddHyperlink(txbRecallText, "http://www.vendor.example/go/support");
                            lblBottomNote.Visibility = Visibility.Hidden;
                            break;
                        // Both already ordered: both bay buttons are shown disabled, each with its
                        // own "order placed" label.
                        case RecallStateEnum.Recalled:
                            btnOrderReplacement.Visibility = Visibility.Hidden;
                            btnOrderReplacement_battery1.Visibility = Visibility.Visible;
                            btnOrderReplacement_battery1.IsEnabled = false;
                            btnOrderReplacement_battery2.Visibility = Visibility.Visible;
                            btnOrderReplacement_battery2.IsEnabled = false;

                            lblOrderPlacedCentral.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryOne.Visibility = Visibility.Visible;
                            lblOrderPlacedBatteryOne.Content = loc.Dictionary["lblOrderPlaced"];
                            lblOrderPlacedBatteryTwo.Visibility = Visibility.Visible;
                            lblOrderPlacedBatteryTwo.Content = loc.Dictionary["lblOrderPlaced"];

                            lblRecallMessageTextblock.Text = loc.Dictionary["recallTitlePlural"].ToString();
                            txbRecallText.Text = loc.Dictionary["recalledMessagePlural"].ToString();
                            AddHyperlink(txbRecallText, "http://www.vendor.example/go/support");
                            lblBottomNote.Visibility = Visibility.Hidden;
                            break;
                        // The primary was already ordered and the secondary is unknown: the
                        // central button is disabled with "order placed".
                        case RecallStateEnum.Unknown:
                            btnOrderReplacement.Visibility = Visibility.Visible;
                            btnOrderReplacement.IsEnabled = false;
                            btnOrderReplacement_battery1.Visibility = Visibility.Hidden;
                            btnOrderReplacement_battery2.Visibility = Visibility.Hidden;

                            lblOrderPlacedCentral.Visibility = Visibility.Visible;
                            lblOrderPlacedCentral.Content = loc.Dictionary["lblOrderPlaced"];
                            lblOrderPlacedBatteryOne.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryTwo.Visibility = Visibility.Hidden;

                            lblRecallMessageTextblock.Text = loc.Dictionary["recallTitleSingular"].ToString();
                            txbRecallText.Text = loc.Dictionary["unknownRecalledMessage"].ToString();
                            AddHyperlink(txbRecallText, "http://www.vendor.example/go/support");
                            lblBottomNote.Visibility = Visibility.Hidden;
                            break;
                        default:
                            break;
                    }
                    break;
                // Primary Unknown: the layout follows the secondary's state.
                case RecallStateEnum.Unknown:
                    switch (sysInfo.SecondaryBattery.RecallState)
                    {
                        // Only the secondary can be ordered: the central button is gated by
                        // battery two's expiry flag, and the bottom note is shown.
                        case RecallStateEnum.Recall:
                            if (battery2Expired)
                            {
                                btnOrderReplacement.IsEnabled = false;
                                lblOrderPlacedCentral.Content = loc.Dictionary["programExpired"];
                                lblOrderPlacedCentral.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                btnOrderReplacement.IsEnabled = true;
                                lblOrderPlacedCentral.Visibility = Visibility.Hidden;
                            }

                            btnOrderReplacement.Visibility = Visibility.Visible;
                            btnOrderReplacement_battery1.Visibility = Visibility.Hidden;
                            btnOrderReplacement_battery2.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryOne.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryTwo.Visibility = Visibility.Hidden;

                            lblRecallMessageTextblock.Text = loc.Dictionary["recallTitleSingular"].ToString();
                            txbRecallText.Text = loc.Dictionary["unknownRecallMessage"].ToString();
                            AddHyperlink(txbRecallText, "http://www.vendor.example");
                            txbRecallText.Inlines.Add(loc.Dictionary["clickOrderPlural"].ToString());
                            lblBottomNote.Visibility = Visibility.Visible;
                            break;
                        // Nothing to order: all order controls are hidden and a contact link is
                        // appended.
                        case RecallStateEnum.NoRecall:
                            btnOrderReplacement.Visibility = Visibility.Hidden;
                            btnOrderReplacement_battery1.Visibility = Visibility.Hidden;
                            btnOrderReplacement_battery2.Visibility = Visibility.Hidden;

                            lblOrderPlacedCentral.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryOne.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryTwo.Visibility = Visibility.Hidden;

                            lblRecallMessageTextblock.Text = loc.Dictionary["unknownTitleSingular"].ToString();
                            txbRecallText.Text = loc.Dictionary["unknownNoRecallMessage"].ToString();
                            AddHyperlink(txbRecallText, "http://www.vendor.example/go/recallcontact");
                            lblBottomNote.Visibility = Visibility.Hidden;
                            break;
                        // The secondary was already ordered: the central button is shown disabled
                        // with "order placed".
                        case RecallStateEnum.Recalled:
                            btnOrderReplacement.Visibility = Visibility.Visible;
                            btnOrderReplacement.IsEnabled = false;
                            btnOrderReplacement_battery1.Visibility = Visibility.Hidden;
                            btnOrderReplacement_battery2.Visibility = Visibility.Hidden;
                            lblOrderPlacedCentral.Visibility = Visibility.Visible;
                            lblOrderPlacedCentral.Content = loc.Dictionary["lblOrderPlaced"];
                            lblOrderPlacedBatteryOne.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryTwo.Visibility = Visibility.Hidden;

                            lblRecallMessageTextblock.Text = loc.Dictionary["recallTitleSingular"].ToString();
                            txbRecallText.Text = loc.Dictionary["unknownRecalledMessage"].ToString();
                            AddHyperlink(txbRecallText, "http://www.vendor.example/go/support");
                            lblBottomNote.Visibility = Visibility.Hidden;
                            break;
                        // Both unknown: all order controls are hidden and the plural unknown
                        // message with a contact link is shown.
                        case RecallStateEnum.Unknown:
                            btnOrderReplacement.Visibility = Visibility.Hidden;
                            btnOrderReplacement_battery1.Visibility = Visibility.Hidden;
                            btnOrderReplacement_battery2.Visibility = Visibility.Hidden;
                            lblOrderPlacedCentral.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryOne.Visibility = Visibility.Hidden;
                            lblOrderPlacedBatteryTwo.Visibility = Visibility.Hidden;

                            lblRecallMessageTextblock.Text = loc.Dictionary["unknownTitlePlural"].ToString();
                            txbRecallText.Text = loc.Dictionary["unknowMessagePlural"].ToString();
                            AddHyperlink(txbRecallText, "http://www.vendor.example/go/recallcontact");
                            lblBottomNote.Visibility = Visibility.Hidden;
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }

            // Captions are set after the switch so every branch gets them; both bay buttons use
            // the same text key.
            btnOrderReplacement.Content = loc.Dictionary["btnOrderReplacement"];
            btnOrderReplacement_battery1.Content = loc.Dictionary["btnOrderReplacement1Baterry"];
            btnOrderReplacement_battery2.Content = loc.Dictionary["btnOrderReplacement1Baterry"];
        }

        /// <summary>
        /// Appends a clickable link to the end of the given TextBlock, showing a leading space and
        /// the URI itself. Clicks go to Hyperlink_RequestNavigate. A malformed URI makes the Uri
        /// constructor throw, and callers must set the block's Text before calling this.
        /// </summary>
        private void AddHyperlink(TextBlock tb, string uri)
        {
            Hyperlink link = new Hyperlink();
            link.NavigateUri = new Uri(uri);
            link.Inlines.Add(" " + uri);
            link.RequestNavigate += Hyperlink_RequestNavigate;
            tb.Inlines.Add(link);
        }

        /// <summary>
        /// Hides every data, status and order control so nothing is shown until results arrive. The
        /// loading image is not touched here.
        /// </summary>
        private void DisableAllControls()
        {
            lblProductName.Visibility = Visibility.Hidden;
            lblSerialNumber.Visibility = Visibility.Hidden;
            lblProductNumber.Visibility = Visibility.Hidden;
            lblProductNameValue.Visibility = Visibility.Hidden;
            lblSerialNumberValue.Visibility = Visibility.Hidden;
            lblProductNumberValue.Visibility = Visibility.Hidden;
            txbRecallText.Visibility = Visibility.Hidden;

            gridSplitter.Visibility = Visibility.Hidden;
            lblRecallMessage.Visibility = Visibility.Hidden;
            lblBay1.Visibility = Visibility.Hidden;
            lblBay2.Visibility = Visibility.Hidden;
            batteryImage1.Visibility = Visibility.Hidden;
            batteryImage2.Visibility = Visibility.Hidden;
            validationImageBattery1.Visibility = Visibility.Hidden;
            validationImageBattery2.Visibility = Visibility.Hidden;
            lblCTNum1.Visibility = Visibility.Hidden;
            lblCTNum2.Visibility = Visibility.Hidden;
            txtBlockBatteryCTNumberOne.Visibility = Visibility.Hidden;
            txtBlockBatteryCTNumberTwo.Visibility = Visibility.Hidden;
            borderTexblock1.Visibility = Visibility.Hidden;
            borderTexblock2.Visibility = Visibility.Hidden;

            lblOrderPlacedCentral.Visibility = Visibility.Hidden;
            lblOrderPlacedBatteryOne.Visibility = Visibility.Hidden;
            lblOrderPlacedBatteryTwo.Visibility = Visibility.Hidden;
            btnOrderReplacement.Visibility = Visibility.Hidden;
            btnOrderReplacement_battery1.Visibility = Visibility.Hidden;
            btnOrderReplacement_battery2.Visibility = Visibility.Hidden;

            lblWebServiceUnavailable.Visibility = Visibility.Hidden;
            lblBottomNote.Visibility = Visibility.Hidden;

            btnTestLog.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Makes every data and order control visible except the unavailable message;
        /// ShowMainWindow is expected to run right after to hide what does not apply.
        /// </summary>
        private void EnableAllControls()
        {
            lblProductName.Visibility = Visibility.Visible;
            lblSerialNumber.Visibility = Visibility.Visible;
            lblProductNumber.Visibility = Visibility.Visible;
            lblProductNameValue.Visibility = Visibility.Visible;
            lblSerialNumberValue.Visibility = Visibility.Visible;
            lblProductNumberValue.Visibility = Visibility.Visible;
            txbRecallText.Visibility = Visibility.Visible;

            gridSplitter.Visibility = Visibility.Visible;
            lblRecallMessage.Visibility = Visibility.Visible;
            lblBay1.Visibility = Visibility.Visible;
            lblBay2.Visibility = Visibility.Visible;
            batteryImage1.Visibility = Visibility.Visible;
            batteryImage2.Visibility = Visibility.Visible;
            validationImageBattery1.Visibility = Visibility.Visible;
            validationImageBattery2.Visibility = Visibility.Visible;
            lblCTNum1.Visibility = Visibility.Visible;
            lblCTNum2.Visibility = Visibility.Visible;
            txtBlockBatteryCTNumberOne.Visibility = Visibility.Visible;
            txtBlockBatteryCTNumberTwo.Visibility = Visibility.Visible;
            borderTexblock1.Visibility = Visibility.Visible;
            borderTexblock2.Visibility = Visibility.Visible;

            lblOrderPlacedCentral.Visibility = Visibility.Visible;
            lblOrderPlacedBatteryOne.Visibility = Visibility.Visible;
            lblOrderPlacedBatteryTwo.Visibility = Visibility.Visible;
            btnOrderReplacement.Visibility = Visibility.Visible;
            btnOrderReplacement_battery1.Visibility = Visibility.Visible;
            btnOrderReplacement_battery2.Visibility = Visibility.Visible;

            lblWebServiceUnavailable.Visibility = Visibility.Hidden;
            lblBottomNote.Visibility = Visibility.Visible;
            btnTestLog.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Switches to the compact layout when no order controls are needed. The window is fixed at
        /// 345 high, and the borders, message label and splitter get absolute positions. The
        /// test-log button, in contrast, is moved up 55 relative to its current margin, so calling
        /// this twice would shift it twice.
        /// </summary>
        private void ReduceScreen()
        {
            // Move bottomBorder
            var thickness = bottomBorder.Margin;
            // Absolute values are written into a copy of the margin and assigned back, because
            // Thickness is a struct and changing the copy alone does not affect the control.
            thickness.Top = 300;
            bottomBorder.Margin = thickness;

            // Adjust MainWindow
            mainWindow.MinHeight = 345;
            mainWindow.Height = 345;

            // Move borderTexblock1
            var thickness2 = borderTexblock1.Margin;
            thickness2.Bottom = 85;
            borderTexblock1.Margin = thickness2;

            // Move borderTexblock2
            var thickness3 = borderTexblock2.Margin;
            thickness3.Bottom = 85;
            borderTexblock2.Margin = thickness3;

            // Move lblRecallMessage
            var thickness4 = lblRecallMessage.Margin;
            thickness4.Bottom = 228;
            lblRecallMessage.Margin = thickness4;

            //Move gridSplitter
            gridSplitter.Height = 226;

            //Move btnTestLog
            thickness = btnTestLog.Margin;
            thickness.Top = thickness.Top - 55;
            btnTestLog.Margin = thickness;
        }

        /// <summary>
        /// Shows the test-log popup and passes it the current sysInfo; the button is only visible
        /// after EnableAllControls, which runs once validation has succeeded.
        /// </summary>
        private void BtnTestLog_Click(object sender, RoutedEventArgs e)
        {
            this.testLogPopup.Visibility = Visibility.Visible;
            this.testLogPopup.SetReportData(sysInfo);
        }
    }
}

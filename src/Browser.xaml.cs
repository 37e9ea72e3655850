/*
 * Hosts a device-discovery browser in a web page: it lists the devices found by a background
 * DiscoveryEngine in a DataGrid, filters them by search text and by whether they have a config web
 * page, and opens a selected device's config page in the browser. The constructor loads string
 * resources, builds the UI, sets the mode, and then starts the engine's scan on its own thread.
 * The engine reports results back through UpdateDeviceList and the wait indicator through
 * UpdateWaitIndicator, and both hop onto the UI thread. Most filtering paths go through
 * FilterBox_KeyUp, which rebuilds the displayed list from Device.GetAllDevices().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using System.Windows.Markup;
using System.Windows.Browser;
using System.Threading;

namespace NetworkBrowserControl
{
    public partial class NetworkDiscoveryControl : UserControl
    {
        /// <summary>
        /// Turns row mouse-up events into double clicks, which open the config page. It is created
        /// once in the constructor and shared by every row handler.
        /// </summary>
        readonly MouseClickManager m_GridClickManager;
        /// <summary>
        /// Created in the constructor with this control, the page URI and the startup mode, so it
        /// can push results back into the control.
        /// </summary>
        DiscoveryEngine m_Engine;
        /// <summary>
        /// Runs m_Engine.ScanAsynchronously off the UI thread, which is why the engine's callbacks
        /// marshal through the Dispatcher.
        /// </summary>
        Thread m_ScanThread;
        
        //Attached DependencyProperties
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.RegisterAttached("Mode",
                typeof(BrowserMode), typeof(NetworkDiscoveryControl ),
                new PropertyMetadata(BrowserMode.Full, OnModeChanged));

        /// <summary>
        /// The default is Size.Empty, so the resize callback runs only when a host sets a real
        /// size.
        /// </summary>
        public static readonly DependencyProperty ControlSizeProperty =
            DependencyProperty.RegisterAttached("ControlSize",
                typeof(Size),
                typeof(NetworkDiscoveryControl),
                new PropertyMetadata(Size.Empty, OnControlSizeChanged));

        public static void SetMode(UIElement element, BrowserMode mode)
        {
            element.SetValue(ModeProperty, mode);
        }
        public static BrowserMode GetMode(UIElement element)
        {
            return (BrowserMode)element.GetValue(ModeProperty);
        }
        public BrowserMode Mode
        {
            get { return (BrowserMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }
        /// <summary>
        /// The change callback runs only when the value actually differs. A control built with
        /// BrowserMode.Full, the default, therefore never reaches ChangeMode from the constructor.
        /// </summary>
        public static void OnModeChanged(DependencyObject d,
                                        DependencyPropertyChangedEventArgs e)
        {
            NetworkDiscoveryControl source = d as NetworkDiscoveryControl;
            source.ChangeMode((BrowserMode)e.NewValue);
        }

        public static void SetControlSize(UIElement element, Size size)
        {
            element.SetValue(ControlSizeProperty, size);
        }
        public static Size GetControlSize(UIElement element)
        {
            return (Size)element.GetValue(ControlSizeProperty);
        }
        public Size ControlSize
        {
            get { return (Size)GetValue(ControlSizeProperty); }
            set { SetValue(ControlSizeProperty, value); }
        }
        /// <summary>
        /// Forwards every new ControlSize to ResizeFrames, which reads the current Mode to pick a
        /// layout.
        /// </summary>
        public static void OnControlSizeChanged(DependencyObject d,
                                        DependencyPropertyChangedEventArgs e)
        {
            NetworkDiscoveryControl source = d as NetworkDiscoveryControl;
            source.ResizeFrames((Size)e.NewValue);
        }

        public NetworkDiscoveryControl(BrowserMode startupMode )
        {
            //insert string resources into application dictionary
            Type stringTableType = typeof(NetworkBrowserControl.StringTable);
            // Copies every public static string property of StringTable into the application
            // resources under its own name, so XAML can find the strings by key.
            System.Reflection.PropertyInfo[] stringProperties = stringTableType.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            foreach(System.Reflection.PropertyInfo currentProperty in stringProperties)
            {
                if(currentProperty.PropertyType != typeof(string))
                    continue;
                // This stops the whole loop rather than skipping one entry. Once any name is
                // already present, for example from an earlier instance of this control, no later
                // strings are added.
                if(System.Windows.Application.Current.Resources.Contains(currentProperty.Name))
                    break;
                System.Windows.Application.Current.Resources.Add(currentProperty.Name, currentProperty.GetValue(null,null));
            }
            InitializeComponent();
            // Clicks on rows that come within 200 ms of each other count as a double click.
            m_GridClickManager = new MouseClickManager(200); // msecs
            m_GridClickManager.DoubleClick += DeviceList_DoubleClick;
            // Mode is set before the engine starts, so the Navigation layout is in place before
            // any results arrive.
            Mode = startupMode;
            // The grid starts bound to the full device list. The filter handlers later cast this
            // source to ObservableCollection<Device> and filter it in place.
            DeviceList.ItemsSource = Device.GetAllDevices();
            // Nothing is selected yet, so the button stays off until UpdateButtonState runs on a
            // selection change.
            ConfigureButton.IsEnabled = false;
            NILogo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/nilogo.png", UriKind.Relative));
            m_Engine = new DiscoveryEngine(this, System.Windows.Browser.HtmlPage.Document.DocumentUri, startupMode);
            m_ScanThread = new Thread(m_Engine.ScanAsynchronously);
            m_ScanThread.Start();
        }

        public NetworkDiscoveryControl() : this( BrowserMode.Navigation )
        {
        }
        #region UI Updates
        /// <summary>
        /// Only Navigation changes the layout here. Any other mode leaves the layout as it was
        /// defined in the markup.
        /// </summary>
        private void ChangeMode(BrowserMode desiredMode)
        {
            //Limit modes for current release
            if (desiredMode == BrowserMode.Navigation)
            {
                BrowserControl.HorizontalAlignment = HorizontalAlignment.Left;
                BrowserControl.VerticalAlignment = VerticalAlignment.Stretch;
                Header.Visibility = System.Windows.Visibility.Collapsed;
                Contents.Margin = new Thickness(0.0);
                FooterControls.Visibility = System.Windows.Visibility.Collapsed;
                DeviceList.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
                Shadow.Opacity = 0.0;
                DeviceList.GridLinesVisibility = DataGridGridLinesVisibility.Horizontal;
                // A zero width for column 3 of the controls panel hides that column in the compact
                // layout.
                ControlsPanel.ColumnDefinitions[3].Width = new GridLength(0);
                //Hide all but the name and IP address column
                for (int i = 0; i < DeviceList.Columns.Count; i++)
                {
                    // Every DataGrid column is collapsed except those at index 1 and index 2.
                    if (i != 1 && i != 2)
                        DeviceList.Columns[i].Visibility = System.Windows.Visibility.Collapsed;
                }              
            }
        }
        /// <summary>
        /// Sizes the grid and panels from the requested outer size. In Navigation mode with
        /// 500x600, column 0 becomes 420 and the panel 500 wide, and the grid gets 600 minus the
        /// panel height.
        /// </summary>
        private void ResizeFrames(Size desiredSize)
        {
            double width = desiredSize.Width;
            double height = desiredSize.Height;
            if (Mode == BrowserMode.Navigation)
            {
                ControlsPanel.ColumnDefinitions[0].Width = new GridLength(width - 80);  //The column right of the columns on the devices grid
                ControlsPanel.Width = width;
                DevicesGrid.Height = height - ControlsPanel.Height;
            }
            else
            {
                // Full layout: the header, footer and a 40 px margin are taken from the height as
                // well.
                DevicesGrid.Height = height - ControlsPanel.Height - FooterControls.Height - Header.Height - 40;
                ControlsPanel.Width = width - 40;           // This is 40 pixels because a margin 20 px on each side of the table
            }
            BrowserControl.ColumnDefinitions[0].Width = new GridLength(width);
            // A bottom margin of grid height minus 50 keeps the status text about 50 px tall at
            // the top of the grid area.
            DeviceListStatus.Margin = new Thickness(0,0,0, DevicesGrid.Height - 50);
        }

        /// <summary>
        /// Handle editing events in the search box - modifies displayed result set according to filter
        /// </summary>
        private void FilterBox_KeyUp(object sender, KeyEventArgs e)
        {
            // The placeholder returns only when the box is empty after the key is released.
            if(String.IsNullOrEmpty(FilterBox.Text))
                SearchText.Visibility = System.Windows.Visibility.Visible;
            else
                SearchText.Visibility = System.Windows.Visibility.Collapsed;
            ObservableCollection<Device> displayedList = DeviceList.ItemsSource as ObservableCollection<Device>;
            // This rebuilds the displayed list from the full device list each time. The
            // web-configurable pass runs before the no-result text is set, so the text reflects both.
            Filters.TextFilter(FilterBox.Text.ToLower(),Device.GetAllDevices(), displayedList);
            if (WebConfigurableCheckBox.IsChecked.Value == true)
                Filters.WebConfigurable(displayedList);
            // If the grid source is not an ObservableCollection, the cast gives null and the
            // status text is left unchanged.
            if(displayedList != null)
            {
                if (displayedList.Count == 0)
                    DeviceListStatus.Text = StringTable.NB_TextNoResult;
                else
                    DeviceListStatus.Text = "";
            }
        }

        //Called when a key is pressed in the empty search box,
        //we hide the placeholder string (searchtext) as typing starts
        private void FilterBox_KeyDown(object sender, KeyEventArgs e)
        {
            // This runs before the key's character reaches Text, so it checks whether the box is
            // empty just before typing begins.
            if(String.IsNullOrEmpty(FilterBox.Text))
                SearchText.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Called by discovery engine that contains a new list of devices.
        /// </summary>
        public void UpdateDeviceList(IEnumerable<Device> newList)
        {
            // The discovery engine calls this from the scan thread. BeginInvoke moves the list
            // swap and the refiltering onto the UI thread that owns the grid.
            DeviceList.Dispatcher.BeginInvoke(
                delegate()
                {
                    Device.SetAllDevices(newList);
                    // This reapplies the current search text and checkbox filter to the new list
                    // and refreshes the no-result text.
                    FilterBox_KeyUp(null, null);
                   
                });
        }

        public void UpdateWaitIndicator(bool refreshInProgress)
        {
            // Safe to call from the scan thread, because the update is queued on the UI thread.
            DeviceList.Dispatcher.BeginInvoke(
                delegate
                {
                    WaitControl.Visibility = refreshInProgress ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    if (SpinStoryBoard != null)
                    {
                        if (refreshInProgress)
                        {
                            // The storyboard is started but not stopped here. When
                            // refreshInProgress is false, collapsing WaitControl is what hides the
                            // spinner.
                            SpinStoryBoard.Begin();
                        }
                       
                    }
                });
        }
        
        // Enable config button so long as something is selected and has an IP
        private void UpdateButtonState()
        {
            // An empty selection disables the button, which also stops an empty Configure click
            // from doing anything.
            if(DeviceList.SelectedItems.Count == 0)
            {
                ConfigureButton.IsEnabled = false;
                return;
            }
            // Every selected device needs both an IP or hostname and a non-empty config URL. One
            // device without these disables the button.
            bool allConfigurable = true;
            foreach(Device selected in DeviceList.SelectedItems)
            {
                if (String.IsNullOrEmpty(selected.GetIPOrHostname()) 
                    || selected.ConfigURLPath == null
                    || String.IsNullOrEmpty(selected.ConfigURLPath.OriginalString))
                {
                    allConfigurable = false;
                    break;
                }
            }
            ConfigureButton.IsEnabled = allConfigurable;
        }

        /// <summary>
        /// Allow discovery browser to handle single and double click mouse events
        /// </summary>
        private void DeviceList_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Each row is hooked when it loads and unhooked when it unloads, so a row the DataGrid
            // reuses never carries two click handlers.
            e.Row.MouseLeftButtonUp += m_GridClickManager.HandleClick;
        }
        private void DeviceList_UnloadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.MouseLeftButtonUp -= m_GridClickManager.HandleClick;
        }
        #endregion

        #region UI Event handlers

        /// <summary>
        /// Called if "Show config webpages only" checkbox or the "Show all webpages"
        /// checkbox is checked. Limits results to thosed with a config webpage URL.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Filters the list that is already shown. Any search text already applied stays in
            // effect, because this narrows that list further.
            ObservableCollection<Device> displayedList = DeviceList.ItemsSource as ObservableCollection<Device>;
            Filters.WebConfigurable(displayedList);
            if (displayedList == null || displayedList.Count == 0) 
                DeviceListStatus.Text = StringTable.NB_TextNoResult;
            else                
                DeviceListStatus.Text = "";
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking cannot add rows back by itself, so a full refilter from the whole device
            // list restores them.
            FilterBox_KeyUp(null, null);
        }

        // Used for grid single and double clicks
        private void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           // Re-evaluates whether Configure can run for the new selection.
           UpdateButtonState();
        }

        private void ConfigureButton_Click(object sender, RoutedEventArgs e)
        {
            // We can only go to a single device page at one time, so if multiple
            // are selected, we'll just pick the last one on the list
            foreach (Device selected in DeviceList.SelectedItems)
            {
                // This doubles as a error check that the device has an IP address
                string ip = selected.GetIPOrHostname();
                // Each selected device that passes this check starts a navigation in turn.
                if (!String.IsNullOrEmpty(ip) && selected.ConfigURLPath != null
                    && !String.IsNullOrEmpty(selected.ConfigURLPath.OriginalString))
                {
                    // The browser is chosen by its reported name. IE and Netscape-family names use
                    // Navigate with a target, and any other browser calls window.open.
                    if (HtmlPage.BrowserInformation.Name.Contains("Microsoft Internet Explorer"))
                        HtmlPage.Window.Navigate(selected.ConfigURLPath, "_newWindow");
                    else if (HtmlPage.BrowserInformation.Name.Contains("Netscape"))
                        HtmlPage.Window.Navigate(selected.ConfigURLPath, "_newtab");
                    else
                    {
                        // Using the IP as the window name means opening the same device again
                        // reuses that device's window.
                        HtmlPage.Window.Invoke("open", selected.ConfigURLPath.OriginalString, ip);
                    }
                }
            }
        }


        /// <summary>
        /// Public entry point for setting the search text from outside the control. It reruns the
        /// filter and then rechecks the button, because the filter can change what is selected.
        /// </summary>
        public void ChangeFilterText(String newText)
        {
            FilterBox.Text = newText;
            FilterBox_KeyUp(null, null);
            UpdateButtonState();
        }

        void DeviceList_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // ConfigureButton_Click reads only the grid selection, so passing a null event
            // argument is fine.
            ConfigureButton_Click(sender, null);
        }

        // Trigger the indicator, then restart search in a separate thread
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // The engine already runs on m_ScanThread, so refreshing only signals it and starts no
            // new thread.
            m_Engine.SetRefresh();
        }

        // This is only available in the navigation bar version
        private void ConfigPageLink_Click(object sender, RoutedEventArgs e)
        {
            // Shares the Configure logic, including its per-device IP and URL checks.
            ConfigureButton_Click(sender, e);
        }

        private void LayoutRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only Navigation mode is resized from layout changes. In other modes the size comes
            // from ControlSize.
            if (e != null)
            {
                if (this.Mode == BrowserMode.Navigation)
                {
                    // Enforce minimum height and width in case constrained via html
                    Size controlSize = e.NewSize;
                    // Enforces a minimum of 400x500. A 300x450 size becomes 400x500, and
                    // ResizeFrames then gets 340x450.
                    if (controlSize.Width < 400) controlSize.Width = 400;
                    if (controlSize.Height < 500) controlSize.Height = 500;
                    this.ResizeFrames(new Size(controlSize.Width - 60, controlSize.Height - 50));
                }
            }
        }

        private void HelpLink_Click(object sender, RoutedEventArgs e)
        {
            // The help address comes from the string table, and the Uri constructor requires it to
            // be an absolute URI.
            Uri address = new Uri(StringTable.NB_NetworkBrowserHelpKB);
            if (HtmlPage.BrowserInformation.Name.Contains("Microsoft Internet Explorer"))
                HtmlPage.Window.Navigate(address, "_newWindow");
            else if (HtmlPage.BrowserInformation.Name.Contains("Netscape"))
                HtmlPage.Window.Navigate(address, "_newtab");
            else
            {
                // The name is already wrapped in single quotes because it is inserted straight
                // into the JavaScript string below.
                string winName = "'Device Network Browser'";
                string command = "javascript:window.open('" + address.OriginalString + "' , " + winName + ")";
                // Eval runs the built window.open call in the page for browsers that matched
                // neither name check.
                HtmlPage.Window.Eval(command);
            }

        }
        #endregion

    }
}

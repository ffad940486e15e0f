/*
 * Keeps a separate top-level window hosting a WebBrowser positioned over a placement element of
 * another window. It tracks size, location and visibility changes of that element and its window,
 * converts the element's position to screen pixels, and moves this window there. NavigateTo queues
 * navigation and hides the browser until OnNavigated reveals it. OnNavigating cancels navigation
 * to hosts that LOLUtils rejects and opens http and https links externally. Closing is blocked
 * until Destroy unhooks every handler and disposes the browser.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Navigation;
using Action = System.Action;
using Utils;
using System.Windows.Interop;
using System.Windows.Media;
using LOLRecord2.WPF;

namespace LOLRecord2
{
    public partial class WebBrowserOverlay : Window
    {
        /// <summary>
        /// Option id for UrlMkSetSessionOption that sets the user-agent string used by urlmon for
        /// this process.
        /// </summary>
        private const int URLMON_OPTION_USERAGENT = 0x10000001;

        [DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
        private static extern int UrlMkSetSessionOption(int dwOption, string pBuffer, int dwBufferLength, int dwReserved);

        public WebBrowser WebBrowser
        {
            get
            {
                return _wb;
            }
        }

        /// <summary>
        /// Starts true so layout updates do not reveal the browser before the first navigation
        /// completes. OnNavigated clears it, and a cancelled navigation sets it again.
        /// </summary>
        bool isNavigating = true;

        FrameworkElement _placementTarget;

        private LOLRecord2.WPF.OverlayWindow overlay;

        /// <summary>
        /// The top entry is the current page, pushed by OnNavigated after each completed
        /// navigation.
        /// </summary>
        Stack<string> browseHistory= new Stack<string>();
   
        public WebBrowserOverlay(FrameworkElement placementTarget, string initialUrl)
        {
            InitializeComponent();
            _placementTarget = placementTarget;


            Window.GetWindow(placementTarget).SizeChanged += OnSizeLocationChanged;
            Window.GetWindow(placementTarget).LocationChanged += OnSizeLocationChanged;
            _placementTarget.SizeChanged += OnSizeLocationChanged;
            _placementTarget.IsVisibleChanged += VisibilityChanged;


            WebBrowser.Navigated += OnNavigated;
            WebBrowser.Navigating += OnNavigating;
            this.SourceInitialized += InitBrowserHwnd;
            // The user agent is set before any navigation starts, so the first request already
            // carries it.
            ChangeUserAgent("LOL Replay 2012.11.30");
            this.initialUrl = initialUrl;
            this.Closing += Form_Closing;

            // If the owner is already visible, the overlay is shown and navigates at once.
            // Otherwise InitOwner waits for the owner to become visible.
            var owner = Window.GetWindow(placementTarget);
            if (owner.IsVisible)
            {
                Owner = owner;
                Show();
                if (initialUrl == null) return;

                NavigateTo(initialUrl);
            }
            else
            {
                owner.IsVisibleChanged += InitOwner;
            }
        }

        private void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancelled until Destroy, so a plain Close leaves this window open.
            e.Cancel = true;
        }

        /// <summary>
        /// Obtains the IWebBrowser2 object through the document's IServiceProvider and sets its
        /// Silent property by late-bound dispatch. Nothing happens when the document does not
        /// expose that service.
        /// </summary>
        public static void SetSilent(WebBrowser browser, bool silent)
        {
            if (browser == null)
                throw new ArgumentNullException("browser");
            IOleServiceProvider sp = browser.Document as IOleServiceProvider;
            if (sp != null)
            {
                Guid IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
                Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");

                object webBrowser;
                sp.QueryService(ref IID_IWebBrowserApp, ref IID_IWebBrowser2, out webBrowser);
                if (webBrowser != null)
                    webBrowser.GetType().InvokeMember("Silent", System.Reflection.BindingFlags.Instance
                            | System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.PutDispProperty,
                            null, webBrowser, new object[] { silent });
            }
        }

        /// <summary>
        /// Unsubscribes itself once the owner is visible, so it runs only once. It does not call
        /// Show; OnSizeLocationChanged shows the window when the placement target is visible.
        /// </summary>
        public void InitOwner(object sender, DependencyPropertyChangedEventArgs args)
        {
            var owner = sender as Window;
            if (owner.IsVisible)
            {
                owner.IsVisibleChanged -= InitOwner;
                this.Owner = owner;
                if (initialUrl != null) NavigateTo(initialUrl);
            }
        }

        /// <summary>
        /// Removes every handler the constructor attached, tears down the browser, and finally
        /// allows the window to close.
        /// </summary>
        public void Destroy()
        {
            Window owner = Window.GetWindow(_placementTarget);
            owner.SizeChanged -= OnSizeLocationChanged;
            owner.LocationChanged -= OnSizeLocationChanged;
            owner.IsVisibleChanged -= InitOwner;
            _placementTarget.SizeChanged -= OnSizeLocationChanged;
            _placementTarget.IsVisibleChanged -= VisibilityChanged;
            if (_wb != null)
            {
                WebBrowser.Navigated -= OnNavigated;
                WebBrowser.Navigating -= OnNavigating;
                try
                {
                    // Loading a blank page first pulls the old content down before the control is
                    // disposed. It starts here, as a queued NavigateTo would run after disposal.
                    _wb.NavigateToString("<body onload=\"focus()\"></body>");
                    // After unregistering, the site's non-public _sinkElement field is set to null
                    // by reflection, dropping its reference to the control. If the field does not
                    // exist, this step is skipped.
                    var site = ((System.Windows.Interop.IKeyboardInputSink)_wb).KeyboardInputSite;
                    if (site!=null)
                    {
                        site.Unregister();
                        System.Type type = site.GetType();
                        System.Reflection.FieldInfo fieldInfo = type.GetField("_sinkElement",
                         System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        if (fieldInfo != null)
                            fieldInfo.SetValue(site, null);
                    }
                }
                catch (Exception e)
                {
                    Utils.Logger.Log("Error disposing WebBrowser:\n"+e.ToString());
                }
                _wb.Dispose();
                _wb = null;
                HostGrid.Children.Clear();
            }
            // Without Form_Closing attached, the following Close is no longer cancelled.
            this.Closing -= Form_Closing;
            this.Close();
        }

        public HwndSource browserHwnd;
        public void InitBrowserHwnd(object sender, EventArgs args)
        {
            // Runs on SourceInitialized, when the window handle exists, so FromVisual can return
            // the browser's HwndSource.
            this.browserHwnd = PresentationSource.FromVisual(WebBrowser) as HwndSource;
        }
        public void Hide()
        {
            base.Hide();
        }

        public void ChangeUserAgent(string agent)
        {
            // The string is marshalled as ANSI, so its Length matches the byte count passed as the
            // buffer length.
            UrlMkSetSessionOption(URLMON_OPTION_USERAGENT, agent, agent.Length, 0);
        }

        string initialUrl;
        public void NavigateTo(string url)
        {
            try
            {
                // Navigation is queued on the dispatcher while the browser is hidden immediately,
                // so the old page is not visible until OnNavigated shows the new one. A null url
                // loads a blank page.
                this.Dispatcher.BeginInvoke((Action)delegate
                {
                    try
                    {
                        if (url == null)
                            WebBrowser.NavigateToString("<body onload=\"focus()\"></body>");
                        else
                            WebBrowser.Navigate(new Uri(url));
                    }
                    catch (Exception ex)
                    {
                        Utils.Logger.Log(ex.ToString());
                    }
                });
                WebBrowser.Visibility = Visibility.Hidden;
            }
            catch (Exception e)
            {
                Utils.Logger.Log(e.ToString());
            }
        }

        /// <summary>
        /// URIs without a host, such as string content, pass through, as do hosts accepted by
        /// IsValraTixURL and hosts ending in ".dll". Any other host is logged and cancelled. If its
        /// scheme is http or https, it opens in the default handler instead.
        /// </summary>
        private void OnNavigating(object sender, NavigatingCancelEventArgs args)
        {
            if (args.Uri != null && !String.IsNullOrEmpty(args.Uri.Host))
                if (!Utils.LOLUtils.IsValraTixURL(args.Uri.Host))
                    if (!args.Uri.Host.EndsWith(".dll"))
                    {
                        Utils.Logger.Log("NavigatingTo: " + args.Uri.Host);
                        if (args.Uri.Scheme == Uri.UriSchemeHttp || args.Uri.Scheme == Uri.UriSchemeHttps)
                            Process.Start(args.Uri.AbsoluteUri);
                        args.Cancel = true;
                        this.isNavigating = true;
                    }
        }

        /// <summary>
        /// Pops the current page and then the previous one, because OnNavigated pushes the previous
        /// one again. For example, with a stack A, B, C (top C), it navigates to B, and after
        /// Navigated the stack is A, B.
        /// </summary>
        public void GoBack()
        {
            if (browseHistory.Count > 1)
            {
                browseHistory.Pop();
                string url = browseHistory.Pop();
                NavigateTo(url);
            }
        }

        public void ClearBrowseHistory()
        {
            this.browseHistory.Clear();
        }

        
        private void OnNavigated(object sender, NavigationEventArgs args)
        {
            // Silent is applied after each navigation because the document object exposing the
            // service changes with every load.
            WebBrowserOverlay.SetSilent(this.WebBrowser, true); // make it silent to prevent scripts dialogs
            Utils.Logger.Log("OnNavigated");
            
            // Repositions the window before the browser can be revealed.
            OnSizeLocationChanged();

            this.UpdateLayout();
            isNavigating = false;
            try
            {
                // If Uri is null or not absolute, the push throws and is skipped, so the history
                // records only absolute addresses.
                browseHistory.Push(args.Uri.AbsoluteUri);
            }
            catch
            {

            }
            if (this.IsVisible)
            {
                // A new OverlayWindow is created when none exists or the previous one has closed;
                // otherwise the open one is reused.
                if (overlay == null || !overlay.IsOpen) overlay = new LOLRecord2.WPF.OverlayWindow();
                overlay.FadeOut(this);
            }
            if (this.IsVisible)
                _wb.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// Repositions only once an owner is set, because OnSizeLocationChanged does nothing
        /// without one.
        /// </summary>
        protected void VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Owner != null)
                OnSizeLocationChanged();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        public void OnSizeLocationChanged(object sender, EventArgs args)
        {
            OnSizeLocationChanged();
        }

        /// <summary>
        /// Computes the target's screen rectangle and moves this window onto it. The window hides
        /// when the target or its owner is hidden, transparent or minimized. At 150% scaling, a
        /// target at (100,40) sized 400×300 becomes (150,60) sized 600×450 in device pixels.
        /// ClientToScreen then adds the owner's client origin.
        /// </summary>
        public void OnSizeLocationChanged()
        {
            try
            {
                if (this.Owner != null)
                {
                    Point p = _placementTarget.TranslatePoint(new Point(0, 0), Owner);

                    if (!_placementTarget.IsVisible || Owner.Opacity == 0 || !Owner.IsVisible || Owner.WindowState==WindowState.Minimized)
                    {
                        Hide();
                        return;
                    }

                    Point size = new Point(_placementTarget.ActualWidth, _placementTarget.ActualHeight);
                    HwndSource source = (HwndSource)PresentationSource.FromVisual(this.Owner);
                    CompositionTarget ct = source.CompositionTarget;
                    p = ct.TransformToDevice.Transform(p);
                    size = ct.TransformToDevice.Transform(size);

                    WINAPI.POINT ctrlTopLeft = new WINAPI.POINT((int)p.X, (int)p.Y);
                    WINAPI.ClientToScreen(source.Handle, ref ctrlTopLeft);
                    WINAPI.POINT ctrlSize = new WINAPI.POINT((int)size.X, (int)size.Y);
                    if (_placementTarget.IsVisible && !this.IsVisible) Show();
                    // Returns early when the window already reports this position and size,
                    // avoiding a MoveWindow on every event.
                    if (this.Left == ctrlTopLeft.x && this.Top == ctrlTopLeft.y 
                        && this.Width == ctrlSize.x && this.Height == ctrlSize.y)
                        return;

                    try
                    {
                        var browserComponentSource = (HwndSource)PresentationSource.FromVisual(this);
                        if (browserComponentSource != null)
                        {
                            // The final argument makes Windows repaint the moved window. The
                            // browser becomes visible only after a navigation has completed.
                            WINAPI.MoveWindow(browserComponentSource.Handle, ctrlTopLeft.x, ctrlTopLeft.y, ctrlSize.x, ctrlSize.y, true);
                            if (!isNavigating) _wb.Visibility = Visibility.Visible;
                        }
                    }
                    catch 
                    { }
                }
            }
            catch (Exception err)
            {
                Utils.Logger.Log(err.ToString());
            }
        }

        public const string HtmlHeader = "";

        /// <summary>
        /// The COM IServiceProvider interface, declared here for SetSilent. PreserveSig returns the
        /// HRESULT instead of throwing on failure.
        /// </summary>
        [ComImport, Guid("6d5140c1-7436-11ce-8034-00aa006009fa"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		interface IOleServiceProvider
        {
            [PreserveSig]
            int QueryService([In] ref Guid guidService, [In] ref Guid riid,
                [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
        }
    }
}

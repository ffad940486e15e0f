/*
 * Static helpers for WPF windows and visual trees. They save and restore window placement through
 * WinUtils under one shared "SOFTWARE\\LOLReplay" key, so what SaveWindowState writes is what
 * LoadWindowState reads back. They also find ancestors or descendants of a given type, build Image
 * controls from URI strings, flush pending dispatcher work, and turn a point in a visual's
 * coordinates into whole screen pixels. LoadWindowState can set WindowState at any time, but it
 * only moves and resizes the window once the window has an HwndSource.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Utils;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using Image = System.Windows.Controls.Image;

namespace WPFUtils
{
    public class WPFHelpers
    {
        private delegate void NoArgDelegate();
        /// <summary>
        /// One shared empty delegate that Refresh reuses; invoking it does no work itself.
        /// </summary>
        static NoArgDelegate emptyDelegate = delegate { };

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so this returns only after queued operations at Loaded
        /// priority and above have run, letting pending layout and render work finish before the
        /// caller continues.
        /// </summary>
        public static void Refresh(DependencyObject obj)
        {
            // do actual work first
            // then
            obj.Dispatcher.Invoke(DispatcherPriority.Loaded, emptyDelegate);
        }

        public static void SaveWindowState(Window window)
        {
            // Left, Top, Width and Height are truncated to ints before being stored, for example a
            // Left of 100.7 becomes 100.
            WinUtils.SaveWindowState(window.WindowState.ToString(), 
                new Point((int)window.Left, (int)window.Top),
                new Size((int)window.Width, (int)window.Height),
                window.IsVisible, "SOFTWARE\\LOLReplay");
        }

        public static void LoadWindowState(Window window)
        {
            // window state
            try
            {
                // The current state is passed as the fallback value, and any exception while
                // reading or parsing is swallowed by the empty catch, which leaves the window's
                // state unchanged.
                var state = WinUtils.ParseObj<WindowState>(WinUtils.ReadRegValue("SOFTWARE\\LOLReplay",
                    "window_state", (window.WindowState.ToString())).ToString());
                // A stored Minimized state is ignored, so restoring never opens the window
                // minimized.
                if (state != WindowState.Minimized) window.WindowState = state;
            }
            catch { } // defaults

            // window size
            Size size = WinUtils.LoadWindowSize("SOFTWARE\\LOLReplay",
                new Size((int)window.Width, (int)window.Height));
            // window position
            Point pos = WinUtils.LoadWindowPos("SOFTWARE\\LOLReplay",
                new Point((int)window.Left, (int)window.Top), size);
            // When the loaded size matches the current size exactly, the height passed on to
            // MoveWindow is made 5 larger.
            if (size.Height == window.Height && size.Width == window.Width) size.Height += 5;

            // sanity
            if (pos.X < -10000 || pos.X > 10000 || pos.Y < -10000 || pos.Y > 10000
                || size.Width < -10000 || size.Width > 10000
                || size.Height < -10000 || size.Height > 10000) return;

            // we don't want to initialize the window off-screen
            if (pos.X < System.Windows.Forms.SystemInformation.VirtualScreen.Left)
                pos.X = System.Windows.Forms.SystemInformation.VirtualScreen.Left;
            if (pos.Y < System.Windows.Forms.SystemInformation.VirtualScreen.Top)
                pos.Y = System.Windows.Forms.SystemInformation.VirtualScreen.Top;
            // The left and top edges are clamped before the right and bottom edges. A window wider
            // than the virtual screen therefore ends up right-aligned: with a screen spanning
            // 0..1920, a width of 2000 and an X of -50, X becomes 0 and then 1920-2000 = -80.
            if (pos.X + size.Width > System.Windows.Forms.SystemInformation.VirtualScreen.Right)
                pos.X = System.Windows.Forms.SystemInformation.VirtualScreen.Right - size.Width;
            if (pos.Y + size.Height > System.Windows.Forms.SystemInformation.VirtualScreen.Bottom)
                pos.Y = System.Windows.Forms.SystemInformation.VirtualScreen.Bottom - size.Height;

            // DIT IS HET ENIGE WAT WERKT VOOR ZOWEL ENKEL- ALS MULTIBEELDSCHERMEN

            var src = (HwndSource)PresentationSource.FromVisual(window);
            // Before the window has a presentation source, src is null and the move and resize are
            // skipped.
            if (src != null)
                WINAPI.MoveWindow(src.Handle, pos.X, pos.Y, size.Width, size.Height, true);
        }

        /// <summary>
        /// Recursive walk up the visual tree that tests the start object itself first. It returns
        /// null once GetParent reaches past the root without a match.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject from) where T : class
        {
            if (from == null) return null;
            // also test the parameter passed in for 'is'
            T ancestor = from as T;
            if (ancestor != null) return ancestor;

            return FindAncestor<T>(VisualTreeHelper.GetParent(from));
        }

        public static T FindChild<T>(DependencyObject from) where T : class
        {
            if (from == null) return null;
            // also test the parameter passed in for 'is'
            T child = from as T;
            if (child != null) return child;

            // Children are searched depth-first in index order, so the first match found in
            // pre-order is returned.
            int count = VisualTreeHelper.GetChildrenCount(from);
            for (int i = 0; i < count; i++)
            {
                child = FindChild<T>(VisualTreeHelper.GetChild(from, i));
                if (child != null) break;
            }

            return child;
        }

        /// <summary>
        /// Iterative form of the ancestor search that uses a runtime Type. IsInstanceOfType also
        /// matches subclasses, and the loop ends with null when no ancestor matches.
        /// </summary>
        public static DependencyObject GetParentDependencyObjectFromVisualTree(DependencyObject startObject, 
                                                                       Type type)
        {
            if (startObject == null)
                return null;
            DependencyObject parent = startObject;
            while (parent != null)
            {
                if (type.IsInstanceOfType(parent))
                    break;
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent;
        }

        public static Image CreateImgFromUri(string url)
        {
            return CreateImgFromUri(url, 0);
        }
        public static Image CreateImgFromUri(string url, int size)
        {
            var img = new Image();
            // A size of zero or less leaves Width unset; the one-argument overload passes 0.
            if (size > 0) img.Width = size;
            // The string Uri constructor throws for relative or malformed strings.
            img.Source = new BitmapImage(new Uri(url));
            return img;
        }

        /// <summary>
        /// Transforms the point from the coordinate system of the given visual into screen coordinates.
        /// </summary>
        /// <param name="point">The point to transform.</param>
        /// <param name="relativeTo">The visual that defines the current coordinate system of the point.</param>
        /// <returns>A point in screen coordinates.</returns>
        public static System.Windows.Point TransformToScreen(System.Windows.Point point, Visual relativeTo)
        {
            // get hwnd source of visual
            var hwndSource = PresentationSource.FromVisual(relativeTo) as HwndSource;

            // get root visual of window
            Visual root = hwndSource.RootVisual;

            // get transformation matrix of visual within window
            GeneralTransform transform = relativeTo.TransformToAncestor(root);
            // relativeTo must belong to a presented HwndSource; otherwise hwndSource is null and
            // reading RootVisual throws. This step maps the point into the root visual's
            // coordinates.
            System.Windows.Point pointInRootCoordinates = transform.Transform(point);

            // get transformation matrix of window within screen
            Matrix transformMatrix = Matrix.Identity;
            // The root's own transform and offset are folded into one matrix, which stays identity
            // when the root has no transform.
            Transform windowTransform = VisualTreeHelper.GetTransform(root);
            if (windowTransform != null)
                transformMatrix = Matrix.Multiply(transformMatrix, windowTransform.Value);
            Vector offset = VisualTreeHelper.GetOffset(root);
            transformMatrix.Translate(offset.X, offset.Y);

            // local coordinates into screen coordinates
            System.Windows.Point pointInScreenDecimalCoordinates = transformMatrix.Transform(pointInRootCoordinates);
            // TransformToDevice scales device-independent units to pixels, for example at 144 DPI
            // the factor is 1.5, so 100 becomes 150.
            pointInScreenDecimalCoordinates = hwndSource.CompositionTarget.TransformToDevice.Transform(pointInScreenDecimalCoordinates);

            // Rounds half away from zero: 2.5 becomes 3, -2.5 becomes -3 and 2.4 becomes 2.
            WINAPI.POINT pointInScreenIntCoordinates = new WINAPI.POINT
            {
                x = (0.0 < pointInScreenDecimalCoordinates.X) ? (int)(pointInScreenDecimalCoordinates.X + 0.5) : (int)(pointInScreenDecimalCoordinates.X - 0.5),
                y = (0.0 < pointInScreenDecimalCoordinates.Y) ? (int)(pointInScreenDecimalCoordinates.Y + 0.5) : (int)(pointInScreenDecimalCoordinates.Y - 0.5)
            };

            // ClientToScreen adds the screen position of the window's client-area origin, turning
            // client pixels into screen pixels.
            WINAPI.ClientToScreen(hwndSource.Handle, ref pointInScreenIntCoordinates);
            return new System.Windows.Point(pointInScreenIntCoordinates.x, pointInScreenIntCoordinates.y);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using Halfling.Factories;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Maybe;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Halfling.Timing;
using SDTime = System.TimeSpan;

namespace Halfling.Windows {

    public abstract class Window : IDisposable,
        ICursorFactory, IGenericSerializer, IObjectTextSerializer, IGenericDeserializer, IObjectTextDeserializer {

        #region Public Properties

        /// <summary>
        /// Get/set the windowed size of the window.
        /// If WindowedSize is set while the window is in fullscreen mode,
        /// then the window will leave fullscreen mode.
        /// </summary>
        public abstract IntVector2D WindowedSize { get; set; }

        /// <summary>
        /// Get/set the top left position of the window when it is not fullscreen.
        /// </summary>
        public abstract IntVector2D WindowedLocation { get; set; }

        /// <summary>
        /// Get/set the caption of this window.
        /// This will not affect the caption of fullscreen windows.
        /// </summary>
        public abstract String Caption { get; set; }

        /// <summary>
        /// Get/set the window to be maximized or restored.
        /// If the window is fullscreen, setting Maximized to
        /// true when the window is fullscreen will make the window leave fullscreen.
        /// </summary>
        public abstract bool Maximized { get; set; }

        /// <summary>
        /// Get/set fullscreen flag.  
        /// If true when it used to be false, windowed postion will be remembered, and the window will attempt to go into fullscreen display mode as close to FullscreenMode as possible.
        /// If false when it used to be true, the fullscreen window will go into windowed mode at the last remembered windowed position.
        /// </summary>
        public abstract bool Fullscreen { get; set; }

        /// <summary>
        /// Get/set the antialiasing mode.
        /// </summary>
        public abstract AntialiasMode AntialiasMode { get; set; }

        /// <summary>
        /// Get/set the fullscreen mode.
        /// When switching to fullscreen mode, the closest matching mode will be used ordered by width then height.
        /// If the currently selected adapter is the default adapter, then the one matching mode that
        /// is equal-to-or-slightly-larger-than the native resolution will be selected for FullscreenMode.
        /// If setting the fullscreen mode to an unavailable one, the closest matching mode will be selected.
        /// If the currently selected adapter is NOT the default adapter, then the larger adapter native resolution
        /// that is equal-to-or-slightly-larger-than the adapter native resolution will be selected for FullscreenMode.
        /// A closest matching display mode will always be set as the fullscreen mode when switching adapters.
        /// If getting the full screen mode and the window is not in fullscreen mode, returns DisplayMode.Default.
        /// Manipulating ClientSize and fullscreen mode are the only ways to re-select/re-size the fullscreen mode if it has been reselected.
        /// </summary>
        public abstract DisplayMode FullscreenMode { get; set; }

        /// <summary>
        /// Get/set vertical sync.
        /// </summary>
        public abstract bool VerticalSync { get; set; }

        /// <summary>
        /// Get/set the size of the visible window “client" region, as a
        /// Point2, measured in 2D units on the display, but without
        /// shadow, title bar, icons, or borders.
        /// This will always be in non-fullscreen.
        /// * Changing size when the window is minimized or maximized does
        ///     not change the size of the window but changes the
        ///     size returned by WindowedSize and the size when restored.
        /// * Changing size when the window is full-screen will always change the
        ///     size of the window.
        /// * Changing size when the window only displays the desktop will 
        ///     change the size of the window.
        /// * Changing size when the window is a child window has no effect 
        ///     unless the parent's size is less than the size of the child's window.
        ///     If it is less, then the parent window will forcibly resise to accomidate
        ///     the size of the child window.
        /// </summary>
        public abstract IntVector2D Size { get; set; }

        /// <summary>
        /// Get the current display mode.
        /// </summary>
        public abstract DisplayMode CurrentMode { get; }

        /// <summary>
        /// Get the adapter which the window is currently fullscreen on.  If
        /// the window is not fullscreen, then this returns -1.
        /// </summary>
        public abstract int Adapter { get; }

        /// <summary>
        /// Get the number of display adapters that are available.
        /// If this property returns 1, the adapter property is useless for the end-user and 
        /// these changes should be hidden away.
        /// </summary>
        public abstract int AvailableAdapterCount { get; }

        /// <summary>
        /// Get all possible fullscreen modes at the moment.  If the adapter is changed, 
        /// this must be recalculated.  Adapters and Fullscreen modes may not be the same as they were when the 
        /// fullscreen mode was originally changed.
        /// </summary>
        public abstract ReadOnlyCollection<DisplayMode> AvailableFullscreenModes { get; }

        /// <summary>
        /// Get/set the cursor for the window.
        /// </summary>
        public abstract Cursor Cursor { get; set; }

        /// <summary>
        /// Get/set whether or not to show the cursor.
        /// </summary>
        public abstract bool ShowCursor { get; set; }

        /// <summary>
        /// Get/set the cursor scale; must be greater than or equal to zero.  Not all cursors support scale.
        /// </summary>
        public abstract float CursorScale { get; set; }

        #endregion

        #region Events

        public event EventHandler<EventArgs> ResizedOrModeChanged;

        public event EventHandler<EventArgs> Minimized;

        public event EventHandler<EventArgs> Restored;

        public event EventHandler<CancelEventArgs> Closing;

        public event EventHandler<EventArgs> Closed;

        public event EventHandler<EventArgs> Activated;

        public event EventHandler<EventArgs> Deactivated;

        public event EventHandler<DragEventArgs> DragEnter;

        public event EventHandler<DragEventArgs> DragOver;

        public event EventHandler<DragEventArgs> DragDrop;

        public event EventHandler<EventArgs> DragLeave;

        public event EventHandler BeforeReset;

        public event EventHandler AfterReset;

        #endregion

        #region Public Methods

        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// Close this window
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// Run an application main method using this window.  This method will return when iterator is exhausted.
        /// </summary>
        /// <param name="iterator">A coroutine used to implement the main loop.</param>
        public virtual void ApplicationMain(String[] args, IEnumerable<ApplicationMainIterationResult> iterator) {

            if (iterator == null) {
                throw new ArgumentNullException("iterator");
            }

            foreach (ApplicationMainIterationResult result in iterator) {

                // Sleep a little bit to save power and resources,
                // but not too long to keep the game responsive.
                if (result.SuggestedSleepTime > Time.Zero) {
                    Thread.Sleep((SDTime)result.SuggestedSleepTime);
                }

                // Poll and handle events.
                HandleEvents();
            }
        }

        /// <summary>
        /// Get an operating system provided cursor.
        /// </summary>
        public abstract Cursor GetOSCursor(OSCursor osCursor);

        /// <summary>
        /// Create a cursor.
        /// </summary>
        /// <param name="hotSpot">The clickable spot in the cursor image file.</param>
        public abstract Cursor CreateCursor(String filepath, IntVector2D hotSpot = default(IntVector2D));

        /// <summary>
        /// Create a cursor.
        /// </summary>
        /// <param name="bmp">Bitmap.  Will not be cached, so it does not need to be kept open or a live reference maintained.</param>
        /// <param name="hotSpot">The clickable spot in the cursor image file.</param>
        public abstract Cursor CreateCursor(Bitmap bmp, IntVector2D hotSpot = default(IntVector2D));

        Cursor ICursorFactory.Create(String filepath, IntVector2D hotSpot) {
            return CreateCursor(filepath, hotSpot);
        }

        Cursor ICursorFactory.Create(Bitmap bmp, IntVector2D hotSpot) {
            return CreateCursor(bmp, hotSpot);
        }

        Cursor ICursorFactory.Create(Texture tex, IntVector2D hotSpot) {
            return CreateCursor(tex, hotSpot);
        }

        public virtual Cursor CreateCursor(Texture tex, IntVector2D hotSpot = default(IntVector2D)) {

            // Validate argument before use.
            if (tex == null) {
                throw new ArgumentNullException("tex");
            }

            // Creating a cursor from a texture.
            return CreateCursor(tex.ToBitmap(false), hotSpot);
        }

        /// <summary>
        /// Get the clipboard text.
        /// </summary>
        public abstract String GetClipboardText();

        /// <summary>
        /// Set the clipboard text.
        /// </summary>
        public abstract void SetClipboardText(String text);

        /// <summary>
        /// Get some debugging text that describes the history of the window
        /// such as any changes that have been made to the mode.
        /// </summary>
        public abstract String GetDebugText();

        #endregion

        #region Serialization Methods

        private bool CanWrite(Type type) {

            // Validate arguments before use.
            if (type == null) {
                throw new ArgumentNullException("type");
            }

            // Get value.
            return typeof(Cursor).IsAssignableFrom(type);
        }

        bool IObjectTextSerializer.CanWrite(Type type) {
            return CanWrite(type);
        }

        bool IGenericSerializer.CanWrite(Type type) {
            return CanWrite(type);
        }

        void IGenericSerializer.Write(GenericSerialWriter writer, Object obj, Type type, ProgressTracker progressTracker) {

            // Validate arguments before use.
            if (writer == null) {
                throw new ArgumentNullException("writer");
            }
            if (obj == null) {
                throw new ArgumentNullException("obj");
            }

            Cursor c = (Cursor)obj;
            if ((Path)c.FilePath != null) { // Write the cursor parameters.

                writer.Write("IsOSCursor", false);
                writer.Write("File", c.FilePath);
                writer.Write("HotSpot", c.HotSpot);
            }
            else if (c.OSCursor.HasValue) { // Write the OS cursor.

                writer.Write("IsOSCursor", true);
                writer.Write("OSCursor", c.OSCursor.Value);
            }
            else {
                throw new SerializeException("Cannot serialize a Cursor that was neither loaded from a file or is not a system cursor.");
            }
        }

        void IObjectTextSerializer.Write(ObjectTextSerializer s, INode node, Object obj, Type type, ProgressTracker progressTracker) {

            // Validate arguments before use.
            if (s == null) {
                throw new ArgumentNullException("s");
            }
            if (node == null) {
                throw new ArgumentNullException("node");
            }
            if (obj == null) {
                throw new ArgumentNullException("obj");
            }

            Cursor c = (Cursor)obj;
            if (node is Field && (Path)c.FilePath != null && c.HotSpot == IntVector2D.Zero) {
                s.Write(node, (Object)c.FilePath);
                return;
            }


            Group g = node as Group ?? Group.Replace(node);
            if ((Path)c.FilePath != null) { // Write the cursor parameters.

                if (g.LocalChildren.Contains("OSCursor")) {
                    g.LocalChildren.Remove("OSCursor");
                }
                s.Write(g, "File", c.FilePath);
                if (c.HotSpot != IntVector2D.Zero || g.Contains("HotSpot"))
                {
                    s.Write(g, "HotSpot", c.HotSpot);
                }
            }
            else if (c.OSCursor.HasValue) { // Write the OS cursor.
                if (g.LocalChildren.Contains("File")) {
                    g.LocalChildren.Remove("File");
                }
                s.Write(g, "OSCursor", c.OSCursor.Value);
            }
            else {
                throw new SerializeException("Cannot serialize a Cursor that was neither loaded from a file or is not a system cursor.");
            }
        }

        private bool CanRead(Type type) {

            // Validate arguments before use.
            if (type == null) {
                throw new ArgumentNullException("type");
            }

            // Get value.
            return type == typeof(Cursor);
        }

        bool IObjectTextDeserializer.CanRead(Type type) {
            return CanRead(type);
        }

        bool IGenericDeserializer.CanRead(Type type) {
            return CanRead(type);
        }

        Object IGenericDeserializer.Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker) {

            // Validate arguments before use.
            if (reader == null) {
                throw new ArgumentNullException("reader");
            }

            bool isOSCursor = reader.Read<bool>("IsOSCursor");
            if (isOSCursor) {
                OSCursor osCursor = reader.Read<OSCursor>("OSCursor");
                return GetOSCursor(osCursor);
            }
            String file = reader.Read<String>("File");
            IntVector2D hotSpot = reader.Read<IntVector2D>("HotSpot");
            return CreateCursor(file, hotSpot);
        }

        Object IObjectTextDeserializer.Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker) {

            // Validate arguments before use.
            if (s == null) {
                throw new ArgumentNullException("s");
            }
            if (node == null) {
                throw new ArgumentNullException("node");
            }

            if (node is Field) {
                AbsolutePath filepath = s.Read<AbsolutePath>(node);
                return CreateCursor((string)(Path)filepath);
            }

            Group g = (Group)node;
            if (g.Contains("File")) {
                AbsolutePath filepath = s.Read<AbsolutePath>(g["File"]);
                IntVector2D hotSpot = IntVector2D.Zero;
                if (g.Contains("HotSpot"))
                {
                    hotSpot = s.Read<IntVector2D>(g["HotSpot"]);
                }
                return CreateCursor((string)(Path)filepath, hotSpot);
            }
            else if (g.Contains("OSCursor")) {
                OSCursor osCursor = s.Read<OSCursor>(g["OSCursor"]);
                return GetOSCursor(osCursor);
            }
            else {
                throw new DeserializeException("Cannot deserialize a cursor from a node that contains neither a File or an OSCursor field.");
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Dispose this window (implement it in derived classes).
        /// </summary>
        protected virtual void Dispose(bool disposing) {

        }

        /// <summary>
        /// Poll and handle pending window events.
        /// </summary>
        protected virtual void HandleEvents() {

        }

        /// <summary>
        /// Invoke the ResizedOrModeChanged event.
        /// </summary>
        protected void InvokeResizedOrModeChanged() {
            if (ResizedOrModeChanged != null) ResizedOrModeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Invoke the Minimized event.
        /// </summary>
        protected void InvokeMinimized() {
            if (Minimized != null) Minimized(this, EventArgs.Empty);
        }

        /// <summary>
        /// Invoke the Restored event.
        /// </summary>
        protected void InvokeRestored() {
            if (Restored != null) Restored(this, EventArgs.Empty);
        }

        /// <summary>
        /// Invoke the Closing event and return whether or not
        /// the act of closing the form should be cancelled.
        /// </summary>
        protected bool InvokeClosing() {
            if (Closing != null) {
                CancelEventArgs e = new CancelEventArgs(false);
                Closing(this, e);
                return e.Cancel;
            }
            return false;
        }

        /// <summary>
        /// Invoke the Closed event.
        /// </summary>
        protected void InvokeClosed() {
            if (Closed != null) Closed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Invoke the Activated event.
        /// </summary>
        protected void InvokeActivated() {
            if (Activated != null) Activated(this, EventArgs.Empty);
        }

        /// <summary>
        /// Invoke the Deactivated event.
        /// </summary>
        protected void InvokeDeactivated() {
            if (Deactivated != null) Deactivated(this, EventArgs.Empty);
        }

        /// <summary>
        /// Invoke the DragEnter event.
        /// </summary>
        protected void InvokeDragEnter(String text, out bool accept) {
            if (DragEnter != null) {
                DragEventArgs e = new DragEventArgs(text);
                DragEnter(this, e);
                accept = e.Accept;
            }
            else {
                accept = false;
            }
        }

        /// <summary>
        /// Invoke the DragOver event.
        /// </summary>
        protected void InvokeDragOver(String text) {
            if (DragOver != null) DragOver(this, new DragEventArgs(text));
        }

        /// <summary>
        /// Invoke the DragDrop event.
        /// </summary>
        protected void InvokeDragDrop(String text) {
            if (DragDrop != null) DragDrop(this, new DragEventArgs(text));
        }

        /// <summary>
        /// Invoke the DragLeave event.
        /// </summary>
        protected void InvokeDragLeave() {
            if (DragLeave != null) DragLeave(this, EventArgs.Empty);
        }

        /// <summary>
        /// Invoke the BeforeReset event.
        /// </summary>
        protected void InvokeBeforeReset() {
            if (BeforeReset != null) BeforeReset(this, EventArgs.Empty);
        }

        /// <summary>
        /// Invoke the AfterReset event.
        /// </summary>
        protected void InvokeAfterReset() {
            if (AfterReset != null) AfterReset(this, EventArgs.Empty);
        }

        #endregion
    }
}

/*
 * Keeps a sorted, main-thread list of saved ships that mirrors the *.ship.png files in one folder.
 * A background thread, started by the constructor and aborted when the app exits, rescans the
 * folder every second and loads new or rewritten files into a dictionary keyed by path. Update
 * must be called repeatedly on the main thread: it locks that dictionary, compares it with the
 * list, and raises removal and addition events for views bound to the list. Load errors and
 * scan-thread failures are held in fields until Update logs or shows them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using Halfling;
using Halfling.Application;
using Halfling.Application.Bases;
using Halfling.Graphics;
using Halfling.Gui.Components.DataBinding;
using Halfling.Gui.Dialogs;
using Halfling.IO;
using Halfling.Logging;
using Graphics = System.Drawing.Graphics;
using Path = Halfling.IO.Path;
using Thread = System.Threading.Thread;

namespace ZennoVik.Ships
{
	/// <summary>
	/// Represents a library of saved ships.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Disposable resources are actually disposed at this time, via _thread.Abort()")]
	internal class SavedShipLibrary : IEnumerable<SavedShipLibrary.SavedShip>, IDataSource<SavedShipLibrary.SavedShip>
	{
		/// <summary>
		/// Pause in milliseconds after each full folder scan, so a new or changed file is picked up
		/// on the next pass.
		/// </summary>
		public const int RESCAN_INTERVAL_MILLISECONDS = 1000;

		/// <summary>
		/// Owned by the main thread and kept sorted by filename (see SavedShip.CompareTo), so
		/// Update can use BinarySearch and the data-range events can report stable indexes.
		/// </summary>
		private readonly List<SavedShip> _mainThreadSavedShips = new List<SavedShip>();

		/// <summary>
		/// Written by the scan thread and read by Update, keyed by full file path; it is also the
		/// lock object both threads take before touching it.
		/// </summary>
		private readonly Dictionary<string, SavedShip> _scanThreadSavedShips = new Dictionary<string, SavedShip>();
		/// <summary>
		/// Only touched by the scan thread; a path that failed to load is added here and skipped by
		/// every later scan.
		/// </summary>
		private readonly HashSet<string> _scanThreadErroredShips = new HashSet<string>();
		/// <summary>
		/// Set by the scan thread when its loop ends with an unexpected exception; Update shows it
		/// in a dialog and clears it.
		/// </summary>
		private Exception _exceptionThrownInThread;
		/// <summary>
		/// Latest load failure as ship name and exception, set by the scan thread and logged then
		/// cleared by Update.
		/// </summary>
		private KeyValuePair<string, Exception>? _shipLoadException;

		/// <summary>
		/// Gets the number of available savedShips.
		/// </summary>
		public int Count
		{
			get { return _mainThreadSavedShips.Count; }
		}

		/// <summary>
		/// Gets the name of the library.
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; }

		/// <summary>
		/// Gets the folder for this saved ship library.
		/// </summary>
		public AbsolutePath Folder { get; }

		/// <summary>
		/// Gets the <see cref="SavedShip" /> at the specified index.
		/// </summary>
		public SavedShip this[int index]
		{
			get { return _mainThreadSavedShips[index]; }
		}

		/// <summary>
		/// Occurs when a savedShip is added.
		/// </summary>
		public event Action<SavedShip> ShipAdded;

		/// <summary>
		/// Occurs when a savedShip is removed.
		/// </summary>
		public event Action<SavedShip> ShipRemoved;

		event EventHandler<DataRangeEventArgs> IDataSource<SavedShip>.DataRangeAdding
		{
			add { e_dataRangeAdding += value; }
			remove { e_dataRangeAdding -= value; }
		}

		private event EventHandler<DataRangeEventArgs> e_dataRangeAdding;

		event EventHandler<DataRangeEventArgs> IDataSource<SavedShip>.DataRangeAdded
		{
			add { e_dataRangeAdded += value; }
			remove { e_dataRangeAdded -= value; }
		}

		private event EventHandler<DataRangeEventArgs> e_dataRangeAdded;

		/// <summary>
		/// Update never raises updating events: a changed file is reported as a removal of the old
		/// entry followed by an addition of the new one.
		/// </summary>
		event EventHandler<DataRangeEventArgs> IDataSource<SavedShip>.DataRangeUpdating
		{
			add { }
			remove { }
		}

		event EventHandler<DataRangeEventArgs> IDataSource<SavedShip>.DataRangeUpdated
		{
			add { }
			remove { }
		}

		event EventHandler<DataRangeEventArgs> IDataSource<SavedShip>.DataRangeRemoving
		{
			add { e_dataRangeRemoving += value; }
			remove { e_dataRangeRemoving -= value; }
		}

		private event EventHandler<DataRangeEventArgs> e_dataRangeRemoving;

		event EventHandler<DataRangeEventArgs> IDataSource<SavedShip>.DataRangeRemoved
		{
			add { e_dataRangeRemoved += value; }
			remove { e_dataRangeRemoved -= value; }
		}

		private event EventHandler<DataRangeEventArgs> e_dataRangeRemoved;

		public SavedShipLibrary(string name, Path folder)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}

			Name = name;
			Folder = folder.AbsolutePath;
			// Creates the folder if it is absent, so the scan thread's Directory.GetFiles does not
			// fail on first run.
			Directory.CreateDirectory(Folder);

			// Start the background directory scan thread.

			var thread = new Thread(ScanForUpdatesThread) {IsBackground = true};
			thread.Start();

			// Register for application exit so that we can shutdown the thread.

			ZennoVikApp.Instance.Exiting += (a, b) =>
			                                  {
			                                  	// Abort ends the scan loop wherever it is, including
			                                  	// during Sleep; Join waits for it to stop before
			                                  	// exit continues.
			                                  	thread.Abort();
			                                  	thread.Join();
			                                  };
		}

		/// <summary>
		/// Must be called frequently on the main thread to update the library listings.
		/// </summary>
		public void Update()
		{
			// Held for the whole comparison so the scan thread cannot change the dictionary part
			// way through.
			lock (_scanThreadSavedShips)
			{
				// Find any ships that have been removed.
				List<SavedShip> removedShips = null;
				foreach (SavedShip ship in _mainThreadSavedShips)
				{
					SavedShip replacement;
					bool shipIsStillInLibrary = _scanThreadSavedShips.TryGetValue(ship.Filename, out replacement);
					// A ship whose file vanished, or whose file was rewritten so the dictionary
					// now holds a new instance with a newer date, is collected for removal; the
					// add pass below then inserts the new instance.
					if (!shipIsStillInLibrary || ship.ModifiedDate != replacement.ModifiedDate)
					{
						if (removedShips == null)
						{
							removedShips = new List<SavedShip>();
						}
						removedShips.Add(ship);
					}
				}
				// Remove any ships that have been removed.
				if (removedShips != null)
				{
					foreach (SavedShip removedShip in removedShips)
					{
						// Removed one at a time, so each event index refers to the list as it
						// stands at that moment.
						int index = _mainThreadSavedShips.BinarySearch(removedShip);
						if (e_dataRangeRemoving != null)
						{
							e_dataRangeRemoving(this, new DataRangeEventArgs(index, 1));
						}
						_mainThreadSavedShips.RemoveAt(index);
						if (ShipRemoved != null)
						{
							ShipRemoved(removedShip);
						}
						// The library owns each SavedShip: its prototype and icon textures are
						// released once it leaves the list, after ShipRemoved handlers have run.
						removedShip.Dispose();
						if (e_dataRangeRemoved != null)
						{
							e_dataRangeRemoved(this, new DataRangeEventArgs(index, 1));
						}
					}
				}

				// Find any ships that have been added.
				foreach (SavedShip savedShip in _scanThreadSavedShips.Values)
				{
					// After the removal pass, a filename already in the list holds the same
					// instance, so only new ones give a negative result. Example: list [a, c],
					// adding b gives -2, and ~(-2) = 1, the slot before c.
					int index = _mainThreadSavedShips.BinarySearch(savedShip);
					if (index < 0)
					{
						index = ~index; // index of the item that follows our item
						if (e_dataRangeAdding != null)
						{
							e_dataRangeAdding(this, new DataRangeEventArgs(index, 1));
						}
						_mainThreadSavedShips.Insert(index, savedShip);
						if (ShipAdded != null)
						{
							ShipAdded(savedShip);
						}
						if (e_dataRangeAdded != null)
						{
							e_dataRangeAdded(this, new DataRangeEventArgs(index, 1));
						}
					}
				}
			}

			// Log any errors.

			if (_shipLoadException != null)
			{
				Logger.LogError(string.Format("Exception thrown while loading ship \"{0}\": ", _shipLoadException.Value.Key) + _shipLoadException.Value.Value);
				Metrics.OnLoadShipError(_shipLoadException.Value.Key, _shipLoadException.Value.Value);
				_shipLoadException = null;
			}
			if (_exceptionThrownInThread != null)
			{
				ExceptionDialog.Show(_exceptionThrownInThread);
				_exceptionThrownInThread = null;
			}
		}

		/// <summary>
		/// Gets a enumerator.
		/// </summary>
		public IEnumerator<SavedShip> GetEnumerator()
		{
			return _mainThreadSavedShips.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Linear search over every library's main-thread list for an exact path match, returning
		/// the first hit or null; it reflects each library's last Update, not files the scan thread
		/// has only just loaded.
		/// </summary>
		public static SavedShip GetSavedShip(string filename)
		{
			foreach (var library in ZennoVikApp.Assets.SavedShipsLibraries)
			{
				foreach (var ship in library)
				{
					if (ship.Filename == filename)
					{
						return ship;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// This thread is solely responsible for updating the _scanThreadSavedShips.
		/// </summary>
		private void ScanForUpdatesThread()
		{
			try
			{
				while (true)
				{
					// GetFiles returns paths built on the absolute Folder, and these full paths
					// become the dictionary keys.
					foreach (string filepath in Directory.GetFiles(Folder, "*.ship.png"))
					{
						if (_scanThreadErroredShips.Contains(filepath))
						{
							continue;
						}

						SavedShip ship;
						lock (_scanThreadSavedShips)
						{
							_scanThreadSavedShips.TryGetValue(filepath, out ship);
						}
						// A file is loaded again only when it is new or its last write time
						// differs from that of the loaded copy.
						if (ship == null || File.GetLastWriteTimeUtc(filepath) != ship.ModifiedDate)
						{
							// A file that cannot be opened, for instance while another process is
							// still writing it, is skipped and retried on the next scan.
							Stream stream = TryOpenFile(filepath);
							if (stream != null)
							{
								using (stream)
								{
									try
									{
										// Decoding happens outside the lock, so Update is not held
										// up by slow loads.
										ship = new SavedShip(filepath, stream);
									}
									catch (Exception ex)
									{
										// Only the latest failure is kept until Update reads it.
										_shipLoadException = new KeyValuePair<string, Exception>(Ship.GetNameFromFilename(filepath), ex);
										_scanThreadErroredShips.Add(filepath);
										continue;
									}
								}
								lock (_scanThreadSavedShips)
								{
									// Replaces any older instance for this path; Update sees the
									// newer date and swaps it into the main list.
									_scanThreadSavedShips[filepath] = ship;
								}
							}
						}
					}

					// Fill the _removedShips list.
					lock (_scanThreadSavedShips)
					{
						// Paths are collected first because the dictionary cannot be modified
						// while its keys are being enumerated.
						List<string> removedShips = null;
						foreach (string filepath in _scanThreadSavedShips.Keys)
						{
							if (!File.Exists(filepath))
							{
								if (removedShips == null)
								{
									removedShips = new List<string>();
								}
								removedShips.Add(filepath);
							}
						}
						if (removedShips != null)
						{
							foreach (string removedShip in removedShips)
							{
								_scanThreadSavedShips.Remove(removedShip);
							}
						}
					}

					Thread.Sleep(RESCAN_INTERVAL_MILLISECONDS);
				}
			}
			catch (ThreadAbortException)
			{
				// Rethrown so an abort on exit is not stored as a scan failure.
				throw;
			}
			catch (Exception ex)
			{
				// Any other exception ends scanning for this library; Update shows it once.
				_exceptionThrownInThread = ex;
			}
		}

		/// <summary>
		/// Returns null instead of throwing only for IOException; other exceptions still reach the
		/// scan loop's handler.
		/// </summary>
		private static Stream TryOpenFile(string filepath)
		{
			try
			{
				return new FileStream(filepath, FileMode.Open, FileAccess.Read);
			}
			catch (IOException)
			{
			}
			return null;
		}

		/// <summary>
		/// One loaded save file: its path, the write time it was loaded at, a player Ship built
		/// from the image, and two scaled icon textures.
		/// </summary>
		public class SavedShip : IDisposable, IComparable<SavedShip>
		{
			public SavedShip(string filename, Stream stream)
			{
				if (filename == null)
				{
					throw new ArgumentNullException("filename");
				}
				if (!File.Exists(filename))
				{
					throw new InvalidOperationException(string.Format("There is no ship save file that exists at path '{0}'.", filename));
				}

				Filename = filename;
				// Read from the file, not the stream, and compared by both the scan thread and
				// Update to detect rewrites.
				ModifiedDate = File.GetLastWriteTimeUtc(filename);
				ShipName = Ship.GetNameFromFilename(filename);

				// Load the ship's prototype.
				string name = Ship.GetNameFromFilename(Filename);
				Prototype = new Ship(ShipRules.Player, name, 0);
				using (Bitmap bmp = new Bitmap(stream))
				{
					Prototype.Load(bmp, false, true, false, false);
					Icon64x64 = CreateIcon(bmp, 64, 64);
					Icon128x128 = CreateIcon(bmp, 128, 128);
				}
			}

			public string Filename { get; }

			public DateTime ModifiedDate { get; }

			public string ShipName { get; }

			public Ship Prototype { get; }

			public Texture Icon64x64 { get; }

			public Texture Icon128x128 { get; }

			public void Dispose()
			{
				Prototype.Dispose();
				Icon64x64.Dispose();
				Icon128x128.Dispose();
			}

			public int CompareTo(SavedShip other)
			{
				if (other == null)
				{
					throw new ArgumentNullException("other");
				}
				// Orders by filename in the current culture; Update's BinarySearch calls depend on
				// this order, and a null argument throws rather than sorting first.
				return string.Compare(Filename, other.Filename, StringComparison.CurrentCulture);
			}

			/// <summary>
			/// Scales the whole bitmap into a new 32-bit ARGB bitmap of the given size, ignoring
			/// aspect ratio, and uploads it as a texture; the temporary bitmap is disposed
			/// afterwards.
			/// </summary>
			private static Texture CreateIcon(Bitmap bmp, int width, int height)
			{
				using (var icon = new Bitmap(width, height, PixelFormat.Format32bppArgb))
				{
					using (Graphics icon_gfx = Graphics.FromImage(icon))
					{
						icon_gfx.DrawImage(bmp, 0, 0, width, height);
					}
					return App.Graphics.Textures.Create(icon);
				}
			}
		}
	}
}

/*
 * Tests that run the real main window against a GPL install and a skies folder, both built under a
 * temp root unique to each test instance. Field initializers first empty the shared settings
 * branch through StoredSettings. The constructor then writes three tracks, two sky folders and
 * their sky.gplw list, and stores GPLPath, LastFolder and LastTrack. Each test hands a lambda to
 * WithForm, which builds the form on a thread of its own. Control and Call reach private fields
 * and methods by reflection. Dispose restores the earlier settings and deletes the temp root.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace GplWorkshop.Tests
{
	/// <summary>
	/// Drives the real main window on a GPL folder and a skies folder made in a temp folder.
	/// Jobs run through the methods that the form's handlers call, so that an error comes back
	/// to the test instead of ending in a message box; the form still runs on a thread of its own
	/// that the test stops waiting for, so a box that opens fails the test instead of hanging it.
	/// </summary>
	public class FormTests : IDisposable
	{
		/// <summary>
		/// The "N" format gives 32 hex digits with no hyphens, so each test instance gets its own
		/// root and cannot meet files left by another run.
		/// </summary>
		readonly string root = Path.Combine(Path.GetTempPath(), "skytest" + Guid.NewGuid().ToString("N"));
		readonly string gpl, skies, monza;
		readonly Registry settings = new Registry();
		/// <summary>
		/// Field initializers run before the constructor body, so the branch is already empty when
		/// the constructor writes its three values.
		/// </summary>
		readonly StoredSettings stored = new StoredSettings();
		frmGPLSkyM form;

		public FormTests()
		{
			gpl = Path.Combine(root, "gpl");
			skies = Path.Combine(root, "skies");
			monza = Path.Combine(gpl, "tracks", "monza");
			// Of these three track folders, the start test expects only two entries in the track
			// list.
			WriteFile(Path.Combine(gpl, "tracks", "kyalami", "track.ini"), "track_name_short = Kyalami");
			WriteFile(Path.Combine(monza, "track.ini"), "[track]\ntrack_name = Autodromo\ntrack_name_short = Monza");
			WriteFile(Path.Combine(gpl, "tracks", "unnamed", "track.ini"), "track_name = Unnamed");
			// Each FolderName is paired with the FolderDescription after it. TrackFolder is
			// "Monza" while LastTrack is "monza", yet the start test still lists both skies.
			WriteFile(Path.Combine(skies, "sky.gplw"), "TrackFolder = Monza\nFolderName = Dusk\nFolderDescription = Dusk over Monza\nFolderName = Dawn\nFolderDescription = Dawn over Monza");
			// Dusk gets a jpg preview and Dawn a bmp, so both preview names are used. Dusk is
			// listed first, and the save test expects gplwsky.jpg from it.
			WriteSky("Dusk", ImageFormat.Jpeg, "file1 = sky.mip\nfile2 = horizon.mip");
			WriteSky("Dawn", ImageFormat.Bmp, "file1 = sky.mip\nfile2 = horizon.mip");

			settings.Write("GPLPath", gpl);
			settings.Write("LastFolder", skies);
			settings.Write("LastTrack", "monza");
		}

		public void Dispose()
		{
			stored.Dispose();
			Directory.Delete(root, true);
		}

		static void WriteFile(string path, string text)
		{
			// CreateDirectory makes every missing level and does nothing when the folder exists.
			// WriteAllText overwrites, which lets a test rewrite Dusk's currentsky.gplw.
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
		}

		void WriteSky(string name, ImageFormat format, string files)
		{
			string folder = Path.Combine(skies, name);
			// The [files] section lists what an install copies, as in "file1 = sky.mip".
			WriteFile(Path.Combine(folder, "currentsky.gplw"), "Description = " + name + " sky\n[files]\n" + files);
			WriteFile(Path.Combine(folder, "sky.mip"), name + " sky");
			WriteFile(Path.Combine(folder, "horizon.mip"), name + " horizon");
			// The 64 by 32 size is what the tests check to tell that a preview was loaded.
			using(Bitmap preview = new Bitmap(64, 32))
				preview.Save(Path.Combine(folder, format == ImageFormat.Bmp ? "gplwsky.bmp" : "gplwsky.jpg"), format);
		}

		/// <summary>Shows the form as Main does, runs the test on its thread and closes it.</summary>
		void WithForm(Action test)
		{
			Exception error = null;
			// Windows Forms needs an STA thread. Running the form off the test thread lets Join
			// time out when a modal box blocks it.
			Thread thread = new Thread(() =>
			{
				try
				{
					form = new frmGPLSkyM();
					form.Show();
					// This handles the messages queued by Show before the test body reads the
					// controls.
					Application.DoEvents();
					test();
				}
				catch(Exception exception)
				{
					// The exception is kept here because one left unhandled on this thread would
					// end the test process instead of failing the test.
					error = exception;
				}
				finally
				{
					form.Dispose();
				}
			});
			// As a background thread, one stuck in a message box does not keep the process alive
			// after the timeout.
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			if(!thread.Join(TimeSpan.FromSeconds(30)))
				throw new TimeoutException("The form did not return; a message box or dialog is waiting.");
			// Capture keeps the original stack trace when the error is rethrown on the test
			// thread.
			if(error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}

		T Control<T>(string name)
		{
			// GetField returns null for a name the form lacks, so a misspelt name ends in a
			// NullReferenceException.
			return (T)typeof(frmGPLSkyM).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		void Call(string method, params object[] arguments)
		{
			try
			{
				// Invoke wraps whatever the method throws in a TargetInvocationException. The
				// inner one is rethrown so asserts see the real error.
				typeof(frmGPLSkyM).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, arguments);
			}
			catch(TargetInvocationException exception)
			{
				ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
			}
		}

		string RandomFlag()
		{
			// The key name is "RANDOM" plus the monza path with backslashes and spaces removed.
			// For example, C:\T\gpl\tracks\monza gives "RANDOMC:Tgpltracksmonza".
			return settings.Read("RANDOM" + (gpl + @"\tracks\monza").Replace(@"\", "").Replace(" ", ""));
		}

		[Fact]
		public void StartListsNamedTracksSelectsStoredTrackAndShowsSkies()
		{
			WithForm(() =>
			{
				ComboBox tracks = Control<ComboBox>("cboTrack");
				ComboBox skyList = Control<ComboBox>("cboSkies");

				Assert.EndsWith("1.0.0", form.Text);
				Assert.Equal(2, tracks.Items.Count);
				Assert.Equal("Monza", tracks.Text);
				// Text shows the short name, while SelectedValue holds the folder name.
				Assert.Equal("monza", tracks.SelectedValue);
				Assert.True(tracks.Enabled);
				Assert.Equal(new[] { "Dusk over Monza", "Dawn over Monza" }, new[] { skyList.GetItemText(skyList.Items[0]), skyList.GetItemText(skyList.Items[1]) });
				Assert.True(Control<Button>("btnSave").Enabled);
				Assert.True(Control<Button>("btnRandom").Enabled);
				// Monza has no currentsky.gplw yet, so there is nothing to remove.
				Assert.False(Control<Button>("btnRemove").Enabled);
				Assert.Equal(new Size(64, 32), Control<PictureBox>("picSelectedSky").Image.Size);
			});
		}

		[Fact]
		public void SaveInstallsListedFilesAndBacksUpTheOnesItReplaces()
		{
			// Only sky.mip exists in the track beforehand, so it is the file the backup must hold.
			WriteFile(Path.Combine(monza, "sky.mip"), "track sky");

			WithForm(() =>
			{
				Call("SaveSky", "");

				Assert.Equal("Dusk sky", File.ReadAllText(Path.Combine(monza, "sky.mip")));
				Assert.Equal("Dusk horizon", File.ReadAllText(Path.Combine(monza, "horizon.mip")));
				Assert.True(File.Exists(Path.Combine(monza, "currentsky.gplw")));
				Assert.True(File.Exists(Path.Combine(monza, "gplwsky.jpg")));
				// Exactly one backup folder is expected, made under the GPL folder rather than the
				// track.
				string backup = Assert.Single(Directory.GetDirectories(Path.Combine(gpl, "ReplacedSkies")));
				Assert.StartsWith("monza ", Path.GetFileName(backup));
				Assert.Equal("track sky", File.ReadAllText(Path.Combine(backup, "sky.mip")));
				Assert.Equal("Dusk sky", Control<Label>("lblCSkyDescription").Text);
				Assert.Equal(new Size(64, 32), Control<PictureBox>("picCurrentSky").Image.Size);
				Assert.True(Control<Button>("btnRemove").Enabled);
			});
		}

		[Fact]
		public void RandomInstallsASkyOfTheListWithoutPreview()
		{
			// A FolderName with no description after it is not listed, and not picked.
			File.AppendAllText(Path.Combine(skies, "sky.gplw"), "\nFolderName = Noon");

			WithForm(() =>
			{
				Call("AddRandomSky");

				Assert.Contains(File.ReadAllText(Path.Combine(monza, "sky.mip")), new[] { "Dusk sky", "Dawn sky" });
				Assert.True(File.Exists(Path.Combine(monza, "currentsky.gplw")));
				// A random install copies no preview file, yet the current-sky picture box still
				// gets an image.
				Assert.Empty(Directory.GetFiles(monza, "gplwsky.*"));
				Assert.Equal("True", RandomFlag());
				Assert.Equal("Random", Control<Label>("lblCSkyDescription").Text);
				Assert.NotNull(Control<PictureBox>("picCurrentSky").Image);
			});
		}

		[Fact]
		public void ChoosingATrackShowsItsInstalledSkyAndReleasesTheLastPreview()
		{
			// Both tracks get an installed sky with a preview, so leaving monza has a preview to
			// release.
			foreach(string track in new[] { "kyalami", "monza" })
			{
				WriteFile(Path.Combine(gpl, "tracks", track, "currentsky.gplw"), "Description = Old " + track + "\n[files]");
				using(Bitmap preview = new Bitmap(64, 32))
					preview.Save(Path.Combine(gpl, "tracks", track, "gplwsky.bmp"), ImageFormat.Bmp);
			}

			WithForm(() =>
			{
				Image monzaPreview = Control<PictureBox>("picCurrentSky").Image;
				// Setting SelectedValue raises the change handler at once, so the asserts below
				// see its result.
				Control<ComboBox>("cboTrack").SelectedValue = "kyalami";

				Assert.Equal("Old kyalami", Control<Label>("lblCSkyDescription").Text);
				Assert.Equal(new Size(64, 32), Control<PictureBox>("picCurrentSky").Image.Size);
				Assert.True(Control<Button>("btnRemove").Enabled);
				Assert.Equal("kyalami", settings.Read("LastTrack"));
				// The last preview is disposed, so its file is not kept locked.
				Assert.Throws<ArgumentException>(() => monzaPreview.Width);
			});
		}

		[Fact]
		public void RemoveDeletesTheInstalledSkyAndClearsTheRandomFlag()
		{
			WithForm(() =>
			{
				// The random flag set first must still be cleared by Remove after a later normal
				// save.
				Call("AddRandomSky");
				Call("SaveSky", "");
				Call("RemoveSky");

				// Only track.ini is left, so the installed files, currentsky.gplw and the preview
				// are all gone.
				Assert.Equal(new[] { Path.Combine(monza, "track.ini") }, Directory.GetFiles(monza));
				Assert.Null(RandomFlag());
				Assert.Null(Control<PictureBox>("picCurrentSky").Image);
				Assert.False(Control<Button>("btnRemove").Enabled);
			});
		}

		[Fact]
		public void NamesLeadingOutOfTheFoldersAreNeitherCopiedNorDeleted()
		{
			string outside = Path.Combine(gpl, "tracks", "outside.mip");
			WriteFile(outside, "kept");
			WriteFile(Path.Combine(skies, "outside.mip"), "escaped");
			// This overwrites Dusk's list. One entry is a relative name climbing into the skies
			// folder, and one is an absolute path under tracks. Only horizon.mip stays inside the
			// sky folder.
			WriteSky("Dusk", ImageFormat.Jpeg, "file1 = horizon.mip\nfile2 = ..\\outside.mip\nfile3 = " + outside);

			WithForm(() =>
			{
				Call("SaveSky", "");
				Assert.Equal("Dusk horizon", File.ReadAllText(Path.Combine(monza, "horizon.mip")));
				Assert.False(File.Exists(Path.Combine(monza, "sky.mip")));
				// Nothing in monza was replaced, so no backup folder is made.
				Assert.False(Directory.Exists(Path.Combine(gpl, "ReplacedSkies")));

				Call("RemoveSky");
				Assert.False(File.Exists(Path.Combine(monza, "horizon.mip")));
				Assert.Equal("kept", File.ReadAllText(outside));
			});
		}

		[Fact]
		public void SkiesForAnotherTrackEmptyTheSkyListAndDisableSaveAndRandom()
		{
			string other = Path.Combine(root, "other");
			// TrackFolder names kyalami while the selected track is monza.
			WriteFile(Path.Combine(other, "sky.gplw"), "TrackFolder = kyalami\nFolderName = Noon\nFolderDescription = Noon");

			WithForm(() =>
			{
				Call("GetSkies", other);

				Assert.Empty(Control<ComboBox>("cboSkies").Items);
				Assert.Null(Control<PictureBox>("picSelectedSky").Image);
				Assert.False(Control<Button>("btnSave").Enabled);
				Assert.False(Control<Button>("btnRandom").Enabled);
				// LastFolder is stored even though the folder holds no sky for the selected track.
				Assert.Equal(other, settings.Read("LastFolder"));
			});
		}
	}
}

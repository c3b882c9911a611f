using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace GplWorkshop
{
	public class frmGPLSkyM : System.Windows.Forms.Form
	{
		const bool BETA = false;
		const string CURRENTVERSION = "1.0.0";

		const int NOTAVAILABLE_IMAGE = 0;
		const int RANDOMSKY_IMAGE = 1;
				
		private string gPLPath = string.Empty;

		#region Components
			private System.Windows.Forms.Button btnBrowseGPLPath;
			private System.Windows.Forms.Button btnBrowseSkies;
			private System.Windows.Forms.Button btnSave;
			private System.Windows.Forms.Button btnRandom;
			private System.Windows.Forms.Button btnRemove;
			private System.Windows.Forms.ComboBox cboSkies;
			private System.Windows.Forms.ComboBox cboTrack;
			private System.Windows.Forms.FolderBrowserDialog fbdFind;
			private System.Windows.Forms.ImageList imlGPLSkyM;
			private System.Windows.Forms.Label lblGPLPathLabel;
			private System.Windows.Forms.Label lblGPLPath;
			private System.Windows.Forms.Label lblCurrentSky;
			private System.Windows.Forms.Label lblSkies;
			private System.Windows.Forms.Label lblSky;
			private System.Windows.Forms.Label lblTrack;
			private System.Windows.Forms.Label lblNewSky;
			private System.Windows.Forms.Label lblSkiesPath;
			private System.Windows.Forms.Label lblCSkyDescription;
			private System.Windows.Forms.PictureBox picCurrentSky;
			private System.Windows.Forms.PictureBox picSelectedSky;
			private System.ComponentModel.IContainer components;
		#endregion
		
		public frmGPLSkyM()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
			private void InitializeComponent()
			{
				components = new System.ComponentModel.Container();
				System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmGPLSkyM));
				this.lblGPLPathLabel = new System.Windows.Forms.Label();
				this.lblGPLPath = new System.Windows.Forms.Label();
				this.fbdFind = new System.Windows.Forms.FolderBrowserDialog();
				this.picCurrentSky = new System.Windows.Forms.PictureBox();
				this.picSelectedSky = new System.Windows.Forms.PictureBox();
				this.lblCurrentSky = new System.Windows.Forms.Label();
				this.lblNewSky = new System.Windows.Forms.Label();
				this.cboTrack = new System.Windows.Forms.ComboBox();
				this.lblSkies = new System.Windows.Forms.Label();
				this.cboSkies = new System.Windows.Forms.ComboBox();
				this.btnSave = new System.Windows.Forms.Button();
				this.btnRandom = new System.Windows.Forms.Button();
				this.btnRemove = new System.Windows.Forms.Button();
				this.lblSky = new System.Windows.Forms.Label();
				this.lblTrack = new System.Windows.Forms.Label();
				this.lblSkiesPath = new System.Windows.Forms.Label();
				this.lblCSkyDescription = new System.Windows.Forms.Label();
				this.btnBrowseGPLPath = new System.Windows.Forms.Button();
				this.btnBrowseSkies = new System.Windows.Forms.Button();
				this.imlGPLSkyM = new System.Windows.Forms.ImageList(this.components);
				this.SuspendLayout();
				// 
				// lblGPLPathLabel
				// 
				this.lblGPLPathLabel.AutoSize = true;
				this.lblGPLPathLabel.Location = new System.Drawing.Point(10, 8);
				this.lblGPLPathLabel.Name = "lblGPLPathLabel";
				this.lblGPLPathLabel.Size = new System.Drawing.Size(27, 16);
				this.lblGPLPathLabel.TabIndex = 2;
				this.lblGPLPathLabel.Text = "GPL";
				this.lblGPLPathLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
				// 
				// lblGPLPath
				// 
				this.lblGPLPath.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
				this.lblGPLPath.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(128)), ((System.Byte)(128)));
				this.lblGPLPath.Location = new System.Drawing.Point(40, 8);
				this.lblGPLPath.Name = "lblGPLPath";
				this.lblGPLPath.Size = new System.Drawing.Size(520, 16);
				this.lblGPLPath.TabIndex = 41;
				// 
				// picCurrentSky
				// 
				this.picCurrentSky.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
				this.picCurrentSky.Location = new System.Drawing.Point(8, 128);
				this.picCurrentSky.Name = "picCurrentSky";
				this.picCurrentSky.Size = new System.Drawing.Size(272, 99);
				this.picCurrentSky.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
				this.picCurrentSky.TabIndex = 43;
				this.picCurrentSky.TabStop = false;
				// 
				// picSelectedSky
				// 
				this.picSelectedSky.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
				this.picSelectedSky.Location = new System.Drawing.Point(288, 128);
				this.picSelectedSky.Name = "picSelectedSky";
				this.picSelectedSky.Size = new System.Drawing.Size(272, 99);
				this.picSelectedSky.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
				this.picSelectedSky.TabIndex = 44;
				this.picSelectedSky.TabStop = false;
				// 
				// lblCurrentSky
				// 
				this.lblCurrentSky.AutoSize = true;
				this.lblCurrentSky.Location = new System.Drawing.Point(104, 104);
				this.lblCurrentSky.Name = "lblCurrentSky";
				this.lblCurrentSky.Size = new System.Drawing.Size(64, 16);
				this.lblCurrentSky.TabIndex = 45;
				this.lblCurrentSky.Text = "Current Sky";
				// 
				// lblNewSky
				// 
				this.lblNewSky.AutoSize = true;
				this.lblNewSky.Location = new System.Drawing.Point(392, 104);
				this.lblNewSky.Name = "lblNewSky";
				this.lblNewSky.Size = new System.Drawing.Size(49, 16);
				this.lblNewSky.TabIndex = 46;
				this.lblNewSky.Text = "New Sky";
				// 
				// cboTrack
				// 
				this.cboTrack.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
				this.cboTrack.Enabled = false;
				this.cboTrack.Location = new System.Drawing.Point(40, 48);
				this.cboTrack.Name = "cboTrack";
				this.cboTrack.Size = new System.Drawing.Size(240, 21);
				this.cboTrack.TabIndex = 47;
				this.cboTrack.SelectedIndexChanged += new System.EventHandler(this.cboTrack_SelectedIndexChanged);
				// 
				// lblSkies
				// 
				this.lblSkies.AutoSize = true;
				this.lblSkies.Location = new System.Drawing.Point(5, 24);
				this.lblSkies.Name = "lblSkies";
				this.lblSkies.Size = new System.Drawing.Size(32, 16);
				this.lblSkies.TabIndex = 50;
				this.lblSkies.Text = "Skies";
				this.lblSkies.TextAlign = System.Drawing.ContentAlignment.TopRight;
				// 
				// cboSkies
				// 
				this.cboSkies.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
				this.cboSkies.Enabled = false;
				this.cboSkies.Location = new System.Drawing.Point(320, 48);
				this.cboSkies.Name = "cboSkies";
				this.cboSkies.Size = new System.Drawing.Size(240, 21);
				this.cboSkies.TabIndex = 51;
				this.cboSkies.EnabledChanged += new System.EventHandler(this.cboSkies_EnabledChanged);
				this.cboSkies.SelectedIndexChanged += new System.EventHandler(this.cboSkies_SelectedIndexChanged);
				// 
				// btnSave
				// 
				this.btnSave.Enabled = false;
				this.btnSave.Location = new System.Drawing.Point(8, 232);
				this.btnSave.Name = "btnSave";
				this.btnSave.Size = new System.Drawing.Size(104, 24);
				this.btnSave.TabIndex = 52;
				this.btnSave.Text = "Save";
				this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
				// 
				// btnRandom
				// 
				this.btnRandom.Enabled = false;
				this.btnRandom.Location = new System.Drawing.Point(120, 232);
				this.btnRandom.Name = "btnRandom";
				this.btnRandom.Size = new System.Drawing.Size(104, 24);
				this.btnRandom.TabIndex = 53;
				this.btnRandom.Text = "Random";
				this.btnRandom.Click += new System.EventHandler(this.btnRandom_Click);
				// 
				// btnRemove
				// 
				this.btnRemove.Enabled = false;
				this.btnRemove.Location = new System.Drawing.Point(232, 232);
				this.btnRemove.Name = "btnRemove";
				this.btnRemove.Size = new System.Drawing.Size(104, 24);
				this.btnRemove.TabIndex = 54;
				this.btnRemove.Text = "Remove";
				this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
				// 
				// lblSky
				// 
				this.lblSky.AutoSize = true;
				this.lblSky.Location = new System.Drawing.Point(292, 48);
				this.lblSky.Name = "lblSky";
				this.lblSky.Size = new System.Drawing.Size(23, 16);
				this.lblSky.TabIndex = 55;
				this.lblSky.Text = "Sky";
				this.lblSky.TextAlign = System.Drawing.ContentAlignment.TopRight;
				// 
				// lblTrack
				// 
				this.lblTrack.AutoSize = true;
				this.lblTrack.Location = new System.Drawing.Point(5, 48);
				this.lblTrack.Name = "lblTrack";
				this.lblTrack.Size = new System.Drawing.Size(32, 16);
				this.lblTrack.TabIndex = 56;
				this.lblTrack.Text = "Track";
				this.lblTrack.TextAlign = System.Drawing.ContentAlignment.TopRight;
				// 
				// lblSkiesPath
				// 
				this.lblSkiesPath.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
				this.lblSkiesPath.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(128)), ((System.Byte)(128)), ((System.Byte)(255)));
				this.lblSkiesPath.Location = new System.Drawing.Point(40, 24);
				this.lblSkiesPath.Name = "lblSkiesPath";
				this.lblSkiesPath.Size = new System.Drawing.Size(520, 16);
				this.lblSkiesPath.TabIndex = 58;
				// 
				// lblCSkyDescription
				// 
				this.lblCSkyDescription.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
				this.lblCSkyDescription.Location = new System.Drawing.Point(8, 80);
				this.lblCSkyDescription.Name = "lblCSkyDescription";
				this.lblCSkyDescription.Size = new System.Drawing.Size(272, 16);
				this.lblCSkyDescription.TabIndex = 60;
				// 
				// btnBrowseGPLPath
				// 
				this.btnBrowseGPLPath.Location = new System.Drawing.Point(344, 232);
				this.btnBrowseGPLPath.Name = "btnBrowseGPLPath";
				this.btnBrowseGPLPath.Size = new System.Drawing.Size(104, 24);
				this.btnBrowseGPLPath.TabIndex = 61;
				this.btnBrowseGPLPath.Text = "Set GPL Path...";
				this.btnBrowseGPLPath.Click += new System.EventHandler(this.btnBrowseGPLPath_Click);
				// 
				// btnBrowseSkies
				// 
				this.btnBrowseSkies.Enabled = false;
				this.btnBrowseSkies.Location = new System.Drawing.Point(456, 232);
				this.btnBrowseSkies.Name = "btnBrowseSkies";
				this.btnBrowseSkies.Size = new System.Drawing.Size(104, 24);
				this.btnBrowseSkies.TabIndex = 62;
				this.btnBrowseSkies.Text = "Set Skies Path...";
				this.btnBrowseSkies.Click += new System.EventHandler(this.btnBrowseSkies_Click);
				// 
				// imlGPLSkyM
				// 
				this.imlGPLSkyM.ImageSize = new System.Drawing.Size(256, 93);
				this.imlGPLSkyM.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlGPLSkyM.ImageStream")));
				this.imlGPLSkyM.TransparentColor = System.Drawing.Color.Transparent;
				// 
				// frmGPLSkyM
				// 
				this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
				this.ClientSize = new System.Drawing.Size(568, 264);
				this.Controls.Add(this.btnBrowseSkies);
				this.Controls.Add(this.btnBrowseGPLPath);
				this.Controls.Add(this.lblCSkyDescription);
				this.Controls.Add(this.lblSkiesPath);
				this.Controls.Add(this.lblTrack);
				this.Controls.Add(this.lblSky);
				this.Controls.Add(this.btnRemove);
				this.Controls.Add(this.btnRandom);
				this.Controls.Add(this.btnSave);
				this.Controls.Add(this.cboSkies);
				this.Controls.Add(this.lblSkies);
				this.Controls.Add(this.cboTrack);
				this.Controls.Add(this.lblNewSky);
				this.Controls.Add(this.lblCurrentSky);
				this.Controls.Add(this.picSelectedSky);
				this.Controls.Add(this.picCurrentSky);
				this.Controls.Add(this.lblGPLPath);
				this.Controls.Add(this.lblGPLPathLabel);
				this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
				this.MaximizeBox = false;
				this.Name = "frmGPLSkyM";
				this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
				this.Load += new System.EventHandler(this.Form1_Load);
				this.ResumeLayout(false);

			}
		#endregion
		
		#region Entry Point
			[STAThread]
			static void Main() 
			{
				bool BETA = false;

				BETA = true;
				if(BETA)
				{
					Application.Run(new frmGPLSkyM());
				}
			}
		#endregion
		
		#region User Functions
			private void Form1_Load(object sender, System.EventArgs e)
			{
				try
				{
					this.Text = "GPLW's GPLSkyM " + CURRENTVERSION;

					// An empty path means no stored or detected folder. The controls stay disabled
					// until a valid folder is chosen.
					gPLPath = GetGPLPath();
					
					if (gPLPath == string.Empty)
					{
						DisableApplication();            // Cannot locate a GPL folder
						BrowseForGPLPath();              // Browse for GPL Path
					}
					else
					{
						InitializeApplication();						
					}
				}
				catch(Exception exception)
				{
					HandleError(exception);
				}				
			}

			
			/// <summary>
			/// Picks one FolderName entry from sky.gplw at random and saves it to the selected
			/// track. The array is sized from the number of entries in cboSkies, so FolderName
			/// entries past that count, such as one with no description after it, are not taken.
			/// </summary>
			private void AddRandomSky()
			{
				try
				{		
					if(File.Exists(lblSkiesPath.Text + @"\sky.gplw"))
					{
						string[] StoredFolders = new string[cboSkies.Items.Count];                // Create an array for all the skies
						int ArrayIndex = 0;                                                       // Create a variable for storing the array index

						string skyLine = string.Empty;                                            // Create a variable for storing the line values
						int valuePos;                                                             // Create a variable for the number in the array position
						string CheckCase = string.Empty;                                          // Create a variable to check the case of the line

						using(StreamReader skyStream = new StreamReader(lblSkiesPath.Text + @"\sky.gplw"))
						{
							while((skyLine = skyStream.ReadLine() ) != null)
							{
								skyLine = skyLine.Trim();                                       // Trim current line
								skyLine = skyLine.Replace(" = ", "=");                          // Replace spaces between the arguments in the current line
								CheckCase = skyLine.ToLower();                                  // Import each line and make it lower case

								if(CheckCase.StartsWith("foldername"))                          // Check for FolderName
								{
									valuePos = skyLine.IndexOf("=");                            // Create a variable for the array position

									if(valuePos != -1)                                          // Check for word
									{
										valuePos++;                                             // Move past the =

										if(skyLine.Length > valuePos && ArrayIndex < StoredFolders.Length)  // Check the index for a character and room in the array
										{										
											StoredFolders[ArrayIndex++] = @"\" + (skyLine.Substring(valuePos)).Trim() + @"\"; 
										}
									}
								}	
							}
						}
					
						if(StoredFolders.Length > 0)
						{
							Random random = new Random();                                        // Create a Random number       
							// Next(1, n+1) yields 1..n, and subtracting 1 below gives an array
							// index of 0..n-1.
							int randomNumber = random.Next(1, cboSkies.Items.Count+1);           // Create a random value and limit it to the count of folders found
							SaveSky(lblSkiesPath.Text + StoredFolders[randomNumber-1]);   
						}
					}
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}
		
			
			/// <summary>
			/// Reads the [files] section of currentsky.gplw in the sky folder. Every "key=file"
			/// line after that header names a file to install into the track folder. If
			/// CheckForConflict is true, no file is touched. The result is true on the first file
			/// that already exists in the track. Otherwise the result is always false.
			/// ReplacedSkiesFolder is the backup target, and an empty string means existing files
			/// are not moved.
			/// </summary>
			private bool AddSkyFiles(bool CheckForConflict, string ReplacedSkiesFolder, string skyFolder)
			{
				try
				{
					string FilePath = string.Empty;

					bool RandomSkyOption = true;                                                    // Create a variable for random sky option
					// An empty skyFolder marks a normal save from the combo selection. A non-empty
					// one comes from the random pick and turns on the random flag.
					if(skyFolder == string.Empty)
					{
						RandomSkyOption = false;
						skyFolder = lblSkiesPath.Text + cboSkies.SelectedValue.ToString();                      // Get the sky path to the combolist
					}

					if(File.Exists(skyFolder + @"\currentsky.gplw"))
					{
						using(StreamReader skyStream = new StreamReader(skyFolder + @"\currentsky.gplw"))
						{
							bool CheckFilesSection = false;                                        // Create a bool to check for the file section

							string skyLine = string.Empty;                                         // Create a variable for storing the line values
							string CheckFileCase = string.Empty;                                   // Create a variable to check the case of the line
				
							while((skyLine = skyStream.ReadLine() ) != null)
							{
								skyLine = skyLine.Trim();                                          // Trim current line
								skyLine = skyLine.Replace(" = ", "=");                             // Replace spaces between the arguments in the current line
								CheckFileCase = skyLine.ToLower();                                 // Import each line and make it lower case

								if(CheckFileCase == "[files]")
									CheckFilesSection = true;
								else if(CheckFilesSection)
								{
									int skyIndex = skyLine.IndexOf("=");                         // Create a variable for the array position

									if(skyIndex != -1)                                           // Check for word
									{
										skyIndex++;

										if(skyLine.Length > skyIndex)                            // Check the index for a character									
										{				
											string skyFileName = (skyLine.Substring(skyIndex)).Trim();
											// Each listed name must stay inside both the track
											// folder and the sky folder. Entries that escape
											// either are skipped, both for the check and for the
											// copy.
											if(!StaysInFolder(gPLPath + @"\tracks\" + cboTrack.SelectedValue.ToString(), skyFileName) || !StaysInFolder(skyFolder, skyFileName))
												continue;                                        // Only files within the track and sky folders

											FilePath = gPLPath + @"\tracks\" + cboTrack.SelectedValue.ToString() + @"\" + (skyLine.Substring(skyIndex)).Trim();  // Store the Path name

											if(File.Exists(FilePath))                            // Check the tracks folder for duplicate files
											{
												if(CheckForConflict)
													return true;
										
												// The old file is moved out before the copy below.
												// File.Copy without overwrite throws if the target
												// still exists.
												if(ReplacedSkiesFolder.Length > 0)
													File.Move(FilePath, ReplacedSkiesFolder + @"\" + (skyLine.Substring(skyIndex)).Trim()); 
											}
										
											if(!CheckForConflict)
												File.Copy(skyFolder + (skyLine.Substring(skyIndex)).Trim(), FilePath);
										}
									}
								}
							}
						}
					}

					if(!CheckForConflict)
					{
						// The sky's currentsky.gplw is copied last. Its presence in the track
						// folder is what later marks the track as having a sky installed.
						File.Copy(skyFolder + @"\currentsky.gplw", gPLPath + @"\tracks\" + cboTrack.SelectedValue.ToString() + @"\currentsky.gplw");
	
						if(RandomSkyOption)
						{
							string keyName = gPLPath + @"\tracks\" + cboTrack.SelectedValue.ToString();
							// This key name must match the one built in GetCurrentSky and
							// RemoveSky. For example, "C:\sierra\GPL\tracks\monza" becomes
							// "RANDOMC:sierraGPLtracksmonza".
							keyName = "RANDOM" + keyName.Replace(@"\", "");  // Remove \'s
							keyName = keyName.Replace(" ", "").Trim();             // Remove Spaces

							SaveRegistryValue(keyName, "True");
						}
						else
						{					
							// These joins again rely on skyFolder ending with a backslash. A .bmp
							// preview takes precedence over a .jpg.
							if(File.Exists(skyFolder + @"gplwsky.bmp"))
								File.Copy(skyFolder + @"gplwsky.bmp", gPLPath + @"\tracks\" + cboTrack.SelectedValue.ToString() + @"\gplwsky.bmp", true);
							else if(File.Exists(skyFolder + @"gplwsky.jpg"))
								File.Copy(skyFolder + @"gplwsky.jpg", gPLPath + @"\tracks\" + cboTrack.SelectedValue.ToString() + @"\gplwsky.jpg", true);
						}

						GetCurrentSky(RandomSkyOption);
					
					}

					return false;
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}


			private void BrowseForGPLPath()
			{
				try
				{			
					string selectedFolder = lblGPLPath.Text.Trim() != string.Empty ? lblGPLPath.Text : @"C:\";

					if(FindFolder(ref selectedFolder, "Select GPL Folder", false, false))
					{	
						// Picking the folder already shown does nothing, compared without case.
						if(selectedFolder.Trim().ToLower() != lblGPLPath.Text.Trim().ToLower())
						{
							// The same Kyalami track.ini marker as in SearchForGPLPath decides
							// whether the folder is accepted.
							if(File.Exists(selectedFolder + @"\tracks\kyalami\track.ini"))           // Check for a GPL folder
							{
								gPLPath = selectedFolder;
								SaveRegistryValue("GPLPath", gPLPath);                           // Save the GPL path to registry
								lblGPLPath.Text = gPLPath;                                       // Set the GPL path label
				
								InitializeApplication();
							}
							else
							{
								string message = "The selected folder is not a valid GPL folder.\n";
								message += "The GPLPath has not been set to the selected folder.\n\n";
								message += "Do you wish to select a different GPL Folder?";
					
								if(MessageBox.Show(message, "Invalid Folder", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
								{
									// Answering Yes reopens the dialog. Each refusal adds one call
									// level.
									BrowseForGPLPath();
								}
							}
						}
					}
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}

			
			private void BrowseForSkies()
			{
				try
				{					
					string selectedFolder = lblSkiesPath.Text.Trim() != string.Empty ? lblSkiesPath.Text : @"C:\";

					if(FindFolder(ref selectedFolder, "Select GPLSkyM Compatible Skies Folder", false, false))
					{			
						if(selectedFolder.Trim().ToLower() != lblSkiesPath.Text.Trim().ToLower())
						{		
							if(File.Exists(selectedFolder + @"\sky.gplw"))           // Check for a skies folder
							{
								GetSkies(selectedFolder);
							}
							else
							{
								string message = "The selected folder is not a valid GPLSkyM folder.\n";
								message += "The Folder Path for GLPSkyM Skies has not been set to the selected folder.\n\n";
								message += "Do you wish to select a different GPLSkyM Folder?";
					
								if(MessageBox.Show(message, "Invalid Folder", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
								{
									BrowseForSkies();
								}
							}
						}
					}
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}
						
			/// <summary>
			/// Reads the first TrackFolder line of sky.gplw. The skies list is offered only when
			/// that line names the selected track folder, compared without case. Otherwise the list
			/// is emptied and its preview cleared.
			/// </summary>
			private void CheckForTrackAndSkiesMatch(FileInfo skyFileInfo)
			{
				try
				{					
					using(StreamReader skyStream = new StreamReader(skyFileInfo.FullName))
					{										
						string skyLine = string.Empty;
						string CheckCase = string.Empty;
						string skyTrackName = string.Empty;
											
						while((skyLine = skyStream.ReadLine()) != null) // Check each line for text
						{
							skyLine = skyLine.Trim();                               // Trim current line
							skyLine = skyLine.Replace(" = ", "=");                  // Replace spaces between the arguments in the current line
							CheckCase = skyLine.ToLower();                          // Import each line and make it lower case
												
							if(CheckCase.StartsWith("trackfolder"))                 // Check for TrackFolder
							{
								int index = skyLine.IndexOf("=");                   // Create a variable for the array position
						
								if(index != -1)                                     // Check for word
								{
									index++;                                        // Move past the =

									if(skyLine.Length > index)                      // Check the index for a character
									{
										skyTrackName = (skyLine.Substring(index)).Trim(); 
										break;
									}
								}
							}
						}
					
						if(skyTrackName.ToLower() == cboTrack.SelectedValue.ToString().ToLower())
						{						
							FillSkiesCombo();
							lblNewSky.Enabled = true;
							lblSky.Enabled = true;
						}
						else
						{
							// Disabling the combo also disables Save and Random through
							// EnabledChanged.
							cboSkies.Enabled = false;
							// The Tag guard keeps the preview handler from running while the data
							// source is cleared.
							cboSkies.Tag = "Loading";
							cboSkies.DataSource = null;
							cboSkies.Tag = "";
	
							if (picSelectedSky.Image != null)
							{
								picSelectedSky.Image.Dispose();
								picSelectedSky.Image = null;
							}

							lblNewSky.Enabled = false;
							lblSky.Enabled = false;
						}
					}
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}
		
		
			/// <summary>
			/// Creates a backup folder under ReplacedSkies and installs the sky. Track files the
			/// sky would overwrite are moved into that folder.
			/// </summary>
			private void CreateReplacedFolderAndAddSkyFiles(string skyFolder)
			{
				try
				{			
					int FolderCount = 2;

					// The folder name is the track folder plus the local time, e.g. "monza
					// 2004-7-3 14-5-9". Parts are not zero-padded.
					string FolderName = gPLPath + @"\ReplacedSkies\" + cboTrack.SelectedValue.ToString() + " " + DateTime.Now.Year + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day + " " + DateTime.Now.Hour + "-" + DateTime.Now.Minute + "-" + DateTime.Now.Second;
					string FolderTempName = FolderName;

					// Several saves within the same second get "(2)", "(3)" and so on appended, so
					// no earlier backup is reused.
					while(Directory.Exists(FolderName))
					{
						FolderName = FolderTempName + "(" + Convert.ToString(FolderCount++) + ")";
					}
            
					Directory.CreateDirectory(FolderName);

					this.AddSkyFiles(false, FolderName, skyFolder);                              // Add the sky files, moving replaced ones into the folder
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}


			/// <summary>
			/// Deletes the key only when ReadRegistry returns a value for it.
			/// </summary>
			private void DeleteRegistryKey(string KeyName)
			{
				try
				{
					Registry RegistryReader = new Registry();

					string value = this.ReadRegistry(KeyName);
					if(value != null)
					{
						RegistryReader.DeleteKey(KeyName);
					}
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}


			private void DisableApplication()
			{
				try
				{
					cboTrack.Enabled = false;                                            // Disable the track comboBox                          
					cboSkies.Enabled = false;                                            // Disable the skies comboBox
					btnBrowseSkies.Enabled = false;                                      // Disable the skies browse button
					btnSave.Enabled = false;                                             // Disable the save button
					btnRandom.Enabled = false;                                           // Disable the random button
					btnRemove.Enabled = false;                                           // Disable the remove button
               
					cboTrack.Items.Clear();                                              // Clear the track comboBox contents
					cboSkies.Items.Clear();                                              // Clear the skies comboBox contents
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}


			private void EnableApplication()
			{
				try
				{				
					cboTrack.Enabled = true;                                               // Enable the track comboBox                          
					btnBrowseSkies.Enabled = true;                                         // Enable the skies browse button					
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}


			/// <summary>
			/// Builds the skies list from sky.gplw. Each FolderName line is paired with the next
			/// FolderDescription line, and the lines in between are consumed. A folder with no
			/// description after it is not listed.
			/// </summary>
			private void FillSkiesCombo()
			{
				try
				{					
					if(File.Exists(lblSkiesPath.Text + @"\sky.gplw"))                      // Check for sky.gplw
					{
						// While Tag is "Loading", cboSkies_SelectedIndexChanged skips its preview.
						// Rebinding DataSource raises that event before the members are set.
						cboSkies.Tag = "Loading";
						
						ArrayList arrayStructure = new ArrayList();                        // Create an ArrayList 	

						string skyLine = string.Empty;                                     // Create a variable for storing the line values
						string skyLine2 = string.Empty;                                    // Create a variable for storing the line values
		
						using(StreamReader skyStream = new StreamReader(lblSkiesPath.Text + @"\sky.gplw"))
						{
							while((skyLine = skyStream.ReadLine() ) != null)
							{
								skyLine = skyLine.Trim();                                   // Trim current line
								skyLine = skyLine.Replace(" = ", "=");                      // Replace spaces between the arguments in the current line

								string CheckCase = skyLine.ToLower();                       // Import each line and make it lower case

								if(CheckCase.StartsWith("foldername"))                      // Check for FolderName
								{
									int valuePos = skyLine.IndexOf("=");                    // Create a variable for the array position
						
									if(valuePos != -1)                                      // Check for word
									{
										valuePos++;                                         // Move past the =

										if(skyLine.Length > valuePos)                       // Check the index for a character
										{
											while((skyLine2 = skyStream.ReadLine() ) != null) // Loop for the desciption
											{																								
												skyLine2 = skyLine2.Trim();                         // Trim current line												
												skyLine2 = skyLine2.Replace(" = ", "=");            // Replace spaces between the arguments in the current line
												CheckCase = skyLine2.ToLower();                     // Import each line and make it lower case
												
												if(CheckCase.StartsWith("folderdescription"))       // Check for FolderDescription
												{
													int descPos = skyLine2.IndexOf("=");            // Create a variable for the array position
						
													if(descPos != -1)                               // Check for word
													{
														descPos++;                                  // Move past the =

														if(skyLine2.Length > descPos)               // Check the index for a character
														{
															// The value is wrapped in backslashes so that the
															// skies path + value + file name forms a path. For
															// example, "C:\Skies" + "\Dusk\" + "gplwsky.jpg".
															arrayStructure.Add(new ComboArray(@"\" + (skyLine.Substring(valuePos)).Trim() + @"\", (skyLine2.Substring(descPos)).Trim()));  
																								
															break;
														}
													}
												}
											}
										}
									}
								}
							}
						}					
					
						cboSkies.DataSource = arrayStructure;                           // Define DataSource
						cboSkies.DisplayMember = "GetComboDisplayColumn";               // Define DisplayMember
						cboSkies.ValueMember = "GetComboValueColumn";                   // Define ValueMember
				
						cboSkies.Tag = "";
						// Enabling the combo raises EnabledChanged, which also enables Save and
						// Random.
						cboSkies.Enabled = true;

						ShowAvailableSkyImage();
					}
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}

			/// <summary>
			/// A value/display pair bound to both combo boxes. Binding uses the property names
			/// given as ValueMember and DisplayMember, so renaming the properties breaks the
			/// bindings.
			/// </summary>
			public struct ComboArray                                            // Structure for filling the listBox with options
			{
				private string comboValueColumn;                                // Create a variable for the combobox ValueColumn
				private string comboDisplayColumn;                              // Create a variable for the combobox DisplayColumn
				
				public ComboArray(string ComboValueColumn, string ComboDisplayColumn) // the constructor method
				{
					comboValueColumn = ComboValueColumn;                            // Store the ComboValueColumn
					comboDisplayColumn = ComboDisplayColumn;                        // Store the ComboDisplayColumn
				}
				
				public string GetComboValueColumn                                   // The get method 
				{
					get {return comboValueColumn;}                                  // returns the ComboValueColumn
				}

				public string GetComboDisplayColumn                                 // The get method 
				{
					get {return comboDisplayColumn;}                                // returns the ComboDisplayColumn
				}
			}


			/// <summary>
			/// Lists every folder under Tracks whose track.ini has a non-empty track_name_short.
			/// The folder name is the value, and the short name is the display text.
			/// </summary>
			private void FillTrackCombo()
			{
				try
				{
					if(Directory.Exists(gPLPath + @"\tracks"))
					{
						string LastTrack = GetLastTrack();

						// With Tag set to "Loading", the selection changes made by binding do not
						// run GetTrack. It is called once explicitly after the selection is
						// restored.
						cboTrack.Tag = "Loading";
						
						ArrayList arrayStructure = new ArrayList();
						
						string[] StoredFolders;                                                     // Create an array for all the subfolders
						StoredFolders = Directory.GetDirectories(gPLPath + @"\tracks");             // Fill the array with GPL directories

						foreach(string folder in StoredFolders)                                     // Loop for file contents
						{						
							FileInfo trackFileName = new FileInfo(folder + @"\track.ini");          // Create track.ini FileInfo object

							if(trackFileName.Exists)                                                // Check the file exists
							{
								using(StreamReader trackStream = new StreamReader(trackFileName.FullName))
								{
									string trackLine = string.Empty;                                // Create a variable for storing the line values
							
									while((trackLine = trackStream.ReadLine()) != null)             // Check line
									{              
										trackLine = trackLine.Trim();                               // Trim current line
										trackLine = trackLine.Replace(" = ", "=");                  // Replace spaces between the arguments in the current line
										string CheckCase = trackLine.ToLower();                     // Import each line and make it lower case
										
										if(CheckCase.StartsWith("track_name_short"))                // Check for the (Track_Name_Short) Name 
										{
											int index = trackLine.IndexOf("=");                     // Create variable for array position
						
											if(index != -1)                                         // Check for word
											{
												index++;                                            // Move past the =

												if(trackLine.Length > index)                        // Check the index for a character
												{
													DirectoryInfo directoryFolder = new DirectoryInfo(folder);	  
															
													arrayStructure.Add(new ComboArray(directoryFolder.Name, (trackLine.Substring(index)).Trim()));
													break;
												}
											}
										}
									}
								}
							}						
						}
				
						cboTrack.DataSource = arrayStructure;                           // Define DataSource
						cboTrack.DisplayMember = "GetComboDisplayColumn";               // Define DisplayMember
						cboTrack.ValueMember = "GetComboValueColumn";                   // Define ValueMember
	
						// Set the track comboBox SelectedValue
						if(LastTrack == string.Empty)
						{
							cboTrack.SelectedIndex = 0;                                 // Define SelectedValue
							SaveRegistryValue("LastTrack", cboTrack.SelectedValue.ToString());   // Save the last selected track to the registry
						}
						else
						{
							// If the saved track folder is not in the list, the selection stays
							// where binding left it.
							cboTrack.SelectedValue = LastTrack;
						}

						cboTrack.Tag = "";

						GetTrack();
					}
					else
					{
						DisableApplication();

						string message = "The selected GPL Folder does not contain a Track folder.\n";
						message += "Please select a different GPL folder.";				
						MessageBox.Show(message, "Invalid Folder", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}
			
			
			private bool FindFolder(ref string selectedFolder, string description, bool showNewFolderButton, bool useDefaultSavePath)
			{
				try
				{
					fbdFind.Description = description;                                   // Set the description
					fbdFind.ShowNewFolderButton = showNewFolderButton;                   // Set the new folder button
					fbdFind.SelectedPath = selectedFolder;                               // Set the initial folder

					DialogResult result = fbdFind.ShowDialog();                          // Display the dialog
			
					if(result == DialogResult.OK)                                        // If OK
					{
						selectedFolder = fbdFind.SelectedPath;                           // Set the selected folder
						return true;                                                     // Return true for OK
					}
					else
						return false;                                                    // Return false for cancel
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}	
			
			
			/// <summary>
			/// Shows the preview and description of the sky installed on the selected track. A
			/// track counts as having a sky only if currentsky.gplw exists there. With no image
			/// file, the registry flag set by a random install decides between the two built-in
			/// images.
			/// </summary>
			private void GetCurrentSky(bool RandomSky)
			{
				try
				{					
					lblCSkyDescription.Text = "";

					string currentSkiesPath = gPLPath + @"\tracks\" + cboTrack.SelectedValue.ToString();	// Set path information for folder contents.

					if(File.Exists(currentSkiesPath + @"\currentsky.gplw"))                      // Check for currentsky.gplw
					{		
						// The previous preview is released first. Image.FromFile keeps its file
						// locked while the image is alive.
						if (picCurrentSky.Image != null)
						{
							picCurrentSky.Image.Dispose();
							picCurrentSky.Image = null;
						}

						if(File.Exists(currentSkiesPath + @"\gplwsky.bmp"))                      // Check for Image
						{
							picCurrentSky.Image = System.Drawing.Image.FromFile(Path.GetFullPath(currentSkiesPath + @"\gplwsky.bmp"));
						}
						else if(File.Exists(currentSkiesPath + @"\gplwsky.jpg"))                 // Check for Image
						{
							picCurrentSky.Image = System.Drawing.Image.FromFile(Path.GetFullPath(currentSkiesPath + @"\gplwsky.jpg"));
						}
						else
						{
							// Last sky for track was random
							string keyName = currentSkiesPath;
							keyName = "RANDOM" + keyName.Replace(@"\", "");  // Remove \'s
							keyName = keyName.Replace(" ", "").Trim();             // Remove Spaces

							string keyValue = this.ReadRegistry(keyName);
							
							if (keyValue != null)
							{
								picCurrentSky.Image = imlGPLSkyM.Images[RANDOMSKY_IMAGE];
							}
							else
							{
								picCurrentSky.Image = imlGPLSkyM.Images[NOTAVAILABLE_IMAGE];
							}
						}

						// Description
						if(!RandomSky)
						{							
							using(StreamReader currentSkyStream = new StreamReader(currentSkiesPath + @"\currentsky.gplw"))
								{
									string currentSkyLine = string.Empty;                                // Create a variable for storing the line values
									string CheckCase = string.Empty;                                     // Create a variable to check the case of the line

									while((currentSkyLine = currentSkyStream.ReadLine() ) != null)
									{
										currentSkyLine = currentSkyLine.Trim();                          // Trim current line	
										// Labels treat a single "&" as a mnemonic prefix, so it is
										// doubled to show literally.
										currentSkyLine = currentSkyLine.Replace("&", "&&");              // Any Ampersands for menu render
										currentSkyLine = currentSkyLine.Replace(" = ", "=");             // Replace spaces between the arguments in the current line
										CheckCase = currentSkyLine.ToLower();                            // Import each line and make it lower case
                
										if(CheckCase.StartsWith("description"))                          // Check for Description
										{
											int index = currentSkyLine.IndexOf("=");                     // Create a variable for the index position
			
											if(index != -1)                                              // Check for word
											{
												index++;                                                 // Move past the =

												if(currentSkyLine.Length > index)                        // Check the index for a character
												{
													lblCSkyDescription.Text = (currentSkyLine.Substring(index)).Trim();  
													break;
												}
											}
										}
									}
								}
						}
						else
							lblCSkyDescription.Text = "Random";

						btnRemove.Enabled = true;
					}
					else
					{
						btnRemove.Enabled = false;

						if (picCurrentSky.Image != null)
						{
							picCurrentSky.Image.Dispose();
							picCurrentSky.Image = null;
						}
					}
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}

			
			/// <summary>
			/// Searches the drives only when no GPLPath value is stored. A path that is found is
			/// saved, so later starts skip the search.
			/// </summary>
			private string GetGPLPath()
			{
				try
				{
					string GPLPath = ReadRegistry("GPLPath");         // Get the stored GPL path
					
					if(GPLPath == null)                                
					{
						GPLPath = SearchForGPLPath();

						if(GPLPath != string.Empty)
						{
							SaveRegistryValue("GPLPath", GPLPath);    // Save the GPL path to registry
						}
					}

					lblGPLPath.Text = GPLPath;                       // Set the GPL path label 
					return GPLPath;
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}

			
			private void GetLastFolder()
			{
				try
				{
					string LastFolder = ReadRegistry("LastFolder");
					LastFolder = LastFolder == null ? string.Empty : LastFolder;   // Get the last known Skies.gplw Folder
				
					if(LastFolder != string.Empty)
					{
						GetSkies(LastFolder);
					}
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}			
			
			
			private string GetLastTrack()
			{
				try
				{
					string LastTrack = ReadRegistry("LastTrack");
					return LastTrack == null ? string.Empty : LastTrack;    // Get the last known Track Folder
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}
		
			
			/// <summary>
			/// Sets and remembers the skies folder, then fills or clears the skies list for the
			/// current track.
			/// </summary>
			private void GetSkies(string skyPath)
			{
				try
				{
					lblSkiesPath.Text = skyPath;                                  // Set the Skies path label
					
					SaveRegistryValue("LastFolder", skyPath);                     // Save last skies path

					FileInfo skyFile = new FileInfo(skyPath + @"\sky.gplw");      // Create sky.gplw FileInfo object
                       
					this.CheckForTrackAndSkiesMatch(skyFile);
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}


			private void GetTrack()
			{
				try
				{
					// Skipped during combo loading. Otherwise this refreshes the current sky and
					// remembers the track.
					if(cboTrack.Tag.ToString() != "Loading")
					{
						GetCurrentSky(false);

						SaveRegistryValue("LastTrack", cboTrack.SelectedValue.ToString());   // Save the last selected track to the registry
					}
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}
			
			
			/// <summary>
			/// Errors from every handler end here as a message box. A failure in showing the
			/// message is ignored.
			/// </summary>
			private void HandleError(Exception exception)
			{
				try
				{					
					MessageBox.Show(exception.Message);
				}
				catch{}
			}


			private void InitializeApplication()
			{
				try
				{
					FillTrackCombo();							// Build trackcombo
					GetLastFolder();							// Get the last skies folder path
					EnableApplication();
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}

			
			private string ReadRegistry(string keyName)
			{
				try
				{									
					Registry RegistryReader = new Registry();
					return RegistryReader.Read(keyName);
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}


			/// <summary>
			/// Deletes the files listed under [files] in the track's currentsky.gplw, then the file
			/// itself and its preview image. The random flag for the track is cleared first, so a
			/// later non-random install is not shown as random. Files moved into ReplacedSkies are
			/// not restored.
			/// </summary>
			private void RemoveSky()
			{
				try
				{			
					string currentSkiesPath = gPLPath + @"\tracks\" + cboTrack.SelectedValue.ToString();	// Set path information for folder contents.

					string keyName = gPLPath + @"\tracks\" + cboTrack.SelectedValue.ToString();
					keyName = "RANDOM" + keyName.Replace(@"\", "");  // Remove \'s
					keyName = keyName.Replace(" ", "").Trim();             // Remove Spaces

					this.DeleteRegistryKey(keyName); 
				
					string FilePath = string.Empty;
			
					if(File.Exists(currentSkiesPath + @"\currentsky.gplw"))                      // Check for currentsky.gplw
					{			
						using(StreamReader currentSkyStream = new StreamReader(currentSkiesPath + @"\currentsky.gplw"))
						{
							bool CheckFilesSection = false;                                      // Create a bool to check for the file section

							string currentSkyLine = string.Empty;                                // Create a variable for storing the line values
							string CheckFileCase = string.Empty;                                 // Create a variable to check the case of the line
				
							while((currentSkyLine = currentSkyStream.ReadLine() ) != null)       // Loop through the file contents
							{			
								currentSkyLine = currentSkyLine.Trim();                          // Trim current line
								currentSkyLine = currentSkyLine.Replace(" = ", "=");             // Replace spaces between the arguments in the current line
								CheckFileCase = currentSkyLine.ToLower();                        // Import each line and make it lower case

								if(CheckFileCase == "[files]")
									CheckFilesSection = true;
								else if(CheckFilesSection)
								{
									int index = currentSkyLine.IndexOf("=");                     // Create a variable for the array position

									if(index != -1)                                              // Check for word
									{
										index++;

										if(currentSkyLine.Length > index)                        // Check the index for a character									
										{				
											// Only names that resolve inside the track folder are
											// deleted.
											if(!StaysInFolder(currentSkiesPath, (currentSkyLine.Substring(index)).Trim()))
												continue;                                        // Only files within the track folder

											FilePath = gPLPath + @"\tracks\" + cboTrack.SelectedValue.ToString() + @"\" + (currentSkyLine.Substring(index)).Trim();  // Store the Path name
                                    
											if(File.Exists(FilePath))                            // Check the tracks folder for duplicate files
											{
												File.Delete(FilePath);                           // Delete the file
											}					
										}
									}
								}
							}
						}
					}

					if(File.Exists(currentSkiesPath + @"\currentsky.gplw"))                      // Check for currentsky.gplw
					{			
						File.Delete(currentSkiesPath + @"\currentsky.gplw");                     // Delete currentsky.gplw
					}
			
					// The preview is released before the image files are deleted. Image.FromFile
					// keeps its file locked while the image is alive.
					if (picCurrentSky.Image != null)
					{
						picCurrentSky.Image.Dispose();
						picCurrentSky.Image = null;
					}

					if(File.Exists(gPLPath + @"\tracks\" + cboTrack.SelectedValue.ToString() + @"\gplwsky.jpg"))                            // Delete all images
					{
						File.Delete(gPLPath + @"\tracks\" + cboTrack.SelectedValue.ToString() + @"\gplwsky.jpg");                           // Delete gplwsky.jpg
					}
					else if(File.Exists(gPLPath + @"\tracks\" + cboTrack.SelectedValue.ToString() + @"\gplwsky.bmp"))                      // Check for gplwsky.bmp
					{
						File.Delete(gPLPath + @"\tracks\" + cboTrack.SelectedValue.ToString() + @"\gplwsky.bmp");                           // Delete gplwsky.bmp
					}

					GetCurrentSky(false);
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}

			private void SaveRegistryValue(string keyName, string keyValue)
			{
				try
				{
					Registry RegistryReader = new Registry();
					RegistryReader.Write(keyName, keyValue);
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}


			/// <summary>
			/// Decides whether fileName, read from a sky file, resolves to a location inside
			/// baseFolder. An empty or rooted name is rejected outright. Anything else is resolved
			/// against the folder, so ".." segments are collapsed before the prefix test. For
			/// example, base "C:\GPL\tracks\monza" and name "..\kyalami\track.ini" resolve to
			/// "C:\GPL\tracks\kyalami\track.ini", which fails the test.
			/// </summary>
			private static bool StaysInFolder(string baseFolder, string fileName)
			{
				if(fileName.Length == 0 || Path.IsPathRooted(fileName))
					return false;

				// The trailing separator keeps a sibling folder from passing as a prefix.
				// "C:\GPL\tracks\monza2\x" does not start with "C:\GPL\tracks\monza\".
				string basePath = Path.GetFullPath(baseFolder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
				string fullPath = Path.GetFullPath(basePath + fileName);
				// The match ignores case, as Windows paths do.
				return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
			}


			/// <summary>
			/// Installs the sky in skyFolder on the selected track. An empty skyFolder means the
			/// entry selected in cboSkies. Any installed sky is removed first, so its files are not
			/// counted as conflicts below.
			/// </summary>
			private void SaveSky(string skyFolder)
			{
				try
				{			
					if(File.Exists(gPLPath + @"\tracks\" + cboTrack.SelectedValue.ToString() + @"\currentsky.gplw"))     // Check for currentsky.gplw
					{			
						RemoveSky();
					}
			
					// The first pass only checks for conflicts and copies nothing. It returns true
					// as soon as one listed file already exists in the track folder. Only then is
					// a backup folder created, so installs without conflicts leave no empty
					// folders.
					if(AddSkyFiles(true, "", skyFolder))                                    //  Files exist in destination folder
					{
						CreateReplacedFolderAndAddSkyFiles(skyFolder);                               // Create a folder for replaced skies
					}
					else
					{
						AddSkyFiles(false, "", skyFolder);     
					}
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}

			
			/// <summary>
			/// Probes three fixed install locations on each logical drive and stops at the first
			/// hit. The drive strings end with a backslash, e.g. "C:\", so the relative paths are
			/// appended directly. The Kyalami track.ini serves as the marker of a game folder.
			/// </summary>
			private string SearchForGPLPath()
			{
				try
				{
					string GPLPath = string.Empty;
					string[] SystemDrives = System.Environment.GetLogicalDrives();
				
					foreach(string drive in SystemDrives)
					{						
						if(File.Exists(drive + @"sierra\GPL\tracks\kyalami\track.ini"))				// Check for sierra/GPL Location
						{
							GPLPath = drive + @"sierra\GPL\";
							break;
						}
						else if(File.Exists(drive + @"games\sierra\GPL\tracks\kyalami\track.ini"))	// Check for games/sierra/GPL Location
						{
							GPLPath = drive + @"games\sierra\GPL\";
							break;
						}
						else if(File.Exists(drive + @"games\GPL\tracks\kyalami\track.ini"))		// Check for games/GPL Location
						{
							GPLPath = drive + @"games\GPL\";
							break;
						}
					}
					
					if(GPLPath != string.Empty)
					{					
						string message = "GPLSkyM has located a GPL folder on your computer.\n";
						message += "However, if you have multiple GPL installations, you may wish to change the selected GPL Path.";
									
						MessageBox.Show(message, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);			
					}
					
					return GPLPath;
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}

				
			/// <summary>
			/// Loads only a .jpg preview for the selected sky. If there is none, the previous image
			/// stays.
			/// </summary>
			private void ShowAvailableSkyImage()
			{
				try
				{				
					if(cboSkies.SelectedValue != null && cboSkies.SelectedValue.ToString() != string.Empty)  // Check for empty value
					{
						string AvailableSkiesPath = lblSkiesPath.Text + cboSkies.SelectedValue.ToString() + "gplwsky.jpg"; // Get path to selected skies image
						
						if(File.Exists(AvailableSkiesPath))                                                  // Check if image exists
						{
							if (picSelectedSky.Image != null)                                                // Release the previous image and its file
							{
								picSelectedSky.Image.Dispose();
								picSelectedSky.Image = null;
							}

							this.picSelectedSky.Image = System.Drawing.Image.FromFile(Path.GetFullPath(AvailableSkiesPath));  // Load available image into preview
						}
					}
				}
				catch(Exception exception)
				{
					throw exception;
				}
			}
		#endregion

		#region Button Events
			private void btnBrowseGPLPath_Click(object sender, System.EventArgs e)
			{
				try
				{
					this.BrowseForGPLPath();
				}
				catch(Exception exception)
				{
					HandleError(exception);
				}			
			}


			private void btnBrowseSkies_Click(object sender, System.EventArgs e)
			{
				try
				{
					this.BrowseForSkies();
				}
				catch(Exception exception)
				{
					HandleError(exception);
				}
			}


			private void btnRandom_Click(object sender, System.EventArgs e)
			{
				try
				{
					this.AddRandomSky();
				}
				catch(Exception exception)
				{
					HandleError(exception);
				}
			}

			private void btnRemove_Click(object sender, System.EventArgs e)
			{
				try
				{
					RemoveSky();
				}
				catch(Exception exception)
				{
					HandleError(exception);
				}
			}

			private void btnSave_Click(object sender, System.EventArgs e)
			{
				try
				{
					SaveSky("");
				}
				catch(Exception exception)
				{
					HandleError(exception);
				}			
			}
		#endregion
		
		#region ComboBox Events
			private void cboSkies_SelectedIndexChanged(object sender, System.EventArgs e)
			{
				try
				{
					// An empty Tag means no list load is in progress.
					if(cboSkies.Tag.ToString() == string.Empty)
					{
						ShowAvailableSkyImage();
					}
				}
				catch(Exception exception)
				{
					HandleError(exception);
				}			
			}

			private void cboSkies_EnabledChanged(object sender, System.EventArgs e)
			{
				try
				{				
					btnSave.Enabled = cboSkies.Enabled;		// Set the save button
					btnRandom.Enabled = cboSkies.Enabled;	// Set the random button			
				}
				catch(Exception exception)
				{
					HandleError(exception);
				}			
			}

			private void cboTrack_SelectedIndexChanged(object sender, System.EventArgs e)
			{
				try
				{
					this.GetTrack();
				
					if(lblSkiesPath.Text.Trim() != string.Empty)
					{
						FileInfo skyFile = new FileInfo(lblSkiesPath.Text + @"\sky.gplw");      // Create sky.gplw FileInfo object
						this.CheckForTrackAndSkiesMatch(skyFile);
					}
				}
				catch(Exception exception)
				{
					HandleError(exception);
				}			
			}
		#endregion
	}
}

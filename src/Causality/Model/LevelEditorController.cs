/*
 * Keeps the level editor's state in static members so views and overlays can reach it without
 * holding a reference: the tile manager, the current and total timeslots, the camera focus point
 * and the open file's name and folder. Awake must run before anything else, because it creates the
 * tile manager and sets the store folder that New, SaveAs and LoadFile rely on. Saving encodes the
 * tile manager through LevelSerialiser and writes the text with an .xml extension. Loading decodes
 * text into a level record and refills the tile manager under the container given to SetContainer.
 * The last file's name and folder are kept in PlayerPrefs after a save or load, and New deletes
 * them.
 */
using System;
using System.IO;
using Causality.Game;
using Causality.Model.Data;
using UnityEngine;
using UView;


namespace Causality.Model
{
	public class LevelEditorController : MonoBehaviour
	{
		/// <summary>
		/// Empty until Awake sets it to Application.persistentDataPath; LoadFile(name) and the load
		/// overlay resolve file names against it.
		/// </summary>
		static public string kFileStorePath = string.Empty;

		static public ThemeName activeTheme;

		static private Transform _container;
		/// <summary>
		/// Last decoded level, kept so Reload can rebuild the tiles; it stays null after New until
		/// a Load or Test.
		/// </summary>
		static private LevelDataVO _levelData;

		static public event LevelEditorEvent EventNew;
		static public event LevelEditorEvent EventSaved;
		static public event LevelEditorEvent EventLoaded;

		static public event LevelEditorEvent EventTotalTimeslotsChanged;

		static public int lastElementID
		{
			get;
			set;
		}

		static public int currentTimeSlot
		{
			get;
			private set;
		}

		static public int totalTimeSlots
		{
			get;
			private set;
		}

		static public Vector2 cameraFocusPoint
		{
			get;
			private set;
		}

		static public Causality.Game.Display.LevelTileManager tileManager
		{
			get;
			private set;
		}

		static public string fileName
		{
			get;
			private set;
		}

		static public string filePath
		{
			get;
			private set;
		}

		/// <summary>
		/// True once a save or LoadFile has set a name, and false again after New; calling
		/// Load(string) directly does not change it.
		/// </summary>
		static public bool HasLevelLoaded
		{
			get
			{
				return ! string.IsNullOrEmpty(fileName);
			}
		}

		protected void Awake()
		{
			lastElementID = 0;
			currentTimeSlot = 0;
			totalTimeSlots = 15;
			cameraFocusPoint = Vector2.zero;

			tileManager = new Game.Display.LevelTileManager();

			kFileStorePath = Application.persistentDataPath;

			filePath = kFileStorePath;
		}

		static public void SetCameraFocusPoint(Vector2 point)
		{
			cameraFocusPoint = point;
		}

		static public void SetTimeslot(int timeslot)
		{
			if(timeslot == currentTimeSlot)
				return;

			currentTimeSlot = timeslot;
		}

		static public void SetTotalTimeslots(int total)
		{
			// Only a real change raises EventTotalTimeslotsChanged, so listeners are not notified
			// when the count is set to its current value.
			if(total == totalTimeSlots)
				return;

			totalTimeSlots = total;

			if(EventTotalTimeslotsChanged != null)
			{
				EventTotalTimeslotsChanged();
			}
		}

		static public void SetContainer(Transform container)
		{
			_container = container;
		}

		/// <summary>
		/// Resets to the same defaults as Awake (15 timeslots, zero ID and focus) and empties the
		/// tile manager.
		/// </summary>
		static public void New()
		{
			filePath = kFileStorePath;
			fileName = string.Empty;

			_levelData = null;

			lastElementID = 0;
			currentTimeSlot = 0;
			totalTimeSlots = 15;

			cameraFocusPoint = Vector2.zero;

			tileManager.Clear();

			PlayerPrefs.DeleteKey(ApplicationDefs.KEY_LAST_FILE);
			PlayerPrefs.DeleteKey(ApplicationDefs.KEY_LAST_FILE_PATH);
			PlayerPrefs.Save();

			if(EventNew != null)
			{
				EventNew();
			}
		}

		static public void Save(bool saveAs = false)
		{
			// With no name yet, or when saveAs is true, the save overlay is opened to collect one;
			// otherwise the level is written again under its current name and folder.
			if(string.IsNullOrEmpty(fileName) || saveAs)
			{
				FindObjectOfType<ViewController>().OpenOverlay<Causality.View.OverlayLevelEditorSave>(null);
			}
			else
			{
				SaveAs(fileName);
			}
		}

		static public void SaveAs(string file)
		{
			// Uses the current folder, which differs from kFileStorePath after LoadFile was called
			// with another path.
			SaveAs(file, filePath);
		}

		static public void SaveAs(string name, string path)
		{
			string extension = ".xml";
			// Example: "level1" is written as "level1.xml", while "level1.xml" is kept as given.
			if(name.EndsWith(extension) == false)
			{
				name += extension;
			}

			// Encoding happens before the name and folder change, so an exception here leaves them
			// as they were.
			var data = Game.LevelSerialiser.Encode(totalTimeSlots, cameraFocusPoint, 10f, 0f, tileManager);

			filePath = path;
			fileName = name;

			File.WriteAllText(filePath + "/" + fileName, data);

			if(EventSaved != null)
			{
				EventSaved();
			}

			PlayerPrefs.SetString(ApplicationDefs.KEY_LAST_FILE, fileName);
			PlayerPrefs.SetString(ApplicationDefs.KEY_LAST_FILE_PATH, filePath);
			PlayerPrefs.Save();
		}

		static public void Reload()
		{
			if(_levelData != null)
			{
				tileManager.Clear();
				tileManager.Load(_levelData, _container);

				if(EventLoaded != null)
				{
					EventLoaded();
				}
			}
		}

		static public void Load(string data)
		{
			tileManager.Clear();

			 _levelData = Game.LevelSerialiser.Decode(data);

			// The timeslot restarts at zero, while the ID counter, slot count and focus come from
			// the file, so new elements continue numbering after its last ID.
			currentTimeSlot = 0;
			lastElementID = _levelData.lastID;
			totalTimeSlots = _levelData.timeslots;
			cameraFocusPoint = _levelData.cameraFocusPoint;

			tileManager.Load(_levelData, _container);

			if(EventLoaded != null)
			{
				EventLoaded();
			}

			// Records whatever fileName and filePath hold; when reached through LoadFile these are
			// the file just read.
			PlayerPrefs.SetString(ApplicationDefs.KEY_LAST_FILE, fileName);
			PlayerPrefs.SetString(ApplicationDefs.KEY_LAST_FILE_PATH, filePath);
			PlayerPrefs.Save();
		}

		static public void LoadFile()
		{
			FindObjectOfType<ViewController>().OpenOverlay<Causality.View.OverlayLevelEditorLoad>(null);
		}

		static public void LoadFile(string file)
		{
			LoadFile(file, kFileStorePath);
		}

		static public void LoadFile(string name, string path)
		{
			var combined = Path.Combine(path, name);

		    // A missing file is ignored, leaving the current level, name and folder unchanged.
		    if(File.Exists(combined) == false)
			{
				return;
			}

			// Name and folder are set before Load runs so that Load stores them in PlayerPrefs.
			filePath = path;
			fileName = name;

			string level = File.ReadAllText(combined);

			Load(level);
		}

		static public void Test()
		{
			// Round-trips the editor state through the serialiser so that _levelData matches the
			// text handed to the game view, letting Reload later restore the tiles from it.
			var data = Game.LevelSerialiser.Encode(totalTimeSlots, cameraFocusPoint, 10f, 0f, tileManager);

			_levelData = Game.LevelSerialiser.Decode(data);

			FindObjectOfType<ViewController>().ChangeLocation<Causality.View.ViewGameLoad>(data, false);
		}

		public delegate void LevelEditorEvent();
	}
}

/*
 * Shows a scrollable, sorted list of the .xml files found in the editor's store folder and all its
 * subfolders. OnCreate wires the three buttons, takes the container's starting height as the
 * lowest scroll position and builds the list. OnViewUpdate then drags the container vertically
 * while the first mouse button is held. Pressing an item selects it; Load hands the item's name to
 * LevelEditorController.LoadFile and closes the overlay, and Delete removes the file and rebuilds
 * the list.
 */
using System.Collections.Generic;
using System.IO;
using Causality.Model;
using Causality.View.Components;
using UnityEngine;


namespace Causality.View
{
	public sealed class OverlayLevelEditorLoad : AbstractViewWithSelectables
	{
		/// <summary>
		/// Visible height of the list, in the same units as the 40-unit row spacing; only content
		/// taller than this can scroll.
		/// </summary>
		const float kViewPort = 200f;

		[SerializeField]
		private ComponentLevelItem _prefabLevelItem;
		
		private tk2dButton _buttonLoad;
		private tk2dButton _buttonCancel;
		private tk2dButton _buttonDelete;

		private Transform _containerItems;

		private ComponentLevelItem _selected;

		private bool _mouseDown;
		private Vector3 _mouseLast;

		private float _scrollMin;
		private float _scrollMax;
		
		protected override void OnCreate()
		{
			_buttonLoad = transform.FindChild("ButtonLoad").GetComponent<tk2dButton>();
			_buttonCancel = transform.FindChild("ButtonCancel").GetComponent<tk2dButton>();
			_buttonDelete = transform.FindChild("ButtonDelete").GetComponent<tk2dButton>();
			
			_buttonLoad.viewCamera = Camera.main;
			_buttonDelete.viewCamera = Camera.main;
			_buttonCancel.viewCamera = Camera.main;

			_buttonLoad.ButtonPressedEvent += HandleLoadPressed;
			_buttonCancel.ButtonPressedEvent += HandleCancelPressed;
			_buttonDelete.ButtonPressedEvent += HandleDeletePressed;

			_containerItems = transform.FindChild("ContainerItems");

			_scrollMin = _containerItems.localPosition.y;

			BuildList();
		}
		
		protected override void OnViewUpdate()
		{
			if(Input.GetMouseButton(0))
			{
				// A touch position is used instead of the mouse position whenever a touch exists.
				Vector3 position = (Input.touchCount > 0) ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;

				// The first held frame only records the start point, so its delta is zero and the
				// list does not jump.
				if(_mouseDown == false)
				{
					_mouseDown = true;
					_mouseLast = position;
				}

				Vector3 delta = position  - _mouseLast;

				Vector3 pos = _containerItems.localPosition;
				// Vertical pointer movement moves the list one to one, clamped between its
				// starting height and the height BuildList computed.
				pos.y = Mathf.Clamp(pos.y + delta.y, _scrollMin, _scrollMax);
				_containerItems.localPosition = pos;
			
				_mouseLast = position;
			}
			else if(_mouseDown)
			{
				_mouseDown = false;
			}
		}

		private void BuildList()
		{
			// Old rows are removed so that a rebuild after a delete shows what is now on disk.
			foreach(Transform child in _containerItems)
			{
				Destroy(child.gameObject);
			}

			// Cleared because the selected row is among those being destroyed.
			_selected = null;

			string[] files = GetFiles();

			int i = 0;
			int l = files.Length;
			for(; i < l; i++)
			{
				string name = files[i];
				// Strips the store folder and the separator after it, so a file in a subfolder
				// keeps its relative path, for example "pack/a.xml".
				name = name.Substring(LevelEditorController.kFileStorePath.Length + 1);

				ComponentLevelItem level = Instantiate(_prefabLevelItem);
				level.Setup(name, i);

				level.transform.parent = _containerItems;
				// Rows are stacked 40 units apart going down: the row at index 2 sits at y -80.
				level.transform.localPosition = new Vector3(0f, i * -40, 0f);

				level.button.ButtonPressedEvent += HandleItemPressed;
			}

			float total = i * 40;

			// Example: 8 rows give 320, so the list can scroll 120 past its start; with 5 rows or
			// fewer the maximum equals the minimum and nothing scrolls.
			_scrollMax = Mathf.Max(_scrollMin, _scrollMin + (total - kViewPort));
		}

		private void HandleDeletePressed(tk2dButton source)
		{
			if(_selected != null)
			{
				File.Delete(LevelEditorController.kFileStorePath + "/" + _selected.levelName);
				BuildList();
			}
		}

		private void HandleItemPressed(tk2dButton source)
		{
			// The pressed button is part of a row's hierarchy, so the row is found by searching
			// upward from it.
			ComponentLevelItem item = source.GetComponentInParent<ComponentLevelItem>();

			// Only one row stays highlighted at a time.
			if(_selected != null)
			{
				_selected.ToggleSelected(false);
			}
			
			_selected = item;
			_selected.ToggleSelected(true);
		}

		private void HandleLoadPressed(tk2dButton source)
		{
			if(_selected != null)
			{
				LevelEditorController.LoadFile(_selected.levelName);
				CloseOverlay<OverlayLevelEditorLoad>();
			}
		}

		private void HandleCancelPressed(tk2dButton source)
		{
			CloseOverlay<OverlayLevelEditorLoad>();
		}

		private string[] GetFiles()
		{
			List<string> all = new List<string>();

			FindFiles(all, LevelEditorController.kFileStorePath);

			all.Sort();

			return all.ToArray();
		}

		private void FindFiles(List<string> list, string path)
		{
			// Recurses depth-first, collecting this folder's .xml files before walking each
			// subfolder.
			string[] files = System.IO.Directory.GetFiles(path, "*.xml");

			int i = 0;
			int l = files.Length;
			for(; i < l; i++)
			{
				list.Add(files[i]);
			}
			
			string[] directories = System.IO.Directory.GetDirectories(path);

			l = directories.Length;
			i = 0;
			for(; i < l; i++)
			{
				FindFiles( list, directories[i] );
			}
		}
	}
}

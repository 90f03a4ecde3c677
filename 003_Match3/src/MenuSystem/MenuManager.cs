using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MenuSystem
{
	/// <summary>
	/// Makes every menu from its view at start (inactive, each registered as its type's Instance),
	/// keeps the open menus in a stack and sorts their canvases in that order, a step apart so that
	/// a menu's raised parts stay under the next menu. A screen opened over another hides it until it
	/// closes. The back key goes to the top menu; every shown menu gets OnUpdate each frame, unless
	/// the pause menu has stopped game time. The bottom panel shows only while no open menu hides
	/// the top bar (not over a match).
	/// </summary>
	public class MenuManager : Singleton<MenuManager>
	{
		private const int SortingStep = 50;

		[SerializeField] private Menu[] menuPrefabs = null;
		[SerializeField] private Menu firstMenu = null;
		[SerializeField] private GameObject topBar = null;

		private readonly List<Menu> stack = new List<Menu>();

		public bool DebugScreenShotMode { get; private set; }

		protected override void OnAwake()
		{
			foreach (Menu prefab in menuPrefabs)
			{
				Menu menu = Instantiate(prefab, transform);
				menu.gameObject.SetActive(false);
				menu.InitializeSingleton();
				if (prefab == firstMenu)
				{
					firstMenu = menu;
				}
			}
		}

		private void Start()
		{
			if (firstMenu != null)
			{
				OpenMenu(firstMenu);
			}
		}

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape) && stack.Count > 0)
			{
				stack[stack.Count - 1].OnBackPressed();
			}
			foreach (Menu menu in stack.ToList())
			{
				if (menu.isShown && menu.gameObject.activeSelf && Time.timeScale > 0)
				{
					menu.OnUpdate();
				}
			}
			// A popup may change its ShowTopBar after it opened (GenericPopupScreen.ForceShowTopBar).
			ShowTopBarOfTopMenu();
		}

		public void OpenMenu(Menu menu)
		{
			if (stack.Contains(menu))
			{
				stack.Remove(menu);
				stack.Add(menu);
				Arrange();
				return;
			}
			if (menu.gamestate == null)
			{
				menu.gamestate = GameServerManager.Instance.GetGameStateApi(0);
			}
			stack.Add(menu);
			menu.isShown = true;
			Arrange();
			menu.Opened();
		}

		public void CloseMenu(Menu menu)
		{
			if (!stack.Remove(menu))
			{
				return;
			}
			menu.isShown = false;
			menu.Closed();
			menu.gameObject.SetActive(false);
			Arrange();
			if (stack.Count > 0)
			{
				stack[stack.Count - 1].Refreshed();
			}
		}

		public void CloseAll()
		{
			while (stack.Count > 0)
			{
				Menu menu = stack[stack.Count - 1];
				stack.Remove(menu);
				menu.isShown = false;
				menu.Closed();
				menu.gameObject.SetActive(false);
			}
			Arrange();
		}

		public Canvas GetTopCanvas()
		{
			return stack.Count > 0 ? stack[stack.Count - 1].GetCanvas() : null;
		}

		public void DebugToggleScreenShotMode()
		{
			DebugScreenShotMode = !DebugScreenShotMode;
			Arrange();
		}

		// Shows the top menus down to the topmost screen, hides the rest, and orders the canvases.
		private void Arrange()
		{
			bool covered = false;
			for (int i = stack.Count - 1; i >= 0; i--)
			{
				Menu menu = stack[i];
				menu.gameObject.SetActive(!covered);
				covered = covered || !menu.IsPopup;
				Canvas canvas = menu.GetCanvas();
				if (canvas != null)
				{
					canvas.sortingOrder = (i + 1) * SortingStep;
				}
			}
			ShowTopBarOfTopMenu();
		}

		private void ShowTopBarOfTopMenu()
		{
			if (topBar != null)
			{
				topBar.SetActive(!DebugScreenShotMode && stack.Count > 0 && stack[stack.Count - 1].ShowTopBar);
			}
			if (stack.TrueForAll(menu => menu.ShowTopBar))
			{
				BottomPanelWidget.Show();
			}
			else
			{
				BottomPanelWidget.Hide();
			}
		}
	}
}

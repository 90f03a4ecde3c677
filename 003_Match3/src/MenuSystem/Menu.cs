using UnityEngine;
using UnityEngine.UI;

namespace MenuSystem
{
	/// <summary>
	/// A screen or popup made from its view by the MenuManager. The manager opens and closes it and
	/// calls its hooks; its GameMenuWidget children get the same hooks and its game state.
	/// </summary>
	public abstract class Menu : MonoBehaviour
	{
		public bool ShowTopBar = true;

		public GameServerManager.GameStateApi gamestate;

		public bool isShown { get; internal set; }

		private bool opened;

		internal virtual bool IsPopup { get { return false; } }

		public Canvas canvas { get { return GetCanvas(); } }

		public virtual Canvas GetCanvas()
		{
			return GetComponent<Canvas>();
		}

		public virtual void OnBackPressed()
		{
			MenuManager.Instance.CloseMenu(this);
		}

		/// <summary>
		/// Called by the MenuManager once the menu is made, before anything opens.
		/// </summary>
		public virtual void InitializeSingleton()
		{
		}

		/// <summary>
		/// Called every frame while the menu is shown.
		/// </summary>
		public virtual void OnUpdate()
		{
		}

		public void RefreshMenu()
		{
			Refreshed();
		}

		protected virtual void Awake() { }
		protected virtual void OnFirstOpen() { }
		protected virtual void OnOpen() { }
		protected virtual void OnClose() { }
		protected virtual void OnRefresh() { }
		protected virtual void OnEditorOpenAsRoot() { }

		internal void Opened()
		{
			foreach (GameMenuWidget w in GetComponentsInChildren<GameMenuWidget>(true))
			{
				w.gamestate = gamestate;
			}
			if (!opened)
			{
				opened = true;
				OnFirstOpen();
				foreach (GameMenuWidget w in GetComponentsInChildren<GameMenuWidget>(true))
				{
					w.FirstOpened();
				}
			}
			OnOpen();
			foreach (GameMenuWidget w in GetComponentsInChildren<GameMenuWidget>(true))
			{
				w.Opened();
			}
		}

		internal void Closed()
		{
			OnClose();
			foreach (GameMenuWidget w in GetComponentsInChildren<GameMenuWidget>(true))
			{
				w.Closed();
			}
		}

		internal void Refreshed()
		{
			OnRefresh();
			foreach (GameMenuWidget w in GetComponentsInChildren<GameMenuWidget>(true))
			{
				w.Refreshed();
			}
		}
	}

	public abstract class Menu<T> : Menu where T : Menu<T>
	{
		public static T Instance { get; private set; }

		public override void InitializeSingleton()
		{
			Instance = (T)this;
		}

		public static T Open()
		{
			MenuManager.Instance.OpenMenu(Instance);
			return Instance;
		}

		public static void Close()
		{
			MenuManager.Instance.CloseMenu(Instance);
		}
	}

	/// <summary>
	/// A screen: Show replaces whatever is open; Open stacks it over the current screen, which
	/// comes back when it closes.
	/// </summary>
	public abstract class GameMenu<T> : Menu<T> where T : GameMenu<T>
	{
		public static void Show()
		{
			MenuManager.Instance.CloseAll();
			Open();
		}
	}

	/// <summary>
	/// A popup over the current screen, with OK, No and Close buttons wired to its handlers. The
	/// buttons' shown state set through Enable*Button stays until Reset puts back the view's.
	/// </summary>
	public abstract class GamePopup<T> : Menu<T> where T : GamePopup<T>
	{
		[SerializeField] private Button okButton = null;
		[SerializeField] private Button noButton = null;
		[SerializeField] private Button closeButton = null;

		private bool okShown, noShown, closeShown;

		internal override bool IsPopup { get { return true; } }

		protected override void Awake()
		{
			base.Awake();
			okShown = Wire(okButton, OnOkButtonClicked);
			noShown = Wire(noButton, OnNoButtonClicked);
			closeShown = Wire(closeButton, OnCloseButtonClicked);
		}

		private static bool Wire(Button button, UnityEngine.Events.UnityAction action)
		{
			if (button == null)
			{
				return false;
			}
			button.onClick.AddListener(action);
			return button.gameObject.activeSelf;
		}

		public static void EnableOkButton(bool enable)
		{
			Enable(Instance.okButton, enable);
		}

		public static void EnableNoButton(bool enable)
		{
			Enable(Instance.noButton, enable);
		}

		public static void EnableCloseButton(bool enable)
		{
			Enable(Instance.closeButton, enable);
		}

		private static void Enable(Button button, bool enable)
		{
			if (button != null)
			{
				button.gameObject.SetActive(enable);
			}
		}

		protected virtual void Reset()
		{
			Enable(okButton, okShown);
			Enable(noButton, noShown);
			Enable(closeButton, closeShown);
		}

		protected abstract void OnOkButtonClicked();
		protected abstract void OnNoButtonClicked();
		protected abstract void OnCloseButtonClicked();
	}
}
